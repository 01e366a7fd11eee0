/*
 * Runs one placed building: refunding materials when it is dismantled, a delayed cleanup after it
 * is built, registration with the building administrator, ground checks and save hooks for
 * subclasses. Awake subscribes to the BuildingManager's OnBuilt event. That event starts a
 * coroutine which, five seconds later, strips repair elements, merges the configured child meshes
 * into new LOD renderers and deletes leftover objects. DestroyBuilding adds up refunds per item in
 * one dictionary, hands them to the player's inventory, unregisters the building and destroys it.
 * OnDestroy then leaves an inactive copy behind for buildings flagged FromScene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using static Utils;

public class Building : MonoBehaviour
{
    /// <summary>
    /// Snap points in inspector order; GetIndexOfSnapPoint returns positions in this list, so
    /// reordering it changes the indices callers get.
    /// </summary>
    [SerializeField] protected List<Transform> _snapPoints;

    [SerializeField] protected BuildingRecipie _buildingRec;

    /// <summary>
    /// Set by the first DelayDestroy run to finish its wait, so later runs of the coroutine exit
    /// without cleaning up again.
    /// </summary>
    protected bool _cleanedUp;

    /// <summary>
    /// Raised at the very end of MeshCombine, after the LOD group has been given the merged
    /// renderers.
    /// </summary>
    public System.Action OnCombineMesh { get; set; }

    /// <summary>
    /// When true, destroying this object outside application quit spawns an inactive clone in its
    /// place through MakeCopyToScene.
    /// </summary>
    public bool FromScene;

    public IList<Transform> GetSnapPoints => _snapPoints.AsReadOnly();

    public BuildingRecipie BuildingRec => _buildingRec;

    /// <summary>
    /// Building component of the recipe's prefab, cached by Setup.
    /// </summary>
    protected Building _buildingPrefab { get; set; }

    /// <summary>
    /// Set by MakeSizeForDoubleSnap and cleared by ReturnToNormalSize; while set, a repaired
    /// building refunds _customRequiments instead of the recipe's ReqItems.
    /// </summary>
    protected bool _customRec;

    [Header("Debug")]
    [TextArea(3, 20)]
    [SerializeField] protected string _debug;

    [Header("Combine Mesh")]
    [SerializeField] private List<CombineMeshData> _combineMesh = new List<CombineMeshData>();
    [SerializeField] private List<GameObject> _objectsToDestroyAfterCombineMesh = new List<GameObject>();

    /// <summary>
    /// One merge group: every non-null object in ObjectsToCombine is baked into a single new
    /// GameObject named NewObjectName under Parent, or under this transform if Parent is empty. The
    /// new renderer joins LOD level LODIndex. The LOD array is sized by the number of distinct
    /// indices and indexed by the index itself, so the indices used across groups must run 0..n-1.
    /// </summary>
    [System.Serializable]
    public struct CombineMeshData
    {
        public List<GameObject> ObjectsToCombine;
        public Transform Parent;
        [Header("LOD Index")]
        public int LODIndex;
        public string NewObjectName;
    }

 
    protected virtual void Awake()
    {
        var self = GetComponent<BuildingManager>();

        self.OnBuilt += CleanComponentsInBuildingWhenComplete;
    }

    public List<CombineMeshData> GetCombineMeshData => _combineMesh;

    /// <summary>
    /// Filled by CheckGround at each point's index, so a subclass must allocate at least as many
    /// entries as points it checks.
    /// </summary>
    protected List<float> _distanceFromGround { get; set; }

    protected string _bakedInfo { get; set; }

    /// <summary>
    /// Index of the single point CheckGround raycasts on a call without checkAll; it advances by
    /// one per completed call and wraps to 0.
    /// </summary>
    private int _rayIterator { get; set; } = 0;

    public bool SetImmuneToDestroy
    {
        set => _immuneToDestroy = value;
    }
    public bool GetIsImmuneToDestroy => _immuneToDestroy;

    /// <summary>
    /// When set, DestroyBuilding does nothing unless the quest manager reports the object as part
    /// of an obsolete quest.
    /// </summary>
    protected bool _immuneToDestroy { get; set; } = false;

    public bool ValidHeight => _validHeight;

    protected bool _validHeight { get; set; } = true;

    public bool IsLocal { get; set; }
    


    /// <summary>
    /// The clone keeps this object's parent, position and rotation, loses Unity's "(Clone)" suffix
    /// and starts inactive.
    /// </summary>
    private void MakeCopyToScene()
    {
        var copy = Instantiate(gameObject);

        copy.transform.SetParent(transform.parent);
        copy.transform.position = transform.position;
        copy.transform.rotation = transform.rotation;
        copy.transform.name = copy.transform.name.Replace("(Clone)", "");
        copy.SetActive(false);
    }


    public bool GetCustomRec => _customRec;



    public virtual void GhostSetup() { }

    [SerializeField]
    protected bool _returnElectricityComponents = true;



    /// <summary>
    /// Refunds always include the scaffolding cost. A repaired building also refunds its full cost:
    /// either the custom list or the recipe's ReqItems. An unrepaired one refunds only what its
    /// repair elements report. Example: scaffolding 2 wood, ReqItems 3 wood and 1 nail, repaired,
    /// gives wood 5 and nail 1.
    /// </summary>
    public virtual void DestroyBuilding()
    {
        if (_immuneToDestroy && !QuestManager.Instance.IsPartOfObsoleteQuest(gameObject))
        {
            return;
        }

        List<BuildingRecipie.Recipe> reqOfBuilding = new List<BuildingRecipie.Recipe>();

        reqOfBuilding.AddRange(_buildingRec.ReqScaffolding);

        var returnToPlayer = new Dictionary<ItemData, int>();


        // Same item from several entries is summed into one dictionary entry, so each item is
        // added to the inventory once.
        foreach (var req in reqOfBuilding)
        {
            ItemData itemData = req.ItemData;
            int amount = req.number;

            if (returnToPlayer.ContainsKey(itemData))
            {
                returnToPlayer[itemData] += amount;
            }
            else
            {
                returnToPlayer.Add(itemData, amount);
            }
        }


        // building returns elements
        if (GetComponent<BuildingManager>().Repaired == true)
        {
            if (_customRec == true)
            {
                foreach (var req in _customRequiments)
                {
                    ItemData itemData = req.ItemData;
                    int amount = req.number;

                    if (returnToPlayer.ContainsKey(itemData))
                    {
                        returnToPlayer[itemData] += amount;
                    }
                    else
                    {
                        returnToPlayer.Add(itemData, amount);
                    }
                }
            }
            else
            {
                foreach (var req in _buildingRec.ReqItems)
                {
                    ItemData itemData = req.ItemData;
                    int amount = req.number;

                    if (returnToPlayer.ContainsKey(itemData))
                    {
                        returnToPlayer[itemData] += amount;
                    }
                    else
                    {
                        returnToPlayer.Add(itemData, amount);
                    }
                }
            }



        }
        else // building returns elements based on how many elements built
        {
            // Partial refund, summed into the same dictionary that already holds the scaffolding
            // cost.
            CalculateReturnItemsBasedOnElementsState(returnToPlayer);
        }

        var inventory = Player.Instance.Inventory;

        foreach (var items in returnToPlayer)
        {
            inventory.AddItemsToInventory(items.Key, items.Value);
            // Drives the on-screen "items gained" counter with the item's icon and the added
            // amount.
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(items.Key.Icon, items.Value, true);
        }

        // Electricity parts, including inactive ones, are refunded only if built. They go straight
        // to the inventory, one call per material, not through the summed dictionary.
        if (_returnElectricityComponents)
        {
            // add electricity components:
            var elSetupObjects = gameObject.GetComponentsInChildren<ElectrycitySetupObject>(true);
            foreach (var setup in elSetupObjects)
            {
                if (setup.Built == false)
                    continue;

                foreach (var item in setup.GetReqMaterials)
                {
                    ItemData itemData = item.ItemData;
                    int amount = item.number;

                    inventory.AddItemsToInventory(itemData, amount);
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(itemData.Icon, amount, true);
                }
            }
        }




        // Unregistered before Destroy; Unity performs the actual destruction at the end of the
        // frame, which also triggers OnDestroy.
        BuildingAdministrator.Instance.RemoveBuildingFromList(this);

        Destroy(gameObject);
    }



    /// <summary>
    /// Adds each active BuildingRepairElement's destroy refund into the caller's dictionary,
    /// summing duplicates.
    /// </summary>
    private void CalculateReturnItemsBasedOnElementsState(Dictionary<ItemData, int> returnToPlayer)
    {
        var elementsInBuilding = gameObject.
            GetComponentsInChildren<BuildingRepairElement>();

        foreach (var element in elementsInBuilding)
        {
            var requimentsForDestroy = element.
                CalculateAmountElementsForDestroy();


            foreach (var req in requimentsForDestroy)
            {
                ItemData itemData = req.Item;
                int amount = req.Amount;

                if (returnToPlayer.ContainsKey(itemData))
                {
                    returnToPlayer[itemData] += amount;
                }
                else
                {
                    returnToPlayer.Add(itemData, amount);
                }
            }
        }
    }

    /// <summary>
    /// Passes this GameObject to the administrator's destroy event, only when something is
    /// subscribed.
    /// </summary>
    public virtual void OnBuildingDestroy()
    {
        var adm = BuildingAdministrator.Instance;

        if (adm.OnDestroyBuilding != null)
            adm.OnDestroyBuilding(this.gameObject);
    }

    /// <summary>
    /// The recipe's prefab must carry a Building component, or _buildingPrefab ends up null.
    /// </summary>
    public virtual void Setup(BuildingRecipie rec)
    {
        _buildingRec = rec;

        _buildingPrefab = rec.BuildingPrefab.GetComponent<Building>();
    }
    
    /// <summary>
    /// Registers non-local buildings with the administrator first (forcedID defaults to -1), then
    /// raises the scaffolding event. It then stores the subclass's BakeInfoBeforeSave result and
    /// adds a heatmap field if a HeatmapInfoSender is present.
    /// </summary>
    public virtual void OnScaffolding(int activeSnapPointIndex, int forcedID = -1, bool checkHeights = true, DataForDoubleSnap doubleSnapData = null)
    {
        if (IsLocal == false)
        {
            BuildingAdministrator.Instance.AddBuildingToList(this, forcedID);
        }

        var adm = BuildingAdministrator.Instance;

        if (adm.OnScaffolding != null)
            adm.OnScaffolding(this.gameObject);

        _bakedInfo = BakeInfoBeforeSave();

        HeatmapInfoSender heatmapTrigger = GetComponent<HeatmapInfoSender>();

        if (heatmapTrigger)
        {
            heatmapTrigger.AddField();
        }
    }


    /// <summary>
    /// The coroutine runs on this MonoBehaviour, so disabling or destroying the object before five
    /// seconds pass stops the cleanup.
    /// </summary>
    public virtual void CleanComponentsInBuildingWhenComplete()
    {
        StartCoroutine(DelayDestroy());
    }

    /// <summary>
    /// Order matters: repair elements are removed first, MeshCombine then destroys the source
    /// objects it merged, and only afterwards are the listed leftover objects destroyed.
    /// </summary>
    IEnumerator DelayDestroy()
    {
        yield return new WaitForSeconds(5);

        if (_cleanedUp)
            yield break;

        _cleanedUp = true;

        var repairComps = GetComponentsInChildren<BuildingRepairElement>(true);

        for (int i = repairComps.Length - 1; i >= 0; i--)
        {
            // Destroys the BuildingRepairElement components, not their GameObjects.
            Destroy(repairComps[i]);
        }

        MeshCombine();

        for (int i = _objectsToDestroyAfterCombineMesh.Count - 1; i >= 0; i--)
        {
            Destroy(_objectsToDestroyAfterCombineMesh[i]);
        }
    }

    #region ActualCombineMeshFunctions


    /// <summary>
    /// Finds each group's merged object by NewObjectName under the same parent MeshCombine used. It
    /// is only meaningful after MeshCombine has run; before that, Find returns null and reading
    /// gameObject throws.
    /// </summary>
    public List<GameObject> GetGOWithMeshAfterCombine()
    {
        List<GameObject> repairElementsWithMesh = new List<GameObject>();

        foreach (var element in _combineMesh)
        {
            if (element.Parent)
            {
                repairElementsWithMesh.Add(element.Parent.Find(element.NewObjectName).gameObject);
            }
            else
            {
                repairElementsWithMesh.Add(transform.Find(element.NewObjectName).gameObject);
            }
        }

        return repairElementsWithMesh;
    }

    /// <summary>
    /// Requires a LODGroup on this object. Example: groups with LODIndex 0, 0 and 1 give amountLOD
    /// 2 and renderer lists for keys 0 and 1. Each group becomes one renderer in its level, and
    /// then the old group's surviving renderers are put in front of each level.
    /// </summary>
    private void MeshCombine()
    {

        if (_combineMesh.Count == 0)
        {
            return;
        }

        LODGroup lodGroup = GetComponent<LODGroup>();

        int amountLOD = 0;

        List<int> listOfLODs = new List<int>();

        Dictionary<int, List<Renderer>> lODRendereres = new Dictionary<int, List<Renderer>>();

        for (int i = 0; i < _combineMesh.Count; i++)
        {
            if (listOfLODs.Contains(_combineMesh[i].LODIndex) == false)
            {
                amountLOD++;

                listOfLODs.Add(_combineMesh[i].LODIndex);
                lODRendereres.Add(_combineMesh[i].LODIndex, new List<Renderer>());
            }
        }

        LOD[] LODs = new LOD[amountLOD];

        // get previous LODs set in lod group
        LOD[] previousLODS = lodGroup.GetLODs();

        foreach (var element in _combineMesh)
        {
            // create parent for meshes
            GameObject tempCreate = new GameObject(element.NewObjectName);

            if (element.Parent)
            {
                tempCreate.transform.SetParent(element.Parent);
            }
            else
            {
                tempCreate.transform.SetParent(transform);
            }

            // Source vertices are baked with their localToWorldMatrix, so the holder is placed at
            // world origin with no rotation for the merged mesh to appear where the sources were.
            tempCreate.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

            // save meshfilters
            List<MeshFilter> meshFilters = new List<MeshFilter>();

            foreach (var t in element.ObjectsToCombine)
            {
                // Null entries are skipped, but every remaining object must have a MeshFilter.
                if (t != null)
                {
                    meshFilters.Add(t.GetComponent<MeshFilter>());
                }
            }

            CombineInstance[] combinesInstance = new CombineInstance[meshFilters.Count];

            for (int i = 0; i < meshFilters.Count; i++)
            {
                // MeshFilter.mesh hands back this filter's own mesh instance.
                combinesInstance[i].mesh = meshFilters[i].mesh;

                combinesInstance[i].transform = meshFilters[i].transform.localToWorldMatrix;

                // Destroy is deferred to the end of the frame, so meshFilters[0] can still be read
                // for its renderer settings below.
                Destroy(meshFilters[i].gameObject);
            }


            MeshFilter meshFilter = tempCreate.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer_to = tempCreate.AddComponent<MeshRenderer>();
            // Materials, shadow and light-probe settings all come from the first object in the
            // group.
            MeshRenderer meshRenderer_from = meshFilters[0].GetComponent<MeshRenderer>();


            meshRenderer_to.materials = meshRenderer_from.materials;
            meshRenderer_to.receiveShadows = meshRenderer_from.receiveShadows;
            meshRenderer_to.shadowCastingMode = meshRenderer_from.shadowCastingMode;
            meshRenderer_to.lightProbeUsage = meshRenderer_from.lightProbeUsage;

            meshFilter.mesh = new Mesh();
            // Merges all inputs into one submesh, applying each CombineInstance matrix.
            meshFilter.mesh.CombineMeshes(combinesInstance, true, true);



            lODRendereres[element.LODIndex].Add(meshRenderer_to);
        }

        // The highest LOD index uses a screen height of 0.02; the others use 1/(1.7+index).
        // Example with two levels: LOD0 ≈ 0.588, LOD1 = 0.02.
        foreach (var merged in lODRendereres)
        {
            if (merged.Key == LODs.Length -1)
            {
                LODs[merged.Key] = new LOD(0.02f, merged.Value.ToArray());
            }
            else
            {
                LODs[merged.Key] = new LOD(1.0f / (1.7f + merged.Key), merged.Value.ToArray());
            }

        }

        // The old group's non-null renderers for level i are put ahead of the merged ones. Levels
        // beyond the old group's count get only merged renderers, and old levels beyond the new
        // count are dropped.
        for (int i = 0; i < LODs.Length; i++)
        {
            if (i == previousLODS.Length)
                break;

            var renderers1 = previousLODS[i].renderers.Where(c => c != null).ToArray();
            var renderers2 = LODs[i].renderers;

            var rendererArr = renderers1.Concat(renderers2).ToArray();

            LODs[i].renderers = rendererArr;
        }

        // Replaces the whole LOD setup, then refits bounds to the new renderers.
        lodGroup.SetLODs(LODs);

        lodGroup.RecalculateBounds();

        OnCombineMesh?.Invoke();
    }

    /// <summary>
    /// Builds a new unparented "Combined" object with a LODGroup and one child "LOD i" per level.
    /// Each child merges child i of every input object; child 0 of the first input supplies the
    /// shadow and probe settings. The inputs are left untouched, and the caller owns the returned
    /// object.
    /// </summary>
    protected GameObject CombineMeshFromArray(List<GameObject> inputObjects, int amountLOD)
    {
        GameObject objEmpty = new GameObject("Combined");

        int currentLOD = amountLOD;
        List<int> listLODssorted = new List<int>();
        Dictionary<int, List<MeshRenderer>> lODRendereres = new Dictionary<int, List<MeshRenderer>>();

        MeshRenderer refMeshRender = inputObjects[0].transform.GetChild(0).GetComponent<MeshRenderer>();

        for (int i = 0; i < amountLOD; i++)
        {
            listLODssorted.Add(i);
        }

        for (int i = 0; i < inputObjects.Count; i++)
        {
            for (int j = 0; j < amountLOD; j++)
            {
                // Every input object must have at least amountLOD children, each with a
                // MeshRenderer and MeshFilter.
                MeshRenderer meshRender = inputObjects[i].transform.GetChild(j).GetComponent<MeshRenderer>();

                if (lODRendereres.ContainsKey(j))
                {
                    lODRendereres[j].Add(meshRender);
                }
                else
                {
                    lODRendereres.Add(j, new List<MeshRenderer> { meshRender });
                }
            }
        }

        LOD[] lODlist = new LOD[currentLOD];

        bool receiveShadows = refMeshRender.receiveShadows;
        ShadowCastingMode shadowCastingMode = refMeshRender.shadowCastingMode;
        LightProbeUsage lightProbeUsage = refMeshRender.lightProbeUsage;

        var lodGroup = objEmpty.AddComponent<LODGroup>();

        for (int i = 0; i < currentLOD; i++)
        {
            GameObject objCombine = new GameObject(string.Format("LOD {0}", i));
            objCombine.transform.SetParent(objEmpty.transform);

            int amountMeshesToMerge = lODRendereres[i].Count;

            MeshFilter mfilter = objCombine.AddComponent<MeshFilter>();
            MeshRenderer meshRender = objCombine.AddComponent<MeshRenderer>();
            CombineInstance[] combineInstance = new CombineInstance[amountMeshesToMerge];

            // first mesh load material to new mesh
            meshRender.material = lODRendereres[i][0].GetComponent<MeshRenderer>().material;

            for (int j = 0; j < amountMeshesToMerge; j++)
            {
                MeshFilter filter = lODRendereres[i][j].GetComponent<MeshFilter>();

                combineInstance[j].mesh = filter.mesh;
                combineInstance[j].transform = filter.transform.localToWorldMatrix;
            }

            // Reading mesh on a fresh MeshFilter makes Unity create and assign an empty mesh,
            // which then receives the merged geometry.
            mfilter.mesh.CombineMeshes(combineInstance, true, true);

            //pass parameters from overrider element to new mesh render
            meshRender.receiveShadows = receiveShadows;
            meshRender.shadowCastingMode = shadowCastingMode;
            meshRender.lightProbeUsage = lightProbeUsage;


            bool instanceLast = i == lODlist.Length - 1;
            // Both branches give 1/(1.7+i); the last level is overridden to 0.02 just below.
            // Example with three levels: 0.588, 0.370, 0.02.
            float distance = instanceLast ? 1.0f / (1.7f + i) : 1.0f / (1.7f + i);

            if (instanceLast == true)
                distance = 0.02f;

            lODlist[i] = new LOD(distance, new Renderer[] { meshRender });

        }

        lodGroup.SetLODs(lODlist);

        lodGroup.RecalculateBounds();

        return objEmpty;
    }

    #endregion


    /// <summary>
    /// Empty hook for subclasses to react while the building is being moved, with the current snap
    /// state.
    /// </summary>
    public virtual void UpdateInActivity(bool snapped)
    {
        
    }

    public virtual void AfterUpdatePositionInActivity()
    {
        
    }

    /// <summary>
    /// Returns -1 for a null snap point or one not in _snapPoints.
    /// </summary>
    public int GetIndexOfSnapPoint(Transform snapPoint)
    {
        if (snapPoint == null)
            return -1;

        return GetSnapPoints.IndexOf(snapPoint);
    }

    /// <summary>
    /// The base version only switches to the custom recipe and returns -1; subclasses supply the
    /// real size.
    /// </summary>
    public virtual float MakeSizeForDoubleSnap(float length)
    {
        _customRec = true;



        return -1f;
    }

    public virtual void ReturnToNormalSize()
    {
        _customRec = false;
    }

    /// <summary>
    /// Pole positions, custom recipe and size for a building snapped between two points.
    /// </summary>
    public class DataForDoubleSnap
    {
        public List<Vector3> MainPolesPositions;
        public List<BuildingRecipie.Recipe> customRec;
        public float Size;
    }

    public DataForDoubleSnap AddDataForDoubleSnap { get; protected set; }

    #region Helper functions

    /// <summary>
    /// Makes every active child door kinematic so physics stops moving it; each Door needs a
    /// Rigidbody.
    /// </summary>
    protected void DisableDoors()
    {
        var doors = gameObject.GetComponentsInChildren<Door>();

        foreach (var door in doors)
        {
            door.GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    /// <summary>
    /// Hands every active child door back to physics by clearing isKinematic.
    /// </summary>
    protected void EnableDoors()
    {
        var doors = gameObject.GetComponentsInChildren<Door>();

        foreach (var door in doors)
        {
            door.GetComponent<Rigidbody>().isKinematic = false;
        }
    }

    /// <summary>
    /// Asks each active child door to rebuild its joint.
    /// </summary>
    protected void RecalculateAnchorsInAllDoors()
    {
        var doors = gameObject.GetComponentsInChildren<Door>();

        foreach (var door in doors)
        {
            door.RecalculateJoint();
        }
    }

    /// <summary>
    /// Needs a Collider on this object.
    /// </summary>
    protected void DisableMainCollider()
    {
        GetComponent<Collider>().enabled = false;
    }

    /// <summary>
    /// Without checkAll, only the point at _rayIterator is raycast per call and the other points
    /// keep their cached distances. A miss returns false at once without advancing the iterator.
    /// Afterwards every pair of cached distances must differ by at most 0.7. Example: distances
    /// 0.2, 0.5 and 1.0 fail, because 1.0 - 0.2 = 0.8.
    /// </summary>
    protected bool CheckGround(List<Transform> listOfPoints, float lengthRay, bool checkAll = false)
    {
        for (int i = 0; i < listOfPoints.Count; i++)
        {
            if (checkAll == false && i != _rayIterator)
                continue;

            var point = listOfPoints[i];

            Ray ray = new Ray(point.position, Vector3.down);

            // Casts straight down against the terrain layer mask only, no farther than lengthRay.
            if (Physics.Raycast(ray, out RaycastHit hit, lengthRay, Utils.ms_iLayerMask_Terrain) == true)
            {
                _distanceFromGround[i] = hit.distance;
            }
            else
            {
                return false;
            }
        }

        _rayIterator++;

        if (_rayIterator >= listOfPoints.Count)
        {
            _rayIterator = 0;
        }

        for (int i = 0; i < _distanceFromGround.Count - 1; i++)
        {
            for (int j = 0; j < _distanceFromGround.Count; j++)
            {
                if (i == j)
                    continue;

                if (Mathf.Abs(_distanceFromGround[i] - _distanceFromGround[j]) > 0.7f)
                {
                    return false;
                }
            }
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Forwards to the BuildingManager, which must be on this object.
    /// </summary>
    public void RefreshRepairState()
    {
        GetComponent<BuildingManager>().CheckRepairState();
    }

    #region SaveInfo functions
    /// <summary>
    /// Subclasses return state to save; OnScaffolding stores the result in _bakedInfo. The base
    /// version returns null.
    /// </summary>
    public virtual string BakeInfoBeforeSave()
    {
        return null;
    }

    public virtual string GiveAdditionalInfoForSave()
    {
        return null;
    }

    public virtual string GiveAdditionalInfoForScaffolding()
    {
        return null;
    }

    /// <summary>
    /// The base version ignores the saved string and only refreshes the repair state.
    /// </summary>
    public virtual void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
    }

    public virtual void LoadAddScaffolding(string info)
    {
        RefreshRepairState();
    }

    #endregion

    /// <summary>
    /// Refunded in place of the recipe's ReqItems when _customRec is set and the building is
    /// repaired.
    /// </summary>
    protected List<BuildingRecipie.Recipe> _customRequiments = new List<BuildingRecipie.Recipe>();
    public IList<BuildingRecipie.Recipe> GetCustomRequiments => _customRequiments.AsReadOnly();

    /// <summary>
    /// Also runs after DestroyBuilding, so a dismantled building that came from the scene leaves an
    /// inactive copy behind.
    /// </summary>
    private void OnDestroy()
    {
        if (FromScene && !QuitManager.GetIsApplicationQuitting)
        {
            MakeCopyToScene();
        }
    }
}
