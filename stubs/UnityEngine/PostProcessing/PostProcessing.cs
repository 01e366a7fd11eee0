// Stand-in for the post-processing stack package: volumes, layer, profiles, effect settings and their parameters; they hold their values and render nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
        internal abstract void SetValue(ParameterOverride parameter);
        public virtual int GetHash() { return 0; }
        public T GetValue<T>() { return ((ParameterOverride<T>)this).value; }
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() : this(default(T), false) { }
        public ParameterOverride(T value) : this(value, false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public virtual void Interp(T from, T to, float t) { value = t > 0f ? to : from; }

        internal override void SetValue(ParameterOverride parameter) { value = ((ParameterOverride<T>)parameter).value; }

        public override int GetHash() { return value == null ? 0 : value.GetHashCode(); }

        public static implicit operator T(ParameterOverride<T> prop) { return prop.value; }
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { public override void Interp(float from, float to, float t) { value = from + (to - from) * t; } }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { public override void Interp(int from, int to, float t) { value = (int)(from + (to - from) * t); } }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { public override void Interp(Color from, Color to, float t) { value = Color.Lerp(from, to, t); } }
    [Serializable] public sealed class Vector2Parameter : ParameterOverride<Vector2> { public override void Interp(Vector2 from, Vector2 to, float t) { value = Vector2.Lerp(from, to, t); } }
    [Serializable] public sealed class Vector3Parameter : ParameterOverride<Vector3> { public override void Interp(Vector3 from, Vector3 to, float t) { value = Vector3.Lerp(from, to, t); } }
    [Serializable] public sealed class Vector4Parameter : ParameterOverride<Vector4> { public override void Interp(Vector4 from, Vector4 to, float t) { value = Vector4.Lerp(from, to, t); } }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    public enum KernelSize { Small, Medium, Large, VeryLarge }
    public enum GradingMode { LowDefinitionRange, HighDefinitionRange, External }
    public enum Tonemapper { None, Neutral, ACES, Custom }
    public enum VignetteMode { Classic, Masked }
    public enum AmbientOcclusionMode { ScalableAmbientObscurance, MultiScaleVolumetricObscurance }
    public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }
    public enum EyeAdaptation { Progressive, Fixed }
    public enum ScreenSpaceReflectionPreset { Lower, Low, Medium, High, Higher, Ultra, Overkill, Custom }

    [Serializable] public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }
    [Serializable] public sealed class GradingModeParameter : ParameterOverride<GradingMode> { }
    [Serializable] public sealed class TonemapperParameter : ParameterOverride<Tonemapper> { }
    [Serializable] public sealed class VignetteModeParameter : ParameterOverride<VignetteMode> { }
    [Serializable] public sealed class AmbientOcclusionModeParameter : ParameterOverride<AmbientOcclusionMode> { }
    [Serializable] public sealed class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality> { }
    [Serializable] public sealed class EyeAdaptationParameter : ParameterOverride<EyeAdaptation> { }
    [Serializable] public sealed class ScreenSpaceReflectionPresetParameter : ParameterOverride<ScreenSpaceReflectionPreset> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };

        public void SetAllOverridesTo(bool state, bool excludeEnabled = true)
        {
            foreach (ParameterOverride p in Parameters())
            {
                if (excludeEnabled && p == enabled)
                    continue;
                p.overrideState = state;
            }
        }

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) { return enabled.value; }

        internal IEnumerable<ParameterOverride> Parameters()
        {
            foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (typeof(ParameterOverride).IsAssignableFrom(f.FieldType))
                {
                    ParameterOverride p = (ParameterOverride)f.GetValue(this);
                    if (p != null)
                        yield return p;
                }
            }
        }
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }
    }

    [Serializable]
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
        public FloatParameter softKnee = new FloatParameter { value = 0.5f };
        public FloatParameter clamp = new FloatParameter { value = 65472f };
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public FloatParameter anamorphicRatio = new FloatParameter { value = 0f };
        public ColorParameter color = new ColorParameter { value = Color.white };
        public BoolParameter fastMode = new BoolParameter { value = false };
        public TextureParameter dirtTexture = new TextureParameter { value = null };
        public FloatParameter dirtIntensity = new FloatParameter { value = 0f };
    }

    [Serializable]
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionModeParameter mode = new AmbientOcclusionModeParameter { value = AmbientOcclusionMode.MultiScaleVolumetricObscurance };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public ColorParameter color = new ColorParameter { value = Color.black };
        public BoolParameter ambientOnly = new BoolParameter { value = true };
        public FloatParameter noiseFilterTolerance = new FloatParameter { value = 0f };
        public FloatParameter blurTolerance = new FloatParameter { value = -4.6f };
        public FloatParameter upsampleTolerance = new FloatParameter { value = -12f };
        public FloatParameter thicknessModifier = new FloatParameter { value = 1f };
        public FloatParameter directLightingStrength = new FloatParameter { value = 0f };
        public FloatParameter radius = new FloatParameter { value = 0.25f };
        public AmbientOcclusionQualityParameter quality = new AmbientOcclusionQualityParameter { value = AmbientOcclusionQuality.Medium };
    }

    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    [Serializable]
    public sealed class MotionBlur : PostProcessEffectSettings
    {
        public FloatParameter shutterAngle = new FloatParameter { value = 270f };
        public IntParameter sampleCount = new IntParameter { value = 10 };
    }

    [Serializable]
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public GradingModeParameter gradingMode = new GradingModeParameter { value = GradingMode.HighDefinitionRange };
        public TextureParameter externalLut = new TextureParameter { value = null };
        public TonemapperParameter tonemapper = new TonemapperParameter { value = Tonemapper.None };
        public FloatParameter toneCurveToeStrength = new FloatParameter { value = 0f };
        public FloatParameter toneCurveToeLength = new FloatParameter { value = 0.5f };
        public FloatParameter toneCurveShoulderStrength = new FloatParameter { value = 0f };
        public FloatParameter toneCurveShoulderLength = new FloatParameter { value = 0.5f };
        public FloatParameter toneCurveShoulderAngle = new FloatParameter { value = 0f };
        public FloatParameter toneCurveGamma = new FloatParameter { value = 1f };
        public TextureParameter ldrLut = new TextureParameter { value = null };
        public FloatParameter ldrLutContribution = new FloatParameter { value = 1f };
        public FloatParameter temperature = new FloatParameter { value = 0f };
        public FloatParameter tint = new FloatParameter { value = 0f };
        public ColorParameter colorFilter = new ColorParameter { value = Color.white };
        public FloatParameter hueShift = new FloatParameter { value = 0f };
        public FloatParameter saturation = new FloatParameter { value = 0f };
        public FloatParameter brightness = new FloatParameter { value = 0f };
        public FloatParameter postExposure = new FloatParameter { value = 0f };
        public FloatParameter contrast = new FloatParameter { value = 0f };
        public FloatParameter mixerRedOutRedIn = new FloatParameter { value = 100f };
        public FloatParameter mixerGreenOutGreenIn = new FloatParameter { value = 100f };
        public FloatParameter mixerBlueOutBlueIn = new FloatParameter { value = 100f };
        public Vector4Parameter lift = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) };
        public Vector4Parameter gamma = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) };
        public Vector4Parameter gain = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) };
    }

    [Serializable]
    public sealed class Vignette : PostProcessEffectSettings
    {
        public VignetteModeParameter mode = new VignetteModeParameter { value = VignetteMode.Classic };
        public ColorParameter color = new ColorParameter { value = new Color(0f, 0f, 0f, 1f) };
        public Vector2Parameter center = new Vector2Parameter { value = new Vector2(0.5f, 0.5f) };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter smoothness = new FloatParameter { value = 0.2f };
        public FloatParameter roundness = new FloatParameter { value = 1f };
        public BoolParameter rounded = new BoolParameter { value = false };
        public TextureParameter mask = new TextureParameter { value = null };
        public FloatParameter opacity = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed class AutoExposure : PostProcessEffectSettings
    {
        public Vector2Parameter filtering = new Vector2Parameter { value = new Vector2(50f, 95f) };
        public FloatParameter minLuminance = new FloatParameter { value = 0f };
        public FloatParameter maxLuminance = new FloatParameter { value = 0f };
        public FloatParameter keyValue = new FloatParameter { value = 1f };
        public EyeAdaptationParameter eyeAdaptation = new EyeAdaptationParameter { value = EyeAdaptation.Progressive };
        public FloatParameter speedUp = new FloatParameter { value = 2f };
        public FloatParameter speedDown = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public TextureParameter spectralLut = new TextureParameter { value = null };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public BoolParameter fastMode = new BoolParameter { value = false };
    }

    [Serializable]
    public sealed class Grain : PostProcessEffectSettings
    {
        public BoolParameter colored = new BoolParameter { value = true };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter size = new FloatParameter { value = 1f };
        public FloatParameter lumContrib = new FloatParameter { value = 0.8f };
    }

    [Serializable]
    public sealed class LensDistortion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter intensityX = new FloatParameter { value = 1f };
        public FloatParameter intensityY = new FloatParameter { value = 1f };
        public FloatParameter centerX = new FloatParameter { value = 0f };
        public FloatParameter centerY = new FloatParameter { value = 0f };
        public FloatParameter scale = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
        public ScreenSpaceReflectionPresetParameter preset = new ScreenSpaceReflectionPresetParameter { value = ScreenSpaceReflectionPreset.Medium };
        public FloatParameter maximumMarchDistance = new FloatParameter { value = 100f };
        public FloatParameter distanceFade = new FloatParameter { value = 0.5f };
        public FloatParameter vignette = new FloatParameter { value = 0.5f };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        [NonSerialized] public bool isDirty = true;

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            return (T)AddSettings(typeof(T));
        }

        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type))
                throw new InvalidOperationException("Effect already exists in the stack");
            var effect = (PostProcessEffectSettings)CreateInstance(type);
            effect.name = type.Name;
            settings.Add(effect);
            isDirty = true;
            return effect;
        }

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType()))
                throw new InvalidOperationException("Effect already exists in the stack");
            settings.Add(effect);
            isDirty = true;
            return effect;
        }

        public void RemoveSettings<T>() where T : PostProcessEffectSettings { RemoveSettings(typeof(T)); }

        public void RemoveSettings(Type type)
        {
            int index = settings.FindIndex(s => s != null && s.GetType() == type);
            if (index < 0)
                throw new InvalidOperationException("Effect doesn't exist in the profile");
            settings.RemoveAt(index);
            isDirty = true;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings { return HasSettings(typeof(T)); }
        public bool HasSettings(Type type) { return settings.Exists(s => s != null && s.GetType() == type); }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
                if (s is T)
                    return (T)s;
            return null;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal = false;
        public float blendDistance = 0f;
        public float weight = 1f;
        public float priority = 0f;

        private PostProcessProfile m_InternalProfile;

        // The first read makes an instance copy of the shared profile, as the package does.
        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        foreach (PostProcessEffectSettings item in sharedProfile.settings)
                        {
                            if (item == null)
                                continue;
                            m_InternalProfile.settings.Add(Object.Instantiate(item));
                        }
                    }
                }
                return m_InternalProfile;
            }
            set { m_InternalProfile = value; }
        }

        internal PostProcessProfile profileRef { get { return m_InternalProfile != null ? m_InternalProfile : sharedProfile; } }

        public bool HasInstantiatedProfile() { return m_InternalProfile != null; }
    }

    [Serializable] public sealed class FastApproximateAntialiasing { public bool fastMode = false; public bool keepAlpha = false; }
    [Serializable]
    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low = 0, Medium = 1, High = 2 }
        public Quality quality = Quality.High;
    }
    [Serializable]
    public sealed class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }
    [Serializable] public sealed class Fog { public bool enabled = true; public bool excludeSkybox = true; }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public bool stopNaNPropagation = true;
        public bool finalBlitToCameraTarget = false;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();
        public Fog fog = new Fog();
        public bool breakBeforeColorGrading = false;

        public bool haveBundlesBeenInited { get { return true; } }

        public void ResetHistory() { }
        public bool HasOpaqueOnlyEffects(PostProcessRenderContext context) { return false; }
    }

    public sealed class PostProcessManager
    {
        private static PostProcessManager s_Instance;
        public static PostProcessManager instance { get { return s_Instance ?? (s_Instance = new PostProcessManager()); } }

        public PostProcessVolume QuickVolume(int layer, float priority, params PostProcessEffectSettings[] settings)
        {
            var gameObject = new GameObject { name = "Quick Volume", layer = layer };
            var volume = gameObject.AddComponent<PostProcessVolume>();
            volume.priority = priority;
            volume.isGlobal = true;
            var profile = volume.profile;
            foreach (var s in settings)
                profile.AddSettings(s);
            return volume;
        }
    }
}
