/*
 * Menu entry for one building recipe: when the pointer enters or a controller selects it, the
 * GUIBuilding recipe card is filled with that recipe, and when the pointer leaves, the card
 * closes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BuildingButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GUIBuilding GUIBuildings { get; set; }

    public BuildingRecipie Recipie { get; set; }

    public void OnPointerEnter(PointerEventData eventData)
    {
        GUIBuildings.RefreshRecipieCard(Recipie);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        GUIBuildings.CloseRecipieCard();
    }

    /// <summary>
    /// Needs a ControllerNavigationElement on the same object, and GUIBuildings and Recipie set
    /// before use.
    /// </summary>
    public void Init()
    {
        ControllerNavigationElement cne = GetComponent<ControllerNavigationElement>();
        cne.OnSelectEvent += OnSelected;
    }

    private void OnSelected()
    {
        OnPointerEnter(null);
    }
}
