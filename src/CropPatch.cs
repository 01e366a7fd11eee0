/*
 * Builds and updates the crop meshes for one square patch of the farming grid. Init makes one
 * child object with its own dynamic mesh per crop data entry. RefreshCells gathers the manager's
 * cells around the patch center and sorts them by crop data. Rebuild turns every plant point of
 * those cells into two crossed quads, split into submeshes by material. Cells reported through
 * OnCropCellDirty are queued, and the next Rebuild only sinks their vertices instead of
 * regenerating, until ForceDirty empties the queue.
 */
using AwesomeTechnologies.VegetationSystem;
using System.Collections.Generic;
using UnityEngine;

public class CropPatch : MonoBehaviour
{
    /// <summary>
    /// Kept per crop data entry between rebuilds because RefreshDirtyCropCellsOnly edits these
    /// positions in place; the normal, UV, color and index arrays below are scratch buffers
    /// replaced for each entry in Rebuild.
    /// </summary>
    private Vector3[][] m_vVerts;
    private Vector3[] m_vNorms;
    private Vector2[] m_vUVs;
    private Color[] m_Colors;
    private int[] m_iTris;


    //++ Needed to make correct multimaterial setup.
    private GameObject[] m_Models;
    private CropManager m_CM;
    /// <summary>
    /// Cells of this patch grouped by crop data index; the order of each list fixes where that
    /// cell's vertices sit in m_vVerts.
    /// </summary>
    private List<CropCell>[] m_MyCells;
    /// <summary>
    /// Half-width, in cells, of the square RefreshCells queries around the patch center; m_fSize is
    /// the patch edge in world units.
    /// </summary>
    private int m_iSize = 10;
    private float m_fSize = 100.0f;
    //-- Needed to make correct multimaterial setup.

    public int X { get; set; }
    public int Z { get; set; }
    public bool Dirty { get; set; } = true;
    /// <summary>
    /// Cells queued by OnCropCellDirty; while non-empty, Rebuild only sinks them and skips the full
    /// rebuild.
    /// </summary>
    private List<CropCell> m_DirtyCells = new List<CropCell>();

    private VegetationSystemPro m_VSP;

    public void ClearAll()
    {
    }

