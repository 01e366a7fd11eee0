// Stand-in for the Unity engine: Shader, Material and MaterialPropertyBlock; properties held in dictionaries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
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

        /// <summary>
        /// This stub lets a shader's renderQueue be set, and it starts at 2000, unlike Unity, where
        /// it is read-only and comes from the shader itself.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public static void SetGlobalFloat(string name, float value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals.Set(PropertyToID(name), value); }
    }

    internal class PropertyStore
    {
        private readonly HeldMap<int, object> m_Values = new HeldMap<int, object>();

        public void Set(int id, object value) { m_Values[id] = value; }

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
        private int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; }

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

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }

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

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        /// <summary>
        /// SetPass always returns true and binds nothing in this stub, while in Unity it activates
        /// that pass for drawing and can return false.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        public void SetFloat(string name, float value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public float GetFloat(string name) { return m_Props.Get<float>(Shader.PropertyToID(name)); }
        public void SetInt(string name, int value) { m_Props.Set(Shader.PropertyToID(name), (float)value); }
        public void SetColor(string name, Color value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.Set(nameID, value); }
        public Color GetColor(string name) { return m_Props.Get<Color>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Props.Get<Color>(nameID); }
        public void SetMatrix(string name, Matrix4x4 value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(string name, Texture value) { m_Props.Set(Shader.PropertyToID(name), value); }
        public Texture GetTexture(string name) { return m_Props.Get<Texture>(Shader.PropertyToID(name)); }

        private HeldMap<int, Vector2> m_Offsets = new HeldMap<int, Vector2>();
        private HeldMap<int, Vector2> m_Scales = new HeldMap<int, Vector2>();
        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[Shader.PropertyToID(name)] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { Vector2 v; return m_Offsets.TryGetValue(nameID, out v) ? v : Vector2.zero; }
    }
}
