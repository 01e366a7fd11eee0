/*
 * Records terrain alphamap cells that are repainted at run time so they can be reset later.
 * PaintTerrain stores each cell's first-seen layer weights once in m_Spots and queues the cell in
 * m_DelayedSpots, which LateUpdate writes as one alphamap block per terrain.
 * RestoreOriginalSplatMaps writes the stored weights back: on each new year it honours cells
 * flagged to keep their paint, and on destroy it ignores that flag. For loading, LoadInformation
 * only keeps the saved text, PostLoad parses it into spots, and the next Update paints them.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TerrainManager : MonoBehaviour, ISaveManager
{
    /// <summary>
    /// One alphamap cell: the index into m_Terrains, the cell's x and z, the layer painted at full
    /// weight, whether a yearly restore may reset the cell, and the weights the cell held before
    /// its first paint, stored as a 1×1×layers array.
    /// </summary>
    public class TerrainPaintSpot
    {
        public int m_iTerrainID;
        public int m_iX;
        public int m_iZ;
        public int m_iSplatID;
        public float[,,] m_fOriginalAlphas;
        public bool m_bRestoreOriginals = true;

        public TerrainPaintSpot(int iTerrainID, int iX, int iZ, int iSplatID, bool bRestoreOrgs, float[,,] fOrgAlphas)
        {
            m_iTerrainID = iTerrainID;
            m_iX = iX;
            m_iZ = iZ;
            m_iSplatID = iSplatID;
            m_bRestoreOriginals = bRestoreOrgs;
            m_fOriginalAlphas = fOrgAlphas;
        }

        /// <summary>
        /// Colon-separated terrain index, x, z, layer and restore flag, for example "2:10:5:3:1";
        /// the original weights are not saved, and PostLoad rereads them from the terrain.
        /// </summary>
        public string GetSaveData()
        {
            return m_iTerrainID + ":" + m_iX + ":" + m_iZ + ":" + m_iSplatID + ":"
                + (m_bRestoreOriginals ? "1" : "0");
        }
    }

    /// <summary>
    /// Every spot loaded by PostLoad is put on this terrain index; the index stored in the save
    /// text is not read back.
    /// </summary>
    [SerializeField] private int m_iFarmTerrainID = 2;

    private string m_sDelayedData = "";
    private List<TerrainPaintSpot> m_Spots = new List<TerrainPaintSpot>();
    private List<TerrainPaintSpot> m_PostLoadSpots = new List<TerrainPaintSpot>();
    /// <summary>
    /// Spots painted this frame. A cell painted twice in one frame is queued twice as the same
    /// object, so both writes carry its latest layer.
    /// </summary>
    private List<TerrainPaintSpot> m_DelayedSpots = new List<TerrainPaintSpot>();
    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);
    /// <summary>
    /// PostLoad sets Splatmaps. The next Update paints the loaded spots, then spends one frame in
    /// Vegetation, which does no work here, before returning to None.
    /// </summary>
    private enum LoadPhase : int { None, Splatmaps, Vegetation }
    LoadPhase m_iLoadPhase = LoadPhase.None;

    private Terrain[] m_Terrains;
    public Terrain[] Getm_Terrains => m_Terrains;

    public static TerrainManager Instance;

    private void Awake()
    {
        Instance = this;

        // The order of the child terrains fixes the index each spot stores and the fallback that
        // GetTerrainAt returns.
        m_Terrains = GetComponentsInChildren<Terrain>();
    }

    void Start()
    {
        TimeController.Instance.OnNewYear += OnNewYear;
    }

    void Update()
    {
        if(m_iLoadPhase == LoadPhase.Splatmaps)
        {
            ApplyLoadedSplatMaps();
            m_iLoadPhase = LoadPhase.Vegetation;
        }
        else if(m_iLoadPhase == LoadPhase.Vegetation)
        {
            m_iLoadPhase = LoadPhase.None;
        }
    }

    private void LateUpdate()
    {
        if(m_DelayedSpots.Count > 0)
        {
            ApplyDelayedSpots();
        }
    }

    private void OnDestroy()
    {
        // On destroy, every remembered cell is reset, including those flagged to keep their paint.
        RestoreOriginalSplatMaps(true);
    }

    //store what was painted before and info what to paint instead
    public void PaintTerrain(Terrain terrain, int iTerrainX, int iTerrainZ, int iSplatID, bool bWillRecoverToOriginal)
    {
        //Check if this tile has been already recorded:
        TerrainPaintSpot spot = GetSpot(terrain, iTerrainX, iTerrainZ);
        //If not recorded, attempt to get original tile textures
        if (spot == null)
        {
            // For a 1×1 block this returns [1,1,layers], so Length equals the layer count and the
            // loop copies every layer into [0,0,i].
            float[,,] fAlphas = terrain.terrainData.GetAlphamaps(iTerrainX, iTerrainZ, 1, 1);

            float[,,] fOriginalAlphas =
                new float[fAlphas.GetLength(0), fAlphas.GetLength(1), fAlphas.GetLength(2)];

            for (int i = 0; i < fAlphas.Length; i++)
            {
                fOriginalAlphas[0, 0, i] = fAlphas[0, 0, i];
            }

            // Originals are captured only on the first paint, so later repaints never overwrite
            // what the cell held before it was ever painted.
            spot = new TerrainPaintSpot(GetTerrainID(terrain), iTerrainX, iTerrainZ, iSplatID, bWillRecoverToOriginal, fOriginalAlphas);
            m_Spots.Add(spot);
            m_DelayedSpots.Add(spot);
        }
        else
        {
            // A repaint changes only the layer and the flag; the cell is queued again so
            // LateUpdate writes the new layer.
            spot.m_bRestoreOriginals = bWillRecoverToOriginal;
            spot.m_iSplatID = iSplatID;
            m_DelayedSpots.Add(spot);
        }
    }

    /// <summary>
    /// Linear search by terrain reference and cell. Returns null if the cell was never painted or
    /// was restored and then dropped.
    /// </summary>
    private TerrainPaintSpot GetSpot(Terrain t, int iX, int iZ)
    {
        foreach(TerrainPaintSpot spot in m_Spots)
        {
            if(m_Terrains[spot.m_iTerrainID] == t && spot.m_iX == iX && spot.m_iZ == iZ)
            {
                return spot;
            }
        }

        return null;
    }

    void OnNewYear()
    {
        RestoreOriginalSplatMaps(false);
    }

    /// <summary>
    /// With bIgnoreAllBlockers false, any cell with a keep-painted spot keeps its paint and that
    /// spot stays listed; with true, every cell is reset and the list is emptied. Each terrain
    /// costs one block read and one block write, however many spots it has.
    /// </summary>
    public void RestoreOriginalSplatMaps(bool bIgnoreAllBlockers)
    {
        Debug.Log("Restoring splat maps in " + m_Spots.Count + " spots.");

        float fTimeStart = Time.realtimeSinceStartup;

        List<Terrain> TerrainsList = new List<Terrain>();
        foreach (TerrainPaintSpot spot in m_Spots)
        {
            if (!TerrainsList.Contains(m_Terrains[spot.m_iTerrainID]))
            {
                TerrainsList.Add(m_Terrains[spot.m_iTerrainID]);
            }
        }

        foreach (Terrain terrain in TerrainsList)
        {
            List<TerrainPaintSpot> terrainSpots = new List<TerrainPaintSpot>();
            foreach (TerrainPaintSpot spot in m_Spots)
            {
                if (m_Terrains[spot.m_iTerrainID] == terrain)
                {
                    terrainSpots.Add(spot);
                }
            }

            // Bounding box of this terrain's spots. The start values assume coordinates within
            // ±100000, and the box is never empty because the terrain was taken from a spot.
            int iScanMinX = 100000;
            int iScanMaxX = -100000;
            int iScanMinZ = 100000;
            int iScanMaxZ = -100000;
            foreach(TerrainPaintSpot spot in terrainSpots)
            {
                if(spot.m_iX < iScanMinX) iScanMinX = spot.m_iX;
                if(spot.m_iX > iScanMaxX) iScanMaxX = spot.m_iX;

                if(spot.m_iZ < iScanMinZ) iScanMinZ = spot.m_iZ;
                if(spot.m_iZ > iScanMaxZ) iScanMaxZ = spot.m_iZ;
            }

            // Example: spots at (10,5) and (12,8) give iPaintX 2 and iPaintZ 3, so a block 3 wide
            // and 4 high is read starting at (10,5).
            int iPaintX = iScanMaxX - iScanMinX;
            int iPaintZ = iScanMaxZ - iScanMinZ;

            // The array is [height, width, layers], so it is indexed z first; in the example, spot
            // (12,8) lands at [3,2]. Cells inside the box that are not spots are written back
            // unchanged.
            float[,,] fAlphas =
                terrain.terrainData.GetAlphamaps(iScanMinX, iScanMinZ, iPaintX + 1, iPaintZ + 1);

            foreach (TerrainPaintSpot spot in terrainSpots)
            {
                // A keep-painted spot blocks its own cell, because HasRecoveryBlockAt finds it
                // there.
                if (bIgnoreAllBlockers || !HasRecoveryBlockAt(spot.m_iX, spot.m_iZ))
                {
                    for (int i = 0; i < spot.m_fOriginalAlphas.Length; i++)
                    {
                        fAlphas[spot.m_iZ - iScanMinZ,
                            spot.m_iX - iScanMinX, i] =
                            spot.m_fOriginalAlphas[0, 0, i];
                    }
                }
            }

            terrain.terrainData.SetAlphamaps(iScanMinX, iScanMinZ, fAlphas);
        }

        // After a yearly restore only keep-painted spots remain, still holding their first-seen
        // originals so a later destroy can reset them. Restored spots are forgotten, and painting
        // such a cell again records fresh originals.
        List<TerrainPaintSpot> stayingSpots = new List<TerrainPaintSpot>();
        if(!bIgnoreAllBlockers)
        {
            foreach (TerrainPaintSpot spot in m_Spots)
            {
                if (!spot.m_bRestoreOriginals)
                {
                    stayingSpots.Add(spot);
                }
            }
        }

        m_Spots.Clear();
        if(stayingSpots.Count > 0)
        {
            m_Spots.AddRange(stayingSpots);
        }

        float fTime = (Time.realtimeSinceStartup - fTimeStart) * 1000f;

        Debug.Log("Restoring splat maps took " + fTime + "ms");
    }

    /// <summary>
    /// The match uses x and z only; the terrain is not compared.
    /// </summary>
    private bool HasRecoveryBlockAt(int x, int z)
    {
        foreach(TerrainPaintSpot spot in m_Spots)
        {
            if(!spot.m_bRestoreOriginals)
            {
                if (spot.m_iX == x && spot.m_iZ == z)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Gives each loaded spot weight 1 on its layer and 0 on the others, using the same per-terrain
    /// block pass, then empties m_PostLoadSpots so the paint is applied once.
    /// </summary>
    public void ApplyLoadedSplatMaps()
    {
        Debug.Log("Applying splat maps in " + m_PostLoadSpots.Count + " spots.");
        float fTimeStart = Time.realtimeSinceStartup;

        List<Terrain> TerrainsList = new List<Terrain>();
        foreach (TerrainPaintSpot spot in m_PostLoadSpots)
        {
            if (!TerrainsList.Contains(m_Terrains[spot.m_iTerrainID]))
            {
                TerrainsList.Add(m_Terrains[spot.m_iTerrainID]);
            }
        }

        foreach (Terrain terrain in TerrainsList)
        {
            List<TerrainPaintSpot> terrainSpots = new List<TerrainPaintSpot>();
            foreach (TerrainPaintSpot spot in m_PostLoadSpots)
            {
                if (m_Terrains[spot.m_iTerrainID] == terrain)
                {
                    terrainSpots.Add(spot);
                }
            }

            int iScanMinX = 100000;
            int iScanMaxX = -100000;
            int iScanMinZ = 100000;
            int iScanMaxZ = -100000;
            foreach (TerrainPaintSpot spot in terrainSpots)
            {
                if (spot.m_iX < iScanMinX) iScanMinX = spot.m_iX;
                if (spot.m_iX > iScanMaxX) iScanMaxX = spot.m_iX;

                if (spot.m_iZ < iScanMinZ) iScanMinZ = spot.m_iZ;
                if (spot.m_iZ > iScanMaxZ) iScanMaxZ = spot.m_iZ;
            }

            int iPaintX = iScanMaxX - iScanMinX;
            int iPaintZ = iScanMaxZ - iScanMinZ;

            float[,,] fAlphas =
                terrain.terrainData.GetAlphamaps(iScanMinX, iScanMinZ, iPaintX + 1, iPaintZ + 1);

            foreach (TerrainPaintSpot spot in terrainSpots)
            {
                // With 4 layers and splat 2, the cell becomes 0,0,1,0.
                for (int i = 0; i < fAlphas.GetLength(2); i++)
                {
                    fAlphas[spot.m_iZ - iScanMinZ,
                        spot.m_iX - iScanMinX, i] =
                        i == spot.m_iSplatID ? 1f : 0f;
                }
            }

            terrain.terrainData.SetAlphamaps(iScanMinX, iScanMinZ, fAlphas);
        }

        m_PostLoadSpots.Clear();
        float fTime = (Time.realtimeSinceStartup - fTimeStart) * 1000f;

        Debug.Log("Applying splat maps took " + fTime + "ms");
    }

    /// <summary>
    /// Reused by ApplyDelayedSpots on every call instead of allocating new lists.
    /// </summary>
    List<Terrain> m_TempTerrains = new List<Terrain>();
    List<TerrainPaintSpot> m_TempSpots = new List<TerrainPaintSpot>();

    /// <summary>
    /// Paints the cells PaintTerrain queued this frame, with the same block pass; clearing the
    /// queue makes each paint land once.
    /// </summary>
    void ApplyDelayedSpots()
    {
        m_TempTerrains.Clear();
        foreach (TerrainPaintSpot spot in m_DelayedSpots)
        {
            if (!m_TempTerrains.Contains(m_Terrains[spot.m_iTerrainID]))
            {
                m_TempTerrains.Add(m_Terrains[spot.m_iTerrainID]);
            }
        }

        foreach (Terrain terrain in m_TempTerrains)
        {
            m_TempSpots.Clear();
            foreach (TerrainPaintSpot spot in m_DelayedSpots)
            {
                if (m_Terrains[spot.m_iTerrainID] == terrain)
                {
                    m_TempSpots.Add(spot);
                }
            }

            int iScanMinX = 100000;
            int iScanMaxX = -100000;
            int iScanMinZ = 100000;
            int iScanMaxZ = -100000;
            foreach (TerrainPaintSpot spot in m_TempSpots)
            {
                if (spot.m_iX < iScanMinX) iScanMinX = spot.m_iX;
                if (spot.m_iX > iScanMaxX) iScanMaxX = spot.m_iX;

                if (spot.m_iZ < iScanMinZ) iScanMinZ = spot.m_iZ;
                if (spot.m_iZ > iScanMaxZ) iScanMaxZ = spot.m_iZ;
            }

            int iPaintX = iScanMaxX - iScanMinX;
            int iPaintZ = iScanMaxZ - iScanMinZ;

            float[,,] fAlphas =
                terrain.terrainData.GetAlphamaps(iScanMinX, iScanMinZ, iPaintX + 1, iPaintZ + 1);

            foreach (TerrainPaintSpot spot in m_TempSpots)
            {
                for (int i = 0; i < fAlphas.GetLength(2); i++)
                {
                    fAlphas[spot.m_iZ - iScanMinZ,
                        spot.m_iX - iScanMinX, i] =
                        i == spot.m_iSplatID ? 1f : 0f;
                }
            }

            terrain.terrainData.SetAlphamaps(iScanMinX, iScanMinZ, fAlphas);
        }

        m_DelayedSpots.Clear();
    }

    private int GetTerrainID(Terrain terrain)
    {
        for (int i = 0; i < m_Terrains.Length; i++)
        {
            if (m_Terrains[i] == terrain)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Point-in-footprint test on XZ: min edges are inclusive and max edges exclusive, height is
    /// ignored, and a point outside every terrain returns the first terrain.
    /// </summary>
    public Terrain GetTerrainAt(Vector3 vAt)
    {
        foreach(Terrain terrain in m_Terrains)
        {
            Vector3 vPos = terrain.GetPosition();
            Vector3 vSize = terrain.terrainData.size;
            if (vAt.x >= vPos.x && vAt.x < (vPos.x + vSize.x) &&
                vAt.z >= vPos.z && vAt.z < (vPos.z + vSize.z))
            {
                return terrain;
            }
        }

        return m_Terrains[0];
    }

    /// <summary>
    /// Two spots give "Splats&gt;S&gt;2:10:5:3:1&lt;S&gt;2:12:8:3:0&lt;Splats"; no spots give
    /// "Splats&gt;&lt;Splats".
    /// </summary>
    public string SaveInformation()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("Splats>");
        for(int i = 0; i < m_Spots.Count; i++)
        {
            sb.Append("S>");
            sb.Append(m_Spots[i].GetSaveData());
            if(i < m_Spots.Count - 1)
            {
                sb.Append("<");
            }
        }
        sb.Append("<Splats");

        return sb.ToString();
    }

    /// <summary>
    /// Only keeps the text between the markers; nothing is parsed or painted until PostLoad. An
    /// empty section leaves the earlier text in place.
    /// </summary>
    public void LoadInformation(string info)
    {
        Debug.Log("TerrainManager.LoadInformation");
        if (info != "" && info.Contains("Splats>"))
        {
            int indexOfStartSpots = info.IndexOf("Splats>");
            int indexOfEndSpots = info.IndexOf("<Splats");
            string subString = info.Substring(indexOfStartSpots, indexOfEndSpots - indexOfStartSpots).Replace("Splats>", "");

            if (subString.Length > 0)
            {
                m_sDelayedData = subString;
            }
        }
    }

    public void PostLoad()
    {
        if (!m_sDelayedData.Contains("S>")) return;

        m_iLoadPhase = LoadPhase.Splatmaps;

        // Each piece is one "S>terrain:x:z:layer:flag" record.
        string[] spots = m_sDelayedData.Split(new char[] { '<' });

        Debug.Log("   Painting " + spots.Length + " spots.");

        // Declared outside the loop, so a record without a fifth field inherits the previous
        // record's flag, or true for the first record.
        bool bRestoreOrgs = true;

        for (int i = 0; i < spots.Length; i++)
        {
            string[] components = spots[i].Replace("S>", "").Split(new char[] { ':' });

            int iTerrainID = m_iFarmTerrainID;
            int iX = int.Parse(components[1]);
            int iZ = int.Parse(components[2]);
            int iSplatID = int.Parse(components[3]);

            if (components.Length > 4)
            {
                bRestoreOrgs = components[4] == "1";
            }

            // These weights are read before the next Update paints the loaded layer. The same
            // array is shared by both spot objects below.
            float[,,] fPreloadPaint = m_Terrains[iTerrainID].terrainData.GetAlphamaps(iX, iZ, 1, 1);

            // Two separate objects: ApplyLoadedSplatMaps consumes one, and the other stays in
            // m_Spots for restores and saves.
            m_PostLoadSpots.Add(new TerrainPaintSpot(iTerrainID, iX, iZ, iSplatID, bRestoreOrgs, fPreloadPaint));
            m_Spots.Add(new TerrainPaintSpot(iTerrainID, iX, iZ, iSplatID, bRestoreOrgs, fPreloadPaint));
        }
    }
}
