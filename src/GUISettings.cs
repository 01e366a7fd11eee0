/*
 * Pages a tabbed settings panel with the gamepad bumpers and moves selection to the first element
 * under the current tab's entry in m_tSettingsSubParents. That array is indexed by tab index, so
 * it needs one entry per tab. Paging is ignored while the navigation component is disabled or the
 * panel is inactive.
 */
using UnityEngine;

using Michsky.UI.Dark;

public class GUISettings : MonoBehaviour, IControllerNavigationWindow
{
    [SerializeField]
    private GUIMainMenu m_MainMenu = default;
    [SerializeField]
    private PanelTabManager m_TabManager = default;
    [SerializeField]
    private Transform[] m_tSettingsSubParents = default;

    private ControllerNavigation m_CN;

    private void Start()
    {
        // Start subscribes these handlers and OnDestroy removes the same ones.
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnPrevPage;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnNextPage;
        m_CN = GetComponent<ControllerNavigation>();
    }

    private void OnDestroy()
    {
        ControllerSupport.Instance.OnLeftBumperActionEvent -= OnPrevPage;
        ControllerSupport.Instance.OnRightBumperActionEvent -= OnNextPage;
    }

    private void OnNextPage()
    {
        if (!m_CN.enabled) return;
        if (!gameObject.activeInHierarchy) return;
        m_TabManager.NextPage();
        m_CN.SelectFirstElementOf(m_tSettingsSubParents[m_TabManager.GetCurrentTabIndex()]);
    }
    private void OnPrevPage()
    {
        if (!m_CN.enabled) return;
        if (!gameObject.activeInHierarchy) return;

        m_TabManager.PrevPage();
        m_CN.SelectFirstElementOf(m_tSettingsSubParents[m_TabManager.GetCurrentTabIndex()]);
    }
    private void DelayedSelection()
    {
        m_CN.SelectFirstElementOf(m_tSettingsSubParents[m_TabManager.GetCurrentTabIndex()]);
    }

    public bool OnBackAction()
    {
        // Every component on this object or below it that has an OnBack method receives the call;
        // GUISettingsAudio saves there. The main menu then returns to panel 0.
        BroadcastMessage("OnBack", SendMessageOptions.DontRequireReceiver);

        m_MainMenu.PanelAnim(0);

        return true;
    }

    public void OnActivated()
    {
        // The selection is delayed by 0.2 s through Invoke with the method name, so renaming
        // DelayedSelection breaks it without a compile error.
        Invoke("DelayedSelection", 0.2f);
        m_CN.enabled = true;
    }

    public void OnDeactivated()
    {
        m_CN.enabled = false;
    }

    public void OnReactivated()
    {
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        return null;
    }
}
