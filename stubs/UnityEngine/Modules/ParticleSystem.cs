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

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2,
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2,
    }

    public enum ParticleSystemStopAction
    {
        None = 0,
        Disable = 1,
        Destroy = 2,
        Callback = 3,
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1,
        HorizontalBillboard = 2,
        VerticalBillboard = 3,
        Mesh = 4,
        None = 5,
    }

    public enum ParticleSystemRenderSpace
    {
        View = 0,
        World = 1,
        Local = 2,
        Facing = 3,
        Velocity = 4,
    }

    public enum ParticleSystemSortMode
    {
        None = 0,
        Distance = 1,
        OldestInFront = 2,
        YoungestInFront = 3,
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
            public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
            public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }
            public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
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
            public Gradient gradientMax { get { return m_GradientMax; } set { m_GradientMax = value; } }
            public Gradient gradientMin { get { return m_GradientMin; } set { m_GradientMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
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

        public struct Burst
        {
            public Burst(float time, short count) : this(time, new MinMaxCurve(count)) { }
            public Burst(float time, short minCount, short maxCount) : this(time, new MinMaxCurve(minCount, maxCount)) { }
            public Burst(float time, MinMaxCurve count) : this()
            {
                this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; probability = 1f;
            }
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public short minCount { get { return (short)count.constantMin; } set { var c = count; c.constantMin = value; count = c; } }
            public short maxCount { get { return (short)count.constantMax; } set { var c = count; c.constantMax = value; count = c; } }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
        }

        public struct MainModule
        {
            internal Store s;
            internal MainModule(Store store) { s = store; }
            private T G<T>(string k, T d) { return s != null ? s.Get("main." + k, d) : d; }
            private void S<T>(string k, T v) { if (s != null) s.Set("main." + k, v); }

            public float duration { get { return G("duration", 5f); } set { S("duration", value); } }
            public bool loop { get { return G("loop", true); } set { S("loop", value); } }
            public bool prewarm { get { return G("prewarm", false); } set { S("prewarm", value); } }
            public MinMaxCurve startDelay { get { return G("startDelay", new MinMaxCurve(0f)); } set { S("startDelay", value); } }
            public float startDelayMultiplier { get { return startDelay.constant; } set { var c = startDelay; c.constant = value; startDelay = c; } }
            public MinMaxCurve startLifetime { get { return G("startLifetime", new MinMaxCurve(5f)); } set { S("startLifetime", value); } }
            public float startLifetimeMultiplier { get { return startLifetime.constant; } set { var c = startLifetime; c.constant = value; startLifetime = c; } }
            public MinMaxCurve startSpeed { get { return G("startSpeed", new MinMaxCurve(5f)); } set { S("startSpeed", value); } }
            public float startSpeedMultiplier { get { return startSpeed.constant; } set { var c = startSpeed; c.constant = value; startSpeed = c; } }
            public MinMaxCurve startSize { get { return G("startSize", new MinMaxCurve(1f)); } set { S("startSize", value); } }
            public float startSizeMultiplier { get { return startSize.constant; } set { var c = startSize; c.constant = value; startSize = c; } }
            public MinMaxCurve startRotation { get { return G("startRotation", new MinMaxCurve(0f)); } set { S("startRotation", value); } }
            public float startRotationMultiplier { get { return startRotation.constant; } set { var c = startRotation; c.constant = value; startRotation = c; } }
            public MinMaxGradient startColor { get { return G("startColor", new MinMaxGradient(new Color(1f, 1f, 1f, 1f))); } set { S("startColor", value); } }
            public MinMaxCurve gravityModifier { get { return G("gravityModifier", new MinMaxCurve(0f)); } set { S("gravityModifier", value); } }
            public float gravityModifierMultiplier { get { return gravityModifier.constant; } set { var c = gravityModifier; c.constant = value; gravityModifier = c; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return G("simulationSpace", ParticleSystemSimulationSpace.Local); } set { S("simulationSpace", value); } }
            public Transform customSimulationSpace { get { return G<Transform>("customSimulationSpace", null); } set { S("customSimulationSpace", value); } }
            public float simulationSpeed { get { return G("simulationSpeed", 1f); } set { S("simulationSpeed", value); } }
            public bool useUnscaledTime { get { return G("useUnscaledTime", false); } set { S("useUnscaledTime", value); } }
            public ParticleSystemScalingMode scalingMode { get { return G("scalingMode", ParticleSystemScalingMode.Local); } set { S("scalingMode", value); } }
            public bool playOnAwake { get { return G("playOnAwake", true); } set { S("playOnAwake", value); } }
            public int maxParticles { get { return G("maxParticles", 1000); } set { S("maxParticles", value); } }
            public ParticleSystemStopAction stopAction { get { return G("stopAction", ParticleSystemStopAction.None); } set { S("stopAction", value); } }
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
            public MinMaxCurve rateOverDistance { get { return G("rateOverDistance", new MinMaxCurve(0f)); } set { S("rateOverDistance", value); } }
            public float rateOverDistanceMultiplier { get { return rateOverDistance.constant; } set { var c = rateOverDistance; c.constant = value; rateOverDistance = c; } }
            public int burstCount { get { return G("bursts", new Burst[0]).Length; } set { var b = G("bursts", new Burst[0]); Array.Resize(ref b, value); S("bursts", b); } }
            public void SetBursts(Burst[] bursts) { S("bursts", (Burst[])bursts.Clone()); }
            public void SetBursts(Burst[] bursts, int size) { var b = new Burst[size]; Array.Copy(bursts, b, Math.Min(size, bursts.Length)); S("bursts", b); }
            public int GetBursts(Burst[] bursts) { var b = G("bursts", new Burst[0]); int n = Math.Min(b.Length, bursts.Length); Array.Copy(b, bursts, n); return n; }
            public Burst GetBurst(int index) { return G("bursts", new Burst[0])[index]; }
            public void SetBurst(int index, Burst burst) { var b = G("bursts", new Burst[0]); b[index] = burst; S("bursts", b); }
        }

        public MainModule main { get { return new MainModule(m_Store); } }
        public EmissionModule emission { get { return new EmissionModule(m_Store); } }

        // The old shortcut to the main module's value.
        [Obsolete("startSpeed property is deprecated. Use main.startSpeed or main.startSpeedMultiplier instead.")]
        public float startSpeed { get { return main.startSpeedMultiplier; } set { var m = main; m.startSpeedMultiplier = value; } }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isEmitting { get { return m_Emitting && !m_Paused; } }
        public bool isStopped { get { return !m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public int particleCount { get { return m_Count; } }
        public float time { get; set; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public bool proceduralSimulationSupported { get { return true; } }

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

        public void Simulate(float t) { Simulate(t, true, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true, true); }
        public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem p in Family(withChildren)) { p.time = restart ? t : p.time + t; p.m_Paused = true; }
        }

        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) if (p.m_Playing || p.m_Count > 0) return true;
            return false;
        }

        public void Emit(int count) { m_Count = Math.Min(main.maxParticles, m_Count + Math.Max(0, count)); }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public ParticleSystemSortMode sortMode { get; set; }
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public Vector3 pivot { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public bool enableGPUInstancing { get; set; } = true;
    }
}
