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
        public AnimatorControllerParameterType type { get; set; } = AnimatorControllerParameterType.Float;
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3,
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
        internal int m_FullPath, m_Name;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;

        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop; } }
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool empty { get { return length <= 0f; } }
        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); }
        }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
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

        public Animator()
        {
            m_Layers.Add(new Layer { name = "Base Layer", weight = 1f, state = NewState("Base Layer", "") });
        }

        /// <summary>A stable hash of a name: the CRC-32 of its UTF-8 bytes, as an int.</summary>
        public static int StringToHash(string name) { return name == null ? 0 : (int)Crc32.Of(name); }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool logWarnings { get; set; } = true;
        public Vector3 velocity { get { return Vector3.zero; } }
        public Vector3 angularVelocity { get { return Vector3.zero; } }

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

        public int layerCount { get { return m_Layers.Count; } }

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

        public void Rebind()
        {
            foreach (Layer l in m_Layers) l.state = NewState(l.name, "");
        }

        public void Update(float deltaTime) { }

        // ---- IK and bones ----

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_IKPos[goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { Vector3 v; return m_IKPos.TryGetValue(goal, out v) ? v : transform.position; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { m_IKRot[goal] = goalRotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_IKPosWeight[goal] = value; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { m_IKRotWeight[goal] = value; }
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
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
        public WrapMode wrapMode { get; set; }

        private AnimationState State(string name)
        {
            AnimationState s = m_States.Find(x => x.name == name);
            if (s == null && clip != null && clip.name == name) { s = new AnimationState(clip, name); m_States.Add(s); }
            return s;
        }

        public AnimationState this[string name] { get { return State(name); } }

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

        public void Blend(string animation) { }
        public void Blend(string animation, float targetWeight) { }
        public void Blend(string animation, float targetWeight, float fadeLength) { }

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
}
