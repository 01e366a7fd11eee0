/*
 * Drives the controls settings panel. Half a second after Start it hooks the sensitivity sliders,
 * loads stored control data from PlayerPrefs into the SettingsControls singleton, and fills the
 * widgets and the per-action binding list. Clicking a binding slot starts a capture state. In that
 * state Update takes the next keyboard key or gamepad button, writes it through SettingsControls,
 * rewrites the slot label, refreshes the other binding displays and recolours conflicting actions.
 * Gamepad activation events switch the list between a keyboard view and a gamepad view. Escape or
 * OnBack saves, and right click or gamepad X on a slot clears that action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GUISettingsControls : MonoBehaviour
{
    [SerializeField] private Slider m_Slider_LookSens = null;
    [SerializeField] private Slider m_Slider_AimSens = null;
    [SerializeField] private Michsky.UI.Dark.SwitchManager m_Switch_VSync = null;
    [SerializeField] private Michsky.UI.Dark.SwitchManager m_Switch_DetectControllers = null;
    [SerializeField] private GUIButtonLayoutDropdown m_DropDown_ButtonLayout = null;

    [SerializeField] private Michsky.UI.Dark.ModalWindowManager m_Modal_Waiting = null;
    /// <summary>
    /// Holds one child per InputAction, named exactly as the enum value. Each child has a "Title"
    /// label and "Primary" and "Secondary" buttons with "Title" labels, and every lookup in this
    /// class finds them by these names.
    /// </summary>
    [SerializeField] private RectTransform m_rtBindingListParent = null;

    /// <summary>
    /// Must carry a ScrollRect, because Awake reads it from here for UpdateScrollToSelected.
    /// </summary>
    [SerializeField] private RectTransform m_rtList = null;

    /// <summary>
    /// Set only in Init, so it stays null until the delayed coroutine runs. The refresh methods
    /// skip while it is null, and Save fetches it itself.
    /// </summary>
    private SettingsControls m_SC = null;

    /// <summary>
    /// True from an OnBindInputAction_* call until CancelWaitingForInput. While it is true, Update
    /// treats input as a new binding rather than as menu commands.
    /// </summary>
    private bool m_bAwaitingInput = false;
    /// <summary>
    /// _MAX is the sentinel for no pending action. It is set here and again on cancel.
    /// </summary>
    private SettingsControls.InputAction m_iActionToBind = SettingsControls.InputAction._MAX;
    /// <summary>
    /// Picks the slot that a keyboard bind writes and the label that is rewritten. Gamepad binds
    /// pass no slot to SettingsControls.
    /// </summary>
    private bool m_bPrimary = false;

    /// <summary>
    /// Found on a parent. It is disabled during capture so that the pressed key or button does not
    /// also move the menu selection.
    /// </summary>
    private ControllerNavigation m_CN = null;

    private ScrollRect m_ListScrollRect = null;
    /// <summary>
    /// Scratch fields that UpdateScrollToSelected reuses every frame.
    /// </summary>
    private GameObject m_SelectedOnList = null;
    private Transform m_tTempChild = null;

    private void Awake()
    {
        m_ListScrollRect = m_rtList.GetComponent<ScrollRect>();
        m_CN = GetComponentInParent<ControllerNavigation>();
    }

    private void Start()
    {
        // Init runs after half a second of unscaled time, so SettingsControls.Instance is read
        // then rather than here.
        StartCoroutine(CR_Init());

        // listen for controller/keyboard activation changes
        ControllerSupport.Instance.OnActivatedEvent += OnGamepadInUse;
        // Both handlers return early while a capture is pending.
        ControllerSupport.Instance.OnDeactivatedEvent += OnKeyboardInUse;
    }

    private void OnDestroy()
    {
        // Unsubscribing stops ControllerSupport from calling handlers on a destroyed panel.
        ControllerSupport.Instance.OnActivatedEvent -= OnGamepadInUse;
        ControllerSupport.Instance.OnDeactivatedEvent -= OnKeyboardInUse;
    }

    private void Update()
    {
        if (m_bAwaitingInput)
        {
            if (ControllerSupport.Instance.IsActive())
            {
                // check to see if we pressed one of the valid keys
                string key;

                // The button name comes back as a string. A button that SettingsControls reports
                // as restricted ends the capture with no binding.
                if (ControllerSupport.Instance.GetButtonDown(out key))
                {
                    if (!m_SC.IsButtonRestrictedForInput(key))
                    {
                        m_SC.BindAction(m_iActionToBind, key);

                        // update gui text
                        key = ControllerSupportGUI.PlatformDependentButtonName(key);

                        Transform tActionInList = m_rtBindingListParent.Find(m_iActionToBind.ToString());

                        if (m_bPrimary)
                        {
                            if (key != ControllerSupport.Button.None.ToString())
                                tActionInList.Find("Primary/Title").GetComponent<TextMeshProUGUI>().text = "<sprite name=" + key + ">";
                            else
                                tActionInList.Find("Primary/Title").GetComponent<TextMeshProUGUI>().text = "";
                        }
                        else
                        {
                            if (key != ControllerSupport.Button.None.ToString())
                                tActionInList.Find("Secondary/Title").GetComponent<TextMeshProUGUI>().text = "<sprite name=" + key + ">";
                            else
                                tActionInList.Find("Primary/Title").GetComponent<TextMeshProUGUI>().text = "";
                        }

                        // refresh all other displays of bindings
                        if (GUIInteractions.Instance)
                            GUIInteractions.Instance.RefreshBindings();

                        if (GUIManager.Instance)
                            GUIManager.Instance.Inventory.RefreshBindings();

                        if (TutorialGUI.Instance)
                            TutorialGUI.Instance.RefreshBindings();

                        // Conflicts are rechecked because the new input may now also be bound to
                        // another action.
                        HighlightConflicts();
                        // Cancel runs before the modal closes, which re-enables menu navigation
                        // and ControllerSupport.
                        CancelWaitingForInput();
                        m_Modal_Waiting.ModalWindowOut();
                    }
                    else
                    {
                        CancelWaitingForInput();
                        m_Modal_Waiting.ModalWindowOut();
                    }
                }
            }
            else
            {
                // check if we want to bind to a keyboard button press
                if (Input.anyKeyDown)
                {
                    // The loop is reached only when Input.anyKeyDown is true. It scans KeyCode
                    // values from 0 up to Mouse6, and the first pressed one in enum order is used
                    // before the method returns, so a press binds only once.
                    for (KeyCode key = 0; key <= KeyCode.Mouse6; key++)
                    {
                        if (Input.GetKeyDown(key))
                        {
                            // set binding for the desired action
                            if (key != KeyCode.Escape)
                            {
                                // The keyboard overload writes into the primary or secondary slot,
                                // chosen by m_bPrimary.
                                m_SC.BindAction(m_iActionToBind, m_bPrimary, key);

                                // update gui text
                                Transform tActionInList = m_rtBindingListParent.Find(m_iActionToBind.ToString());

                                if (m_bPrimary)
                                    tActionInList.Find("Primary/Title").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.NameOfKey(key);
                                else
                                    tActionInList.Find("Secondary/Title").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.NameOfKey(key);

                                // refresh all other displays of bindings
                                if (GUIInteractions.Instance)
                                    GUIInteractions.Instance.RefreshBindings();

                                if (GUIManager.Instance)
                                    GUIManager.Instance.Inventory.RefreshBindings();

                                if (TutorialGUI.Instance)
                                    TutorialGUI.Instance.RefreshBindings();

                                // highlight conflicts
                                HighlightConflicts();
                            }

                            // stop waiting for input
                            CancelWaitingForInput();
                            m_Modal_Waiting.ModalWindowOut();

                            // we are done here
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            // check for back input
            if(Input.GetKeyDown(KeyCode.Escape))
                Save();

            // check for right click events on buttons to clear
            if (Input.GetMouseButtonDown(1))
                OnClickRMB();

            // X on a focused slot clears that action's binding through OnGamepadX.
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_X))
                OnGamepadX();
        }

        // Runs in both states. During capture m_CN is disabled, so the list does not auto-scroll
        // then.
        if (ControllerSupport.Instance.IsActive() && m_CN.enabled)
            UpdateScrollToSelected(m_ListScrollRect);
    }

    private void Init()
    {
        m_SC = SettingsControls.Instance;

        // Listeners are added once here. The refresh methods use SetValueWithoutNotify so that
        // showing stored values does not fire them.
        m_Slider_LookSens.onValueChanged.AddListener(delegate { OnSliderChanged(m_Slider_LookSens); });
        m_Slider_AimSens.onValueChanged.AddListener(delegate { OnSliderChanged(m_Slider_AimSens); });

        m_DropDown_ButtonLayout.Init();

        // Load needs m_SC to be set, since it writes JSON into it. RefreshFromSettings then reads
        // the loaded values.
        Load();

        RefreshFromSettings();
    }

    public void RefreshFromSettings()
    {
        // The view is chosen by the active device. With no ControllerSupport instance, the
        // keyboard view is used.
        if (ControllerSupport.Instance && ControllerSupport.Instance.IsActive())
            RefreshFromSettings_Gamepad();
        else
            RefreshFromSettings_Keyboard();
    }

    public void RefreshFromSettings_Keyboard()
    {
        if (m_SC != null)
        {
            // Sliders show sensitivity multiplied by 100, so a stored 0.35 shows as 35.
            // OnSliderChanged divides by 100 on the way back.
            m_Slider_LookSens.SetValueWithoutNotify(m_SC.look_sensitivity * 100f);
            m_Slider_AimSens.SetValueWithoutNotify(m_SC.aim_sensitivity * 100f);
            // This switch displays invert_y_axis.
            m_Switch_VSync.isOn = m_SC.invert_y_axis;
            m_Switch_VSync.Refresh();
            m_Switch_DetectControllers.isOn = m_SC.detect_controllers;
            m_Switch_DetectControllers.Refresh();

            m_DropDown_ButtonLayout.SetSelection(m_SC.button_layout);

            // Walks every action from MoveForward up to, but not including, the _MAX sentinel.
            for (SettingsControls.InputAction i = SettingsControls.InputAction.MoveForward; i < SettingsControls.InputAction._MAX; i++)
            {
                SettingsControls.InputActionBinding binding = m_SC.GetBinding((int)i);

                Transform tActionInList = m_rtBindingListParent.Find(i.ToString());
                Transform p = tActionInList.Find("Primary");
                // Re-shows the Primary slot, which the gamepad view hides.
                p.gameObject.SetActive(true);
                p.Find("Title").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.NameOfKey(binding.m_iPrimary);
                tActionInList.Find("Secondary/Title").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.NameOfKey(binding.m_iSecondary);
            }

            // find any conflicts and highlight them
            HighlightConflicts();
        }
    }

    public void RefreshFromSettings_Gamepad()
    {
        if (m_SC != null)
        {
            m_Slider_LookSens.SetValueWithoutNotify(m_SC.look_sensitivity * 100f);
            m_Slider_AimSens.SetValueWithoutNotify(m_SC.aim_sensitivity * 100f);
            m_Switch_VSync.isOn = m_SC.invert_y_axis;
            m_Switch_VSync.Refresh();
            m_Switch_DetectControllers.isOn = m_SC.detect_controllers;
            m_Switch_DetectControllers.Refresh();

            m_DropDown_ButtonLayout.SetSelection(m_SC.button_layout);

            for (SettingsControls.InputAction i = SettingsControls.InputAction.MoveForward; i < SettingsControls.InputAction._MAX; i++)
            {
                SettingsControls.InputActionBinding binding = m_SC.GetBinding((int)i);

                Transform tActionInList = m_rtBindingListParent.Find(i.ToString());
                Transform p = tActionInList.Find("Primary");
                // The gamepad view shows one binding per action, in the Secondary slot, with
                // Primary hidden.
                p.gameObject.SetActive(false);

                // Both an empty gamepad input and the None button name show "??".
                if (binding.m_sGamepadInput != "")
                {
                    if (binding.m_sGamepadInput != ControllerSupport.Button.None.ToString())
                        tActionInList.Find("Secondary/Title").GetComponent<TextMeshProUGUI>().text = "<sprite name="+ControllerSupportGUI.PlatformDependentButtonName(binding.m_sGamepadInput) + ">";
                    else
                        tActionInList.Find("Secondary/Title").GetComponent<TextMeshProUGUI>().text = "??";
                }
                else
                {
                    tActionInList.Find("Secondary/Title").GetComponent<TextMeshProUGUI>().text = "??";
                }
            }

            // find any conflicts and highlight them
            HighlightConflicts();
        }
    }

    /// <summary>
    /// Colours each row's Title red when either its primary slot (true) or its secondary slot
    /// (false) conflicts, and white otherwise. What counts as a conflict is decided by
    /// SettingsControls.IsConflicted.
    /// </summary>
    private void HighlightConflicts()
    {
        for (SettingsControls.InputAction i = SettingsControls.InputAction.MoveForward; i < SettingsControls.InputAction._MAX; i++)
        {
            if (m_SC.IsConflicted(i, true) || m_SC.IsConflicted(i, false))
            {
                Debug.Log("HERE");
            }
            m_rtBindingListParent.Find(i.ToString()).Find("Title").GetComponent<TextMeshProUGUI>().color = (m_SC.IsConflicted(i, true) || m_SC.IsConflicted(i, false)) ? Color.red : Color.white;
        }
    }

    /// <summary>
    /// A slider value of 50 stores 0.5. Apply takes effect at once, but the value is written to
    /// storage only by Save.
    /// </summary>
    public void OnSliderChanged(Slider s)
    {
        if (s == m_Slider_LookSens)
        {
            m_SC.look_sensitivity = s.value / 100f;
        }
        if (s == m_Slider_AimSens)
        {
            m_SC.aim_sensitivity = s.value / 100f;
        }

        m_SC.Apply();
    }

    /// <summary>
    /// Matches on the GameObject name of the switch's button. Any other name does nothing.
    /// </summary>
    public void OnSwitchOn(Button b)
    {
        if(b.name == "InvertYAxis")
        {
            m_SC.invert_y_axis = true;
            m_SC.Apply();
            return;
        }

        if(b.name == "DetectControlller")
        {
            m_SC.detect_controllers = true;
            m_SC.Apply();
            return;
        }
    }

    public void OnSwitchOff(Button b)
    {
        if (b.name == "InvertYAxis")
        {
            m_SC.invert_y_axis = false;
            m_SC.Apply();
            return;
        }

        if (b.name == "DetectControlller")
        {
            m_SC.detect_controllers = false;
            m_SC.Apply();
            return;
        }
    }

    private void ForceWaitingForInputOut()
    {
        m_Modal_Waiting.ModalWindowOut();
    }

    public void OnBindInputAction_Primary(string sActionName)
    {
        // skip if the action cannot be bound on gamepad
        if (ControllerSupport.Instance.IsActive() && m_SC.IsActionRestrictedForController(sActionName))
        {
            // Under a gamepad a restricted action never starts capture. The waiting modal is
            // closed 0.1 s later through Invoke by method name, so renaming
            // ForceWaitingForInputOut breaks this call without a compile error.
            Invoke("ForceWaitingForInputOut", 0.1f);
            return;
        }

        m_bAwaitingInput = true;
        m_bPrimary = true;
        m_iActionToBind = SettingsControls.InputActionFromString(sActionName);

        // disable navigation on menu while we are awaiting input
        m_CN.enabled = false;

        // ControllerSupport is also disabled during gamepad capture. CancelWaitingForInput
        // re-enables it only if IsActive is still true.
        if(ControllerSupport.Instance.IsActive())
            ControllerSupport.Instance.enabled = false;
    }

    /// <summary>
    /// Same as the primary version, except that m_bPrimary is false.
    /// </summary>
    public void OnBindInputAction_Secondary(string sActionName)
    {
        // skip if the action cannot be bound on gamepad
        if (ControllerSupport.Instance.IsActive() && m_SC.IsActionRestrictedForController(sActionName))
        {
            Invoke("ForceWaitingForInputOut", 0.1f);
            return;
        }

        m_bAwaitingInput = true;
        m_bPrimary = false;
        m_iActionToBind = SettingsControls.InputActionFromString(sActionName);

        // disable navigation on menu while we are awaiting input
        m_CN.enabled = false;

        if (ControllerSupport.Instance.IsActive())
            ControllerSupport.Instance.enabled = false;
    }

    public void CancelWaitingForInput()
    {
        m_bAwaitingInput = false;
        m_iActionToBind = SettingsControls.InputAction._MAX;

        // re-enable navigation on menu, now that we are done waiting
        m_CN.enabled = true;

        if (ControllerSupport.Instance.IsActive())
            ControllerSupport.Instance.enabled = true;
    }

    public void OnBack()
    {
        Save();
    }

    /// <summary>
    /// A device switch during capture is ignored, so the list keeps its current view until the next
    /// switch event.
    /// </summary>
    private void OnGamepadInUse()
    {
        if (m_bAwaitingInput)
            return;

        RefreshFromSettings_Gamepad();
    }

    private void OnKeyboardInUse()
    {
        if (m_bAwaitingInput)
            return;

        RefreshFromSettings_Keyboard();
    }

    /// <summary>
    /// Scrolls so the selected row's share of the list maps onto normalizedPosition, where 1 is the
    /// top. With 20 rows and row 5 selected, 5/20 = 0.25 gives a position of 0.75. A selection
    /// matches a row or a direct child of it (its slot button). If nothing matches, index stays 0
    /// and the list scrolls to the top.
    /// </summary>
    private void UpdateScrollToSelected(ScrollRect scrollRect)
    {
        m_SelectedOnList = EventSystem.current.currentSelectedGameObject;

        if (m_SelectedOnList == null)
            return;

        int index = 0;

        for(int i = 0; i < m_rtBindingListParent.childCount; i++)
        {
            m_tTempChild = m_rtBindingListParent.GetChild(i);

            if(m_tTempChild == m_SelectedOnList.transform || m_tTempChild == m_SelectedOnList.transform.parent)
            {
                index = i;
                break;
            }
        }

        float scrollPosition = 1 - Mathf.Clamp01((float)index / m_rtBindingListParent.childCount);
        scrollRect.normalizedPosition = Vector2.up * scrollPosition;
    }

    /// <summary>
    /// Raycasts the UI under the mouse, with pointerId -1 as the left-button id, and passes on the
    /// first hit that has a Button. Buttons outside the binding list are ignored later by
    /// OnBindingClearAttempt.
    /// </summary>
    public void OnClickRMB()
    {
        if (ControllerSupport.Instance.IsActive())
            return;

        // see if you are mousing over a button
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.pointerId = -1;
        pointer.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, results);

        for (int i = 0; i < results.Count; i++)
        {
            Button b = results[i].gameObject.GetComponent<Button>();

            if (b)
            {
                OnBindingClearAttempt(b);
                return;
            }
        }
    }

    public void OnGamepadX()
    {
        if (!ControllerSupport.Instance.IsActive())
            return;

        if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
        {
            Button b = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();

            if (b)
            {
                OnBindingClearAttempt(b);
                return;
            }
        }
    }

    /// <summary>
    /// Finds the row whose Primary or Secondary button is b. It clears the whole action and blanks
    /// both labels. A button from no row leaves everything unchanged.
    /// </summary>
    private void OnBindingClearAttempt(Button b)
    {
        for (SettingsControls.InputAction i = SettingsControls.InputAction.MoveForward; i < SettingsControls.InputAction._MAX; i++)
        {
            SettingsControls.InputActionBinding binding = m_SC.GetBinding((int)i);

            Transform tActionInList = m_rtBindingListParent.Find(i.ToString());
            Button bPrimary = tActionInList.Find("Primary").GetComponent<Button>();
            Button bSecondary = tActionInList.Find("Secondary").GetComponent<Button>();

            if (b == bPrimary || b == bSecondary)
            {
                // clear the binding
                m_SC.ClearAction(i);

                // update text
                tActionInList.Find("Primary/Title").GetComponent<TextMeshProUGUI>().text = "";
                tActionInList.Find("Secondary/Title").GetComponent<TextMeshProUGUI>().text = "";

                // refresh all other displays of bindings
                if (GUIInteractions.Instance)
                    GUIInteractions.Instance.RefreshBindings();

                if (GUIManager.Instance)
                    GUIManager.Instance.Inventory.RefreshBindings();

                if (TutorialGUI.Instance)
                    TutorialGUI.Instance.RefreshBindings();

                HighlightConflicts();
                return;
            }
        }
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so Init still runs while the game is paused.
    /// </summary>
    private IEnumerator CR_Init()
    {
        yield return new WaitForSecondsRealtime(0.5F);

        Init();
    }

    /// <summary>
    /// Fetches the singleton itself, so saving works even before Init has run. It logs if the
    /// singleton is still missing.
    /// </summary>
    private void Save()
    {
        if (m_SC == null)
            m_SC = SettingsControls.Instance;

        if (m_SC != null)
            m_SC.Save();
        else
            Debug.Log("Exception: still no SettingsControls available.");
    }

    /// <summary>
    /// The PlayerPrefs key holds JSON for SettingsControls.FromJson. Without the key,
    /// SettingsControls keeps its current values.
    /// </summary>
    private void Load()
    {
        if (PlayerPrefs.HasKey("SettingsControls_Data"))
        {
            // grab settings string data
            string sData = PlayerPrefs.GetString("SettingsControls_Data");

            // apply settings control data
            m_SC.FromJson(sData);
        }
    }
}
