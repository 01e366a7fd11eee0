/*
 * Lootable item excluded from saves. Its container is refilled from a random draw of the loot pool
 * and opened through OpeningItemContainerActivity.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomLootNPC : Item
{
    public override bool IgnoreSave { get; set; } = true;

    [System.Serializable]
    public struct ItemInfo
    {
        public ItemInfo(ItemData itemData, int amount)
        {
            ItemData = itemData;
            Amount = amount;
        }

        public ItemData ItemData;
        public int Amount;
    }

    public List<ItemInfo> LootPool = new List<ItemInfo>();
    public int HowManyItemsFromPool = 3;

    /// <summary>
    /// These overrides do not call the base Awake or Start; Awake only sets up the container.
    /// </summary>
    protected override void Awake()
    {
        GenerateContainer();
    }

    protected override void Start()
    {
    }

    public override void GetInteractions(List<Interaction> list)
    {
        if (!enabled)
            return;

        list.Add(new Interaction("LootNPC", typeof(OpeningItemContainerActivity), gameObject));
    }

    public void GenerateRandomLoot()
    {
        GenerateContainer();
        ItemContainer.RemoveAllItems();
        // Draws entries without replacement from a copy, so LootPool itself is untouched. With 5
        // entries and HowManyItemsFromPool 3 it adds 3 different entries; with 2 entries it adds
        // both.
        var tmpLootPool = new List<ItemInfo>(LootPool);
        for (int i = 0; i < HowManyItemsFromPool && tmpLootPool.Count > 0; i++)
        {
            int index = Random.Range(0, tmpLootPool.Count);
            var item = tmpLootPool[index];
            tmpLootPool.RemoveAt(index);

            ItemContainer.AddItemsFromData(item.ItemData, item.Amount);
        }
    }
}
