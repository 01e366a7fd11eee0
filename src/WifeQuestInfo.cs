/*
 * Represents one quest entry in the road-heart UI. Pointer hover or controller selection shows the
 * highlight and sends this entry's info text to the GUIRoadHeart, and pointer exit clears both.
 * Init must run before any interaction, because it stores the GUI and subscribes to the navigation
 * element's select event. The Mark methods switch the unknown, active and done markers on and off
 * independently.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WifeQuestInfo : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] Image _highlight;
    [SerializeField] GameObject m_Unknown;
    [SerializeField] GameObject m_Active;
    [SerializeField] GameObject m_Done;

    [TextArea(2, 10)]
    [SerializeField] string _info;

    GUIRoadHeart _guiRoadHeart;
    ControllerNavigationElement m_CNE;

    public void Init(GUIRoadHeart gui)
    {
        _guiRoadHeart = gui;

        m_CNE = GetComponent<ControllerNavigationElement>();
        m_CNE.OnSelectEvent += OnSelected;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _highlight.gameObject.SetActive(true);
        _guiRoadHeart.SetInfoWithString(_info, this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        DisableHighlight();
        _guiRoadHeart.DisableInfo();
    }

    public void DisableHighlight()
    {
        _highlight.gameObject.SetActive(false);
    }

    public void MarkActive(bool b)
    {
        m_Active.SetActive(b);
    }

    public void MarkDone(bool b)
    {
        m_Done.SetActive(b);      
    }

    public void MarkUnknown(bool b)
    {
        m_Unknown.SetActive(b);        
    }

    void OnSelected()
    {
        _guiRoadHeart.Refresh();
        // Selection reuses the hover path and passes null event data, which OnPointerEnter never
        // reads.
        OnPointerEnter(null);
    }
    
    /// <summary>
    /// Replaces the inspector text, and the new text appears on the next hover or selection.
    /// </summary>
    public void SetInfo(string s)
    {       
        _info = s;
    }
}
