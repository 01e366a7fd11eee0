/*
 * Represents a scene object that can be destroyed once, hiding itself and adding its recycled
 * ingredients to the player's inventory. It also takes part in the save system. CanBeDestroyed
 * gates destruction on the in-scene flag and the destroyed flag. OnDestroyed sets that flag, which
 * the save string encodes and PostLoad checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class InSceneDestructible : MonoBehaviour, IInteractive, ISaveObject
{
    [SerializeField] private bool m_bIsInScene;
    [SerializeField] private Ingredient[] m_RecycledResources;

    private bool m_bDestroyed;
    public bool CanBeDestroyed()
    {
        // Only objects marked as in-scene and not yet destroyed qualify, so a second destruction
        // is refused.
        return m_bIsInScene && !m_bDestroyed;
    }

    public void OnDestroyed()
    {
        m_bDestroyed = true;
        gameObject.SetActive(false);
        foreach (Ingredient ingredient in m_RecycledResources)
        {
            // The int cast drops any fraction, so an amount of 2.7 gives 2 items to both the
            // inventory and the displayed count.
            Player.Instance.Inventory.AddItemsToInventory(ingredient._itemData, (int)ingredient._fAmount);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, (int)ingredient._fAmount, true);

        }
    }

    public virtual void GetInteractions(List<Interaction> list)
    {

    }


    #region SAVE_SYSTEM
    public int SaveID { get; set; }


    public virtual bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    public virtual string GiveAdditionalInfoSave()
    {
        // Concatenating null with a string yields just "1" when destroyed or "0" otherwise.
        return null + (m_bDestroyed?"1":"0");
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
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public virtual void PostLoad()
    {
        // Hides the object again after loading when it is recorded as destroyed.
        if(m_bDestroyed)
        {
            gameObject.SetActive(false);
        }
    }
    #endregion

}
