/*
 * Asset describing one crafting recipe: the items produced, the ingredients consumed, alternative
 * ingredient groups, items handed back when crafting starts, the station type and a fabrication
 * time in hours. Properties return the serialized arrays themselves, so changes made through them
 * alter the shared asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CraftingRecipe", menuName = "Recipes/CraftingRecipe")]
public class CraftingRecipe : ScriptableObject
{
    [Header("Basic")]
    [SerializeField] private bool _locked;
    [SerializeField] private Sprite _icon;
    [Tooltip("Fabrication time (hours)")]
    [SerializeField] private float m_fFabricationTime = 1f;
    [SerializeField] private CraftingStation.Type _craftingStationType;

    [Header("Resulting item(s)")]
    [SerializeField] private Ingredient[] m_ResultingItems;

    [Header("Required ingredients")]
    [SerializeField] private Ingredient[] m_RequiredIngredients;

    [Header("Multi ingredients")]
    [SerializeField] private MultiIngredient[] m_RequiredMultiIngredients;

    [Header("Items returned on crafting start")]
    [SerializeField] private Ingredient[] m_ReturnedIngredients;

    public float FabricationTime { get { return m_fFabricationTime; } }

    public Ingredient[] Ingredients
    {
        get { return m_RequiredIngredients; }
    }

    public Ingredient[] ReturnedIngredients
    {
        get { return m_ReturnedIngredients; }
    }

    public MultiIngredient[] MultiIngredients
    {
        get { return m_RequiredMultiIngredients; }
    }

    public Ingredient[] ResultingItems
    {
        get { return m_ResultingItems; }
    }

    /// <summary>
    /// Requires at least one resulting item with item data and a prefab assigned; the first result
    /// supplies the preview.
    /// </summary>
    public GameObject VisualizationPrefab
    {
        get { return m_ResultingItems[0]._itemData.ItemPrefab.gameObject; }
    }

    public CraftingStation.Type CraftingStationType
    {
        get { return _craftingStationType; }
    }

    public bool Locked
    {
        get { return _locked; }
        // The setter changes the asset instance shared by every reference to it.
        set { _locked = value; }
    }
}
