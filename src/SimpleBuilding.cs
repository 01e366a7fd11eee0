/*
 * A placed building that gives its building materials back to the player when it is demolished and
 * registers with the save system, while storing no extra save data of its own. Awake moves the
 * listed colliders onto layer 13, and Start, one frame later, lets an attached HeatmapInfoSender
 * add its field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleBuilding : Building, ISaveObject
{
    /// <summary>
    /// DestroyBuilding refunds each recipe entry in full, both item and count, and updates the
    /// on-screen item count for it.
    /// </summary>
    [SerializeField] private List<BuildingRecipie.Recipe> _simpleBuildingRec = new List<BuildingRecipie.Recipe>();
    [SerializeField] private List<Collider> _colliderChangeLayer = new List<Collider>();

    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    protected override void Awake()
    {
        foreach (var col in _colliderChangeLayer)
        {
            col.gameObject.layer = 13;
        }
    }
    /// <summary>
    /// Start runs as a coroutine, and yielding 0 delays the heatmap lookup by one frame.
    /// </summary>
    protected IEnumerator Start()
    {
        yield return 0;

        HeatmapInfoSender heatmapInfoSender = GetComponent<HeatmapInfoSender>();
        if (heatmapInfoSender)
        {
            heatmapInfoSender.AddField();
        }
    }
    public override void DestroyBuilding()
    {
        foreach (var rec in _simpleBuildingRec)
        {
            Player.Instance.Inventory.AddItemsToInventory(rec.ItemData, rec.number);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(rec.ItemData.Icon, rec.number, true);
        }
        Destroy(gameObject);
    }
    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public string GiveAdditionalInfoSave()
    {
        return null;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public void PostLoad()
    {

    }
}
