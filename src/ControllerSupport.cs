/*
 * Detects whether the player is using a gamepad or mouse and keyboard, switches between those
 * modes, and turns gamepad input into navigation events and button queries. Each frame Update
 * either watches for mouse or key input to leave controller mode, or polls the configured buttons
 * and axes and raises confirm, cancel, bumper, options and release-triggered directional events.
 * Axes listed as axial buttons are turned into per-frame Down, Pressed and Up states, which the
 * IsButton family reads alongside real buttons. A timed lock and a separate input-checking lock
 * suppress events and queries, and static helpers link item-slot grids for navigation and refresh
 * on-screen button prompts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ControllerSupport : MonoBehaviour
{
    /// <summary>
    /// Enum names double as Input Manager axis names, because every query passes the value's
    /// ToString to Input.GetAxis.
    /// </summary>
    public enum Axis
    {
        Gamepad_L_H,
        Gamepad_L_V,
        Gamepad_R_H,
        Gamepad_R_V,
        Gamepad_Triggers,
        Gamepad_DPad_H,
        Gamepad_DPad_V,
        None,
    };

    /// <summary>
    /// Names double as Input Manager button names; the D-pad entries must stay contiguous from Left
    /// to Down, since the focus block compares against that range.
    /// </summary>
    public enum Button
    {
        Gamepad_A,
        Gamepad_X,
        Gamepad_Y,
        Gamepad_B,
        Gamepad_LB,
        Gamepad_LT,
        Gamepad_RB,
        Gamepad_RT,
        Gamepad_LS,
        Gamepad_RS,
        Gamepad_Back,
        Gamepad_Start,
        Gamepad_Guide,

        Gamepad_DPad_Left,
        Gamepad_DPad_Right,
        Gamepad_DPad_Up,
        Gamepad_DPad_Down,

        None
    };

    /// <summary>
    /// _MAX ends the list so ButtonLayoutFromString can iterate every real layout.
    /// </summary>
    public enum ButtonLayout
    {
        Auto,
        Xbox,
        Playstation,

        _MAX
    };

    public System.Action OnActivatedEvent { get; set; }
    public System.Action OnDeactivatedEvent { get; set; }
    public System.Action OnLeftActionEvent { get; set; }
    public System.Action OnRightActionEvent { get; set; }
    public System.Action OnUpActionEvent { get; set; }
    public System.Action OnDownActionEvent { get; set; }
    public System.Action OnConfirmActionEvent { get; set; }
    public System.Action OnCancelActionEvent { get; set; }
    public System.Action OnLeftBumperActionEvent { get; set; }
    public System.Action OnRightBumperActionEvent { get; set; }
    public System.Action OnOptionsActionEvent { get; set; }

    /// <summary>
    /// Buttons polled both for mode detection and for actions; the five ButtonID fields below are
    /// indexes into this array, not Button values.
    /// </summary>
    [SerializeField] private Button[] m_Buttons;
    [SerializeField] private Axis[] m_Axis;
    [SerializeField] private Axis[] m_LeftRightAxis;
    [SerializeField] private Axis[] m_UpDownAxis;
    /// <summary>
    /// Axis directions treated as buttons; their Down, Pressed and Up states advance once per frame
    /// in UpdateControllerInput.
    /// </summary>
    [SerializeField] private ControllerSupportAxialButton[] m_AxialButtons;
    /// <summary>
    /// Index into m_Buttons; if several IDs share an index, the earliest branch in
    /// UpdateControllerInput wins.
    /// </summary>
    [SerializeField] private int m_iConfirmButtonID;
    [SerializeField] private int m_iCancelButtonID;
    [SerializeField] private int m_iLeftBumperButtonID;
    [SerializeField] private int m_iRightBumperButtonID;
    [SerializeField] private int m_iOptionsButtonID;

    private bool m_bActive;
    /// <summary>
    /// Set by Lock and cleared by its coroutine; blocks activation, every event and every query.
    /// </summary>
    private bool m_bLocked;
    /// <summary>
    /// Set by LockIputChecking; it disables only the mode-switch checks, not gamepad processing.
    /// </summary>
    private bool m_bLockInputChecking;
    /// <summary>
    /// When set, keyboard and mouse input never leaves controller mode.
    /// </summary>
    private bool m_bGamepadOnlyMode;
    private int m_iButtonsLength;
    private int m_iAxisLength;
    private int m_iLeftRightAxisLength;
    /// <summary>
    /// Last extreme reading per left-right axis, held until the stick returns near centre.
    /// </summary>
    private float[] m_fLeftRightAxisValues;
    private int m_iUpDownAxisLength;
    private float[] m_fUpDownAxisValues;
    private int m_iAxialButtonsLength;
    private float m_fTempAxis;
    /// <summary>
    /// When set, queries for the D-pad axes and D-pad axial buttons report nothing.
    /// </summary>
    private bool m_bDPadBlockedForFocus;

    /// <summary>
    /// Set by the most recent Awake; other scripts reach the component through this.
    /// </summary>
    public static ControllerSupport Instance;
    /// <summary>
    /// True when a connected joystick name matched one of the names checked in RefreshControllers;
    /// ControllerSupportGUI reads it to pick button prompts.
    /// </summary>
    public static bool m_bPSController;

    private void Awake()
    {
        Instance = this;

        // Caches array lengths and sizes the latch arrays to match; all four serialized arrays
        // must be assigned or Awake throws.
        m_iButtonsLength = m_Buttons.Length;
        m_iAxisLength = m_Axis.Length;
        m_iLeftRightAxisLength = m_LeftRightAxis.Length;
        m_fLeftRightAxisValues = new float[m_iLeftRightAxisLength];
        m_iUpDownAxisLength = m_UpDownAxis.Length;
        m_fUpDownAxisValues = new float[m_iUpDownAxisLength];
        m_iAxialButtonsLength = m_AxialButtons.Length;

        RefreshControllers();

        // Keeps this component across scene loads so Instance stays valid.
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // Upper-cases the platform enum name; a name containing PS or XB turns on gamepad-only
        // mode and activates controller mode after a quarter second.
        string sPlatformName = ("" + Application.platform).ToUpper();

        if (sPlatformName.Contains("PS") || sPlatformName.Contains("XB") || sPlatformName == "Switch")
        {
            Debug.Log("CS: PLATFORM OVERRIDE: " + sPlatformName);

            m_bGamepadOnlyMode = true;

            // Invoke finds DelayedActivation by name, so renaming that method silently breaks this
            // call.
            Invoke("DelayedActivation", .25f);
        }
    }

    private void Update()
    {
        // While active, any mouse or keyboard input leaves controller mode, and a frame that
        // deactivates does not process gamepad input.
        if (m_bActive)
        {
            if (!m_bGamepadOnlyMode && CheckForDefaultInput())
            {
                SetActive(false);
            }
            else
            {
                UpdateControllerInput();
            }
        }
        else
        {
            // While inactive, releasing any listed gamepad button enters controller mode unless
            // the timed lock is set.
            if (!m_bLocked && CheckForControllerInput())
            {
                SetActive(true);
            }
        }
    }

    private void RefreshControllers()
    {
        // Reset first so the flag reflects only the names reported now.
        m_bPSController = false;

        string[] sControllerNames = Input.GetJoystickNames();
        for (int i = 0; i < sControllerNames.Length; i++)
        {
            if (sControllerNames[i].Contains("DualSense") || sControllerNames[i] == "Wireless Controller")
            {
                m_bPSController = true;
            }
        }
    }

    private void SetActive(bool b)
    {
        m_bActive = b;

        if (m_bActive)
        {
            RefreshControllers();

            OnActivatedEvent?.Invoke();

            // The cursor is hidden and locked only if it is currently visible; deactivation
            // unlocks it and leaves visibility as it is.
            if (Cursor.visible == true)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
        }
        else
        {
            OnDeactivatedEvent?.Invoke();

            Cursor.lockState = CursorLockMode.None;
        }
    }

    private bool CheckForDefaultInput()
    {
        if (m_bLockInputChecking)
        {
            return false;
        }
        
        // Mouse buttons 0 through 5 count as desktop input.
        for (int i = 0; i < 6; i++)
        {
            if (Input.GetMouseButton(i))
            {
                return true;
            }
        }

        // Input.anyKey also reports joystick buttons, so the scan limits the match to KeyCode
        // values from Escape to Menu, which lie below Unity's mouse and joystick codes.
        if (Input.anyKey)
        {
            for (KeyCode i = KeyCode.Escape; i <= KeyCode.Menu; i++)
            {
                if (Input.GetKey(i))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private  bool CheckForControllerInput()
    {
        if (m_bLockInputChecking)
        {
            return false;
        }

        // SettingsControls.Instance must exist here; its toggle can turn off automatic switching
        // into controller mode.
        if (!SettingsControls.Instance.detect_controllers)
        {
            return false;
        }

        for (int i = 0; i < m_iButtonsLength; i++)
        {
            // Activation happens on release, so the press itself was seen while inactive and fires
            // no action.
            if (Input.GetButtonUp(m_Buttons[i] + ""))
            {
                return true;
            }
        }

        return false;
    }

    private void UpdateControllerInput()
    {
        // Only presses made this frame fire, and the else-if chain maps one button index to at
        // most one action.
        for (int i = 0; i < m_iButtonsLength; i++)
        {
            if (Input.GetButtonDown(m_Buttons[i] + ""))
            {
                if (i == m_iConfirmButtonID)
                {
                    OnConfirmAction();
                }
                else if (i == m_iCancelButtonID)
                {
                    OnCancelAction();
                }
                else if (i == m_iLeftBumperButtonID)
                {
                    OnLeftBumperAction();
                }
                else if (i == m_iRightBumperButtonID)
                {
                    OnRightBumperAction();
                }
                else if (i == m_iOptionsButtonID)
                {
                    OnOptionsAction();
                }
            }
        }

        // Per-frame state for each axial button: the first frame past 0.1 in its direction sets
        // Down, later held frames set Pressed, the first frame back inside sets Up, and the next
        // frame clears Up. Example: readings 0.5, 0.5, 0.5, 0 give Down, Pressed, Pressed, Up. A
        // press lasting a single frame yields Down only, with no Up.
        for (int i = 0; i < m_iAxialButtonsLength; i++)
        {
            if (m_AxialButtons[i].m_bPositive)
            {
                if (Input.GetAxis(m_AxialButtons[i].m_Axis + "") > .1f)
                {
                    if (!m_AxialButtons[i].Down && !m_AxialButtons[i].Pressed)
                    {
                        m_AxialButtons[i].Down = true;
                        m_AxialButtons[i].Pressed = false;
                    }
                    else
                    {
                        m_AxialButtons[i].Down = false;
                        m_AxialButtons[i].Pressed = true;
                        m_AxialButtons[i].Up = false;
                    }
                }
                else
                {
                    if (m_AxialButtons[i].Up)
                    {
                        m_AxialButtons[i].Up = false;
                    }
                    else
                    {
                        if (m_AxialButtons[i].Pressed)
                        {
                            m_AxialButtons[i].Up = true;
                            m_AxialButtons[i].Pressed = false;
                        }

                        m_AxialButtons[i].Down = false;
                    }
                }
            }
            else
            {
                // Same sequence for negative directions, with the threshold at -0.1.
                if (Input.GetAxis(m_AxialButtons[i].m_Axis + "") < -.1f)
                {
                    if (!m_AxialButtons[i].Down && !m_AxialButtons[i].Pressed)
                    {
                        m_AxialButtons[i].Down = true;
                        m_AxialButtons[i].Pressed = false;
                    }
                    else
                    {
                        m_AxialButtons[i].Down = false;
                        m_AxialButtons[i].Pressed = true;
                        m_AxialButtons[i].Up = false;
                    }
                }
                else
                {
                    if (m_AxialButtons[i].Up)
                    {
                        m_AxialButtons[i].Up = false;
                    }
                    else
                    {
                        if (m_AxialButtons[i].Pressed)
                        {
                            m_AxialButtons[i].Up = true;
                            m_AxialButtons[i].Pressed = false;
                        }

                        m_AxialButtons[i].Down = false;
                    }
                }
            }
        }

        // Directional events fire on release: a reading beyond ±0.9 is latched, and once the stick
        // comes back inside ±0.2 the latched sign fires one event and the latch resets. Readings
        // between 0.2 and 0.9 leave the latch alone. Example: -1 is stored, then a reading of 0.05
        // fires Left once.
        for (int i = 0; i < m_iLeftRightAxisLength; i++)
        {
            m_fTempAxis = Input.GetAxis(m_LeftRightAxis[i] + "");
            if (m_fTempAxis < -.9f || m_fTempAxis > .9f)
            {
                m_fLeftRightAxisValues[i] = m_fTempAxis;
            }
            else if (m_fTempAxis > -.2f && m_fTempAxis < .2f)
            {
                if (m_fLeftRightAxisValues[i] < -.1f)
                {
                    OnLeftDirectionalAction();
                    m_fLeftRightAxisValues[i] = 0;
                }
                else if (m_fLeftRightAxisValues[i] > .1f)
                {
                    OnRightDirectionalAction();
                    m_fLeftRightAxisValues[i] = 0;
                }
            }
        }

        // Same latching for up-down axes; a negative latched value fires Up and a positive one
        // fires Down.
        for (int i = 0; i < m_iUpDownAxisLength; i++)
        {
            m_fTempAxis = Input.GetAxis(m_UpDownAxis[i] + "");
            if (m_fTempAxis < -.9f || m_fTempAxis > .9f)
            {
                m_fUpDownAxisValues[i] = m_fTempAxis;
            }
            else if (m_fTempAxis > -.2f && m_fTempAxis < .2f)
            {
                if (m_fUpDownAxisValues[i] < -.1f)
                {
                    OnUpDirectionalAction();
                    m_fUpDownAxisValues[i] = 0;
                }
                else if (m_fUpDownAxisValues[i] > .1f)
                {
                    OnDownDirectionalAction();
                    m_fUpDownAxisValues[i] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Each action handler drops its event while the timed lock is set.
    /// </summary>
    private void OnLeftDirectionalAction()
    {
        if (m_bLocked) return;
        OnLeftActionEvent?.Invoke();
    }

    private void OnRightDirectionalAction()
    {
        if (m_bLocked) return;
        OnRightActionEvent?.Invoke();
    }

    private void OnUpDirectionalAction()
    {
        if (m_bLocked) return;
        OnUpActionEvent?.Invoke();
    }

    private void OnDownDirectionalAction()
    {
        if (m_bLocked) return;
        OnDownActionEvent?.Invoke();
    }

    private void OnConfirmAction()
    {
        if (m_bLocked) return;
        OnConfirmActionEvent?.Invoke();
    }

    private void OnCancelAction()
    {
        if (m_bLocked) return;
        OnCancelActionEvent?.Invoke();
    }

    private void OnLeftBumperAction()
    {
        if (m_bLocked) return;
        OnLeftBumperActionEvent?.Invoke();
    }

    private void OnRightBumperAction()
    {
        if (m_bLocked) return;
        OnRightBumperActionEvent?.Invoke();
    }

    private void OnOptionsAction()
    {
        if (m_bLocked) return;
        OnOptionsActionEvent?.Invoke();
    }

    public bool IsActive()
    {
        return m_bActive;
    }

    public bool IsLocked()
    {
        return m_bLocked;
    }

    /// <summary>
    /// The enum overload forwards the value's name to the string overload.
    /// </summary>
    public bool IsButton(Button b)
    {
        if (m_bLocked) return false;

        return IsButton("" + b);
    }

    /// <summary>
    /// Axial buttons are matched first and report their held state, which is still false on the
    /// first frame when only Down is set; other names fall through to Input.GetButton for entries
    /// in m_Buttons, and unknown names return false.
    /// </summary>
    public bool IsButton(string sButtonName)
    {
        if (m_bLocked) return false;

        for (int i = 0; i < m_iAxialButtonsLength; i++)
        {
            if ("" + m_AxialButtons[i].m_Button == sButtonName)
            {
                // While the D-pad is blocked for focus, the four D-pad entries read as not
                // pressed.
                if (m_bDPadBlockedForFocus &&
                    m_AxialButtons[i].m_Button >= Button.Gamepad_DPad_Left &&
                    m_AxialButtons[i].m_Button <= Button.Gamepad_DPad_Down)
                {
                    return false;
                }
                
                return m_AxialButtons[i].Pressed;
            }
        }

        for (int i = 0; i < m_iButtonsLength; i++)
        {
            if ("" + m_Buttons[i] == sButtonName)
            {
                return Input.GetButton(sButtonName);
            }
        }

        return false;
    }

    public bool IsButtonDown(Button b)
    {
        if (m_bLocked) return false;

        return IsButtonDown("" + b);
    }

    /// <summary>
    /// Same lookup order as IsButton, reporting the first-frame Down state for axial buttons and
    /// Input.GetButtonDown otherwise.
    /// </summary>
    public bool IsButtonDown(string sButtonName)
    {
        if (m_bLocked) return false;

        for (int i = 0; i < m_iAxialButtonsLength; i++)
        {
            if ("" + m_AxialButtons[i].m_Button == sButtonName)
            {
                if (m_bDPadBlockedForFocus &&
                    m_AxialButtons[i].m_Button >= Button.Gamepad_DPad_Left &&
                    m_AxialButtons[i].m_Button <= Button.Gamepad_DPad_Down)
                {
                    return false;
                }

                return m_AxialButtons[i].Down;
            }
        }

        for (int i = 0; i < m_iButtonsLength; i++)
        {
            if ("" + m_Buttons[i] == sButtonName)
            {
                return Input.GetButtonDown(sButtonName);
            }
        }

        return false;
    }

    public bool IsButtonUp(Button b)
    {
        if (m_bLocked) return false;

        return IsButtonUp("" + b);
    }

    public bool IsButtonUp(string sButtonName)
    {
        if (m_bLocked) return false;

        for (int i = 0; i < m_iAxialButtonsLength; i++)
        {
            if ("" + m_AxialButtons[i].m_Button == sButtonName)
            {
                return m_AxialButtons[i].Up;
            }
        }

        for (int i = 0; i < m_iButtonsLength; i++)
        {
            if ("" + m_Buttons[i] == sButtonName)
            {
                return Input.GetButtonUp(sButtonName);
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first input found this frame: axial buttons by a raw reading beyond ±0.5, so
    /// they report true on every held frame and not only on the press, then real buttons by
    /// GetButtonDown. When locked or nothing matches, the out name is NONE.
    /// </summary>
    public bool GetButtonDown(out string sButtonName)
    {
        if (!m_bLocked)
        {
            for (int i = 0; i < m_iAxialButtonsLength; i++)
            {
                if (m_AxialButtons[i].m_bPositive)
                {
                    if (Input.GetAxis(m_AxialButtons[i].m_Axis + "") > .5f)
                    {
                        sButtonName = "" + m_AxialButtons[i].m_Button;
                        return true;
                    }
                }
                else
                {
                    if (Input.GetAxis(m_AxialButtons[i].m_Axis + "") < -.5f)
                    {
                        sButtonName = "" + m_AxialButtons[i].m_Button;
                        return true;
                    }
                }
            }

            for (int i = 0; i < m_iButtonsLength; i++)
            {
                if (Input.GetButtonDown(m_Buttons[i] + ""))
                {
                    sButtonName = "" + m_Buttons[i];
                    return true;
                }
            }
        }

        sButtonName = "NONE";

        return false;
    }

    public float GetAxis(ControllerSupport.Axis axis)
    {
        if (m_bLocked) return 0;

        // The focus block zeroes only the D-pad axes; GetAxisOverride skips this block but still
        // honours the lock.
        if (m_bDPadBlockedForFocus)
        {
            if (axis == Axis.Gamepad_DPad_H ||
                axis == Axis.Gamepad_DPad_V)
            {
                return 0;
            }
        }

        return Input.GetAxis("" + axis);
    }

    public float GetAxisOverride(ControllerSupport.Axis axis)
    {
        if (m_bLocked) return 0;

        return Input.GetAxis("" + axis);
    }

    public void SetDPadBlockedForFocus(bool b)
    {
        m_bDPadBlockedForFocus = b;
    }

    /// <summary>
    /// Each call starts its own unlock coroutine, so when calls overlap the earliest timer to
    /// finish clears the lock.
    /// </summary>
    public void Lock(float fLockTime)
    {
        m_bLocked = true;
        StartCoroutine(CR_UnlockIn(fLockTime));
    }

    public void LockIputChecking(bool b)
    {
        m_bLockInputChecking = b;
    }

    private void DelayedActivation()
    {
        SetActive(true);
    }

    /// <summary>
    /// Waits in unscaled time, so the lock expires even while Time.timeScale is zero.
    /// </summary>
    IEnumerator CR_UnlockIn(float fLockTime)
    {
        yield return new WaitForSecondsRealtime(fLockTime);

        m_bLocked = false;
    }

    /// <summary>
    /// Links item slots as a grid four wide for controller navigation. Components are added in a
    /// first pass so the second pass can reference any neighbour. Left and right use index ±1 with
    /// no row check, so a row's last slot links to the next row's first; up and down use ±4.
    /// Example with 12 slots: slot 5 links left to 4, right to 6, down to 9 and up to 1. Empty
    /// slots are never targets, and links already set are not cleared.
    /// </summary>
    public static void MakeListControllerFriendly(List<GUIItemSlot> itemSlotList)
    {
        ControllerNavigationElement cne;
        int iIndex;
        int iEmptySlotsPerLine;

        for (int i = 0; i < itemSlotList.Count; i++)
        {
            if (itemSlotList[i].GetComponent<ControllerNavigationElement>() == null)
            {
                itemSlotList[i].gameObject.AddComponent<ControllerNavigationElement>();
            }
        }

        cne = null;
        iEmptySlotsPerLine = 4;

        for (int i = 0; i < itemSlotList.Count; i++)
        {
            cne = itemSlotList[i].GetComponent<ControllerNavigationElement>();
            // Only index 0 is flagged as the first element.
            cne.m_bFirst = i == 0;
            cne.m_bDeselectAllOnConfirm = false;

            iIndex = i - 1;
            if (iIndex >= 0 && iIndex < itemSlotList.Count)
            {
                if (!itemSlotList[iIndex].IsEmpty)
                {
                    cne.m_NextLeft = itemSlotList[iIndex].GetComponent<ControllerNavigationElement>();
                }
            }

            iIndex = i + 1;
            if (iIndex >= 0 && iIndex < itemSlotList.Count)
            {
                if (!itemSlotList[iIndex].IsEmpty)
                {
                    cne.m_NextRight = itemSlotList[iIndex].GetComponent<ControllerNavigationElement>();
                }
            }

            iIndex = i + iEmptySlotsPerLine;
            if (iIndex >= 0 && iIndex < itemSlotList.Count)
            {
                if (!itemSlotList[iIndex].IsEmpty)
                {
                    cne.m_NextDown = itemSlotList[iIndex].GetComponent<ControllerNavigationElement>();
                }
            }

            iIndex = i - iEmptySlotsPerLine;
            if (iIndex >= 0 && iIndex < itemSlotList.Count)
            {
                if (!itemSlotList[iIndex].IsEmpty)
                {
                    cne.m_NextUp = itemSlotList[iIndex].GetComponent<ControllerNavigationElement>();
                }
            }
        }
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects by default, so prompts hidden right now are not
    /// refreshed here; OnShow in ControllerSupportGUI refreshes them when they appear.
    /// </summary>
    public static void RefreshAllSupportGUIs()
    {
        ControllerSupportGUI[] csguList = GameObject.FindObjectsOfType<ControllerSupportGUI>();
        for (int i = 0; i < csguList.Length; i++)
        {
            csguList[i].RefreshByPlatform();
        }
    }

    /// <summary>
    /// Matches the exact, case-sensitive enum name; any unknown string yields Auto.
    /// </summary>
    public static ButtonLayout ButtonLayoutFromString(string s)
    {
        for (int i = 0; i < (int)ButtonLayout._MAX; i++)
        {
            if (("" + (ButtonLayout)i) == s)
            {
                return (ButtonLayout)i;
            }
        }

        return ButtonLayout.Auto;
    }
}

/// <summary>
/// Unity does not serialize auto-properties, so the three states exist only at runtime and start
/// false; m_bPositive picks whether the axis counts above 0.1 or below -0.1.
/// </summary>
[System.Serializable]
public class ControllerSupportAxialButton
{
    public bool Pressed { get; set; }
    public bool Up { get; set; }
    public bool Down { get; set; }

    public ControllerSupport.Axis m_Axis = ControllerSupport.Axis.None;
    public ControllerSupport.Button m_Button = ControllerSupport.Button.None;
    public bool m_bPositive = true;
}
