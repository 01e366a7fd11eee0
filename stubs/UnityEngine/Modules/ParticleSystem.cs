// Stand-in for the Unity engine: ParticleSystem. Its modules hold their values and play state; no particle is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmitting = 1,
    }

    public sealed class ParticleSystem : Component
    {
        // What the module structs read and write: a module copy still changes its system, as in the engine.
        internal sealed class Store
        {
            private readonly HeldMap<string, object> m_Values = new HeldMap<string, object>();
            public T Get<T>(string key, T fallback) { object v; return m_Values.TryGetValue(key, out v) ? (T)v : fallback; }
            public void Set<T>(string key, T value) { m_Values[key] = value; }
        }

        private readonly Store m_Store = new Store();
        /// <summary>
        /// m_Playing starts false and only Play sets it, so a new system is not playing here,
        /// whereas Unity starts a system that has Play On Awake set.
        /// </summary>
        private bool m_Playing;

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private float m_ConstantMax;

            public MinMaxCurve(float constant) : this()
            {
                m_ConstantMax = constant;
            }

            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            /// <summary>
            /// This stub drops the color passed in, unlike Unity, where the gradient keeps it as
            /// its color, so a startColor read back carries no color.
            /// </summary>
            public MinMaxGradient(Color color) : this() { }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            internal Store s;
            internal MainModule(Store store) { s = store; }
            private T Get<T>(string k, T d) { return s != null ? s.Get("main." + k, d) : d; }
            private void Set<T>(string k, T v) { if (s != null) s.Set("main." + k, v); }

            public MinMaxCurve startSpeed { get { return Get("startSpeed", new MinMaxCurve(5f)); } set { Set("startSpeed", value); } }
            public float startSpeedMultiplier { get { return startSpeed.constant; } set { var c = startSpeed; c.constant = value; startSpeed = c; } }
            public MinMaxGradient startColor { get { return Get("startColor", new MinMaxGradient(new Color(1f, 1f, 1f, 1f))); } set { Set("startColor", value); } }
        }

        public struct EmissionModule
        {
            internal Store s;
            internal EmissionModule(Store store) { s = store; }
            private T Get<T>(string k, T d) { return s != null ? s.Get("emission." + k, d) : d; }
            private void Set<T>(string k, T v) { if (s != null) s.Set("emission." + k, v); }

            public bool enabled { get { return Get("enabled", true); } set { Set("enabled", value); } }
            public MinMaxCurve rateOverTime { get { return Get("rateOverTime", new MinMaxCurve(10f)); } set { Set("rateOverTime", value); } }
            public float rateOverTimeMultiplier { get { return rateOverTime.constant; } set { var c = rateOverTime; c.constant = value; rateOverTime = c; } }
        }

        public MainModule main { get { return new MainModule(m_Store); } }
        public EmissionModule emission { get { return new EmissionModule(m_Store); } }

        // The old shortcut to the main module's value.
        [Obsolete("startSpeed property is deprecated. Use main.startSpeed or main.startSpeedMultiplier instead.")]
        public float startSpeed { get { return main.startSpeedMultiplier; } set { var m = main; m.startSpeedMultiplier = value; } }

        public bool isPlaying { get { return m_Playing; } }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) p.m_Playing = true;
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        // Particles live no time here, so a system that stops emitting has stopped.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Family(withChildren)) p.m_Playing = false;
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// Clear does nothing here because no particles exist, while in Unity it removes all live
        /// particles.
        /// </summary>
        public void Clear(bool withChildren) { }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
