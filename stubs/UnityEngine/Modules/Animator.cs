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
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name;
        internal float m_NormalizedTime, m_Length, m_Speed;
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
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

        // ---- Parameters ----

        private Parameter Get(int id, AnimatorControllerParameterType type, string name)
        {
            Parameter p;
            // An id that is not yet known is added as a new parameter, so every Set call succeeds;
            // Unity instead ignores a parameter its controller does not declare and logs a
            // warning.
            if (!m_Params.TryGetValue(id, out p))
            {
                p = new Parameter { type = type, name = name };
                m_Params[id] = p;
            }
            return p;
        }

        private Parameter Find(int id) { Parameter p; return m_Params.TryGetValue(id, out p) ? p : null; }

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

        private Layer GetLayer(int layerIndex)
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

        private void Enter(string stateName, int stateHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            Layer l = GetLayer(layer);
            AnimatorStateInfo s = stateName != null ? NewState(l.name, stateName) : new AnimatorStateInfo { m_FullPath = stateHash, m_Name = stateHash, m_Length = 1f, m_Speed = 1f };
            if (stateName == null && stateHash == l.state.m_FullPath) s = l.state;
            s.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            l.state = s;
        }

        public void Play(string stateName) { Enter(stateName, 0, 0, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Enter(stateName, 0, layer, normalizedTime); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Enter(null, stateNameHash, layer, normalizedTime); }

        public void Rebind()
        {
            foreach (Layer l in m_Layers) l.state = NewState(l.name, "");
        }

        /// <summary>
        /// Unity's Animator.Update evaluates the controller over deltaTime; here it does nothing,
        /// so states, normalized times and triggers never advance on their own.
        /// </summary>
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
    }

    public class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float time { get; set; }
    }

    /// <summary>The legacy animation component: it keeps its clips and which is playing; nothing moves.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private AnimationState m_Playing;

        public AnimationClip clip { get; set; }

        private AnimationState State(string name)
        {
            AnimationState s = m_States.Find(x => x.name == name);
            if (s == null && clip != null && clip.name == name) { s = new AnimationState(clip, name); m_States.Add(s); }
            return s;
        }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = State(animation);
            if (s == null) return false;
            if (m_Playing != null && m_Playing != s) m_Playing.enabled = false;
            // The time goes back to 0 even when s is already the playing state, whereas Unity's
            // Animation.Play does not rewind an animation that is already playing.
            s.enabled = true; s.time = 0f; m_Playing = s;
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            if (clip != null) State(clip.name);
            return new List<AnimationState>(m_States).GetEnumerator();
        }
    }
}
