// Stand-in for the Unity engine: Animator (parameters and states held; nothing animates), Animation and their assets.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; } = AnimatorControllerParameterType.Float;
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2,
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3,
    }

    public enum AvatarIKHint
    {
        LeftKnee = 0,
        RightKnee = 1,
        LeftElbow = 2,
        RightElbow = 3,
    }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21,
        RightEye = 22, Jaw = 23, LeftThumbProximal = 24, LeftThumbIntermediate = 25, LeftThumbDistal = 26,
        LeftIndexProximal = 27, LeftIndexIntermediate = 28, LeftIndexDistal = 29, LeftMiddleProximal = 30,
        LeftMiddleIntermediate = 31, LeftMiddleDistal = 32, LeftRingProximal = 33, LeftRingIntermediate = 34,
        LeftRingDistal = 35, LeftLittleProximal = 36, LeftLittleIntermediate = 37, LeftLittleDistal = 38,
        RightThumbProximal = 39, RightThumbIntermediate = 40, RightThumbDistal = 41, RightIndexProximal = 42,
        RightIndexIntermediate = 43, RightIndexDistal = 44, RightMiddleProximal = 45, RightMiddleIntermediate = 46,
        RightMiddleDistal = 47, RightRingProximal = 48, RightRingIntermediate = 49, RightRingDistal = 50,
        RightLittleProximal = 51, RightLittleIntermediate = 52, RightLittleDistal = 53, UpperChest = 54, LastBone = 55,
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
        public int fullPathHash { get { return m_FullPath; } }
        public int nameHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public struct AnimatorTransitionInfo
    {
        public bool IsName(string name) { return false; }
        public bool IsUserName(string name) { return false; }
        public int fullPathHash { get { return 0; } }
        public int nameHash { get { return 0; } }
        public int userNameHash { get { return 0; } }
        public float normalizedTime { get { return 0f; } }
        public bool anyState { get { return false; } }
    }

    public class Motion : Object
    {
        public float averageDuration { get { return 0f; } }
        public bool isLooping { get { return false; } }
    }

    public sealed class AnimationClip : Motion
    {
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool empty { get { return length <= 0f; } }
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); }
        }
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
        public void SampleAnimation(GameObject go, float time) { }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void ClearCurves() { }
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public AnimationState animationState { get { return null; } }
        public AnimatorStateInfo animatorStateInfo { get { return default(AnimatorStateInfo); } }
        public AnimatorClipInfo animatorClipInfo { get { return default(AnimatorClipInfo); } }
        public bool isFiredByLegacy { get { return false; } }
        public bool isFiredByAnimator { get { return false; } }
    }

    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] m_Clips = new AnimationClip[0];
        public AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } set { m_Clips = value ?? new AnimationClip[0]; } }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly HeldMap<string, AnimationClip> m_Overrides = new HeldMap<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get { AnimationClip c; return m_Overrides.TryGetValue(name, out c) ? c : FindOriginal(name); }
            set { m_Overrides[name] = value; }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get { return clip == null ? null : this[clip.name]; }
            set { if (clip != null) m_Overrides[clip.name] = value; }
        }

        private AnimationClip FindOriginal(string name)
        {
            if (runtimeAnimatorController == null) return null;
            foreach (AnimationClip c in runtimeAnimatorController.animationClips) if (c != null && c.name == name) return c;
            return null;
        }

        public int overridesCount { get { return runtimeAnimatorController != null ? runtimeAnimatorController.animationClips.Length : 0; } }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            if (runtimeAnimatorController == null) return;
            foreach (AnimationClip c in runtimeAnimatorController.animationClips)
            {
                AnimationClip o;
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, c != null && m_Overrides.TryGetValue(c.name, out o) ? o : null));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) if (kv.Key != null) m_Overrides[kv.Key.name] = kv.Value;
        }
    }

    public class Avatar : Object
    {
        public bool isValid { get { return true; } }
        public bool isHuman { get; set; }
    }

    public class Animator : Behaviour
    {
        private class Parameter
        {
            public AnimatorControllerParameterType type;
            public string name;
            public float f;
            public int i;
            public bool b;
        }

        private class Layer
        {
            public string name;
            public float weight;
            public AnimatorStateInfo state;
        }

        private readonly HeldMap<int, Parameter> m_Params = new HeldMap<int, Parameter>();
        private readonly List<Layer> m_Layers = new List<Layer>();
        private readonly HeldMap<AvatarIKGoal, Vector3> m_IKPos = new HeldMap<AvatarIKGoal, Vector3>();
        private readonly HeldMap<AvatarIKGoal, Quaternion> m_IKRot = new HeldMap<AvatarIKGoal, Quaternion>();
        private readonly HeldMap<AvatarIKGoal, float> m_IKPosWeight = new HeldMap<AvatarIKGoal, float>();
        private readonly HeldMap<AvatarIKGoal, float> m_IKRotWeight = new HeldMap<AvatarIKGoal, float>();
        private readonly HeldMap<HumanBodyBones, Transform> m_Bones = new HeldMap<HumanBodyBones, Transform>();

        public Animator()
        {
            m_Layers.Add(new Layer { name = "Base Layer", weight = 1f, state = NewState("Base Layer", "") });
        }

        /// <summary>A stable hash of a name: the CRC-32 of its UTF-8 bytes, as an int.</summary>
        public static int StringToHash(string name) { return name == null ? 0 : (int)Crc32.Of(name); }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool logWarnings { get; set; } = true;
        public bool fireEvents { get; set; } = true;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool keepAnimatorStateOnDisable { get { return keepAnimatorControllerStateOnDisable; } set { keepAnimatorControllerStateOnDisable = value; } }
        public bool stabilizeFeet { get; set; }
        public float feetPivotActive { get; set; }
        public bool layersAffectMassCenter { get; set; }
        public bool isHuman { get { return avatar != null && avatar.isHuman; } }
        public bool isOptimizable { get { return false; } }
        public bool hasRootMotion { get { return false; } }
        public bool hasBoundPlayables { get { return false; } }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }
        public float humanScale { get { return 1f; } }
        public float gravityWeight { get { return 0f; } }
        public float leftFeetBottomHeight { get { return 0f; } }
        public float rightFeetBottomHeight { get { return 0f; } }
        public float pivotWeight { get { return 0.5f; } }
        public Vector3 pivotPosition { get { return transform.position; } }
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public Vector3 velocity { get { return Vector3.zero; } }
        public Vector3 angularVelocity { get { return Vector3.zero; } }
        public Vector3 rootPosition { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rootRotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 bodyPosition { get; set; }
        public Quaternion bodyRotation { get; set; } = Quaternion.identity;
        public Transform avatarRoot { get { return transform; } }
        public float playbackTime { get; set; } = -1f;
        public float recorderStartTime { get; set; } = -1f;
        public float recorderStopTime { get; set; } = -1f;

        // ---- Parameters ----

        private Parameter Get(int id, AnimatorControllerParameterType type, string name)
        {
            Parameter p;
            if (!m_Params.TryGetValue(id, out p))
            {
                p = new Parameter { type = type, name = name };
                m_Params[id] = p;
            }
            return p;
        }

        private Parameter Find(int id) { Parameter p; return m_Params.TryGetValue(id, out p) ? p : null; }

        /// <summary>For the host and the tests: declares a parameter, as the controller asset would.</summary>
        public void DeclareParameter(string name, AnimatorControllerParameterType type)
        {
            Get(StringToHash(name), type, name).type = type;
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var r = new List<AnimatorControllerParameter>();
                foreach (Parameter p in m_Params.Values)
                    r.Add(new AnimatorControllerParameter { name = p.name ?? "", type = p.type, defaultFloat = p.f, defaultInt = p.i, defaultBool = p.b });
                return r.ToArray();
            }
        }

        public int parameterCount { get { return m_Params.Count; } }
        public AnimatorControllerParameter GetParameter(int index) { return parameters[index]; }

        public void SetFloat(string name, float value) { Get(StringToHash(name), AnimatorControllerParameterType.Float, name).f = value; }
        public void SetFloat(int id, float value) { Get(id, AnimatorControllerParameterType.Float, null).f = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { Parameter p = Find(id); return p == null ? 0f : p.type == AnimatorControllerParameterType.Int ? p.i : p.f; }

        public void SetInteger(string name, int value) { Get(StringToHash(name), AnimatorControllerParameterType.Int, name).i = value; }
        public void SetInteger(int id, int value) { Get(id, AnimatorControllerParameterType.Int, null).i = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { Parameter p = Find(id); return p == null ? 0 : p.type == AnimatorControllerParameterType.Float ? (int)p.f : p.i; }

        public void SetBool(string name, bool value) { Get(StringToHash(name), AnimatorControllerParameterType.Bool, name).b = value; }
        public void SetBool(int id, bool value) { Get(id, AnimatorControllerParameterType.Bool, null).b = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { Parameter p = Find(id); return p != null && p.b; }

        // A trigger stays set until a transition would consume it; here nothing transitions, so until ResetTrigger.
        public void SetTrigger(string name) { Get(StringToHash(name), AnimatorControllerParameterType.Trigger, name).b = true; }
        public void SetTrigger(int id) { Get(id, AnimatorControllerParameterType.Trigger, null).b = true; }
        public void ResetTrigger(string name) { Get(StringToHash(name), AnimatorControllerParameterType.Trigger, name).b = false; }
        public void ResetTrigger(int id) { Get(id, AnimatorControllerParameterType.Trigger, null).b = false; }

        public bool IsParameterControlledByCurve(string name) { return false; }
        public bool IsParameterControlledByCurve(int id) { return false; }

        // ---- Layers and states ----

        private Layer L(int layerIndex)
        {
            while (m_Layers.Count <= layerIndex) m_Layers.Add(new Layer { name = "Layer " + m_Layers.Count, weight = 0f, state = NewState("Layer " + m_Layers.Count, "") });
            return m_Layers[Math.Max(0, layerIndex)];
        }

        private static AnimatorStateInfo NewState(string layerName, string stateName)
        {
            var s = new AnimatorStateInfo();
            s.m_FullPath = StringToHash(layerName + "." + stateName);
            s.m_Name = StringToHash(stateName);
            s.m_Length = 1f;
            s.m_Speed = 1f;
            return s;
        }

        /// <summary>For the host and the tests: names and counts the layers, as the controller asset would.</summary>
        public void DeclareLayers(params string[] names)
        {
            m_Layers.Clear();
            foreach (string n in names) m_Layers.Add(new Layer { name = n, weight = m_Layers.Count == 0 ? 1f : 0f, state = NewState(n, "") });
        }

        public int layerCount { get { return m_Layers.Count; } }
        public string GetLayerName(int layerIndex) { return L(layerIndex).name; }
        public int GetLayerIndex(string layerName) { return m_Layers.FindIndex(l => l.name == layerName); }
        public float GetLayerWeight(int layerIndex) { return layerIndex == 0 ? 1f : L(layerIndex).weight; }
        public void SetLayerWeight(int layerIndex, float weight) { L(layerIndex).weight = weight; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return L(layerIndex).state; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default(AnimatorTransitionInfo); }
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) { return 0; }
        public bool HasState(int layerIndex, int stateID) { return true; }

        private void Enter(string stateName, int stateHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            Layer l = L(layer);
            AnimatorStateInfo s = stateName != null ? NewState(l.name, stateName) : new AnimatorStateInfo { m_FullPath = stateHash, m_Name = stateHash, m_Length = 1f, m_Speed = 1f };
            if (stateName == null && stateHash == l.state.m_FullPath) s = l.state;
            s.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            l.state = s;
        }

        public void Play(string stateName) { Enter(stateName, 0, 0, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Enter(stateName, 0, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Enter(stateName, 0, layer, normalizedTime); }
        public void Play(int stateNameHash) { Enter(null, stateNameHash, 0, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Enter(null, stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Enter(null, stateNameHash, layer, normalizedTime); }
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) { Enter(stateName, 0, layer, 0f); }
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) { Enter(null, stateNameHash, layer, 0f); }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { Enter(stateName, 0, 0, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Enter(stateName, 0, layer, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Enter(stateName, 0, layer, normalizedTimeOffset); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset, float normalizedTransitionTime) { Enter(stateName, 0, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) { Enter(null, stateHashName, 0, 0f); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer) { Enter(null, stateHashName, layer, 0f); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Enter(null, stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { Enter(stateName, 0, 0, 0f); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) { Enter(stateName, 0, layer, 0f); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset) { Enter(stateName, 0, layer, 0f); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration) { Enter(null, stateHashName, 0, 0f); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer) { Enter(null, stateHashName, layer, 0f); }

        public void Rebind()
        {
            foreach (Layer l in m_Layers) l.state = NewState(l.name, "");
        }

        public void Update(float deltaTime) { }
        public void WriteDefaultValues() { }
        public void StartPlayback() { }
        public void StopPlayback() { }
        public void StartRecording(int frameCount) { }
        public void StopRecording() { }
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime) { }
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime) { }
        public void InterruptMatchTarget() { }
        public void InterruptMatchTarget(bool completeMatch) { }
        public bool isMatchingTarget { get { return false; } }

        // ---- IK and bones ----

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_IKPos[goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { Vector3 v; return m_IKPos.TryGetValue(goal, out v) ? v : transform.position; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { m_IKRot[goal] = goalRotation; }
        public Quaternion GetIKRotation(AvatarIKGoal goal) { Quaternion q; return m_IKRot.TryGetValue(goal, out q) ? q : transform.rotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_IKPosWeight[goal] = value; }
        public float GetIKPositionWeight(AvatarIKGoal goal) { float w; return m_IKPosWeight.TryGetValue(goal, out w) ? w : 0f; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { m_IKRotWeight[goal] = value; }
        public float GetIKRotationWeight(AvatarIKGoal goal) { float w; return m_IKRotWeight.TryGetValue(goal, out w) ? w : 0f; }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtWeight(float weight, float bodyWeight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) { }
        public void SetBoneLocalRotation(HumanBodyBones humanBoneId, Quaternion rotation) { }

        /// <summary>The bone's transform: one the host set with SetBoneTransform, else a child of that name, else null.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            Transform t;
            if (m_Bones.TryGetValue(humanBoneId, out t)) return t;
            return null;
        }

        /// <summary>For the host and the tests: maps a human bone to a transform, as the avatar would.</summary>
        public void SetBoneTransform(HumanBodyBones humanBoneId, Transform bone) { m_Bones[humanBoneId] = bone; }
    }

    public enum AvatarTarget
    {
        Root = 0,
        Body = 1,
        LeftFoot = 2,
        RightFoot = 3,
        LeftHand = 4,
        RightHand = 5,
    }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
        {
            this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight;
        }
        public Vector3 positionXYZWeight { get; set; }
        public float rotationWeight { get; set; }
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2,
    }

    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1,
    }

    public class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get { return length > 0f ? speed / length : 0f; } set { speed = value * length; } }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
    }

    /// <summary>The legacy animation component: it keeps its clips and which is playing; nothing moves.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private AnimationState m_Playing;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public Bounds localBounds { get; set; }

        private AnimationState State(string name)
        {
            AnimationState s = m_States.Find(x => x.name == name);
            if (s == null && clip != null && clip.name == name) { s = new AnimationState(clip, name); m_States.Add(s); }
            return s;
        }

        public AnimationState this[string name] { get { return State(name); } }

        public int GetClipCount() { return m_States.Count; }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState(clip, newName));
        }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }
        public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { m_States.RemoveAll(s => s.clip == clip); }
        public AnimationClip GetClip(string name) { AnimationState s = State(name); return s != null ? s.clip : null; }

        public bool isPlaying { get { return IsActiveState(m_Playing); } }

        private float m_StartedAt;

        // A clip that loops plays until stopped; one that does not, for its length in game time.
        private bool IsActiveState(AnimationState s)
        {
            if (s == null || !s.enabled) return false;
            WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode != WrapMode.Default ? wrapMode : (s.clip != null ? s.clip.wrapMode : WrapMode.Default);
            if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
            if (Time.time - m_StartedAt < s.length / (s.speed > 0f ? s.speed : 1f)) return true;
            s.enabled = false;
            return false;
        }

        public bool IsPlaying(string name) { AnimationState s = State(name); return s != null && s == m_Playing && IsActiveState(s); }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = State(animation);
            if (s == null) return false;
            if (m_Playing != null && m_Playing != s) m_Playing.enabled = false;
            s.enabled = true; s.time = 0f; m_Playing = s; m_StartedAt = Time.time;
            return true;
        }

        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation); }
        public void Blend(string animation) { }
        public void Blend(string animation, float targetWeight) { }
        public void Blend(string animation, float targetWeight, float fadeLength) { }
        public AnimationState PlayQueued(string animation) { Play(animation); return State(animation); }
        public AnimationState PlayQueued(string animation, QueueMode queue) { Play(animation); return State(animation); }
        public AnimationState CrossFadeQueued(string animation) { Play(animation); return State(animation); }

        public void Stop() { foreach (AnimationState s in m_States) s.enabled = false; m_Playing = null; }
        public void Stop(string name)
        {
            AnimationState s = State(name);
            if (s == null) return;
            s.enabled = false;
            if (m_Playing == s) m_Playing = null;
        }
        public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = State(name); if (s != null) s.time = 0f; }
        public void Sample() { }

        public IEnumerator GetEnumerator()
        {
            if (clip != null) State(clip.name);
            return new List<AnimationState>(m_States).GetEnumerator();
        }
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1,
    }
}
