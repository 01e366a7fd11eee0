/*
 * Hover target on a trap status icon: entering shows the shared GUITrapInfo with this icon's title
 * and description codes, and leaving hides it. GuiTrapInfo must be set first, which GUITrap.Init
 * does.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GUITrapStatus : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    [SerializeField] private string _title;
    [SerializeField] private string _description;

    public GUITrapInfo GuiTrapInfo { get; set; }
    public void OnPointerEnter(PointerEventData eventData)
    {
        GuiTrapInfo.gameObject.SetActive(true);
        GuiTrapInfo.SetTitle(_title);
        GuiTrapInfo.SetDescription(_description);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GuiTrapInfo.gameObject.SetActive(false);
    }
}
