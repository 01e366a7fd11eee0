/*
 * Shows a building recipe card while the pointer is over this button and closes it when the
 * pointer leaves; controller selection reuses the hover path.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlaceBuildingButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GUIPlaceBuilding GUIPlaceBuilding { get; set; }
    public PlaceBuildingScriptableObject Recipie { get; set; }

    private ControllerNavigationElement m_CNE;

    public void OnPointerEnter(PointerEventData eventData)
    {
        GUIPlaceBuilding.RefreshRecipieCard(Recipie);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GUIPlaceBuilding.CloseRecipieCard();
    }

    public void Init(GUIPlaceBuilding gp)
    {
        GUIPlaceBuilding = gp;

        // The navigation element is added only on the first Init, so calling Init again neither
        // adds a second one nor subscribes twice.
        if (m_CNE == null)
        {
            m_CNE = gameObject.AddComponent<ControllerNavigationElement>();
            m_CNE.OnSelectEvent += OnSelected;
        }
    }
    
    void OnSelected()
    {
        OnPointerEnter(null);
    }
}
