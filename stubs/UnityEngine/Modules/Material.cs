// Stand-in for the Unity engine: Shader, Material and MaterialPropertyBlock; properties held in dictionaries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        internal static readonly PropertyStore s_Globals = new PropertyStore();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
                return id;
            }
        }

        // The engine finds the shaders included in the build; here every name is one.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s) || s == null) { s = new Shader(); s.name = name; s_Shaders[name] = s; }
            return s;
        }

        public bool isSupported { get { return true; } }
        public int renderQueue { get; set; } = 2000;
        public int maximumLOD { get; set; } = 600;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void SetGlobalFloat(string name, float value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals.Set(nameID, value); }
        public static void SetGlobalInt(string name, int value) { s_Globals.Set(PropertyToID(name), (float)value); }
        public static void SetGlobalInt(int nameID, int value) { s_Globals.Set(nameID, (float)value); }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals.Set(nameID, value); }
        public static void SetGlobalColor(string name, Color value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { s_Globals.Set(nameID, value); }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { s_Globals.Set(nameID, value); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals.Set(PropertyToID(name), value); }
        public static float GetGlobalFloat(string name) { return s_Globals.Get<float>(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return s_Globals.Get<float>(nameID); }
        public static int GetGlobalInt(string name) { return (int)s_Globals.Get<float>(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(string name) { return s_Globals.Get<Vector4>(PropertyToID(name)); }
        public static Color GetGlobalColor(string name) { return s_Globals.Get<Color>(PropertyToID(name)); }
        public static Texture GetGlobalTexture(string name) { return s_Globals.Get<Texture>(PropertyToID(name)); }
        public static void EnableKeyword(string keyword) { s_GlobalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_GlobalKeywords.Contains(keyword); }
        private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();
    }

    internal class PropertyStore
    {
        private readonly HeldMap<int, object> m_Values = new HeldMap<int, object>();

        public void Set(int id, object value) { m_Values[id] = value; }
        public bool Has(int id) { return m_Values.ContainsKey(id); }
        public void Clear() { m_Values.Clear(); }
        public bool IsEmpty { get { return m_Values.Count == 0; } }

        public T Get<T>(int id)
        {
            object v;
            if (m_Values.TryGetValue(id, out v))
            {
                if (v is T) return (T)v;
                if (typeof(T) == typeof(Vector4) && v is Color) { Color c = (Color)v; return (T)(object)new Vector4(c.r, c.g, c.b, c.a); }
                if (typeof(T) == typeof(Color) && v is Vector4) { Vector4 c = (Vector4)v; return (T)(object)new Color(c.x, c.y, c.z, c.w); }
            }
            return default(T);
        }

        public void CopyFrom(PropertyStore other) { m_Values.CopyFrom(other.m_Values); }
    }

    public class Material : Object
    {
        internal readonly PropertyStore m_Props = new PropertyStore();
        private readonly List<string> m_Keywords = new List<string>();
        private static readonly int s_Color = Shader.PropertyToID("_Color");
        private static readonly int s_MainTex = Shader.PropertyToID("_MainTex");
        private int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_Props.Set(s_Color, new Color(1f, 1f, 1f, 1f));
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000; }
            set { m_RenderQueue = value; }
        }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public int passCount { get { return 1; } }
        public string[] shaderKeywords
        {
            get { return new List<string>(m_Keywords).ToArray(); }
            set { m_Keywords.Clear(); if (value != null) foreach (string k in value) if (!m_Keywords.Contains(k)) m_Keywords.Add(k); }
        }

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(s_MainTex); } set { SetTextureOffset(s_MainTex, value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale(s_MainTex); } set { SetTextureScale(s_MainTex, value); } }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            m_RenderQueue = mat.m_RenderQueue;
            enableInstancing = mat.enableInstancing;
            m_Props.CopyFrom(mat.m_Props);
            m_Keywords.Clear();
            m_Keywords.AddRange(mat.m_Keywords);
            m_Offsets.CopyFrom(mat.m_Offsets);
            m_Scales.CopyFrom(mat.m_Scales);
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Props.Has(nameID) || nameID == s_Color || nameID == s_MainTex; }

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        public void SetShaderPassEnabled(string passName, bool enabled) { }
        public bool SetPass(int pass) { return true; }
        public void SetOverrideTag(string tag, string val) { m_Tags[tag] = val; }
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "")
        {
            string v; return m_Tags.TryGetValue(tag, out v) ? v : defaultValue;
        }
        private readonly HeldMap<string, string> m_Tags = new HeldMap<string, string>();

        public void SetFloat(string name, float value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props.Set(nameID, value); }
        public float GetFloat(string name) { return m_Props.Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Props.Get<float>(nameID); }
        public void SetInt(string name, int value) { m_Props.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { m_Props.Set(nameID, (float)value); }
        public int GetInt(string name) { return (int)m_Props.Get<float>(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return (int)m_Props.Get<float>(nameID); }
        public void SetInteger(string name, int value) { m_Props.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInteger(int nameID, int value) { m_Props.Set(nameID, (float)value); }
        public int GetInteger(string name) { return (int)m_Props.Get<float>(Shader.PropertyToID(name)); }
        public int GetInteger(int nameID) { return (int)m_Props.Get<float>(nameID); }
        public void SetColor(string name, Color value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.Set(nameID, value); }
        public Color GetColor(string name) { return m_Props.Get<Color>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Props.Get<Color>(nameID); }
        public void SetVector(string name, Vector4 value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props.Set(nameID, value); }
        public Vector4 GetVector(string name) { return m_Props.Get<Vector4>(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_Props.Get<Vector4>(nameID); }
        public void SetMatrix(string name, Matrix4x4 value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Props.Set(nameID, value); }
        public Matrix4x4 GetMatrix(string name) { return m_Props.Get<Matrix4x4>(Shader.PropertyToID(name)); }
        public void SetTexture(string name, Texture value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props.Set(nameID, value); }
        public Texture GetTexture(string name) { return m_Props.Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Props.Get<Texture>(nameID); }
        public void SetFloatArray(string name, float[] values) { m_Props.Set(Shader.PropertyToID(name), values); }
        public void SetVectorArray(string name, Vector4[] values) { m_Props.Set(Shader.PropertyToID(name), values); }
        public void SetColorArray(string name, Color[] values) { m_Props.Set(Shader.PropertyToID(name), values); }

        private HeldMap<int, Vector2> m_Offsets = new HeldMap<int, Vector2>();
        private HeldMap<int, Vector2> m_Scales = new HeldMap<int, Vector2>();
        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[Shader.PropertyToID(name)] = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { m_Offsets[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { Vector2 v; return m_Offsets.TryGetValue(nameID, out v) ? v : Vector2.zero; }
        public void SetTextureScale(string name, Vector2 value) { m_Scales[Shader.PropertyToID(name)] = value; }
        public void SetTextureScale(int nameID, Vector2 value) { m_Scales[nameID] = value; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { Vector2 v; return m_Scales.TryGetValue(nameID, out v) ? v : Vector2.one; }

        public void Lerp(Material start, Material end, float t) { CopyPropertiesFromMaterial(t < 0.5f ? start : end); }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        BakedEmissive = 2,
        EmissiveIsBlack = 4,
        AnyEmissive = 3,
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore m_Props = new PropertyStore();

        public bool isEmpty { get { return m_Props.IsEmpty; } }
        public void Clear() { m_Props.Clear(); }
        public void SetFloat(string name, float value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props.Set(nameID, value); }
        public float GetFloat(string name) { return m_Props.Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Props.Get<float>(nameID); }
        public void SetInt(string name, int value) { m_Props.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { m_Props.Set(nameID, (float)value); }
        public int GetInt(string name) { return (int)m_Props.Get<float>(Shader.PropertyToID(name)); }
        public void SetColor(string name, Color value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.Set(nameID, value); }
        public Color GetColor(string name) { return m_Props.Get<Color>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Props.Get<Color>(nameID); }
        public void SetVector(string name, Vector4 value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props.Set(nameID, value); }
        public Vector4 GetVector(string name) { return m_Props.Get<Vector4>(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_Props.Get<Vector4>(nameID); }
        public void SetTexture(string name, Texture value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props.Set(nameID, value); }
        public Texture GetTexture(string name) { return m_Props.Get<Texture>(Shader.PropertyToID(name)); }
        public void SetMatrix(string name, Matrix4x4 value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetFloatArray(string name, float[] values) { m_Props.Set(Shader.PropertyToID(name), values); }
        public void SetVectorArray(string name, Vector4[] values) { m_Props.Set(Shader.PropertyToID(name), values); }
    }
}
