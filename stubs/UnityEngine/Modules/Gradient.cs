// Stand-in for the Unity engine: Gradient with its colour and alpha keys, evaluated for real.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>
    /// Unity's Gradient exposes colorKeys, alphaKeys and SetKeys; this stub has none of them, so
    /// Evaluate gives opaque white unless the serialized key arrays are filled by other means.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(new Color(1f, 1f, 1f, 1f), 0f), new GradientColorKey(new Color(1f, 1f, 1f, 1f), 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode = GradientMode.Blend;

        public Color Evaluate(float time)
        {
            if (time < 0f) time = 0f; else if (time > 1f) time = 1f;
            float r = 1f, g = 1f, b = 1f, a = 1f;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                Color c = m_ColorKeys[n - 1].color;
                if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
                else
                {
                    for (int i = 1; i < n; i++)
                    {
                        if (time <= m_ColorKeys[i].time)
                        {
                            GradientColorKey k0 = m_ColorKeys[i - 1], k1 = m_ColorKeys[i];
                            if (mode == GradientMode.Fixed) { c = k1.color; break; }
                            float span = k1.time - k0.time;
                            float t = span > 0f ? (time - k0.time) / span : 1f;
                            c = new Color(k0.color.r + (k1.color.r - k0.color.r) * t, k0.color.g + (k1.color.g - k0.color.g) * t,
                                k0.color.b + (k1.color.b - k0.color.b) * t, 1f);
                            break;
                        }
                    }
                }
                r = c.r; g = c.g; b = c.b;
            }
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                a = m_AlphaKeys[n - 1].alpha;
                if (time <= m_AlphaKeys[0].time) a = m_AlphaKeys[0].alpha;
                else
                {
                    for (int i = 1; i < n; i++)
                    {
                        if (time <= m_AlphaKeys[i].time)
                        {
                            GradientAlphaKey k0 = m_AlphaKeys[i - 1], k1 = m_AlphaKeys[i];
                            if (mode == GradientMode.Fixed) { a = k1.alpha; break; }
                            float span = k1.time - k0.time;
                            float t = span > 0f ? (time - k0.time) / span : 1f;
                            a = k0.alpha + (k1.alpha - k0.alpha) * t;
                            break;
                        }
                    }
                }
            }
            return new Color(r, g, b, a);
        }
    }
}
