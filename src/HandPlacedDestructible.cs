/*
 * Lets a hand-placed scene object be cleared by tools and remembers that it was cleared across
 * saves. Foliage disappears when struck by a scythe, mower, harvester or pathmaker. A shovel
 * removes hard objects and digs up hidden ones, granting their loot and raising a quest event.
 * Removal only deactivates the object and sets m_bWasDestroyed, which the save methods write as
 * "1" or "0" and PostLoad applies again after loading. IsWatchedNow lets callers check whether a
 * named NPC is present to object.
 */
using UnityEngine;

public class HandPlacedDestructible : MonoBehaviour, ISaveObject
{
    public enum Type
    {
        Foilage = 0,
        HardObject,
        HiddenObject,
        _MAX
    }

    [SerializeField]
    private Type m_iType;

    [SerializeField]
    private Ingredient[] m_Loot;

    [Header("Watcher NPC (cannot open when he/she is present)")]
    [SerializeField]
    private string m_sNPCWatcherName = "";

    private bool m_bWasDestroyed;

    public bool WasDestroyed { get { return m_bWasDestroyed; } }

    public void OnStruckBy(Scythe scythe)
    {
        if (m_iType == Type.Foilage)
        {
            DestroyNow();
        }
    }

    public void OnStruckBy(Mower mower)
    {
        if (m_iType == Type.Foilage)
        {
            DestroyNow();
        }
    }

    public void OnStruckBy(Harvester harvester)
    {
        if (m_iType == Type.Foilage)
        {
            DestroyNow();
        }
    }

    public void OnStruckBy(Pathmaker pm)
    {
        if (m_iType == Type.Foilage)
        {
            DestroyNow();
        }
    }

    /// <summary>
    /// Shovel strikes do nothing to foliage; only HardObject and HiddenObject react.
    /// </summary>
    public void OnStruckBy(Shovel shovel)
    {
        if (m_iType == Type.HardObject)
        {
            DestroyNow();
        }
        else if (m_iType == Type.HiddenObject)
        {
            OnFound();
        }
    }

    public void DestroyNow()
    {
        // The object is deactivated rather than destroyed, so it stays in the scene for saving and
        // its flag remains readable.
        m_bWasDestroyed = true;
        gameObject.SetActive(false);
    }

    private void OnFound()
    {
        var len = m_Loot.Length;
        for (int i = 0; i < len; i++)
        {
            var ing = m_Loot[i];
            Player.Instance.Inventory.AddItemsToInventory(ing);
            // The amount is cast to int for the display, so a loot amount of 2.7 shows as 2.
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, true);
        }

        // Replace removes every "_0" in the name, so an object named "Stone_01" reports "Stone1".
        QuestManager.Instance.OnQuestEvent(Quest.Event.HiddenObjectUnearthed, name.Replace("_0", ""));

        DestroyNow();
    }

    public bool IsWatchedNow()
    {
        var ret = false;

        if (m_sNPCWatcherName != "")
        {
            GameObject NPC = null;
            var len = NPCDelayedBuffer.Instance.ListOfNPCs.Count;
            // The loop does not stop at a match, so if several NPCs share the name the last one
            // wins.
            for (int ii = 0; ii < len; ii++)
            {
                if (NPCDelayedBuffer.Instance.ListOfNPCs[ii].NPCName == m_sNPCWatcherName)
                {
                    NPC = NPCDelayedBuffer.Instance.ListOfNPCs[ii].NPCGO;
                }
            }

            // An unknown name is logged and treated as not watched; a found NPC counts only while
            // it is active and not in a running-away or fall-and-stand-up state.
            if (NPC == null)
            {
                Debug.LogError("Unable to find NPC '" + m_sNPCWatcherName + "'");
            }
            else if (NPC.activeSelf)
            {

                var ai = NPC.GetComponent<AINPC>();

                if (ai.CurrentStateType != typeof(RunningAwayHumanoidState) && ai.CurrentStateType != typeof(FallStandUpState))
                {
                    ret = true;
                }
            }
        }

        return ret;
    }

    public void OnWatcherReaction()
    {
        Player.Instance.SpeakAbility.Speak("WatcherNPC_" + m_sNPCWatcherName);
    }

    public int SaveID { get; set; }

    public virtual bool IgnoreSave { set; get; }

    public bool LoadedBySave { get; set; }

    public virtual string GiveAdditionalInfoSave()
    {
        return (m_bWasDestroyed ? "1" : "0") ?? "";
    }

    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public void SetLoadedBySave(bool b = true)
    {
        LoadedBySave = b;
    }

    public virtual string[] ReadAdditionaInfoFromSave(string info)
    {
        // Any text other than exactly "1", including null or empty, loads as not destroyed.
        m_bWasDestroyed = (info == "1");
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public virtual void PostLoad()
    {
        // Restores the cleared state after loading by deactivating the object again.
        if (m_bWasDestroyed)
        {
            DestroyNow();
        }
    }
}
