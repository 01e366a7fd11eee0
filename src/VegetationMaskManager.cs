/*
 * Supplies ground positions on demand. Start points the VSLinker position callback at
 * GetPosFromTerrainManager and raises SetupDone, which stays raised until the component is
 * destroyed.
 */
using UnityEngine;
using AwesomeTechnologies.VegetationSystem;

public class VegetationMaskManager : MonoBehaviour
{
    public static VegetationMaskManager Instance;
    EfficientDatabase<AwesomeTechnologies.VegetationMask> _vegeMaskDataBase;
    const int _maxObjects = 5000;

    void Awake()
    {
        Instance = this;
        _vegeMaskDataBase = new EfficientDatabase<AwesomeTechnologies.VegetationMask>(_maxObjects, "Too many VS masks in manager");
    }
    TerrainManager _terrainManager;
    void Start()
    {
        _terrainManager = TerrainManager.Instance;
        // The callback is assigned before SetupDone is raised, so a reader that checks the flag
        // finds the callback already in place.
        VSLinker.OnGetPosition = this.GetPosFromTerrainManager;
        VSLinker.SetupDone = true;
    }





    public Vector3 GetPosFromModel(Vector3 pos)
    {
        float terrainHeightModel = TerrainHeightMapManager.Instance.GetHighResModel.GetHeightForPos(new Vector2(pos.x, pos.z));
        return new Vector3(pos.x, terrainHeightModel, pos.z);
    }

    public Vector3 GetPosFromTerrainManager(Vector3 pos)
    {
        //search proper terrain by distance
        float minDist = float.PositiveInfinity;
        Terrain minT = null;
        Vector3 oldESupport = new Vector3(683, 0, 683);
        Vector3 planePos = new Vector3(pos.x, 0, pos.z);
        // Each terrain's position plus the fixed offset is flattened to y = 0 and measured against
        // the point on the XZ plane. The closest terrain wins, and a tie keeps the earlier terrain
        // because the test is strictly less-than.
        foreach (var t in this._terrainManager.Getm_Terrains)
        {
            Vector3 newTPos = t.transform.position + oldESupport;
            newTPos.y = 0;
            float dist = Vector3.Distance(planePos, newTPos);
            if (dist < minDist)
            {
                minDist = dist;
                minT = t;
            }
        }
        // Only the height comes from the terrain; x and z are passed through unchanged.
        float currHeight = minT.SampleHeight(pos);
        return new Vector3(pos.x, currHeight, pos.z);
    }

    void OnDestroy()
    {
        VSLinker.SetupDone = false;
    }
}
