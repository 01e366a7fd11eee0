/*
 * A crafting recipe asset that lists the tools allowed for it and its work sounds; IsProperTool
 * checks an item against that tool list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WoodworksRecipe", menuName = "Recipes/WoodworksRecipe")]
public class WoodworksRecipe : CraftingRecipe
{
    [Header("Woodworks")]
    [SerializeField] private ItemData[] m_ProperTools;
    [SerializeField] private AudioClip[] m_WorkSounds;

    public bool IsProperTool(ItemData itemdata)
    {
        foreach (ItemData proper in m_ProperTools)
        {
            if (proper == itemdata)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the whole sound array; picking one sound is left to the caller.
    /// </summary>
    public AudioClip[] GetRandomWorkSounds()
    {
        return m_WorkSounds;
    }
}
