/*
 * Keeps a pool of NPC GameObjects, filled in the inspector, that other code borrows by name and
 * hands back. GetNPCByName marks an entry taken and returns its object. ReturnNPC finds the entry
 * by name or by object and resets it through BasicReturnNPC, parking it inactive under this
 * object. List order is also the identity used by save data: SaveInformation writes one record per
 * NPC in list order, and LoadInformation reads each record's leading index to pick the NPC. It
 * also tracks registered NPCHome objects, averages player relations over the pool, and can draw a
 * debug panel showing which NPC bodies have loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NPCDelayedBuffer : MonoBehaviour, ISaveManager
{
    /// <summary>
    /// Set in Awake to the most recently awoken instance, with no check for a second one.
    /// </summary>
    public static NPCDelayedBuffer Instance;


    /// <summary>
    /// Order matters: each entry's index is handed to its RMCustomAIPath in Awake and is the id
    /// written into save records.
    /// </summary>
    [SerializeField] private List<NPCByString> _listOfNPCs = new List<NPCByString>();
    /// <summary>
    /// Not serialized; it fills only through AddHome and shrinks only through RemoveNPCHome.
    /// </summary>
    private List<NPCHome> _npcHomes = new List<NPCHome>();

    //----debug

    private bool _debugMode = false;
    /// <summary>
    /// One entry per NPC, sized in Awake to the list count, refreshed each frame by Update while
    /// debug mode is on, and read by OnGUI.
    /// </summary>
    private (string,bool)[] _npcDebugInfo;

    /// <summary>
    /// Parking position for NPCs not in use, applied in Awake and again whenever an NPC is
    /// returned.
    /// </summary>
    private Vector3 _npcPos = new Vector3(0, -500, 0);
    GUIStyle _guiStyle = new GUIStyle();
    //----debug

    public (int,int) LoadedSeasonID { get; set; } = (-1,-1);

    #region Properties
    public List<NPCByString> ListOfNPCs { get => _listOfNPCs; }
    #endregion

    #region Debug
    public bool SetDebugMode { set { _debugMode = value; } }
    public bool GetDebugMode { get => _debugMode; }
    #endregion

    #region monobeh
    private void Awake()
    {
        Instance = this;

        // Each NPC's path script learns its own index and the highest index (count minus one, e.g.
        // 4 for five NPCs), then the NPC is moved to the parking position.
        for (int i = 0; i < _listOfNPCs.Count; i++)
        {
            RMCustomAIPath script = _listOfNPCs[i].NPCGO.GetComponent<RMCustomAIPath>();
            script.SetIndexFromManager = i;
            script.NuberOfAllNPCS = _listOfNPCs.Count - 1;
            _listOfNPCs[i].NPCGO.transform.position = _npcPos;
        }

        _guiStyle.fontSize = 20;
        _guiStyle.richText = true;

        _npcDebugInfo = new (string, bool)[_listOfNPCs.Count];
    }

    private void Start()
    {
        // Moves this buffer under the parent of the MultiSceneManager object, so
        // MultiSceneManager.Instance must already be set when Start runs.
        Transform parent = MultiSceneManager.Instance.transform.parent;
        transform.SetParent(parent);

    }

    private void Update()
    {
        if (_debugMode)
        {
            for (int i = 0; i < _listOfNPCs.Count; i++)
            {
                // Uses Unity's object-to-bool conversion: true when an NPCBodyUnpack exists on the
                // NPC or on any of its children.
                bool isDone = _listOfNPCs[i].NPCGO.GetComponentInChildren<NPCBodyUnpack>();
                _npcDebugInfo[i].Item1 = $"{_listOfNPCs[i].NPCName}, is body loaded: {isDone}";
                _npcDebugInfo[i].Item2 = isDone;
            }
        }
    }
    #endregion

    #region Get / Return system
    /// <summary>
    /// Returns the first entry whose name matches, or null when none matches or the entry is
    /// already taken. With ignoreTaken true, a taken NPC is still returned and its taken flag is
    /// left unchanged.
    /// </summary>
    public GameObject GetNPCByName(string name, bool ignoreTaken = false)
    {
        int index = -1;

        for (int i = 0; i < _listOfNPCs.Count; i++)
        {
            if (_listOfNPCs[i].NPCName == name)
            {
                index = i;
                break;
            }
        }

        if (index == -1)
        {
            Debug.Log("NPC Delayed Buffer:Get: I cant find NPC with name: " + name);
            return null;
        }
        else if (_listOfNPCs[index].IsTaken && !ignoreTaken)
        {
            Debug.Log("NPC Delayed Buffer:Get: NPC with this name was aldready taken: " + name);
            return null;
        }
        else
        {
            // NPCByString is a struct, so the list indexer yields a copy; the changed copy must be
            // written back or the taken flag would be lost.
            NPCByString temp = _listOfNPCs[index];

            if (!ignoreTaken)
            {
                temp.IsTaken = true;
            }

            _listOfNPCs[index] = temp;

            return temp.NPCGO;
        }
    }

    /// <summary>
    /// Compares each NPC's AINPC component with the given one; when nothing matches it logs an
    /// error and returns null.
    /// </summary>
    public string GetNPCNameByAI(AINPC aiNPC)
    {
        foreach (NPCByString npcGO in _listOfNPCs)
        {
            if (npcGO.NPCGO.GetComponent<AINPC>() == aiNPC)
            {
                return npcGO.NPCName;
            }
        }

        Debug.LogError($"GetNPCNameByAI: there is no name for NPC: {aiNPC}");

        return null;
    }

    /// <summary>
    /// Compares the name of each NPC's AINPC component, which is its GameObject's name, and returns
    /// the first match.
    /// </summary>
    public GameObject GetNPCByGameObjectName(string sName)
    {
        foreach (NPCByString npcGO in _listOfNPCs)
        {
            if (npcGO.NPCGO.GetComponent<AINPC>().name == sName)
            {
                return npcGO.NPCGO;
            }
        }

        Debug.LogError($"GetNPCByGameObjectName: there is no NPC go named: {sName}");
        return null;
    }

    public void ReturnNPC(string name)
    {
        // Nothing is reset while QuitManager reports that the application is quitting.
        if (QuitManager.GetIsApplicationQuitting)
        {
            return;
        }

        int index = -1;

        for (int i = 0; i < _listOfNPCs.Count; i++)
        {
            if (_listOfNPCs[i].NPCName == name)
            {
                index = i;
                break;
            }
        }

        if (index == -1)
        {
            Debug.Log("NPC Delayed Buffer:Return: I cant find NPC with name: " + name);
            return;
        }
        else
        {
            _listOfNPCs[index] = BasicReturnNPC(_listOfNPCs[index]);
        }
    }

    /// <summary>
    /// Works like the name overload but matches by object reference; an object that is not in the
    /// pool is only logged.
    /// </summary>
    public void ReturnNPC(GameObject go)
    {
        if (QuitManager.GetIsApplicationQuitting)
        {
            return;
        }

        int index = -1;

        for (int i = 0; i < _listOfNPCs.Count; i++)
        {
            if (_listOfNPCs[i].NPCGO == go)
            {
                index = i;
                break;
            }
        }

        if (index == -1)
        {
            Debug.Log("NPC Delayed Buffer:Return: I cant find NPC with gameObject: " + go.name);
            return;
        }
        else
        {
            _listOfNPCs[index] = BasicReturnNPC(_listOfNPCs[index]);
        }
    }

    /// <summary>
    /// Resets a pooled NPC: re-parents it under this buffer, deactivates it, moves it to the
    /// parking position with identity rotation, switches its AI to idle, rebinds its Animator and
    /// clears the taken flag. It returns the modified copy, which the caller stores back into the
    /// list.
    /// </summary>
    private NPCByString BasicReturnNPC(NPCByString npc)
    {
        npc.NPCGO.transform.SetParent(transform);
        npc.NPCGO.SetActive(false);
        npc.NPCGO.transform.position = _npcPos;
        npc.NPCGO.transform.rotation = Quaternion.identity;
        npc.NPCGO.GetComponent<AINPC>().ChangeToIdle();
        npc.NPCGO.GetComponent<Animator>().Rebind();
        npc.IsTaken = false;

        return npc;
    }

    [System.Serializable]
    public struct NPCByString
    {
        public GameObject NPCGO;
        public string NPCName;
        /// <summary>
        /// An auto-property, so Unity does not serialize it; every entry starts untaken when the
        /// scene loads.
        /// </summary>
        public bool IsTaken { get; set; }

        public NPCByString(GameObject go, string name, bool isTaken = false)
        {
            NPCGO = go;
            NPCName = name;
            IsTaken = isTaken;
        }
    }

    #endregion

    #region Debug_Panel
    private void OnGUI()
    {
        if (_debugMode)
        {
            foreach ((string,bool) npc in _npcDebugInfo)
            {
                if (npc.Item2)
                {
                    GUILayout.Label($"<color=green>{npc.Item1}</color>", _guiStyle);
                }
                else
                {
                    GUILayout.Label($"<color=red>{npc.Item1}</color>", _guiStyle);
                }
            }
        }
    }
    #endregion

    #region NPC_Home
    /// <summary>
    /// Returns the first registered home whose transform name matches, or null after logging a
    /// message.
    /// </summary>
    public NPCHome FindNPCHomeByName(string homeName)
    {
        NPCHome temp = _npcHomes.Find(x => x.transform.name == homeName);

        if (temp == null)
        {
            Debug.Log("NPC Delayed Buffer: There is no home on the list with name: " + homeName);
        }

        return temp;
    }

    /// <summary>
    /// Skips a home that is already registered, so each home appears once.
    /// </summary>
    public void AddHome(NPCHome homeIN)
    {
        if (!_npcHomes.Contains(homeIN))
        {
            _npcHomes.Add(homeIN);
        }
    }

    public void RemoveNPCHome(NPCHome homeIN)
    {
        _npcHomes.Remove(homeIN);
    }

    #endregion

    #region Relations
    /// <summary>
    /// The average relations divided by 100, e.g. an average of 51 gives 0.51.
    /// </summary>
    public float GetAverageRelationsNorm()
    {
        float relations = GetAverageRelations() / 100f;
        return relations;
    }

    public int GetAverageRelations()
    {
        int relations = 0;

        for (int i = 0; i < _listOfNPCs.Count; i++)
        {
            relations += _listOfNPCs[i].NPCGO.GetComponent<AINPC>().PlayerRelations;
        }

        // Rounds up: a total of 101 over 2 NPCs gives 50.5, stored as 51. An empty list divides by
        // zero and yields a float NaN or infinity before CeilToInt makes it an int.
        relations = Mathf.CeilToInt(relations / (float)_listOfNPCs.Count);
        return relations;
    }
    #endregion

    #region Save
    /// <summary>
    /// NPC HP,IsBeaten, lastHPRegenTime, RandomMadeItemContainer, StoryID, Relations,WasPlayerAgressive, LastTimePlayerWasAgressive
    /// </summary>
    /// <returns></returns>
    public string SaveInformation()
    {
        //HP, IsBeaten

        string information = null;
        string container;

        // Writes one record per NPC in list order, with fields joined by '_' and each record ended
        // by '^'. The 11 fields are: index, HP, beaten flag, last regen time, loot container text,
        // story text id, relations, aggressive flag, last aggressive time, engaged flag and dress
        // data name.
        for (int i = 0; i < ListOfNPCs.Count; i++)
        {
            GameObject go = ListOfNPCs[i].NPCGO;

            AIHealth health = go.GetComponent<AIHealth>();

            RandomLootNPC randomLootNPC = go.GetComponent<RandomLootNPC>();
            AINPC aiNPC = go.GetComponent<AINPC>();

            //make container - if there is items to save
            if (randomLootNPC.ItemContainer != null)
            {
                container = randomLootNPC.ItemContainer.GetContentInfoInString();
            }
            else
            {
                container = "";
            }

            int storytextID = aiNPC.StoryTextID;
            int relations = aiNPC.PlayerRelations;
            bool wasPlayerAgressive = aiNPC.PlayerWasAgressive;
            System.DateTime LastTimePlayerWasAgressive = aiNPC.LastTimePlayerWasAgressive;

            information += i + "_" + health.HP + "_" + aiNPC.IsBeaten.ToString() + "_" + Utils.DateTimeToString(health.LastHPRegenTime,GameManager.Instance.CurrentDateStringCulture) + 
                "_" + container + "_" + storytextID + "_" + relations + "_" + wasPlayerAgressive.ToString() + "_" + Utils.DateTimeToString(LastTimePlayerWasAgressive, GameManager.Instance.CurrentDateStringCulture) + 
                "_" + aiNPC.GetEngaged.ToString() + "_" + aiNPC.GetDressDataName() + "^";
        }
        // Drops the '^' after the last record, so splitting on '^' yields exactly one part per
        // NPC.
        information = information.Remove(information.Length - 1, 1);

        return information;
    }

    /// <summary>
    /// Loading NPC. Format: id + "_" + HP + "_" + AINPC.IsBeaten
    /// </summary>
    /// <param name="info"></param>
    public void LoadInformation(string info)
    {
        //split for items
        string[] item = info.Split('^');

        //splr for info in item
        for (int i = 0; i < item.Length; i++)
        {
            // Fields 0 to 8 are required; field 9 (engaged) and field 10 (dress name) are read
            // only when present.
            string[] elements = item[i].Split('_');

            // A short record stops loading of that record and of every later one; records already
            // processed stay applied.
            if (elements.Length < 9)
            {
                Debug.LogError("NPC Delayed Buffer: We are not loading more NPCs bcs of error in items with char: ^.Index out of bounds");
                return;
            }

            // Any parts beyond 11 are treated as belonging to the loot container field. E.g. 13
            // parts give delta 2: parts 5 and 6 are joined back onto part 4 with '_', then index 5
            // is removed twice, so the remaining fields move back to places 5 to 10.
            if (elements.Length > 11)
            {
                //if there are NPCGameObject changes. Correct it and make it "compatible".
                int delta = elements.Length - 11;
                for (int j = 5; j < 5 + delta; j++)
                {
                    elements[4] += "_" + elements[j];
                }

                List<string> listElements = elements.ToList();

                for (int r = 0; r < delta; r++)
                {
                    listElements.RemoveAt(5);
                }

                elements = listElements.ToArray();
            }

            int id = Utils.StringToInt(elements[0]);
            int hp = Utils.StringToInt(elements[1]);
            bool isBeaten = bool.Parse(elements[2]);
            System.DateTime lastRegenTime = Utils.StringToDateTime(elements[3], GameManager.Instance.CurrentDateStringCulture);
            string lootcontainer = elements[4];

            int storyTextID = Utils.StringToInt(elements[5]);
            int relations = Utils.StringToInt(elements[6]);
            bool wasAgressive = bool.Parse(elements[7]);
            System.DateTime LastAgressiveTime = Utils.StringToDateTime(elements[8], GameManager.Instance.CurrentDateStringCulture);



            // The saved index selects the NPC, so the list must be in the same order as when it
            // was saved; an index past the end of the list throws.
            GameObject npc = ListOfNPCs[id].NPCGO;
            AIHealth aiHealth = npc.GetComponent<AIHealth>();
            AINPC aiState = npc.GetComponent<AINPC>();
            RandomLootNPC randomLootNPC = npc.GetComponent<RandomLootNPC>();

            if (elements.Length > 9)
            {
                aiState.SetEngaged = bool.Parse(elements[9]);
            }

            // A saved HP of 0 is not restored as 0; the NPC is restored through MakeBarelyHealthy
            // instead.
            if (hp == 0)
            {
                aiHealth.MakeBarelyHealthy();
            }
            else
            {
                aiHealth.SetHP(hp);
            }

            aiState.SetBeaten(isBeaten);
            aiHealth.SetLastHPRegen(lastRegenTime);
            aiState.SetStoryTextID = storyTextID;
            aiState.SetPlayerRelations = relations;
            aiState.SetPlayerWasAgressive = wasAgressive;
            aiState.SetLastTimePlayerWasAgressive = LastAgressiveTime;
            aiState.LoadedBySave = true;

            randomLootNPC.ReadAdditionaInfoFromSave(lootcontainer);

            if(elements.Length > 10)
            {
                // "NULL" is treated as no dress; any other name is looked up through
                // SaveFileManager.
                if (elements[10] != "NULL")
                {
                    aiState.SetDressData(SaveFileManager.Instance.GetItemDataByString(elements[10]));
                }
            }
        }
    }

    
    #endregion

    public void PostLoad()
    {
    }
}