    /// <summary>
    /// Reapplies the shadow rule used in Init to every child renderer: shadows are cast only when
    /// grass shadows are enabled in the vegetation settings and shadow quality is not Off.
    /// </summary>
    public void OnNewQualityLevelSet()
    {
        if (m_VSP == null)
            return;

        for (int iDataID = 0; iDataID < m_Models.Length; iDataID++)
        {
            MeshRenderer mr = m_Models[iDataID].GetComponent<MeshRenderer>();

            if (mr != null)
            {
                if (m_VSP.VegetationSettings.GrassShadows && SettingsVisuals.Instance.shadow_quality != SettingsVisuals.ShadowQuality.Off)
                {
                    mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                }
                else
                {
                    mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }

        }
        
    }
    /// <summary>
    /// Must run before the other methods, since it creates m_MyCells, m_Models and m_vVerts with
    /// one slot per crop data entry, and the later loops index them by the manager's crop data
    /// count.
    /// </summary>
    public void Init(CropManager cm, 
        VegetationSystemPro vsp, 
        int x, 
        int z, 
        int iSize,
        float fSize)
    {
        m_CM = cm;
        m_VSP = vsp;
        X = x;
        Z = z;
        m_iSize = iSize;
        m_fSize = fSize; 


        Dirty = true;
        m_Models = new GameObject[cm.GetCropDatasCount()];
        m_vVerts = new Vector3[cm.GetCropDatasCount()][];

        m_MyCells = new List<CropCell>[cm.GetCropDatasCount()];
        for (int iDataID = 0; iDataID < m_CM.GetCropDatasCount(); iDataID++)
        {
            m_MyCells[iDataID] = new List<CropCell>();
        }
        for (int iDataID = 0; iDataID < m_Models.Length; iDataID++)
        {
            CropData cd = cm.GetCropData(iDataID);

            // Each child is named after the patch and the crop data and parented to the patch; its
            // mesh is marked dynamic since Rebuild rewrites it repeatedly.
            GameObject goChild = new GameObject(name + "_" + cd.name);
            goChild.transform.SetParent(transform);
            goChild.transform.position = Vector3.zero;

            Mesh m = new Mesh();
            m.name = name + "_" + cd.name + "_mesh";
            m.MarkDynamic();
            goChild.AddComponent<MeshFilter>().sharedMesh = m;
            MeshRenderer mr = goChild.AddComponent<MeshRenderer>();

            // The renderer gets one material slot per submesh that Rebuild creates, one per
            // material of the crop data.
            Material[] mats = new Material[cd.m_Materials.Length];
            for (int iMat = 0; iMat < cd.m_Materials.Length; iMat++)
            {
                mats[iMat] = cd.m_Materials[iMat];
            }
            mr.sharedMaterials = mats;
            if (vsp != null)
            {
                if (vsp.VegetationSettings.GrassShadows && SettingsVisuals.Instance.shadow_quality != SettingsVisuals.ShadowQuality.Off)
                {
                    mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                }
                else
                {
                    mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            m_Models[iDataID] = goChild;
        }

    }

    public void RefreshCells()
    {
        // Cell coordinates of the patch center: with X = 2 and m_fSize = 100 the world coordinate
        // passed in is 2.5 × 100 = 250.
        int iCellX = CropCell.ToIntX((X + 0.5f) * m_fSize);
        int iCellZ = CropCell.ToIntZ((Z + 0.5f) * m_fSize);

        for (int iDataID = 0; iDataID < m_CM.GetCropDatasCount(); iDataID++)
        {
            m_MyCells[iDataID].Clear();
        }
        

        // Queries cells from center minus m_iSize to center plus m_iSize on both axes, then keeps
        // a cell in the list of its crop data only if it holds growing crops.
        List<CropCell> ccs = m_CM.GetAllCells(iCellX - m_iSize, iCellX + m_iSize, iCellZ - m_iSize, iCellZ + m_iSize);

        for (int iCellID = 0; iCellID < ccs.Count; iCellID++)
        {
            CropCell cc = ccs[iCellID];
            for (int iDataID = 0; iDataID < m_CM.GetCropDatasCount(); iDataID++)
            {
                if (cc.m_Data == m_CM.GetCropData(iDataID) && cc.m_iGrowthType == CropCell.GrowthType.Crops)
                {
                    // Year-based crop data whose progress is zero or below contributes no cells at
                    // all, since the check reads the crop data, not the cell.
                    if (cc.m_Data.m_iGrowMode == CropData.GrowMode.YearBased)
                    {
                        //Growth finished.
                        if (cc.m_Data.GetYearBasedProgress() <= 0.0f)
                        {
                            //stops displaying the current growth to obtain the whole crop mesh.
                            continue;
                        }
                    }
                    m_MyCells[iDataID].Add(cc);
                }
            }
        }
    }

    /// <summary>
    /// Empties the queued dirty cells so the next Rebuild regenerates everything instead of only
    /// sinking cells.
    /// </summary>
    public void ForceDirty()
    {
        Dirty = true;
        m_DirtyCells.Clear();
    }

    public void Rebuild()
    {

        if (m_DirtyCells.Count > 0)
        {
            RefreshDirtyCropCellsOnly();
            return;
        }

        Dirty = false;

        RefreshCells();

        for (int iDataID = 0; iDataID < m_CM.GetCropDatasCount(); iDataID++)
        {
            CropData cd = m_CM.GetCropData(iDataID);

            // Each plant point yields 8 vertices and 12 indices: 4 plant points and 10 cells give
            // 320 vertices and a 480-entry index array.
            int iVertCount = cd.m_iMaxPlantPoints * m_MyCells[iDataID].Count * 8;
            int iTrisCount = cd.m_iMaxPlantPoints * m_MyCells[iDataID].Count;

            // A crop data entry with no cells hides its child object and leaves its previous mesh
            // and vertex array as they were.
            m_Models[iDataID].SetActive(iTrisCount > 0);
            if (iTrisCount == 0)
                continue;
            m_vVerts[iDataID] = new Vector3[iVertCount];
            m_vNorms = new Vector3[iVertCount];
            m_vUVs = new Vector2[iVertCount];
            m_Colors = new Color[iVertCount];

            m_iTris = new int[12 * iTrisCount];

            int iVertID = 0;
            int iTriID = 0;

            for (int iCellID = 0; iCellID < m_MyCells[iDataID].Count; iCellID++)
            {
                CropCell cc = m_MyCells[iDataID][iCellID];

                float fWidthDiv2 = cc.GetCurrentWidth() * 0.5f;
                float fHeight = cc.GetCurrentHeight();

                Vector4 v4UV = cc.GetPhaseUV();
                

                for (int iPlantPointID = 0; iPlantPointID < cd.m_iMaxPlantPoints; iPlantPointID++)
                {
                    Vector3 vPlantPoint = cc.GetPlantPoint(iPlantPointID);
                    CropMeshData cmd = cd.GetMeshVariant(cc.GetMeshVariantID());

                    // Bottom edges span the plant point by half the cell's current width; top
                    // edges use the variant's top axes, which may differ in angle and length, and
                    // sit one scaled up vector higher.
                    Vector3 vRight = cmd.m_vBottomRight * fWidthDiv2;
                    Vector3 vForward = cmd.m_vBottomForward * fWidthDiv2;
                    Vector3 vRight1 = cmd.m_vTopRight * fWidthDiv2;
                    Vector3 vForward1 = cmd.m_vTopForward * fWidthDiv2;
                    Vector3 vUp = cmd.m_vUp * fHeight;

                    // Vertices 0 to 3 form the quad along the right axis and 4 to 7 the quad along
                    // the forward axis, each ordered bottom-left, bottom-right, top-right,
                    // top-left.
                    m_vVerts[iDataID][iVertID] = vPlantPoint - vRight;
                    m_vVerts[iDataID][iVertID + 1] = vPlantPoint + vRight;
                    m_vVerts[iDataID][iVertID + 2] = vPlantPoint + (vRight1) + (vUp);
                    m_vVerts[iDataID][iVertID + 3] = vPlantPoint - (vRight1) + (vUp);

                    m_vVerts[iDataID][iVertID + 4] = vPlantPoint - vForward;
                    m_vVerts[iDataID][iVertID + 5] = vPlantPoint + vForward;
                    m_vVerts[iDataID][iVertID + 6] = vPlantPoint + vForward1 + vUp;
                    m_vVerts[iDataID][iVertID + 7] = vPlantPoint - vForward1 + vUp;

                    for (int i = 0; i < 8; i++)
                    {
                        m_vNorms[iVertID + i] = cc.GetPlantNormal();
                        m_Colors[iVertID + i] = cc.GetColor();
                    }

                    // v4UV holds the atlas rectangle as offset in x, y and size in z, w; one
                    // branch maps u left to right and the other mirrors it, both keeping v from
                    // bottom to top.
                    if (cc.IsPlantUVFlipped())
                    {
                        m_vUVs[iVertID] = new Vector2(v4UV.x, v4UV.y);
                        m_vUVs[iVertID + 1] = new Vector2(v4UV.x + v4UV.z, v4UV.y);
                        m_vUVs[iVertID + 2] = new Vector2(v4UV.x + v4UV.z, v4UV.y + v4UV.w);
                        m_vUVs[iVertID + 3] = new Vector2(v4UV.x, v4UV.y + v4UV.w);

                        m_vUVs[iVertID + 4] = new Vector2(v4UV.x, v4UV.y);
                        m_vUVs[iVertID + 5] = new Vector2(v4UV.x + v4UV.z, v4UV.y);
                        m_vUVs[iVertID + 6] = new Vector2(v4UV.x + v4UV.z, v4UV.y + v4UV.w);
                        m_vUVs[iVertID + 7] = new Vector2(v4UV.x, v4UV.y + v4UV.w);

                    }
                    else
                    {
                        m_vUVs[iVertID] = new Vector2(v4UV.x + v4UV.z , v4UV.y);
                        m_vUVs[iVertID + 1] = new Vector2(v4UV.x, v4UV.y);
                        m_vUVs[iVertID + 2] = new Vector2(v4UV.x, v4UV.y + v4UV.w);
                        m_vUVs[iVertID + 3] = new Vector2(v4UV.x + v4UV.z, v4UV.y + v4UV.w);

                        m_vUVs[iVertID + 4] = new Vector2(v4UV.x + v4UV.z, v4UV.y);
                        m_vUVs[iVertID + 5] = new Vector2(v4UV.x , v4UV.y);
                        m_vUVs[iVertID + 6] = new Vector2(v4UV.x , v4UV.y + v4UV.w);
                        m_vUVs[iVertID + 7] = new Vector2(v4UV.x + v4UV.z, v4UV.y + v4UV.w);

                    }

                    // Each quad becomes triangles (2, 1, 0) and (2, 0, 3), sharing the diagonal
                    // between vertices 0 and 2.
                    m_iTris[iTriID] = iVertID + 2;
                    m_iTris[iTriID + 1] = iVertID + 1;
                    m_iTris[iTriID + 2] = iVertID;
                    m_iTris[iTriID + 3] = iVertID + 2;
                    m_iTris[iTriID + 4] = iVertID;
                    m_iTris[iTriID + 5] = iVertID + 3;

                    m_iTris[iTriID + 6] = iVertID + 6;
                    m_iTris[iTriID + 7] = iVertID + 5;
                    m_iTris[iTriID + 8] = iVertID + 4;
                    m_iTris[iTriID + 9] = iVertID + 6;
                    m_iTris[iTriID + 10] = iVertID + 4;
                    m_iTris[iTriID + 11] = iVertID + 7;

                    iVertID += 8;
                    iTriID += 12;
                }
            }
            // Regroups indices into one list per material; this loop must visit cells and plant
            // points in the same order as the build loop so iTriID lines up, and GetPlantMatID
            // must stay below the material count.
            List<int>[] v = new List<int>[cd.m_Materials.Length];
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = new List<int>();
            }
            iTriID = 0;
            for (int iCellID = 0; iCellID < m_MyCells[iDataID].Count; iCellID++)
            {
                

                for (int iPlantPointID = 0; iPlantPointID < cd.m_iMaxPlantPoints; iPlantPointID++)
                {
                    int iMatID = m_MyCells[iDataID][iCellID].GetPlantMatID(iPlantPointID);

                    for (int i = 0; i < 12; i++)
                    {
                        v[iMatID].Add(m_iTris[iTriID + i]);
                    }

                    iTriID += 12;
                }
            }

            Mesh mesh = m_Models[iDataID].GetComponent<MeshFilter>().sharedMesh;
            mesh.Clear();

            mesh.vertices = m_vVerts[iDataID];
            mesh.normals = m_vNorms;
            mesh.uv = m_vUVs;
            mesh.colors = m_Colors;
            mesh.subMeshCount = v.Length;
            for (int i = 0; i < v.Length; i++)
            {
                mesh.SetTriangles(v[i].ToArray(), i);
            }

            // Passing false keeps the mesh readable instead of freeing its CPU copy.
            mesh.UploadMeshData(false);
        }
    }

    /// <summary>
    /// Hides queued cells without regenerating: each one found in a crop data list has all its
    /// vertices lowered by 10 units, and only the changed vertex arrays are uploaded. It relies on
    /// m_vVerts and m_MyCells still matching the last full Rebuild.
    /// </summary>
    public void RefreshDirtyCropCellsOnly()
    {
        Dirty = false;
        for (int iDataID = 0; iDataID < m_CM.GetCropDatasCount(); iDataID++)
        {
            int iCounter = 0;
            float fSinkAmount = -10.0f;

            int iVertID;

            CropCell cc;

            int iCCModified = 0;

            CropData cd = m_CM.GetCropData(iDataID);
            
            foreach (CropCell cc0 in m_DirtyCells)
            {
                for (iCounter = 0; iCounter < m_MyCells[iDataID].Count; iCounter++)
                {
                    cc = m_MyCells[iDataID][iCounter];

                    if (ReferenceEquals(cc0, cc))
                    {
                        iCCModified++;

                        // Same layout as Rebuild: the cell at list position 3 with 4 plant points
                        // starts at vertex 3 × 8 × 4 = 96.
                        iVertID = iCounter * 8 * cd.m_iMaxPlantPoints; //8 = m_iVertCount 

                        for (int iPlantPointID = 0; iPlantPointID < cd.m_iMaxPlantPoints; iPlantPointID++)
                        {
                            m_vVerts[iDataID][iVertID].y += fSinkAmount;
                            m_vVerts[iDataID][iVertID + 1].y += fSinkAmount;
                            m_vVerts[iDataID][iVertID + 2].y += fSinkAmount;
                            m_vVerts[iDataID][iVertID + 3].y += fSinkAmount;

                            m_vVerts[iDataID][iVertID + 4].y += fSinkAmount;
                            m_vVerts[iDataID][iVertID + 5].y += fSinkAmount;
                            m_vVerts[iDataID][iVertID + 6].y += fSinkAmount;
                            m_vVerts[iDataID][iVertID + 7].y += fSinkAmount;
                            iVertID += 8;
                        }
                    }

                }





            }

            // Only meshes holding a queued cell are re-uploaded; normals, UVs and indices stay as
            // built.
            if (iCCModified > 0)
            {
                Mesh m = m_Models[iDataID].GetComponent<MeshFilter>().sharedMesh;
                m.vertices = m_vVerts[iDataID];
                m.UploadMeshData(false);
            }
        }
        


        // The queue empties only after every crop data entry is processed, so each queued cell
        // sinks once per call.
        m_DirtyCells.Clear();
    }

    /// <summary>
    /// Queues the cell, at most once, and marks the patch dirty only if this patch holds it for
    /// some crop data; other cells are ignored.
    /// </summary>
    public void OnCropCellDirty(CropCell cc)
    {
        for (int i = 0; i < m_MyCells.Length; i++)
        {
            if (m_MyCells[i].Contains(cc))
            {
                Dirty = true;
                if (!m_DirtyCells.Contains(cc))
                {
                    m_DirtyCells.Add(cc);
                }
            }
        }
    }

    public bool IsAt(int x, int z)
    {
        return ((X == x) && (Z == z));
        
    }

    public bool HasCell(CropCell cc, int iCropDataID)
    {
        
        return m_MyCells[iCropDataID].Contains(cc);
        
    }

    /// <summary>
    /// Floors rather than truncates, so −50 with grid size 100 gives −1, not 0.
    /// </summary>
    public static int ToGrid(float f, float fGridSize)
    {
        return Mathf.FloorToInt(f / fGridSize);
    }
    //TESTS
    public void Test_ToggleVisibility()
    {
        foreach (GameObject go in m_Models)
        {
            go.GetComponent<MeshRenderer>().enabled = !go.GetComponent<MeshRenderer>().enabled;
        }
    }
    public void Test_ToggleCastShadows()
    {
        // Toggles between Off and On; any other mode counts as on and turns Off.
        foreach (GameObject go in m_Models)
        {
            MeshRenderer mr = go.GetComponent<MeshRenderer>();
            if (mr.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off)
            {
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            }
            else
            {
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

    }

}
