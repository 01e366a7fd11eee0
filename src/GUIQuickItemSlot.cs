/*
 * A single quick-bar slot. It shows an item icon and dims itself to mark the item as unavailable.
 * It passes controller selection to a ControllerNavigationElement or, if there is none, to a Unity
 * Selectable.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIQuickItemSlot : MonoBehaviour
{
    [SerializeField]
    private Image m_ItemIcon;

    [SerializeField]
    private CanvasGroup m_FadeGroup;
    
    private ItemData m_Data = null;

    private ControllerNavigationElement m_CNE;

    void Awake()
    {
        m_CNE = GetComponent<ControllerNavigationElement>();
    }

    /// <summary>
    /// Stores data in every case, but only consumable or equipable items update the icon. Passing
    /// bRefreshEQ as false lets a caller that is already rebuilding the bar, such as
    /// GUIQuickItems.Refresh, skip the GUIInventory callback.
    /// </summary>
    public void SetItemData(ItemData data, bool bRefreshEQ = true)
    {
        m_Data = data;
        if(data != null)
        {
            if(IsProperItem(data))
            {
                m_ItemIcon.sprite = data.Icon;
                m_ItemIcon.enabled = true;
                
                SetItemAvailable(true);

                if (bRefreshEQ)
                    GetComponentInParent<GUIInventory>().RefreshQuickBar(this);
            }
        }
        else
        {
            m_ItemIcon.enabled = false;
            
            SetItemAvailable(false);
        }
    }

    public void SetItemAvailable(bool b)
    {
        // Unavailable items stay visible at quarter opacity.
        m_FadeGroup.alpha = b ? 1.0f : .25f;
    }

    public void ClearSelection()
    {
        if(m_CNE != null)
        {
            m_CNE.Deselect();
        }
    }

    public void Select()
    {
        if(m_CNE != null)
        {
            m_CNE.Select(true);
        }
        else if(GetComponent<UnityEngine.UI.Selectable>() is UnityEngine.UI.Selectable s && s != null)
        {
            s.Select();
        }
    }

    public ItemData GetData()
    {
        return m_Data;
    }

    /// <summary>
    /// Expects non-null data; SetItemData checks for null before calling this.
    /// </summary>
    public static bool IsProperItem(ItemData data)
    {
        return data.IsConsumable || data.IsEquipable;
    }

    public bool IsSelected()
    {
        return m_CNE.IsSelected();
    }
}
