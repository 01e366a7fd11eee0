/*
 * Holds a crafting recipe for a selectable UI slot; the click handler does nothing here, and
 * subclasses can override it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UnityEngine.UI.Selectable))]
public class GUIRecipeSlot : MonoBehaviour, IPointerClickHandler
{
    protected CraftingRecipe _recipe;

    public CraftingRecipe Recipe
    {
        get => _recipe;
        set
        {
            _recipe = value;
        }
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
    }
}
