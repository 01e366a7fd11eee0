// Stand-in for the post-processing stack package: volumes, layer, profiles, effect settings and their parameters; they hold their values and render nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() : this(default(T), false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    [Serializable]
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter postExposure = new FloatParameter { value = 0f };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
                if (s is T)
                    return (T)s;
            return null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public float weight = 1f;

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
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        /// <summary>
        /// Only two modes of the package's enum are here. The package also has
        /// FastApproximateAntialiasing (1) and TemporalAntialiasing (3).
        /// </summary>
        public enum Antialiasing { None = 0, SubpixelMorphologicalAntialiasing = 2 }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }
}
