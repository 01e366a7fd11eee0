/*
 * Routes gamepad input events from the ControllerSupport singleton to the navigation elements
 * found under this object, plus any registered from outside it. Selection is tracked by each
 * element's own flag rather than by the EventSystem. Directional actions follow each element's
 * explicit neighbour links, and left and right also step sliders. Confirm and back go to the
 * selected element, to a focus object, or to the window interface. A focus object takes up, down,
 * confirm and back through SendMessage, and the element selected before it is restored when it
 * closes. Activation changes are deferred with real-time coroutines, and every input handler
 * returns early unless IsActive holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ControllerNavigation : MonoBehaviour
{
	/// <summary>
	/// When true, Start disables the component after subscribing, so the window ignores input until
	/// EnableNow or ReactivateNow turns it back on.
	/// </summary>
	[SerializeField] private bool		m_bDisableAtStart		= true;
	/// <summary>
	/// When true, EnableNow restores the element remembered at the last confirm, replacing the
	/// first-element choice made just before by OnGamepadInUse.
	/// </summary>
	[SerializeField] private bool		m_bAutoReselectPrevious	= true;
	/// <summary>
	/// Clicked by OnBackAction on each back press that is not taken by a focus object.
	/// </summary>
	[SerializeField] private Button		m_OnBackClickButton		= null;

	/// <summary>
	/// Elements under this object, inactive ones included; several methods rescan it because
	/// children can change after Awake.
	/// </summary>
	private ControllerNavigationElement[]   m_NavElements   = null;
    /// <summary>
    /// Elements outside this hierarchy, added through AddExternalElement; every search looks here
    /// after m_NavElements, so a local match wins.
    /// </summary>
    private List<ControllerNavigationElement> m_ExternalElements = new List<ControllerNavigationElement>();

    /// <summary>
    /// Element to restore when a focus object closes or when EnableNow runs; set by confirm and
    /// SetFocusObject, and cleared once it has been restored.
    /// </summary>
    private ControllerNavigationElement   m_PreviousCNE   = null;

    /// <summary>
    /// Optional window behaviour on the same object that receives activation, back and
    /// item-transfer calls; null when there is none.
    /// </summary>
    IControllerNavigationWindow m_CNW = null;
    /// <summary>
    /// While set, up, down, confirm and back go to this object by SendMessage instead of moving
    /// selection; left and right still act on the selected element.
    /// </summary>
    GameObject m_FocusObject = null;

    /// <summary>
    /// Target held until DelayedSelectionNow runs; a second SelectDelayed before then replaces it,
    /// so only the latest target is selected, once.
    /// </summary>
    ControllerNavigationElement m_DelayedSelectionElement = null;

    void Awake()
    {
        // Inactive children are included so elements hidden at start are still known.
        m_NavElements   = GetComponentsInChildren<ControllerNavigationElement>(true);
        m_CNW           = GetComponent<IControllerNavigationWindow>();
	}

    void Start()
    {
        // Ask about input actions needed.
        ControllerSupport cs = ControllerSupport.Instance;

        // Subscribed in Start rather than OnEnable, so handlers stay attached while the component
        // is disabled and rely on IsActive to ignore input; OnDestroy removes the same set.
        cs.OnActivatedEvent += OnGamepadInUse;
        cs.OnDeactivatedEvent += OnMouseAndKeyboardInUse;
        cs.OnUpActionEvent += OnUpAction;
        cs.OnDownActionEvent += OnDownAction;
        cs.OnRightActionEvent += OnRightAction;
        cs.OnLeftActionEvent += OnLeftAction;
        cs.OnConfirmActionEvent += OnConfirmAction;
        cs.OnCancelActionEvent += OnBackAction;

		if ( m_bDisableAtStart )
		{
			base.enabled = false;
		}
	}

    void OnDestroy()
    {
        // Remove input actions needed.
        ControllerSupport cs = ControllerSupport.Instance;

        // Must mirror Start's list, or the singleton keeps delegates pointing at this destroyed
        // component.
        cs.OnActivatedEvent -= OnGamepadInUse;
        cs.OnDeactivatedEvent -= OnMouseAndKeyboardInUse;
        cs.OnUpActionEvent -= OnUpAction;
        cs.OnDownActionEvent -= OnDownAction;
        cs.OnRightActionEvent -= OnRightAction;
        cs.OnLeftActionEvent -= OnLeftAction;
        cs.OnConfirmActionEvent -= OnConfirmAction;
        cs.OnCancelActionEvent -= OnBackAction;
    }

	/// <summary>
	/// Rescans the elements, then re-selects the flagged element; if none is flagged, it selects
	/// the first selectable m_bFirst element, and with no candidate nothing changes.
	/// </summary>
	public void OnGamepadInUse()
    {
        if (!IsActive()) return;

        m_NavElements = GetComponentsInChildren<ControllerNavigationElement>(true);

        ControllerNavigationElement cne = GetSelectedNavElement();

        if (null == cne)
        {
            ControllerNavigationElement element = GetFirstNavElementAvailable();
            if (null != element)
            {
                ClearAllSelections();
                element.Select();
            }
        }
        else
        {
            // Re-applies the selection to the Unity Selectable and fires OnSelectEvent again.
            cne.Select();
        }
    }

    public void OnMouseAndKeyboardInUse()
    {
        if (!IsActive()) return;

        if( !Cursor.visible )
        {
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Enables after 0.1 s of real time through EnableNow.
    /// </summary>
    public void OnActivated()
    {
        StartCoroutine(UnscaledTimeInvoke(EnableNow, 0.1f));
    }

    /// <summary>
    /// If the GameObject is deactivated or destroyed before the wait ends, the coroutine stops and
    /// the action never runs.
    /// </summary>
    IEnumerator UnscaledTimeInvoke( Action action, float seconds ) 
    {
        // WaitForSecondsRealtime is used because WaitForSeconds is based off Time.timeScale, and timeScale is often 0 when the navigation is used
        yield return new WaitForSecondsRealtime(seconds);
        action?.Invoke();
    }

    /// <summary>
    /// Enables the component and notifies the window even when mouse and keyboard are in use;
    /// selection is only changed when ControllerSupport reports a gamepad.
    /// </summary>
    public void EnableNow()
    {
        enabled = true;

        if (null != m_CNW)
        {
            m_CNW.OnActivated();
        }

        if ( !ControllerSupport.Instance.IsActive()) return;

        OnGamepadInUse();

        // Runs after OnGamepadInUse, so a remembered element replaces the one just chosen.
        if (m_bAutoReselectPrevious)
        {
            ReselectPrevious();
        }
    }

    public void OnDeactivated()
    {
        // Once disabled, every input handler returns early through IsActive.
        enabled = false;
        if (null != m_CNW)
        {
            // Pop up windows should set this baheviour window to null to prevent messages.
            m_CNW.OnDeactivated();
        }
        // CancelInvoke stops only pending Invoke calls, not coroutines started through
        // UnscaledTimeInvoke.
        CancelInvoke();
    }

    public void OnDeactivateDelayed()
    {
        // If both start in the same frame, a 0.1 s OnActivated or OnReactivated elsewhere
        // completes before this 0.15 s deactivation.
        StartCoroutine(UnscaledTimeInvoke(OnDeactivated, 0.15f));
    }

    public void OnReactivated()
    {
        StartCoroutine(UnscaledTimeInvoke(ReactivateNow, 0.1f));
    }

    /// <summary>
    /// Like EnableNow, but it rescans first and never restores m_PreviousCNE; it keeps the flagged
    /// element and otherwise falls back to the first available one.
    /// </summary>
    void ReactivateNow()
    {
        base.enabled = true;

        m_NavElements = GetComponentsInChildren<ControllerNavigationElement>(true);

        if (null != m_CNW)
        {
            m_CNW.OnReactivated();
        }

        if ( !ControllerSupport.Instance.IsActive() )
        {
            return;
        }
 
        ControllerNavigationElement cne = GetSelectedNavElement();
        if( null == cne )
        {
            cne = GetFirstNavElementAvailable();
        } 
        
        if (null != cne)
        {
            ClearAllSelections();
            cne.Select();
        }
    }

    void OnUpAction()
    {
        if ( !IsActive() )
        {
            return;
        }

        // A focus object takes the press, and selection does not move.
        if( m_FocusObject )
        {
            m_FocusObject.SendMessage("OnUpAction", SendMessageOptions.DontRequireReceiver);
            return;
        }

        ControllerNavigationElement cne = GetSelectedNavElement();

        // Moves only when the neighbour exists and is active in hierarchy; CanBeSelected is not
        // consulted, so a neighbour in a non-interactable CanvasGroup is still accepted.
        if ((null != cne) && cne.m_NextUp && (cne.m_NextUp.gameObject.activeInHierarchy))
        {
            cne.Deselect();
            cne.m_NextUp.Select();
        }
    }

    void OnDownAction()
    {
        if ( !IsActive() )
        {
            return;
        }

        if( m_FocusObject )
        { 
            m_FocusObject.SendMessage("OnDownAction", SendMessageOptions.DontRequireReceiver);
            return;
        }

        ControllerNavigationElement cne = GetSelectedNavElement();

        if ((null != cne) && cne.m_NextDown && (cne.m_NextDown.gameObject.activeInHierarchy))
        {
            cne.Deselect();
            cne.m_NextDown.Select();
        }
    }

    void OnLeftAction()
    {
        if ( !IsActive() )
        {
            return;
        }

        ControllerNavigationElement cne = GetSelectedNavElement();

        if ( null != cne )
        {
            if (cne.m_NextLeft && (cne.m_NextLeft.gameObject.activeInHierarchy))
            {
                cne.Deselect();
                cne.m_NextLeft.Select();
            }
            // Runs on the originally selected element whether or not selection moved; it only
            // changes a Slider found on or under that element.
            cne.GoLeft();
        }        
    }

    void OnRightAction()
    {
        if ( !IsActive() )
        {
            return;
        }

        ControllerNavigationElement cne = GetSelectedNavElement();

        if (null != cne)
        {
            if (cne.m_NextRight && (cne.m_NextRight.gameObject.activeInHierarchy))
            {
                cne.Deselect();
                cne.m_NextRight.Select();
            }
            // Same as left: the slider step applies to the element that was selected when the
            // press arrived.
            cne.GoRight();
        }        
    }

    void OnConfirmAction()
    {
        if ( !IsActive() )
        {
            return;
        }

        // With a focus object, confirm only closes it: the message is sent, focus is cleared and
        // the earlier element is restored, and no element's Confirm runs.
        if (m_FocusObject)
        {
            // This is the dropdown window. It doesn't check anything, pressing X closes it silently. Pop up Window overrides.
            m_FocusObject.SendMessage("OnConfirmAction", SendMessageOptions.DontRequireReceiver);
            m_FocusObject = null;

            if (m_PreviousCNE)
            {
                Select(m_PreviousCNE);
                m_PreviousCNE = null;
            }
            return;
        }

        // Rescans and drops destroyed external elements before searching.
        RefreshElements();

        ControllerNavigationElement cne = GetSelectedNavElement();

        if ( null != cne )
        {
            // Remembered for ReselectPrevious; if Confirm reaches SetFocusObject, that call
            // overwrites it with whatever is still flagged selected at that point.
            m_PreviousCNE = cne;

            // Clears both the EventSystem selection and this element's flag before Confirm, so
            // nothing is selected afterwards until something selects again.
            if ( cne.m_bDeselectAllOnConfirm )
            {
                EventSystem.current.SetSelectedGameObject(null);
                cne.Deselect();
            }
            cne.Confirm();
        }
    }

    // "Virtual" because if it is the main menu, to implement "Back" as "Continue Game", then this function is overrided. OnBackClickButton is set to null via the inspector.
    protected virtual void OnBackAction()
    {       
        if ( !IsActive() )
        {
            return;
        }

        if( m_FocusObject )
        { 
            m_FocusObject.SendMessage("OnBackAction", SendMessageOptions.DontRequireReceiver);

            m_FocusObject = null;
            if (m_PreviousCNE)
            {
                Select(m_PreviousCNE);
                m_PreviousCNE = null;
            }
            return;
        }

        // The window interface decides whether back was handled; a true result clears the flag on
        // every local element, but not on external ones.
        if ( ( null != m_CNW ) && ( m_CNW.OnBackAction() == true ) )
        {
            for ( int i=0 ; i < m_NavElements.Length ; ++i)
            {
                m_NavElements[i].Deselect();
            }
        }

        // Clicked regardless of the window interface's answer.
        if (m_OnBackClickButton)
        {
            m_OnBackClickButton.onClick?.Invoke();
        }
    }

    /// <summary>
    /// Restores the remembered element once, then forgets it.
    /// </summary>
    void ReselectPrevious()
    {
        if (null != m_PreviousCNE)
        {
            ClearAllSelections();
            m_PreviousCNE.Select();
            m_PreviousCNE = null;
        }
    }

    /// <summary>
    /// Searches local elements before external ones; returns null when no m_bFirst element is both
    /// active and in an interactable group.
    /// </summary>
    ControllerNavigationElement GetFirstNavElementAvailable()
    {
        for ( int i = 0 ; i < m_NavElements.Length ; ++i )
        {
            if ((m_NavElements[i].m_bFirst) && (m_NavElements[i].CanBeSelected()))
            {
                return m_NavElements[i];
            }
        }

        for ( int i=0 ; i < m_ExternalElements.Count ; ++i)
        {
            if ((m_ExternalElements[i].m_bFirst) && (m_ExternalElements[i].CanBeSelected()))
            {
                return m_ExternalElements[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Only local elements must be direct children of tParent; external elements are matched
    /// without the parent test.
    /// </summary>
    ControllerNavigationElement GetFirstNavElementAvailable(Transform	tParent)
    {
        for ( int i = 0 ; i < m_NavElements.Length ; ++i )
        {
            if ((m_NavElements[i].m_bFirst) && (m_NavElements[i].CanBeSelected()) && (m_NavElements[i].transform.parent == tParent))
            {
                return m_NavElements[i];
            }
        }

        for ( int i=0 ; i < m_ExternalElements.Count ; ++i)
        {
            if ((m_ExternalElements[i].m_bFirst) && (m_ExternalElements[i].CanBeSelected()))
            {
                return m_ExternalElements[i];
            }
        }

        return null;
    }


    /// <summary>
    /// Reads each element's own flag rather than the EventSystem; if several are flagged, the first
    /// in array order wins.
    /// </summary>
    ControllerNavigationElement GetSelectedNavElement()
    {
        for ( int i = 0 ; i < m_NavElements.Length ; ++i )
        {
            if (m_NavElements[i].IsSelected())
            {
                return m_NavElements[i];
            }
        }

        for ( int i=0 ; i < m_ExternalElements.Count ; ++i)
        {
            if (m_ExternalElements[i].IsSelected())
            {
                return m_ExternalElements[i];
            }
        }

        return null;
    }

    public void SelectFirstElementOf(Transform	tParent)
    {
        ControllerNavigationElement cne = GetFirstNavElementAvailable(tParent);

        if (null != cne)
        {
            ClearAllSelections();
            cne.Select();
        }
    }

	/// <summary>
	/// Clears the EventSystem selection and every flag, skipping destroyed entries.
	/// </summary>
	public void ClearAllSelections()
	{
		if( EventSystem.current )
		{
			EventSystem.current.SetSelectedGameObject(null);
		}

		// Rescans every time, so a window closed before its Awake has its elements too.
		m_NavElements = GetComponentsInChildren<ControllerNavigationElement>(true);

        for ( int i = 0 ; i < m_NavElements.Length ; ++i )
        {
            if ( m_NavElements[i] )
            {
                m_NavElements[i].Deselect();
            }
        }

        for ( int i = 0 ; i < m_ExternalElements.Count ; ++i )
        {
            if ( m_ExternalElements[i] )
            {
                m_ExternalElements[i].Deselect();
            }
        }
    }

	/// <summary>
	/// Leaves exactly one element flagged; passing bInvoke as false selects it without firing
	/// OnSelectEvent.
	/// </summary>
	public void Select( ControllerNavigationElement cne , bool bInvoke=true )
    {
        EventSystem.current.SetSelectedGameObject(null);

        for ( int i = 0 ; i < m_NavElements.Length ; ++i )
        {
            m_NavElements[i].Deselect();
        }

        for ( int i=0 ; i < m_ExternalElements.Count ; ++i)
        {
            m_ExternalElements[i].Deselect();
        }

        ClearAllSelections();
        cne.Select(bInvoke);
    }

    /// <summary>
    /// fDelay is in real-time seconds, so the selection still happens while timeScale is 0.
    /// </summary>
    public void SelectDelayed( ControllerNavigationElement cne , float fDelay )
    {
        m_DelayedSelectionElement = cne;

        StartCoroutine(UnscaledTimeInvoke(DelayedSelectionNow, fDelay));
    }

    void DelayedSelectionNow()
    {
        if (m_DelayedSelectionElement)
        {
            Select( m_DelayedSelectionElement );
        }

        m_DelayedSelectionElement = null;
    }

    /// <summary>
    /// Remembers the selection at this moment so that confirm or back can restore it when focus
    /// ends; passing null clears focus without sending OnFocused.
    /// </summary>
    public void SetFocusObject( GameObject go )
    {
        m_PreviousCNE = GetSelectedNavElement();

        m_FocusObject = go;
        if( m_FocusObject )
        { 
            m_FocusObject.SendMessage("OnFocused", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Same search as GetSelectedElement, but it rescans first and returns the element's
    /// Selectable, which may be null.
    /// </summary>
    public Selectable GetSelectedSelectable()
    {
        RefreshElements();

        for ( int i = 0 ; i < m_NavElements.Length ; ++i )
        {
            if (m_NavElements[i].IsSelected())
            {
                return m_NavElements[i].GetComponent<Selectable>();
            }
        }

        for ( int i=0 ; i < m_ExternalElements.Count ; ++i)
        {
            if (m_ExternalElements[i].IsSelected())
            {
                return m_ExternalElements[i].GetComponent<Selectable>();
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the cached collections without rescanning.
    /// </summary>
    public ControllerNavigationElement GetSelectedElement()
    {
        for ( int i = 0 ; i < m_NavElements.Length ; ++i )
        {
            if (m_NavElements[i].IsSelected())
            {
                return m_NavElements[i];
            }
        }

        for ( int i=0 ; i < m_ExternalElements.Count ; ++i)
        {
            if (m_ExternalElements[i].IsSelected())
            {
                return m_ExternalElements[i];
            }
        }
        return null;
    }

    /// <summary>
    /// If any external element has been destroyed, the whole external list is emptied, not just
    /// that entry.
    /// </summary>
    public void RefreshElements()
    {
        m_NavElements = GetComponentsInChildren<ControllerNavigationElement>(true);

        for ( int i=0 ; i < m_ExternalElements.Count ; ++i)
        {
            if ( !m_ExternalElements[i] )
            {
                m_ExternalElements.Clear();
                break;
            }
        }
    }

    /// <summary>
    /// Returns the first element in hierarchy order, ignoring m_bFirst and CanBeSelected.
    /// </summary>
    public Selectable GetFirstSelectable()
    {
        RefreshElements();

        if (m_NavElements.Length != 0)
        {
            return m_NavElements[0].GetComponent<Selectable>();
        }
        else if (m_ExternalElements.Count > 0)
        {
            return m_ExternalElements[0].GetComponent<Selectable>();
        }
        return null;
    }

    /// <summary>
    /// Walks forward in hierarchy order to the next element that CanBeSelected; returns null if
    /// startElement is external or unknown, or if nothing after it qualifies. With A, B and C where
    /// B is hidden, starting at A returns C.
    /// </summary>
    public ControllerNavigationElement FindNextActiveElement(ControllerNavigationElement startElement)
    {
        int index = -1;
        for (int i = 0; i < m_NavElements.Length; i++)
        {
            if (m_NavElements[i] == startElement)
            {
                index = i;
                break;
            }
        }

        if (index == -1) return null;

        for (int i = index + 1; i < m_NavElements.Length; i++)
        {
            if (m_NavElements[i].CanBeSelected())
            {
                return m_NavElements[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Mirror of FindNextActiveElement going backwards: with A, B and C where B is hidden, starting
    /// at C returns A.
    /// </summary>
    public ControllerNavigationElement FindPreviousActiveElement(ControllerNavigationElement startElement)
    {
        int index = -1;
        for (int i = 0; i < m_NavElements.Length; i++)
        {
            if (m_NavElements[i] == startElement)
            {
                index = i;
                break;
            }
        }

        if (index == -1) return null;

        for (int i = index - 1; i >= 0; i--)
        {
            if (m_NavElements[i].CanBeSelected())
            {
                return m_NavElements[i];
            }
        }

        return null;
    }

    /// <summary>
    /// An element already in the list is not added twice.
    /// </summary>
    public void AddExternalElement( ControllerNavigationElement cne )
    {
        if (!m_ExternalElements.Contains(cne))
        {
            m_ExternalElements.Add(cne);
        }
    }

    public void RemoveExternalElement( ControllerNavigationElement cne )
    {
        m_ExternalElements.Remove( cne );
    }
    public void ClearExternalElements()
    {
        m_ExternalElements.Clear();
    }

    /// <summary>
    /// Delegates to the window interface and returns null when there is none.
    /// </summary>
    public GUIItemSlot OnItemTransferAttempt( GUIItemSlot sourceSlot )
    {
        if( null != m_CNW )
        {
            return ( m_CNW.OnItemTransferAttempt( sourceSlot ) );
        }
        return ( null );
    }

    /// <summary>
    /// Both conditions are needed, so a disabled component on an active object ignores input, as
    /// does an enabled one under an inactive parent.
    /// </summary>
    public bool IsActive()
    {
        return ( ( enabled == true ) && ( this.gameObject.activeInHierarchy == true ) );
    }
}
