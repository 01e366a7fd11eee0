/*
 * Keeps a single registry of buildings, both player-made buildings and buildings placed in the
 * scene, and turns them into a save string and back. Buildings get IDs from a counter that is
 * saved with them. Saved records are tag-delimited text, and loading them either creates the
 * recipe prefab or reuses a scene building found by its ID. Each frame while the player has no
 * Activity, Update shows the materials needed by an unrepaired repair element the camera is aimed
 * at. Fence code can bring back the centre pole at a snap point left free when a fence is
 * destroyed. Coroutines wait a few frames before applying extra saved data.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class BuildingAdministrator : MonoBehaviour, ISaveManager
{
    /// <summary>
    /// Set in Awake, so the component that ran Awake last is the one stored.
    /// </summary>
    private static BuildingAdministrator _instance { get; set; }
    public static BuildingAdministrator Instance { get { return _instance; } }
    /// <summary>
    /// Awake adds a logging handler to each of these four actions, so they are never null after
    /// Awake.
    /// </summary>
    public System.Action<GameObject> OnScaffolding { get; set; }
    public System.Action<GameObject> OnBuild { get; set; }
    public System.Action<GameObject> OnDestroyBuilding { get; set; }
    public System.Action<GameObject> OnElectricitySetup { get; set; }
    /// <summary>
    /// Returns the live list itself, so callers see and can change the registry directly.
    /// </summary>
    public List<BuildingInfo> GetBuildingsCreatedByPlayer { get { return _buildingsCreatedByPlayer; } }
    public Quaternion GetghostRot { get { return _ghostRot; } }
    public Quaternion SetGhostRot { set { _ghostRot = value; } }
    private Quaternion _ghostRot { get; set; }




    /// <summary>
    /// Filled in Awake from every BuildingRecipie under the Resources folder "BuildingRecipie";
    /// LoadBuildings finds recipes here by asset name.
    /// </summary>
    private List<BuildingRecipie> _recipies { get; set; } = new List<BuildingRecipie>();
    [SerializeField]
    private List<BuildingInfo> _localBuildings = new List<BuildingInfo>();
    private CameraController _cameraController;
    private GUIReqMaterials _guiReqMaterials;
    private Player _player;

    private List<BuildingInfo> _buildingsCreatedByPlayer = new List<BuildingInfo>();
    /// <summary>
    /// Next ID to hand out. It only advances when AddBuildingToList is called without a forced ID,
    /// and it is saved under the LastID tag.
    /// </summary>
    private int ID = 0;
    private LayerMask _layerMaskCheckBuilding;
    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);



    /// <summary>
    /// Save layout: LastID tag, counter, LastID tag, then player records joined by Build tags, then
    /// LocalDiv, then local records joined by Build tags.
    /// </summary>
    private const string _buildingDiv = "<Build>";
    private const string _idDiv = "<ID>";
    private const string _buildStateDiv = "<State>";
    private const string _posRotDiv = "<PosRot>";
    private const string _addInfoDiv = "<AddInfo>";
    private const string _addInfoScaffolding = "<AddInfoScaff>";
    private const string _isImmuneDiv = "<IsImmuneDiv>";
    private const string _lastIDDiv = "<LastID>";
    private const string _colorPaintDiv = "<ColorPaint>";
    private const string _localDiv = "<LocalDiv>";


    /// <summary>
    /// A struct, so List.Find returns a default value (ID 0, null Building) when nothing matches.
    /// </summary>
    [System.Serializable]
    public struct BuildingInfo
    {
        public int ID;
        public Building Building;
    }
    private void Awake()
    {
        _instance = this;
        _layerMaskCheckBuilding = LayerMask.GetMask("Building");
        _recipies = Resources.LoadAll("BuildingRecipie", typeof(BuildingRecipie)).Cast<BuildingRecipie>().ToList();
        OnScaffolding += (GameObject g) =>
        {
            Debug.Log($"Building administrator on scaffolding: {g.transform.name}");
        };
        OnBuild += (GameObject g) =>
        {
            Debug.Log($"Building administrator on build: {g.transform.name}");
        };
        OnDestroyBuilding += (GameObject g) =>
        {
            Debug.Log($"Building administrator on destroy: {g.transform.name}");

        };
        OnElectricitySetup += (GameObject g) =>
        {
            Debug.Log($"ElectricitySetup: {g.transform.name}");
        };
        // Scene buildings are marked local and immune at start; LoadBuildings later sets immunity
        // again from the saved flag.
        foreach (var b in _localBuildings)
        {
            b.Building.IsLocal = true;
            b.Building.SetImmuneToDestroy = true;
        }
    }
    private void Start()
    {
        // Resolved in Start, after the Awake calls of scene objects have run.
        _cameraController = CameraController.Instance;
        _player = Player.Instance;
        _guiReqMaterials = GUIManager.Instance.GUIReqMaterials;
    }




    private void Update()
    {
        // The material panel only updates while the player has no Activity component; otherwise it
        // keeps its last state.
        if (!_player.GetComponent<Activity>())
        {
            var aimedGbj = _cameraController.AimedAt;
            if (aimedGbj)
            {
                var buildRepairElement = aimedGbj.GetComponent<BuildingRepairElement>();
                if (buildRepairElement && !buildRepairElement.Repaired)
                {
                    // Builds a flag list in the same order as the recipe, where flag i is true
                    // when the inventory holds item i in the needed count; for example, needing 3
                    // planks while holding 2 gives false.
                    List<BuildingRecipie.Recipe> _list = buildRepairElement.GetBuildingRec();
                    List<bool> _listBool = new List<bool>();
                    foreach (var v in _list)
                    {
                        _listBool.Add(Player.Instance.Inventory.HasItem(v.ItemData, v.number));
                    }
                    _guiReqMaterials.SetListOfMaterials(_list, _listBool);
                }
                else
                    _guiReqMaterials.DisableGUIReqMaterials();
            }
            else
                _guiReqMaterials.DisableGUIReqMaterials();
        }
    }
    /// <summary>
    /// Check if we need to show big pole, which stands in the middle to connect our building. This pole should appears only in lastly removed pole.
    /// </summary>
    public void CheckMainPoleInConnections(Vector3 posOfSnapPoint, Building destroyedBuilding)
    {
        // Collects the other fences within 3 units of the freed snap point. For each one it takes
        // the index of its closest snap point, keeps those lying within 0.05 of the point once
        // height is ignored, and turns on the main pole at that index.
        Collider[] colls = Physics.OverlapSphere(posOfSnapPoint, 3f, _layerMaskCheckBuilding, QueryTriggerInteraction.Collide);
        List<FenceBuilding> _allFenceBuidlings = new List<FenceBuilding>();
        foreach (var v in colls)
        {
            var fen = v.GetComponent<FenceBuilding>();
            if (fen != null)
            {
                if (!fen.Equals(destroyedBuilding))
                    _allFenceBuidlings.Add(fen);
            }
        }
        Debug.Log($"Fence buildings count: {_allFenceBuidlings.Count}");
        Dictionary<FenceBuilding, int> data = new Dictionary<FenceBuilding, int>();
        foreach (var v in _allFenceBuidlings)
        {
            float smallesDist = float.PositiveInfinity;
            int id = -1;
            for(int i=0;i<v.GetSnapPoints.Count;i++)
            {
                float dist = Vector3.Distance(v.GetSnapPoints[i].position, posOfSnapPoint);
                if(dist < smallesDist)
                {
                    smallesDist = dist;
                    id= i;
                }
            }
            data.Add(v, id);
        }
        Dictionary<FenceBuilding, int> results = new Dictionary<FenceBuilding, int>();
        foreach (var v in data)
        {
            var snapPoint = v.Value;
            var snapPointPos = v.Key.GetSnapPoints[snapPoint].position;
            var posOfSnap = posOfSnapPoint;
            // Height is flattened so that only horizontal distance counts; a fence snap at (1.03,
            // 0.5, 2) against a point at (1, 0, 2) gives 0.03 and is kept.
            snapPointPos.y = posOfSnap.y;
            float distance = Vector3.Distance(snapPointPos, posOfSnap);
            if (distance < 0.05f)
            {
                results.Add(v.Key, v.Value);
            }
        }

        foreach (var v in results)
        {
            var fen = v.Key;
            var id = v.Value;
            // Unity's null check skips slots that have no pole object assigned.
            if (fen.MainPoles[id])
                fen.MainPoles[id].SetActive(true);
        }
    }







    public GameObject GetLocalBuildingObjectByID(int id)
    {
        // A missing ID yields the default struct with a null Building, which is caught below.
        var gbj = _localBuildings.Find(x => x.ID == id);
        if (gbj.Building == null)
        {
            Debug.LogError($"Can't find building local building with ID: {id}");
            return null;
        }
        return gbj.Building.gameObject;
    }


    public Building GetBuildingById(int id)
    {
        // Yields null when no player building has this ID.
        var gbj = _buildingsCreatedByPlayer.Find(x => x.ID == id);
        return gbj.Building;
    }
    public int GetBuildingIdByReference(Building building)
    {
        // Yields the default 0 when the building is not registered.
        var gbj = _buildingsCreatedByPlayer.Find(x => x.Building.Equals(building));
        return gbj.ID;
    }
    public void AddBuildingToList(Building building, int forcedId = -1)
    {
        // A building that is already registered is ignored, so it never gets a second ID.
        if (_buildingsCreatedByPlayer.Exists(x => x.Building.Equals(building)))
            return;


        // With ID at 5, a call without forcedId stores 5 and moves the counter to 6, while
        // forcedId 2 stores 2 and leaves the counter at 5.
        if (forcedId == -1)
        {
            _buildingsCreatedByPlayer.Add(new BuildingInfo { ID = ID, Building = building });
            ID++;
            return;
        }
        else
        {
            _buildingsCreatedByPlayer.Add(new BuildingInfo { ID = forcedId, Building = building });
        }
    }
    public void RemoveBuildingFromList(Building building)
    {
        if (!_buildingsCreatedByPlayer.Exists(x => x.Building.Equals(building)))
            return;
        // Removes every entry that points at this building.
        _buildingsCreatedByPlayer.RemoveAll(x => x.Building.Equals(building));
    }
    #region Buildings per season

    /// <summary>
    /// Puts the enabled build places of every shed, whether player-made or local, on the outline
    /// layer while destroying mode is on.
    /// </summary>
    public void OnDestoryingModeActivated()
    {
        foreach (var v in _buildingsCreatedByPlayer)
        {
            if (v.Building is ShedBuilding shed)
            {
                var buildPlace = shed.GetBuildPlaceToActivate.GetComponentsInChildren<BuildPlace>();
                foreach (var place in buildPlace)
                {
                    if (place.GetBuildPlace)
                        place.gameObject.layer = (int)LayersEnum.OutlineTheObject;
                }
            }
        }
        foreach (var v in _localBuildings)
        {
            if (v.Building is ShedBuilding shed)
            {
                var buildPlace = shed.GetBuildPlaceToActivate.GetComponentsInChildren<BuildPlace>();
                foreach (var place in buildPlace)
                {
                    if (place.GetBuildPlace)
                        place.gameObject.layer = (int)LayersEnum.OutlineTheObject;
                }
            }
        }
    }
    /// <summary>
    /// Puts those same shed build places back on the default layer.
    /// </summary>
    public void OnDestroyingModeDeactivated()
    {
        foreach (var v in _buildingsCreatedByPlayer)
        {
            if (v.Building is ShedBuilding shed)
            {
                var buildPlace = shed.GetBuildPlaceToActivate.GetComponentsInChildren<BuildPlace>();
                foreach (var place in buildPlace)
                {
                    if (place.GetBuildPlace)
                        place.gameObject.layer = (int)LayersEnum.DefaultLayer;
                }
            }
        }
        foreach (var v in _localBuildings)
        {
            if (v.Building is ShedBuilding shed)
            {
                var buildPlace = shed.GetBuildPlaceToActivate.GetComponentsInChildren<BuildPlace>();
                foreach (var place in buildPlace)
                {
                    if (place.GetBuildPlace)
                        place.gameObject.layer = (int)LayersEnum.DefaultLayer;
                }
            }
        }
    }
    #endregion





    /// <summary>
    /// Each record ends with a Build tag, and the last one is cut off so splitting gives no empty
    /// trailing record. For example, two buildings give
    /// "&lt;LastID&gt;2&lt;LastID&gt;A&lt;Build&gt;B", and then LocalDiv is always added, even with
    /// no local buildings.
    /// </summary>
    public string SaveInformation()
    {
        var result = new StringBuilder();
        result.Append($"{_lastIDDiv}{ID}{_lastIDDiv}");
        bool hasAnyInfo = false;
        foreach (var v in _buildingsCreatedByPlayer)
        {
            hasAnyInfo = true;
            BuildingInfoResult(v, result);
        }
        if (hasAnyInfo)
            result = result.Remove(result.Length - _buildingDiv.Length, _buildingDiv.Length);
        result.Append(_localDiv);
        hasAnyInfo = false;
        foreach (var v in _localBuildings)
        {
            hasAnyInfo = true;
            BuildingInfoResult(v, result);
        }
        if (hasAnyInfo)
            result = result.Remove(result.Length - _buildingDiv.Length, _buildingDiv.Length);

        Debug.Log($"Building manager: {result}");
        return result.ToString();
    }

    /// <summary>
    /// Adds one record to the builder and ends it with the Build tag. Saved data from paintables is
    /// joined with '&amp;', leaving a trailing '&amp;'. Extra building data is written only when
    /// the building is repaired, and scaffolding data only when it is not.
    /// </summary>
    private void BuildingInfoResult(BuildingInfo bi, StringBuilder result)
    {
        var gbj = bi.Building;
        var paintable = TryGetPaintables(gbj);

        bool repaired = gbj.GetComponent<BuildingManager>().Repaired;
        string another = null;
        if (!repaired)
        {
            var repairElms = gbj.GetComponentsInChildren<BuildingRepairElement>(true);
            foreach (var elm in repairElms)
            {
                // Adding to a null string starts from empty, so the first element gives
                // "x<State>".
                another += $"{elm.GetInfoToSave()}{_buildStateDiv}";
            }
            // Trims the trailing State tag added in the loop; an unrepaired building with no
            // BuildingRepairElement children keeps the text null.
            another = another?.Remove(another.Length - _buildStateDiv.Length);
        }

        var pos = bi.Building.transform.position;
        var rot = bi.Building.transform.rotation.eulerAngles;
        string addInfo = null;
        foreach (var v in paintable)
        {
            addInfo += $"{v.GiveAdditionalInfoSave()}&";
        }

        // The ID tag appears three times, so splitting on it gives the parts ["", id, recipe name,
        // rest of record].
        result.Append($"{_idDiv}{bi.ID}{_idDiv}{bi.Building.BuildingRec.name}{_idDiv}");
        // The "R" format writes floats that can be parsed back to the same values.
        result.Append($"{_posRotDiv}{pos.ToString("R")}{_posRotDiv}{rot.ToString("R")}{_posRotDiv}");
        // Repair element strings sit between State tags after the repaired flag, so LoadBuildings
        // reads the flag at index 1 and the elements from index 2.
        result.Append($"{_buildStateDiv}{repaired}{_buildStateDiv}{another}{_buildStateDiv}");
        result.Append($"{_addInfoDiv}{(repaired ? gbj.GiveAdditionalInfoForSave() : null)}{_addInfoDiv}");
        result.Append($"{_addInfoScaffolding}{(!repaired ? gbj.GiveAdditionalInfoForScaffolding() : null)}{_addInfoScaffolding}");
        result.Append($"{_isImmuneDiv}{gbj.GetIsImmuneToDestroy}{_isImmuneDiv}");
        result.Append($"{_colorPaintDiv}{addInfo}{_colorPaintDiv}");

        result.Append(_buildingDiv);
    }
    /// <summary>
    /// Splits off the counter, then separates player records from local ones at LocalDiv, and loads
    /// each group. If nothing follows the LastID section, the method returns and the counter stays
    /// as it was.
    /// </summary>
    public void LoadInformation(string info)
    {
        Debug.Log($"Building administrator load: {info}");

        string[] id = { _lastIDDiv };
        // With empty entries removed, "<LastID>3<LastID>rest" gives ["3", "rest"].
        var splited = info.Split(id, System.StringSplitOptions.RemoveEmptyEntries);
        if (splited.Length == 1)
            return;
        ID = Utils.StringToInt(splited[0]);

        string[] local = { _localDiv };
        // Empty parts are kept, so element 0 is always the player section, even when it is empty.
        var splitedToLocalAndNormal = splited[1].Split(local, System.StringSplitOptions.None);
        string[] build = { _buildingDiv };
        var splitBuildings = splitedToLocalAndNormal[0].Split(build, System.StringSplitOptions.None);
        LoadBuildings(splitBuildings, false);
        if (splitedToLocalAndNormal.Length > 1)
        {
            var splitLocBuildings = splitedToLocalAndNormal[1].Split(build, System.StringSplitOptions.None);
            LoadBuildings(splitLocBuildings, true);
        }

    }

    private void LoadBuildings(string[] splitBuildings, bool islocal)
    {
        // An empty first record means this section holds no buildings.
        if (splitBuildings[0].Contains("LastID") || string.IsNullOrEmpty(splitBuildings[0]))
            return;
        foreach (var v in splitBuildings)
        {
            int id = -1;
            string nameOfRec = null;

            string[] splitID = { _idDiv };
            var splitInside = v.Split(splitID, System.StringSplitOptions.None);
            id = Utils.StringToInt(splitInside[1]);
            nameOfRec = splitInside[2];
            var rec = _recipies.Find(x => x.name == nameOfRec);
            Vector3 pos = Vector3.zero; Vector3 rot = Vector3.zero;

            string[] posRot = { _posRotDiv };
            // Gives [before, position, rotation, after].
            var splitPosRot = v.Split(posRot, System.StringSplitOptions.None);
            pos = Utils.StringToVector3(splitPosRot[1]);
            rot = Utils.StringToVector3(splitPosRot[2]);
            bool stage = false;
            List<string> repairElms = new List<string>();

            string[] state = { _buildStateDiv };
            // For an unrepaired record, "<State>False<State>a<State>b<State><AddInfo>..." splits
            // into [.., "False", "a", "b", "<AddInfo>..."]. The last item is the rest of the
            // record, so the restore loop below stops at Count - 1.
            var splitState = v.Split(state, System.StringSplitOptions.None);
            stage = bool.Parse(splitState[1]);
            for (int i = 2; i < splitState.Length; i++)
                repairElms.Add(splitState[i]);

            string addInfo = null;
            string[] addInfoDiv = { _addInfoDiv };
            // "<AddInfo>" is not a substring of "<AddInfoScaff>", so index 1 is only the text
            // between the two AddInfo tags.
            addInfo = v.Split(addInfoDiv, System.StringSplitOptions.None)[1];

            string addInfoScaffo = null;
            string[] addInfoDivScaffo = { _addInfoScaffolding };
            addInfoScaffo = v.Split(addInfoDivScaffo, System.StringSplitOptions.None)[1];

            bool isImmune = false;
            //isImmune
            string[] immDiv = { _isImmuneDiv };
            isImmune = bool.Parse(v.Split(immDiv, System.StringSplitOptions.None)[1]);

            string[] colorPaint = null;
            string[] colDiv = { _colorPaintDiv };
            // Records without the ColorPaint tag leave colorPaint null. The trailing '&' leaves an
            // empty last entry, and that is where the loop below stops.
            string[] localOrNor = v.Split(colDiv, System.StringSplitOptions.None);
            if (localOrNor.Length > 1)
                colorPaint = localOrNor[1].Split('&');

            GameObject gbj = null;
            // A local building reuses the scene object with the saved ID; any other building is
            // created from the recipe prefab as a child of this object.
            if (islocal)
            {
                gbj = GetLocalBuildingObjectByID(id);
            }
            else
            {
                gbj = Instantiate(rec.BuildingPrefab, transform);
            }
            var build = gbj.GetComponent<Building>();
            var manager = gbj.GetComponent<BuildingManager>();
            manager.WasLoadedBySaveFile = true;
            gbj.transform.SetPositionAndRotation(pos, Quaternion.Euler(rot));
            var paintables = TryGetPaintables(build);
            if (colorPaint != null)
            {
                for (int i = 0; i < colorPaint.Length; i++)
                {
                    if (string.IsNullOrEmpty(colorPaint[i])) break;

                    // Entries are matched to paintables by index, which works because save and
                    // load both build the list with TryGetPaintables.
                    paintables[i].ReadAdditionaInfoFromSave(colorPaint[i]);

                    // For local buildings, every repair element is repaired with true, and this
                    // happens for each non-empty paint entry.
                    if (islocal)
                    {
                        var te = gbj.GetComponentsInChildren<BuildingRepairElement>(true);
                        foreach (var repairElement in te)
                        {
                            repairElement.RepairAll(true);
                        }
                    }

                }
            }
            // A repaired building connects PostLoad to mesh combining and gets its extra data
            // after a delay. An unrepaired building gets its repair element states back by index
            // and its scaffolding data after a shorter delay.
            if (stage)
            {
                foreach (var mp in paintables)
                    build.OnCombineMesh += mp.PostLoad;
                StartCoroutine(DelayLoadInfo(addInfo, build, paintables));
            }
            else
            {
                var repa = gbj.GetComponentsInChildren<BuildingRepairElement>(true);
                manager.DestroyObjectCompletelyWithDelay();
                for (int i = 0; i < repairElms.Count - 1 && i < repa.Length; i++)
                {
                    var r = repairElms[i];
                    repa[i].SetByString(r);
                }


                StartCoroutine(DelayLoadScaffolding(addInfoScaffo, build));
            }
            // These run after the coroutines have started but before their first frame, so Setup
            // and OnScaffolding have run before any delayed data is applied.
            manager.SetRepaired = false;
            build.Setup(rec);
            build.OnScaffolding(-1, id, false);
            // The saved immunity flag replaces the value that Awake set for local buildings.
            build.SetImmuneToDestroy = isImmune;
        }

    }

    private IEnumerator DelayLoadInfo(string info, Building building, List<Paintable> paintables)
    {
        // Each yield waits one frame, so the data is applied after 30 frames.
        for (int i = 0; i < 30; i++)
        {
            yield return 0;
        }
        building.LoadAdditionalInfoFromSave(info);
        foreach (var paint in paintables)
        {
            paint.PostLoad();
        }
    }
    private IEnumerator DelayLoadScaffolding(string info, Building b)
    {
        // Waits 5 frames before applying the scaffolding data.
        for (int i = 0; i < 5; i++)
        {
            yield return 0;
        }
        b.LoadAddScaffolding(info);
    }

    /// <summary>
    /// GetComponentsInChildren also returns components on the object itself, so a Paintable on the
    /// root appears twice. Paintables on inactive children are left out.
    /// </summary>
    private List<Paintable> TryGetPaintables(Building b)
    {
        var r = new List<Paintable>();
        var paint = b.GetComponent<Paintable>();
        if (paint)
        {
            r.Add(paint);
        }
        var paintbles = b.GetComponentsInChildren<Paintable>();
        r.AddRange(paintbles);
        return r;
    }

    public void PostLoad()
    {
    }
}
