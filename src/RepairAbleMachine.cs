/*
 * Tracks a machine made of repairable parts, each with a fault state of Working, Damaged or
 * Missing, and controls how those parts look and whether they can be interacted with. OnEnable
 * attaches a RepairElement to each part and caches its original materials. Update then
 * re-evaluates repair status each frame. It turns repair mode on while a player carrying a
 * WrenchHoldingBehaviour is inside the presence detector and some part is not Working, and off
 * otherwise. Fault changes come through SetPart, SetAllParts and the random damage methods, each
 * of which rewrites the part's struct in the list and reapplies visuals via Refresh. The machine's
 * own layer doubles as the repair-mode flag, and fault states are saved and restored as an
 * index|fault string through ISaveObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RepairAbleMachine : MonoBehaviour, ISaveObject
{
    [SerializeField] private Material _missingObjectMaterial;
    [SerializeField] private List<ObjectToRepairInfo> _objectsToRepairInfoList;
    [SerializeField] private ObjectPresenceDetector _playerPresenceDetector;

    private Player _player;
    [SerializeField] private List<GameObject> _disableAfterRepair;
    [SerializeField] private List<MonoBehaviour> m_CompsToDisableAfterRepair;
    [SerializeField] private List<Collider> m_CollidersToDisableAfterRepair;
    /// <summary>
    /// Parts below this list index are never picked by DamageRandomFreeElement; with 5 parts and a
    /// value of 2, only indexes 2, 3 and 4 can be damaged.
    /// </summary>
    [SerializeField] private int _freeIndex;
    /// <summary>
    /// Invoked by CheckIsRepairedUpdate on the frame the machine changes from not repaired to
    /// repaired.
    /// </summary>
    public Action OnRepaired { get; set; }
    public List<ObjectToRepairInfo> ObjectToRepairInfoList => _objectsToRepairInfoList;

    /// <summary>
    /// Unity layer indices, where 0 and 2 are Unity's built-in Default and Ignore Raycast layers.
    /// The machine's own layer tells EnableRepairMode and DisableRepairMode which mode is currently
    /// active.
    /// </summary>
    private const int _defaultLayer = 0;
    private const int _ignoreRaycastLayer = 2;
    private const int _itemLayer = 10;

    public bool IsRepaired { get; private set; }
    /// <summary>
    /// Set once OnEnable has finished setup, so disabling and re-enabling the component does not
    /// rebind callbacks or recache materials.
    /// </summary>
    private bool _hasBeenSet { get; set; }
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    /// <summary>
    /// Start runs once per component lifetime, so the save ID is requested once.
    /// </summary>
    private void Start()
    {
        SendRequestID();
    }

    private void OnEnable()
    {
        if (_hasBeenSet) return;

        // The detector's callbacks are assigned rather than added, so any earlier handler on it is
        // replaced.
        _playerPresenceDetector.OnPlayerEnter = OnPlayerEnter;
        _playerPresenceDetector.OnPlayerExit = OnPlayerExit;

        for (int i = 0; i < ObjectToRepairInfoList.Count; i++)
        {
            // A RepairElement is only created and given its requirement lists when the part lacks
            // one; an existing component is kept as configured.
            RepairElement repairElement = ObjectToRepairInfoList[i].ObjectSetup.GetComponent<RepairElement>();
            if (repairElement == null)
            {
                repairElement = ObjectToRepairInfoList[i].ObjectSetup.AddComponent<RepairElement>();
                if (ObjectToRepairInfoList[i].Info != null)
                {
                    repairElement.GenerateListOfRequirements(ObjectToRepairInfoList[i].Info.RequiredItemsWhenDamaged, ObjectToRepairInfoList[i].Info.RequiredItemsWhenMissing);
                }
                repairElement.SetRepairAbleMachine(this);
            }

            // ObjectToRepairInfo is a struct, so the list indexer returns a copy. The copy is
            // edited and written back at the end of the iteration; without that, the cached
            // materials would be lost.
            var objectSetupStruct = ObjectToRepairInfoList[i];
            // These cached materials are the part's original look, restored for Working and
            // Damaged parts after the missing material was shown. Reading renderer.material gives
            // each renderer its own material instance.
            if (objectSetupStruct.CustomMeshRenderer.Length == 0)
            {
                objectSetupStruct.BasicMaterial = new Material[1];
                objectSetupStruct.BasicMaterial[0] = objectSetupStruct.ObjectSetup.GetComponent<MeshRenderer>().material;
            }
            else
            {
                objectSetupStruct.BasicMaterial = new Material[objectSetupStruct.CustomMeshRenderer.Length];
                for (int j = 0; j < objectSetupStruct.CustomMeshRenderer.Length; j++)
                {
                    objectSetupStruct.BasicMaterial[j] = objectSetupStruct.CustomMeshRenderer[j].material;
                }
            }
            ObjectToRepairInfoList[i] = objectSetupStruct;
        }

        // Passing true applies every part's visuals even if the machine already sits on the item
        // layer.
        DisableRepairMode(true);
        _hasBeenSet = true;
        // CheckIsDamaged returns false for an empty list, so a machine with no parts starts
        // repaired.
        IsRepaired = !CheckIsDamaged();
    }

    private void Update()
    {
        // Runs before the toggle so the after-repair objects follow the status computed this
        // frame.
        CheckIsRepairedUpdate();
        UpdateObjectsToDisableAfterRepair(!IsRepaired);

        if (_player != null)
        {
            // Repair mode needs the player to carry a WrenchHoldingBehaviour component; without
            // one, or once every part is Working, the mode is turned off. These calls repeat every
            // frame but return early once the machine's layer already matches the wanted mode.
            if (!_player.GetComponent<WrenchHoldingBehaviour>()) //Check if player has a wrench in hands
            {
                DisableRepairMode();
            }
            else
            {
                if (IsRepaired)
                {
                    DisableRepairMode();
                }
                else
                {
                    EnableRepairMode();
                }
            }
        }
        else
        {
            DisableRepairMode();
        }
    }

    public void SetPart(RepairElement repairElement, ObjectToRepairInfo.TypeOfFault typeOfFault = ObjectToRepairInfo.TypeOfFault.Working)
    {
        // Parts are matched by the GameObject the RepairElement sits on.
        int index = _objectsToRepairInfoList.FindIndex(x => x.ObjectSetup == repairElement.gameObject);
        var objectSetupInfo = _objectsToRepairInfoList[index];
        objectSetupInfo.Fault = typeOfFault;
        _objectsToRepairInfoList[index] = objectSetupInfo;
        Refresh();
    }

    public void RepairAll()
    {
        SetAllParts(ObjectToRepairInfo.TypeOfFault.Working);
    }

    public void SetAllParts(ObjectToRepairInfo.TypeOfFault typeOfFault)
    {
        for (int i = 0; i < _objectsToRepairInfoList.Count; i++)
        {
            var objectSetupInfo = _objectsToRepairInfoList[i];
            objectSetupInfo.Fault = typeOfFault;
            _objectsToRepairInfoList[i] = objectSetupInfo;
        }
        Refresh();
    }

    /// <summary>
    /// Gathers the indexes of all Working parts and turns one of them Damaged. Integer Random.Range
    /// excludes its upper bound, so with working indexes {1, 4} random is 0 or 1, picking part 1 or
    /// part 4.
    /// </summary>
    public void DamageRandomElement()
    {
        List<int> indexesWithWorkingObjects = new List<int>();

        //Search the random element from objects with working state
        for (int i = 0; i < _objectsToRepairInfoList.Count; i++)
        {
            if(_objectsToRepairInfoList[i].Fault == ObjectToRepairInfo.TypeOfFault.Working)
            {
                indexesWithWorkingObjects.Add(i);
            }
        }

        int random = UnityEngine.Random.Range(0, indexesWithWorkingObjects.Count);
        int index = indexesWithWorkingObjects[random];
        var objectSetupInfo = _objectsToRepairInfoList[index];
        objectSetupInfo.Fault = ObjectToRepairInfo.TypeOfFault.Damaged;
        _objectsToRepairInfoList[index] = objectSetupInfo;
        Refresh();
    }

    public void DamageRandomFreeElement()
    {
        // Same selection as DamageRandomElement, but the search starts at _freeIndex so earlier
        // parts are left untouched.
        List<int> indexesWithWorkingObjects = new List<int>();

        //Search the random element from objects with working state
        for (int i = _freeIndex; i < _objectsToRepairInfoList.Count; i++)
        {
            if (_objectsToRepairInfoList[i].Fault == ObjectToRepairInfo.TypeOfFault.Working)
            {
                indexesWithWorkingObjects.Add(i);
            }
        }

        int random = UnityEngine.Random.Range(0, indexesWithWorkingObjects.Count);
        int index = indexesWithWorkingObjects[random];
        var objectSetupInfo = _objectsToRepairInfoList[index];
        objectSetupInfo.Fault = ObjectToRepairInfo.TypeOfFault.Damaged;
        _objectsToRepairInfoList[index] = objectSetupInfo;
        Refresh();
    }

    public ObjectToRepairInfo.TypeOfFault GetTypeOfFaultByObject(GameObject go)
    {
        // If no part matches, Find returns a default struct whose Fault is Damaged, the enum's
        // first member.
        return _objectsToRepairInfoList.Find(x => x.ObjectSetup == go).Fault;
    }

    private void EnableRepairMode()
    {
        // The early return keeps repeated calls from Update cheap. Moving the machine to Ignore
        // Raycast lets raycasts pass its own collider while faulty parts sit on the item layer.
        if (gameObject.layer == _ignoreRaycastLayer) return;
        gameObject.layer = _ignoreRaycastLayer;

        foreach (ObjectToRepairInfo objectSetup in _objectsToRepairInfoList)
        {
            // Working parts become non-interactive; every other part gets its collider enabled by
            // EnableRepairElement.
            if (objectSetup.Fault == ObjectToRepairInfo.TypeOfFault.Working)
            {
                objectSetup.ObjectSetup.GetComponent<Collider>().enabled = false;
            }
            else
            {
                EnableRepairElement(objectSetup);
            }
        }
    }

    private void DisableRepairMode(bool first = false)
    {
        // The item layer marks repair mode as off; first bypasses that check so Refresh and
        // OnEnable reapply every part's visuals.
        if (!first && gameObject.layer == _itemLayer) return;
        gameObject.layer = _itemLayer;
        foreach (ObjectToRepairInfo objectSetup in _objectsToRepairInfoList)
        {
            DisableRepairElement(objectSetup);
        }
    }

    /// <summary>
    /// Makes a faulty part visible and hittable by raycasts. Damaged parts get a red outline over
    /// their original materials, while Missing parts are activated and shown with
    /// _missingObjectMaterial. In both cases the part ends on the item layer with its collider
    /// enabled.
    /// </summary>
    private void EnableRepairElement(ObjectToRepairInfo objectIN)
    {
        GameObject objectSetup = objectIN.ObjectSetup;
        RepairElement repairElement = objectSetup.GetComponent<RepairElement>();
        ObjectToRepairInfo.TypeOfFault typeOfFault = objectIN.Fault;
        objectSetup.SetActive(true);
        Outline outline = objectSetup.GetComponent<Outline>();

        switch (typeOfFault)
        {
            case ObjectToRepairInfo.TypeOfFault.Working:
                break;
            case ObjectToRepairInfo.TypeOfFault.Damaged:

                if (outline == null)
                {
                    outline = objectSetup.AddComponent<Outline>();
                }
                outline.OutlineColor = Color.red;
                outline.OutlineMode = Outline.Mode.OutlineAll;

                // With no custom renderers, the part's own MeshRenderer uses BasicMaterial[0];
                // otherwise renderers and cached materials pair up by index, as cached in
                // OnEnable.
                if (objectIN.CustomMeshRenderer.Length == 0)
                {
                    objectIN.ObjectSetup.GetComponent<MeshRenderer>().material = objectIN.BasicMaterial[0];
                }
                else
                {
                    for (int i = 0; i < objectIN.CustomMeshRenderer.Length; i++)
                    {
                        objectIN.CustomMeshRenderer[i].material = objectIN.BasicMaterial[i];
                    }
                }
                break;
            case ObjectToRepairInfo.TypeOfFault.Missing:
                if (outline != null)
                {
                    Destroy(outline);
                }
                if (objectIN.CustomMeshRenderer.Length == 0)
                {
                    objectIN.ObjectSetup.GetComponent<MeshRenderer>().material = _missingObjectMaterial;
                }
                else
                {
                    for (int i = 0; i < objectIN.CustomMeshRenderer.Length; i++)
                    {
                        objectIN.CustomMeshRenderer[i].material = _missingObjectMaterial;
                    }
                }
                break;
            default:
                break;
        }

        objectSetup.layer = _itemLayer;
        objectSetup.GetComponent<Collider>().enabled = true;
    }

    /// <summary>
    /// Returns a part to its normal in-world state. The outline is removed, Working and Damaged
    /// parts are shown with their original materials, and Missing parts are deactivated. The part
    /// then moves to the Default layer with its collider off.
    /// </summary>
    private void DisableRepairElement(ObjectToRepairInfo objectIN)
    {
        GameObject objectSetup = objectIN.ObjectSetup;
        ObjectToRepairInfo.TypeOfFault typeOfFault = objectIN.Fault;
        var outline = objectSetup.GetComponent<Outline>();
        if (outline != null)
        {
            Destroy(outline);
        }

        // ConnectedPart is one-based, with 0 meaning none, so ConnectedPart 3 checks list index 2.
        // A part without Info whose connected part is Damaged or Missing is left as it is apart
        // from the outline removal.
        if(objectIN.Info == null && objectIN.ConnectedPart != 0)
        {
            int index = objectIN.ConnectedPart - 1;
            if(_objectsToRepairInfoList[index].Fault == ObjectToRepairInfo.TypeOfFault.Missing || _objectsToRepairInfoList[index].Fault == ObjectToRepairInfo.TypeOfFault.Damaged)
            {
                return;
            }
        }

        switch (typeOfFault)
        {
            case ObjectToRepairInfo.TypeOfFault.Working:
            case ObjectToRepairInfo.TypeOfFault.Damaged:
                if (objectIN.CustomMeshRenderer.Length == 0)
                {
                    objectIN.ObjectSetup.GetComponent<MeshRenderer>().material = objectIN.BasicMaterial[0];
                }
                else
                {
                    for (int i = 0; i < objectIN.CustomMeshRenderer.Length; i++)
                    {
                        objectIN.CustomMeshRenderer[i].material = objectIN.BasicMaterial[i];
                    }
                }
                objectSetup.SetActive(true);

                break;
            case ObjectToRepairInfo.TypeOfFault.Missing:
                objectSetup.SetActive(false);
                break;
            default:
                break;
        }

        objectSetup.layer = _defaultLayer;
        objectSetup.GetComponent<Collider>().enabled = false;
    }

    public void CheckIsRepairedUpdate()
    {
        bool isDamaged = CheckIsDamaged();

        // True only when IsRepaired is still false and no part is faulty, which is the transition
        // to repaired. It does not fire again while the machine stays repaired, nor when it
        // becomes damaged.
        if (IsRepaired != true && IsRepaired != !isDamaged)
        {
            //If it's not loaded say fitting phrase
            if(!SaveFileManager.IsLoading)
            {
                // The spoken line is skipped while a save is loading, but the quest notification
                // and OnRepaired still run.
                Player.Instance.SpeakAbility.Speak("Machine_Repaired");
            }
            QuestManager.Instance.OnPlayerRepairedMachine(name);

            OnRepaired?.Invoke();
        }


        // Stored after the check so the next call compares against this result.
        IsRepaired = !isDamaged;
    }

    private bool CheckIsDamaged()
    {
        // Returns true as soon as any part is not Working, and false when all parts are Working or
        // the list is empty.
        bool isDamaged = false;
        foreach (ObjectToRepairInfo objectSetup in _objectsToRepairInfoList)
        {
            if (objectSetup.Fault != ObjectToRepairInfo.TypeOfFault.Working)
            {
                isDamaged = true;
                break;
            }
            else
            {
                isDamaged = false;
            }
        }

        return isDamaged;
    }

    /// <summary>
    /// b is true while the machine is not repaired, so these objects, components and colliders stay
    /// active only until repair.
    /// </summary>
    private void UpdateObjectsToDisableAfterRepair(bool b)
    {
        foreach (var item in _disableAfterRepair)
        {
            item.SetActive(b);
        }
        foreach (var item in m_CompsToDisableAfterRepair)
        {
            item.enabled = b;
        }
        foreach (var item in m_CollidersToDisableAfterRepair)
        {
            item.enabled = b;
        }
    }

    private void OnPlayerEnter(Collider other)
    {
       // DetectPlayer stores the player in _player as a side effect, which Update relies on
       // afterwards.
       if(DetectPlayer(other))
        {
            if(_player.GetComponent<WrenchHoldingBehaviour>())
            {
                EnableRepairMode();
            }
        }
    }


    private void OnPlayerExit(Collider other)
    {
        if (DetectPlayer(other))
        {
            // Clearing _player makes Update keep repair mode off until a player enters again.
            _player = null;
            DisableRepairMode();
        }
    }

    private bool DetectPlayer(Collider coll)
    {
        var player = coll.GetComponent<Player>();
        if (player)
        {
            _player = player;
            return true;
        }
        return false;
    }

    private void Refresh()
    {
        // A forced DisableRepairMode reapplies the new fault states to all parts. If the player is
        // holding a wrench, Update switches repair mode back on next frame because the layer is no
        // longer Ignore Raycast.
        DisableRepairMode(true);
    }

    void DebugUpdate()
    {
        // Keys B, N and M set every part to Working, Missing and Damaged respectively.
        if (Input.GetKeyDown(KeyCode.B))
        {
            Debug.Log("Repair all");
            SetAllParts(ObjectToRepairInfo.TypeOfFault.Working);
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            Debug.Log("Missing All");
            SetAllParts(ObjectToRepairInfo.TypeOfFault.Missing);
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            Debug.Log("Damage All");
            SetAllParts(ObjectToRepairInfo.TypeOfFault.Damaged);
        }
    }


    /// <summary>
    /// Serialises each part as listIndex|faultValue joined by '&amp;', using the enum's integer
    /// values: Damaged 0, Missing 1, Working 2. Parts that are Working, Damaged and Missing give
    /// "0|2&amp;1|0&amp;2|1". The trailing separator is trimmed.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string saveString = null;

        for (int i = 0; i < _objectsToRepairInfoList.Count; i++)
        {
            int indexOfRepairElement = (int)_objectsToRepairInfoList[i].Fault;
            saveString += i + "|" + indexOfRepairElement + "&";
        }

        if(saveString.EndsWith("&")) saveString = saveString.Remove(saveString.Length - 1, 1);

        return saveString;
    }
    /// <summary>
    /// Parses the string from GiveAdditionalInfoSave and applies each fault through the part's
    /// RepairElement, stopping at the first empty entry. Repair status and the after-repair objects
    /// are then updated at once instead of waiting for Update. Always returns null.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        var faultEntries = info.Split('&');

        for (int i = 0; i < faultEntries.Length; i++)
        {
            if (faultEntries[i] == null || faultEntries[i] == "") break;
            var srep = faultEntries[i].Split('|');

            int indexOfElement = Utils.StringToInt(srep[0]);
            ObjectToRepairInfo.TypeOfFault typeOfFault = (ObjectToRepairInfo.TypeOfFault)Utils.StringToInt(srep[1]);
            RepairElement repairElement = _objectsToRepairInfoList[indexOfElement].ObjectSetup.GetComponent<RepairElement>();

            switch (typeOfFault)
            {
                case ObjectToRepairInfo.TypeOfFault.Working:
                    repairElement.MakeRepaired();
                    break;
                case ObjectToRepairInfo.TypeOfFault.Damaged:
                    repairElement.MakeDamaged();
                    break;
                case ObjectToRepairInfo.TypeOfFault.Missing:
                    repairElement.MakeMissing();
                    break;
                default:
                    break;
            }
        }

        CheckIsRepairedUpdate();
        UpdateObjectsToDisableAfterRepair(!IsRepaired);

        return null;
    }

    /// <summary>
    /// No custom name or database category is provided, and PostLoad does nothing.
    /// </summary>
    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }
    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }
    public void PostLoad()
    {
    }

    /// <summary>
    /// Per-part settings edited in the Inspector. Because it is a struct, any change must be
    /// written back into the list, as every mutator here does.
    /// </summary>
    [Serializable]
    public struct ObjectToRepairInfo
    {
        public enum TypeOfFault
        {
            Damaged, //Damaged if there is not enough items to repair this object, it's active by default
            Missing, //No object if there is no required items, it's destroyed by player or replaced by item
            Working
        }

        public GameObject ObjectSetup; // GameObject to have on scene
        public RepairObjectScriptableObject Info; // Scriptable object with information about fixes
        public Material[] BasicMaterial { get { return _currentMaterial; } set => _currentMaterial = value; } // Basic material to show if object is damaged, missing
        /// <summary>
        /// Unity does not serialise this private field, so it is empty until OnEnable fills it at
        /// runtime.
        /// </summary>
        private Material[] _currentMaterial;
        public MeshRenderer[] CustomMeshRenderer; //Custom mesh renderers if you need more than one mesh render on the object
        public int ConnectedPart; // Choose a part that is connected to current part for example a gearbox for the engine or item that is beckoned
        public TypeOfFault Fault; // Statement if is it working, missing
    }
}
