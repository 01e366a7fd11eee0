/*
 * Interactive grave with a dirty or clean state that is saved and restored. While dirty it offers
 * CleanUp, which clears the state, hides the trash, reports the quest event and gives the player
 * each configured ingredient. While clean it offers Info, which makes the player speak and
 * notifies QuestManager. Refresh ties the trash parent's active state to m_bDirty and runs on
 * Awake and after every change. The save pipeline stores the state as "1" or "0" and reads it back
 * through SetDirty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParentsGrave : MonoBehaviour, IInteractive, ISaveObject
{
#pragma warning disable CS0649
    [SerializeField]
	private Transform m_tTrashParent;
	[SerializeField]
    private Ingredient[] m_ResultingItems;
#pragma warning restore CS0649

	private bool m_bDirty;

	public static ParentsGrave Instance;

	void Awake()
	{
		// The last instance to wake becomes Instance. Because m_bDirty starts false, the Refresh
		// call here hides the trash until SetDirty or a save load marks the grave dirty.
		Instance = this;

        Refresh();
	}

    void Start()
    {
        SendRequestID();
    }

    public void GetInteractions(List<Interaction> list)
	{
        // Exactly one interaction is offered, chosen by the current state.
        if(m_bDirty)
            list.Add(new Interaction( "CleanUp", null, gameObject, CleanUp));
        else
            list.Add(new Interaction("Info", null, gameObject, Info));
    }

	//Sets the grave as clean, refreshes the trash objects and provides the items
	void CleanUp()
	{
		// The state is cleared before the rewards are given, so the next GetInteractions offers
		// Info instead of CleanUp.
		m_bDirty = false;
		Refresh();
        
        QuestManager.Instance.OnQuestEvent(Quest.Event.GraveCleanedUp);
        
        Inventory playerInventory = Player.Instance.Inventory;
        for(int i = 0; i < m_ResultingItems.Length; ++i)
        {
            // _fAmount is truncated to int, so 2.7 gives 2 items. The same count is shown in the
            // inventory popup.
            playerInventory.AddItemsToInventory(m_ResultingItems[i]._itemData, (int)m_ResultingItems[i]._fAmount);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_ResultingItems[i]._itemData.Icon, (int)m_ResultingItems[i]._fAmount, true);
        }
    }

    void Info()
    {
        Player.Instance.SpeakAbility.Speak("Info_ParentsCross");
        QuestManager.Instance.OnParentsGraveVisited();
    }
    
    void Refresh()
	{
		m_tTrashParent.gameObject.SetActive(m_bDirty);
	}

    public void SetDirty(bool b)
    {
        m_bDirty = b;

        Refresh();
    }
    #region ISaveObject
    public int SaveID { get; set; }

    public virtual bool IgnoreSave { get; set; }

    public bool LoadedBySave { get; set; }
    
    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public virtual string GiveAdditionalInfoSave()
    {
        // A clean grave saves as "0" and a dirty one as "1".
        if (!m_bDirty)
            return "0";

        return "1";
    }

    public virtual string[] ReadAdditionaInfoFromSave(string info)
    {
        // Any string other than "1", including null, loads as clean, and the method always returns
        // null.
        SetDirty(info == "1");
        return null;
    }
    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    //Not used, but necessary for the saving pipeline
    public virtual void PostLoad()
    {
    }
    #endregion
}
