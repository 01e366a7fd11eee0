/*
 * Keeps the bar's current assortment as three lists of Ingredient, one each for drinks, food and
 * everything else, with quantities summed per ItemData. Stock changes come in through AddItemData
 * and RemoveItemData, which route by consumable type to private helpers sharing the same list
 * logic. Readers count and index entries per type, test membership with FindEntry, or ask
 * GetRandomEntry for a pick that prefers a customer's favourites.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prepares and refreshes menu data from drink/food assortment.
/// </summary>
public class BarMenu
{
    List<Ingredient> m_Drinks = new List<Ingredient>();
    List<Ingredient> m_Foods = new List<Ingredient>();
    List<Ingredient> m_Smokes = new List<Ingredient>();


    public BarMenu()
    {
    }

    public void Clear()
    {
        m_Foods.Clear();
        m_Drinks.Clear();
        m_Smokes.Clear();
    }

    public void AddItemData(ItemData data, int iQty)
    {
        // Any type other than Liquid or Food is stored in the smokes list, but counting and lookup
        // reach that list only through ConsumableType.None.
        if (data.ConsumableType == ConsumableType.Liquid)
        {
            AddItemData(data, iQty, ref m_Drinks);
            return;
        }
        else if (data.ConsumableType == ConsumableType.Food)
        {
            AddItemData(data, iQty, ref m_Foods);
            return;
        }

        AddItemData(data, iQty, ref m_Smokes);
    }

    public void RemoveItemData(ItemData data, int iQty)
    {
        if (data.ConsumableType == ConsumableType.Liquid)
        {
            RemoveItemData(data, ref m_Drinks, iQty);
            return;
        }
        else if (data.ConsumableType == ConsumableType.Food)
        {
            RemoveItemData(data, ref m_Foods, iQty);
            return;
        }

        RemoveItemData(data, ref m_Smokes, iQty);
    }

    void AddItemData(ItemData data, int iQty, ref List<Ingredient> list)
    {
        // A duplicate ItemData merges into its existing entry, so each item appears at most once
        // per list; adding 2 then 3 gives one entry with amount 5.
        for (int a = 0; a < list.Count; a++)
        {
            if (list[a]._itemData == data)
            {
                list[a]._fAmount += iQty;
                return;
            }
        }

        list.Add(new Ingredient(data, iQty));
    }

    void RemoveItemData(ItemData data, ref List<Ingredient> list, int iQty)
    {
        for (int a = 0; a < list.Count; a++)
        {
            if (list[a]._itemData == data)
            {
                // An entry is dropped once its amount reaches zero or below; removing an item not
                // on the menu does nothing.
                list[a]._fAmount -= iQty;
                if (list[a]._fAmount <= 0f)
                {
                    list.RemoveAt(a);
                }
                return;
            }
        }
    }

    public int GetEntriesCount(ConsumableType ctype)
    {
        if (ctype == ConsumableType.Liquid)
        {
            return m_Drinks.Count;
        }
        else if (ctype == ConsumableType.Food)
        {
            return m_Foods.Count;
        }
        else if (ctype == ConsumableType.None)
        {
            return m_Smokes.Count;
        }

        return 0;
    }

    public ItemData GetRandomEntry(ConsumableType ctype, Ingredient[] favourites, List<ItemData> except, out bool bFav)
    {
        bFav = false;

        // Favourites are tried in array order, and the first one of the wanted type that is on the
        // menu and not in except wins, with bFav set to true.
        for (int a = 0; a < favourites.Length; a++)
        {
            ItemData data = favourites[a]._itemData;

            if (data.IsConsumable && data.ConsumableType == ctype)
            {
                ItemData entry = FindEntry(ctype, data);
                if (entry != null && !except.Contains(entry))
                {
                    bFav = true;
                    return entry;
                }
            }
        }

        // The fallback picks uniformly from the whole list and ignores except, so it may return an
        // excluded item; the list must not be empty, because Random.Range(0, 0) gives 0 and
        // indexing an empty list throws.
        if (ctype == ConsumableType.Liquid)
        {
            return m_Drinks[Random.Range(0, m_Drinks.Count)]._itemData;
        }
        else if (ctype == ConsumableType.Food)
        {
            return m_Foods[Random.Range(0, m_Foods.Count)]._itemData;
        }
        else if (ctype == ConsumableType.None)
        {
            return m_Smokes[Random.Range(0, m_Smokes.Count)]._itemData;
        }
        return null;
    }

    public ItemData GetEntry(ConsumableType ctype, int idx)
    {
        if (ctype == ConsumableType.Liquid)
        {
            return m_Drinks[idx]._itemData;
        }
        else if (ctype == ConsumableType.Food)
        {
            return m_Foods[idx]._itemData;
        }
        else if (ctype == ConsumableType.None)
        {
            return m_Smokes[idx]._itemData;
        }
        return null;
    }

    /// <summary>
    /// Returns the same ItemData passed in when it is on the menu and null otherwise, so it works
    /// as a membership test.
    /// </summary>
    public ItemData FindEntry(ConsumableType ctype, ItemData wantedData)
    {
        if (ctype == ConsumableType.Liquid)
        {
            return FindEntry(ctype, wantedData, ref m_Drinks);
        }
        else if (ctype == ConsumableType.Food)
        {
            return FindEntry(ctype, wantedData, ref m_Foods);
        }
        else if (ctype == ConsumableType.None)
        {
            return FindEntry(ctype, wantedData, ref m_Smokes);
        }
        return null;
    }

    ItemData FindEntry(ConsumableType ctype, ItemData wantedData, ref List<Ingredient> list)
    {
        for (int a = 0; a < list.Count; a++)
        {
            if (list[a]._itemData == wantedData)
            {
                return list[a]._itemData;
            }
        }
        return null;
    }

    public bool IsEmpty()
    {
        // Only drinks and food are counted, so a menu holding only smokes still reports empty.
        return m_Drinks.Count == 0 && m_Foods.Count == 0;
    }
}
