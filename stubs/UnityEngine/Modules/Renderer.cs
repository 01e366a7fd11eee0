// Stand-in for the Unity engine: renderers, meshes and mesh filters; they hold what is set and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Shared = new Material[0];
        private bool[] m_Instanced = new bool[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        protected virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        public Bounds bounds
        {
            get
            {
                Bounds lb = LocalBounds;
                Transform t = transform;
                Vector3 c = lb.center, e = lb.extents;
                var b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z));
                    b.Encapsulate(t.TransformPoint(corner));
                }
                return b;
            }
        }

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set
            {
                if (m_Shared.Length == 0) { m_Shared = new Material[1]; m_Instanced = new bool[1]; }
                m_Shared[0] = value; m_Instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Shared.Clone(); }
            set
            {
                m_Shared = value != null ? (Material[])value.Clone() : new Material[0];
                m_Instanced = new bool[m_Shared.Length];
            }
        }

        // As in the engine, reading material(s) gives this renderer its own copies of the shared ones.
        public Material material
        {
            get
            {
                if (m_Shared.Length == 0) return null;
                Instance(0);
                return m_Shared[0];
            }
            set { sharedMaterial = value; if (m_Instanced.Length > 0) m_Instanced[0] = true; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Shared.Length; i++) Instance(i);
                return (Material[])m_Shared.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
            }
        }

        private void Instance(int i)
        {
            if (m_Instanced[i] || m_Shared[i] == null) return;
            var copy = new Material(m_Shared[i]);
            copy.name = m_Shared[i].name + " (Instance)";
            m_Shared[i] = copy;
            m_Instanced[i] = true;
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly HeldMap<int, float> m_BlendWeights = new HeldMap<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        protected override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); } }

        /// <summary>
        /// Weights are only stored here and nothing reads them, so they change neither the mesh nor
        /// the bounds; in Unity they deform the skinned mesh as it is rendered.
        /// </summary>
        public void SetBlendShapeWeight(int index, float value) { m_BlendWeights[index] = value; }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Instanced)
                {
                    var copy = new Mesh();
                    copy.CopyFrom(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
    }

    public enum IndexFormat
    {
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
        private readonly List<string> m_BlendShapes = new List<string>();

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                // Any index values are accepted and the bounds are left as they were; Unity
                // rejects indices that point past the vertex array and recalculates the bounds
                // when triangles are assigned.
                m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
            }
        }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }
        /// <summary>
        /// The calculateBounds argument is ignored and the bounds are not touched; in Unity passing
        /// true recalculates the bounds after the triangles are set.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing, so the data stays readable even with markNoLongerReadable true; in Unity
        /// that frees the script-side copy, and later script access to the mesh data gives errors.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        internal void CopyFrom(Mesh other)
        {
            m_Vertices = (Vector3[])other.m_Vertices.Clone(); m_Normals = (Vector3[])other.m_Normals.Clone();
            m_Uv = (Vector2[])other.m_Uv.Clone(); m_Colors = (Color[])other.m_Colors.Clone();
            m_SubMeshes = new List<int[]>();
            foreach (int[] s in other.m_SubMeshes) m_SubMeshes.Add((int[])s.Clone());
            m_Bounds = other.m_Bounds;
            indexFormat = other.indexFormat;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { CombineMeshes(combine, mergeSubMeshes, useMatrices, false); }
        /// <summary>
        /// hasLightmapData is ignored here; in Unity true makes each instance's lightmap UVs be
        /// scaled and offset by that instance's lightmap scale-offset.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var cols = new List<Color>();
            var subs = new List<int[]>(); var merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int baseIndex = verts.Count;
                Matrix4x4 mat = ci.transform;
                foreach (Vector3 v in m.m_Vertices) verts.Add(useMatrices ? mat.MultiplyPoint3x4(v) : v);
                foreach (Vector3 v in m.m_Normals) norms.Add(useMatrices ? mat.MultiplyVector(v).normalized : v);
                uvs.AddRange(m.m_Uv);
                cols.AddRange(m.m_Colors);
                int[] tris = ci.subMeshIndex < m.m_SubMeshes.Count ? m.m_SubMeshes[ci.subMeshIndex] : new int[0];
                var shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; i++) shifted[i] = tris[i] + baseIndex;
                if (mergeSubMeshes) merged.AddRange(shifted); else subs.Add(shifted);
            }
            m_Vertices = verts.ToArray();
            m_Normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
            m_Uv = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
            m_Colors = cols.Count == verts.Count ? cols.ToArray() : new Color[0];
            m_SubMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
            RecalculateBounds();
        }

        /// <summary>
        /// No names are ever added to m_BlendShapes in this class, so every name gives -1; in Unity
        /// it returns the index of the mesh's blend shape with that name.
        /// </summary>
        public int GetBlendShapeIndex(string blendShapeName) { return m_BlendShapes.IndexOf(blendShapeName); }
    }
}
