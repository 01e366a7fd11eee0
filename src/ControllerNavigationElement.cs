/*
 * Holds one navigable UI item: its neighbour for each direction, a flag marking it for first
 * selection, and its own selected flag, which ControllerNavigation reads instead of the
 * EventSystem. Select and Confirm drive whatever Button, Selectable, panel button or dropdown is
 * attached, and Confirm stops once a click handler has destroyed the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.Dark;

public class ControllerNavigationElement : MonoBehaviour
{
    [SerializeField]
    public bool m_bFirst;
    /// <summary>
    /// Neighbours followed by the directional actions; null means a press in that direction does
    /// nothing.
    /// </summary>
    public ControllerNavigationElement m_NextDown;
	public ControllerNavigationElement m_NextUp;
	public ControllerNavigationElement m_NextLeft;
    public ControllerNavigationElement m_NextRight;
    public bool m_bDeselectAllOnConfirm = true;

    public Action OnConfirmEvent { get; set; }
    public Action OnSelectEvent { get; set; }

    private ControllerNavigation    m_CN    = null;

    /// <summary>
    /// The nearest parent CanvasGroup, found once in Awake, gates CanBeSelected.
    /// </summary>
    private CanvasGroup				m_uiGroup = null;
	private CustomDropdown			m_CD	= null;

    private bool                    m_bSelected = false;

    /// <summary>
    /// Set on destruction so that Confirm can stop after a handler has destroyed this object.
    /// </summary>
    bool                            m_bDestroyed = false;

    void Awake()
	{
        m_uiGroup	= GetComponentInParent<CanvasGroup>();
		m_CD		= GetComponentInChildren<CustomDropdown>(true);
        m_CN        = GetComponentInParent<ControllerNavigation>();
	}

    void OnDestroy()
    {
        m_bDestroyed = true;
    }

    /// <summary>
    /// Sets the flag first, then moves Unity selection to a Button or to any other Selectable;
    /// OnSelectEvent fires only when bInvoke is true.
    /// </summary>
    public void Select( bool bInvoke=true )
    {
        m_bSelected = true;

        Button tButton = GetComponent<Button>();

        if (null != tButton)
        {
			tButton.Select();		
        }
        else
        {
            Selectable invisSelect = GetComponent<Selectable>();

            if ( null != invisSelect )
            {
                invisSelect.Select();
            }
        }

        if (bInvoke && (null != OnSelectEvent))
        {
            OnSelectEvent();
        }
    }

    public void Deselect()
    {
        m_bSelected = false;
    }

    public void Confirm()
    {
        Button tButton = GetComponent<Button>();

        if (null != tButton)
        {
            tButton.onClick?.Invoke();
        }

        // Checked after each step so that later steps never run on a destroyed object.
        if (m_bDestroyed) return;

        PanelButton	panelButton = GetComponent<PanelButton>();

		if ( null != panelButton )
		{
			panelButton.OnPointerClick(null);
        }

        if (m_bDestroyed) return;

        if (null != m_CD)
		{
            // The dropdown becomes the focus object only when IsOn reports false, before Animate
            // runs.
            if ( !m_CD.IsOn() )
            {
                m_CN.SetFocusObject( m_CD.gameObject );
            }
			m_CD.Animate();
		}
        
        if (m_bDestroyed) return;

        if (null != OnConfirmEvent)
        {
            OnConfirmEvent();
        }
    }

    public void GoLeft()
    {
        Slider s = GetComponent<Slider>();

        if (null == s)
        {
            s = GetComponentInChildren<Slider>(true);
        }
        if (null != s)
        {
            // Steps 5% of the range: a range of 0 to 1 moves 0.05, and a range of 0 to 200 moves
            // 10.
            float fMove = (s.maxValue-s.minValue) * 0.05f;
            s.value -= fMove;
        }
    }

    public void GoRight()
    {
        Slider s = GetComponent<Slider>();

        if (null == s)
        {
            s = GetComponentInChildren<Slider>(true);
        }
        if (null != s)
        {
            float fMove = (s.maxValue-s.minValue) * 0.05f;
            s.value += fMove;
        }
    }

    /// <summary>
    /// Unity also calls Reset when the component is added or reset in the editor, clearing the
    /// links and flags.
    /// </summary>
    public void Reset()
    {
        m_bFirst = false;
        m_bSelected = false;

        m_NextUp = m_NextDown = m_NextLeft = m_NextRight = null;
        
    }

    /// <summary>
    /// Requires the object to be active in hierarchy and, if a parent CanvasGroup exists, that
    /// group to be interactable.
    /// </summary>
    public bool CanBeSelected()
    {
        if ( !gameObject.activeInHierarchy )
        {
            return false;
        }

        if ( null != m_uiGroup && !m_uiGroup.interactable )
        {
            return false;
        }
        
        return true;
    }

    public bool IsSelected()
    {
        return ( m_bSelected );
    }

}
