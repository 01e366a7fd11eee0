// Stand-in for the Unity engine: Terrain and TerrainData, holding their heightmap, alphamaps and layers (sampled for real).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
    }

    public sealed class TerrainData : Object
    {
        private int m_HeightRes = 33;
        /// <summary>
        /// Nothing in this class writes m_Heights after it is created as all zeros, so GetHeight,
        /// GetInterpolatedHeight and SampleHeight come out as 0 for any finite size; in Unity they
        /// read the terrain's real heightmap.
        /// </summary>
        private float[,] m_Heights = new float[33, 33];
        private int m_AlphaRes = 16;
        private float[,,] m_Alpha = new float[16, 16, 1];
        private TerrainLayer[] m_Layers = new TerrainLayer[0];
        private Vector3 m_Size = new Vector3(1000f, 600f, 1000f);

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public int alphamapWidth { get { return m_AlphaRes; } }
        public int alphamapHeight { get { return m_AlphaRes; } }
        public int alphamapLayers { get { return Math.Max(1, m_Layers.Length); } }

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

        // ---- Heights (normalised 0..1, [y, x] as in the engine) ----

        public float GetHeight(int x, int y)
        {
            x = Math.Max(0, Math.Min(x, m_HeightRes - 1)); y = Math.Max(0, Math.Min(y, m_HeightRes - 1));
            return m_Heights[y, x] * m_Size.y;
        }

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

        public TerrainData terrainData { get; set; }
        public Vector3 GetPosition() { return transform.position; }

        /// <summary>The terrain's height under a world position, from its held heightmap (0 without data).</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - transform.position;
            Vector3 s = terrainData.size;
            return terrainData.GetInterpolatedHeight(s.x != 0f ? local.x / s.x : 0f, s.z != 0f ? local.z / s.z : 0f);
        }
    }
}
