/*
 * Serializable amount of one item, plus named groups of such amounts; the parameterless
 * constructors let Unity create instances while deserializing.
 */
using UnityEngine;

[System.Serializable]
public class Ingredient
{
    public ItemData _itemData;
    /// <summary>
    /// Defaults to one unit.
    /// </summary>
    public float _fAmount = 1f;

    public Ingredient(ItemData itemData,
        float amount)
    {
        this._itemData = itemData;
        this._fAmount = amount;
    }

    public Ingredient()
    {
    }
}

[System.Serializable]
public class MultiIngredient
{
    public string _id;
    public Ingredient[] _ings;

    public MultiIngredient(string id,
        Ingredient[] ings)
    {
        this._id = id;
        this._ings = ings;
    }

    public MultiIngredient()
    {
    }
}
