// Stand-in for the Unity engine: ParticleSystem. Its modules hold their values and play state; no particle is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3,
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4,
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemRenderSpace
    {
        View = 0,
        World = 1,
        Local = 2,
        Facing = 3,
        Velocity = 4,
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
        private bool m_Playing, m_Paused, m_Emitting;
        private int m_Count;

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_CurveMultiplier;
            [SerializeField] private AnimationCurve m_CurveMin;
            [SerializeField] private AnimationCurve m_CurveMax;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;

            public MinMaxCurve(float constant) : this()
            {
                m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMax = constant; m_ConstantMin = constant; m_CurveMultiplier = 1f;
            }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMax = curve;
            }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this()
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves; m_CurveMultiplier = multiplier; m_CurveMin = min; m_CurveMax = max;
            }
            public MinMaxCurve(float min, float max) : this()
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; m_CurveMultiplier = 1f;
            }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }

            public float Evaluate(float time) { return Evaluate(time, 1f); }
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants: return m_ConstantMin + (m_ConstantMax - m_ConstantMin) * lerpFactor;
                    case ParticleSystemCurveMode.Curve: return m_CurveMax != null ? m_CurveMax.Evaluate(time) * m_CurveMultiplier : 0f;
                    default:
                        float a = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f, b = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return (a + (b - a) * lerpFactor) * m_CurveMultiplier;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Gradient m_GradientMin;
            [SerializeField] private Gradient m_GradientMax;
            [SerializeField] private Color m_ColorMin;
            [SerializeField] private Color m_ColorMax;

            public MinMaxGradient(Color color) : this() { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = color; m_ColorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMax = gradient; }
            public MinMaxGradient(Color min, Color max) : this() { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { m_Mode = ParticleSystemGradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max; }

            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Gradient gradient { get { return m_GradientMax; } set { m_GradientMax = value; } }

            public Color Evaluate(float time) { return Evaluate(time, 1f); }
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color: return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients:
                        return Color.Lerp(m_GradientMin != null ? m_GradientMin.Evaluate(time) : m_ColorMin, m_GradientMax != null ? m_GradientMax.Evaluate(time) : m_ColorMax, lerpFactor);
                    default: return m_GradientMax != null ? m_GradientMax.Evaluate(time) : m_ColorMax;
                }
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public struct MainModule
        {
            internal Store s;
            internal MainModule(Store store) { s = store; }
            private T G<T>(string k, T d) { return s != null ? s.Get("main." + k, d) : d; }
            private void S<T>(string k, T v) { if (s != null) s.Set("main." + k, v); }

            public float duration { get { return G("duration", 5f); } set { S("duration", value); } }
            public bool loop { get { return G("loop", true); } set { S("loop", value); } }
            public MinMaxCurve startSpeed { get { return G("startSpeed", new MinMaxCurve(5f)); } set { S("startSpeed", value); } }
            public float startSpeedMultiplier { get { return startSpeed.constant; } set { var c = startSpeed; c.constant = value; startSpeed = c; } }
            public MinMaxGradient startColor { get { return G("startColor", new MinMaxGradient(new Color(1f, 1f, 1f, 1f))); } set { S("startColor", value); } }
        }

        public struct EmissionModule
        {
            internal Store s;
            internal EmissionModule(Store store) { s = store; }
            private T G<T>(string k, T d) { return s != null ? s.Get("emission." + k, d) : d; }
            private void S<T>(string k, T v) { if (s != null) s.Set("emission." + k, v); }

            public bool enabled { get { return G("enabled", true); } set { S("enabled", value); } }
            public MinMaxCurve rateOverTime { get { return G("rateOverTime", new MinMaxCurve(10f)); } set { S("rateOverTime", value); } }
            public float rateOverTimeMultiplier { get { return rateOverTime.constant; } set { var c = rateOverTime; c.constant = value; rateOverTime = c; } }
        }

        public MainModule main { get { return new MainModule(m_Store); } }
        public EmissionModule emission { get { return new EmissionModule(m_Store); } }

        // The old shortcut to the main module's value.
        [Obsolete("startSpeed property is deprecated. Use main.startSpeed or main.startSpeedMultiplier instead.")]
        public float startSpeed { get { return main.startSpeedMultiplier; } set { var m = main; m.startSpeedMultiplier = value; } }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public float time { get; set; }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) { p.m_Playing = true; p.m_Emitting = true; p.m_Paused = false; }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        // Particles live no time here, so a system that stops emitting has stopped.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Family(withChildren)) { p.m_Playing = false; p.m_Emitting = false; p.m_Paused = false; p.m_Count = 0; }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) if (p.m_Playing) p.m_Paused = true;
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) p.m_Count = 0;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderSpace alignment { get; set; }
        public Vector3 pivot { get; set; }
        public Mesh mesh { get; set; }
    }
}
