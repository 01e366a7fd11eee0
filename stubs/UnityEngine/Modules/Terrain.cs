// Stand-in for the Unity engine: Terrain and TerrainData, holding their heightmap, alphamaps and layers (sampled for real).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
        public Texture2D normalMapTexture { get; set; }
        public Texture2D maskMapTexture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
        public Vector2 tileOffset { get; set; }
        public Color specular { get; set; }
        public float metallic { get; set; }
        public float smoothness { get; set; }
        public float normalScale { get; set; } = 1f;
    }

    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
        public float bendFactor { get; set; }
    }

    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public float rotation;
        public Color32 color;
        public Color32 lightmapColor;
        public int prototypeIndex;
    }

    public sealed class DetailPrototype
    {
        public GameObject prototype { get; set; }
        public Texture2D prototypeTexture { get; set; }
        public float minWidth { get; set; } = 1f;
        public float maxWidth { get; set; } = 2f;
        public float minHeight { get; set; } = 1f;
        public float maxHeight { get; set; } = 2f;
    }

    public sealed class TerrainData : Object
    {
        private int m_HeightRes = 33;
        private float[,] m_Heights = new float[33, 33];
        private int m_AlphaRes = 16;
        private float[,,] m_Alpha = new float[16, 16, 1];
        private TerrainLayer[] m_Layers = new TerrainLayer[0];
        private Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
        private readonly HeldMap<int, int[,]> m_Details = new HeldMap<int, int[,]>();

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        public Bounds bounds { get { return new Bounds(m_Size * 0.5f, m_Size); } }
        public Vector3 heightmapScale { get { return new Vector3(m_Size.x / (m_HeightRes - 1), m_Size.y, m_Size.z / (m_HeightRes - 1)); } }

        public int heightmapResolution
        {
            get { return m_HeightRes; }
            set { m_HeightRes = Math.Max(33, value); m_Heights = new float[m_HeightRes, m_HeightRes]; }
        }
        public int heightmapWidth { get { return m_HeightRes; } }
        public int heightmapHeight { get { return m_HeightRes; } }

        public int alphamapResolution
        {
            get { return m_AlphaRes; }
            set { m_AlphaRes = Math.Max(16, value); m_Alpha = new float[m_AlphaRes, m_AlphaRes, alphamapLayers]; }
        }
        public int alphamapWidth { get { return m_AlphaRes; } }
        public int alphamapHeight { get { return m_AlphaRes; } }
        public int alphamapLayers { get { return Math.Max(1, m_Layers.Length); } }
        public int baseMapResolution { get; set; } = 1024;
        public int detailWidth { get; private set; } = 1024;
        public int detailHeight { get; private set; } = 1024;
        public int detailResolutionPerPatch { get; private set; } = 8;
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            detailWidth = detailHeight = detailResolution; detailResolutionPerPatch = resolutionPerPatch; m_Details.Clear();
        }

        public TerrainLayer[] terrainLayers
        {
            get { return (TerrainLayer[])m_Layers.Clone(); }
            set
            {
                m_Layers = value != null ? (TerrainLayer[])value.Clone() : new TerrainLayer[0];
                var a = new float[m_AlphaRes, m_AlphaRes, alphamapLayers];
                int keep = Math.Min(m_Alpha.GetLength(2), alphamapLayers);
                for (int y = 0; y < m_AlphaRes; y++) for (int x = 0; x < m_AlphaRes; x++) for (int l = 0; l < keep; l++) a[y, x, l] = m_Alpha[y, x, l];
                m_Alpha = a;
            }
        }

        public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
        public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
        public int treeInstanceCount { get { return treeInstances.Length; } }
        public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];
        public float wavingGrassStrength { get; set; } = 0.5f;
        public float wavingGrassAmount { get; set; } = 0.5f;
        public float wavingGrassSpeed { get; set; } = 0.5f;
        public Color wavingGrassTint { get; set; } = new Color(0.7f, 0.6f, 0.5f, 1f);

        // ---- Heights (normalised 0..1, [y, x] as in the engine) ----

        public float GetHeight(int x, int y)
        {
            x = Math.Max(0, Math.Min(x, m_HeightRes - 1)); y = Math.Max(0, Math.Min(y, m_HeightRes - 1));
            return m_Heights[y, x] * m_Size.y;
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var r = new float[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = m_Heights[yBase + y, xBase + x];
            return r;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
                for (int x = 0; x < heights.GetLength(1); x++)
                    m_Heights[yBase + y, xBase + x] = Math.Max(0f, Math.Min(1f, heights[y, x]));
        }

        public void SetHeightsDelayLOD(int xBase, int yBase, float[,] heights) { SetHeights(xBase, yBase, heights); }
        public void SyncHeightmap() { }

        /// <summary>The height at normalised coordinates (0..1), bilinear between the heightmap samples.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Math.Max(0f, Math.Min(1f, x)) * (m_HeightRes - 1), fy = Math.Max(0f, Math.Min(1f, y)) * (m_HeightRes - 1);
            int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, m_HeightRes - 1), y1 = Math.Min(y0 + 1, m_HeightRes - 1);
            float tx = fx - x0, ty = fy - y0;
            float a = m_Heights[y0, x0] + (m_Heights[y0, x1] - m_Heights[y0, x0]) * tx;
            float b = m_Heights[y1, x0] + (m_Heights[y1, x1] - m_Heights[y1, x0]) * tx;
            return (a + (b - a) * ty) * m_Size.y;
        }

        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            float d = 1f / (m_HeightRes - 1);
            float hl = GetInterpolatedHeight(x - d, y), hr = GetInterpolatedHeight(x + d, y);
            float hd = GetInterpolatedHeight(x, y - d), hu = GetInterpolatedHeight(x, y + d);
            var n = new Vector3((hl - hr) / (2f * d * m_Size.x), 1f, (hd - hu) / (2f * d * m_Size.z));
            return n.normalized;
        }

        public float GetSteepness(float x, float y)
        {
            Vector3 n = GetInterpolatedNormal(x, y);
            return (float)(Math.Acos(Math.Max(-1f, Math.Min(1f, n.y))) * 180.0 / Math.PI);
        }

        // ---- Alphamaps ([y, x, layer]) ----

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = m_Alpha.GetLength(2);
            var r = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++)
                        r[j, i, l] = m_Alpha[y + j, x + i, l];
            return r;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int layers = Math.Min(map.GetLength(2), m_Alpha.GetLength(2));
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < layers; l++)
                        m_Alpha[y + j, x + i, l] = map[j, i, l];
        }

        public Texture2D GetAlphamapTexture(int index) { return new Texture2D(m_AlphaRes, m_AlphaRes); }

        // ---- Details ----

        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            int[,] d = Detail(layer);
            var r = new int[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = d[yBase + y, xBase + x];
            return r;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            int[,] d = Detail(layer);
            for (int y = 0; y < details.GetLength(0); y++) for (int x = 0; x < details.GetLength(1); x++) d[yBase + y, xBase + x] = details[y, x];
        }

        private int[,] Detail(int layer)
        {
            int[,] d;
            if (!m_Details.TryGetValue(layer, out d)) { d = new int[detailHeight, detailWidth]; m_Details[layer] = d; }
            return d;
        }

        public void RefreshPrototypes() { }
    }

    public enum TerrainRenderFlags
    {
        Heightmap = 1,
        Trees = 2,
        Details = 4,
        All = 7,
    }

    public sealed class Terrain : Behaviour
    {
        private static readonly List<Terrain> s_All = new List<Terrain>();

        public Terrain() { lock (s_All) s_All.Add(this); }

        private static List<Terrain> Live()
        {
            lock (s_All)
            {
                s_All.RemoveAll(t => t == null);
                return new List<Terrain>(s_All);
            }
        }

        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain t in Live()) if (t.enabled && t.gameObject.activeInHierarchy) return t;
                return null;
            }
        }

        public static Terrain[] activeTerrains { get { return Live().FindAll(t => t.enabled && t.gameObject.activeInHierarchy).ToArray(); } }

        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeCrossFadeLength { get; set; } = 5f;
        public int treeMaximumFullLODCount { get; set; } = 50;
        public float detailObjectDistance { get; set; } = 80f;
        public float detailObjectDensity { get; set; } = 1f;
        public float heightmapPixelError { get; set; } = 5f;
        public int heightmapMaximumLOD { get; set; }
        public float basemapDistance { get; set; } = 1000f;
        public bool drawHeightmap { get; set; } = true;
        public bool drawTreesAndFoliage { get; set; } = true;
        public bool drawInstanced { get; set; }
        public bool allowAutoConnect { get; set; } = true;
        public bool collectDetailPatches { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public TerrainRenderFlags editorRenderFlags { get; set; } = TerrainRenderFlags.All;
        public Vector3 GetPosition() { return transform.position; }

        /// <summary>The terrain's height under a world position, from its held heightmap (0 without data).</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - transform.position;
            Vector3 s = terrainData.size;
            return terrainData.GetInterpolatedHeight(s.x != 0f ? local.x / s.x : 0f, s.z != 0f ? local.z / s.z : 0f);
        }

        public void Flush() { }
        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }
        public void AddTreeInstance(TreeInstance instance)
        {
            if (terrainData == null) return;
            var list = new List<TreeInstance>(terrainData.treeInstances) { instance };
            terrainData.treeInstances = list.ToArray();
        }
    }
}
