/*
 * Holds the player's control settings: one keyboard pair and one gamepad input name per action,
 * plus look and aim sensitivity, Y inversion, controller detection and button layout. The
 * constructor builds the default bindings and then overwrites them, from an external JSON file
 * above the data folder or, when that file is absent, from a Resources text asset. Queries go
 * through ControllerSupport when it reports itself active and through the keyboard pair otherwise.
 * ToJson and SetupFromPreset share a positional string format in which the Nth entry belongs to
 * the Nth InputAction, so the binding list must stay in enum order.
 */
using System.IO;
using UnityEngine;

public class SettingsControls
{
    /// <summary>
    /// Each value is both the index into m_Bindings and the position in the saved key and gamepad
    /// strings, so inserting or reordering members makes previously saved entries land on different
    /// actions.
    /// </summary>
    public enum InputAction
    {
        MoveForward,
        MoveBackwards,
        StrafeLeft,
        StrafeRight,
        Sprint,
        Sneak,
        Interact,
        InteractMore, // like putting items into inventory
        EQ,
        Map,
        Journal,
        Build,
        HostVision,
        AutoRun,

        ToggleLights,
        GearUp,
        GearDown,
        TractorCommand1,
        TractorCommand2,
        Turbo,

        Zoom,
        UseItem,
        UseItemAdditional, // like back shooting, etc
        Holster,           // only for controller

        ChangeView,

        /// <summary>
        /// Count sentinel, 25 with the members above; it caps the loading loops and is what
        /// InputActionFromString returns for an unknown name.
        /// </summary>
        _MAX
    }

    /// <summary>
    /// IsConflicted only reports a clash between two actions of the same category, so Character and
    /// Vehicle actions may share keys and buttons.
    /// </summary>
    public enum InputActionCategory
    {
        Character,
        Vehicle,
        Other,

        _MAX
    }



    /// <summary>
    /// Every field is a string; SetupFromPreset converts them into the live values and ToJson fills
    /// them back from those values.
    /// </summary>
    [System.Serializable]
    private class SettingsControlsData
    {
        public string look_sensitivity;
        public string aim_sensitivity;
        public string invert_y_axis;
        public string detect_controllers;
        public string button_layout;
        /// <summary>
        /// SetupFromPreset splits this on '|' into one entry per action, and splits each entry on
        /// ',' into a primary and a secondary integer that are cast to KeyCode.
        /// </summary>
        public string key_bindings;     // string sample: 279:293,100:100|44:44,101:101|11:11,101:22
        /// <summary>
        /// One gamepad input name per action, in enum order; "0" marks an unbound input in both
        /// directions of the conversion.
        /// </summary>
        public string gamepad_bindings; // string sample: 1|2|0|0

        public SettingsControlsData()
        {
        }
    }

    public float look_sensitivity = 1.0f;
    public float aim_sensitivity = 1.0f;
    public bool invert_y_axis = false;
    public bool detect_controllers = true;

    /// <summary>
    /// Has no initializer, so it keeps the enum's default value until a preset supplies a non-empty
    /// button_layout or RestoreDefault sets Auto.
    /// </summary>
    public ControllerSupport.ButtonLayout button_layout;

    /// <summary>
    /// Assigned in the constructor, so it points to the most recently constructed instance.
    /// </summary>
    public static SettingsControls Instance;

    /// <summary>
    /// Captured once at the end of Init from ControllerSupport.Instance; a later change to that
    /// static is not picked up here.
    /// </summary>
    private ControllerSupport m_CS;

    //////////////////////////////////////////////////////////////////////////
    // External     /
    //

    // paths are calculated in CTOR
    private string m_sExternalPath = "/../Data/Config/";
    /// <summary>
    /// Appended to m_sExternalPath, which the constructor prefixes with Application.dataPath, so
    /// the file is looked up in Data/Config one level above the data folder.
    /// </summary>
    private string m_sExternalFilename = "Controls.txt";

    /// <summary>
    /// Resources.Load path, given without a file extension and relative to a Resources folder; it
    /// is read only when the external file does not exist.
    /// </summary>
    private string m_sInternalPath = "Data/Config/Controls";

    //////////////////////////////////////////////////////////////////////////

    public class InputActionBinding
    {
        /// <summary>
        /// Lets IsConflicted skip the binding being checked; its value equals this binding's index
        /// in m_Bindings.
        /// </summary>
        public InputAction m_iAction;
        public KeyCode m_iPrimary;
        public KeyCode m_iSecondary;
        public InputActionCategory m_iCategory;
        /// <summary>
        /// Holds a ControllerSupport button or axis name as text, or "" when unbound;
        /// ControllerSupport resolves the name when it is queried.
        /// </summary>
        public string m_sGamepadInput = "";

        /// <summary>
        /// The button and axis overloads differ only in which enum is turned into the name string,
        /// so buttons and axes share one field.
        /// </summary>
        public InputActionBinding(InputAction ia, KeyCode primary, KeyCode secondary, ControllerSupport.Button button, InputActionCategory category)
        {
            m_iAction = ia;

            m_iPrimary = primary;
            m_iSecondary = secondary;

            m_iCategory = category;

            m_sGamepadInput = button.ToString();
        }

        public InputActionBinding(InputAction ia, KeyCode primary, KeyCode secondary, ControllerSupport.Axis axis, InputActionCategory category)
        {
            m_iAction = ia;

            m_iPrimary = primary;
            m_iSecondary = secondary;

            m_iCategory = category;

            m_sGamepadInput = axis.ToString();
        }

        /// <summary>
        /// IsNow, IsDown and IsUp read only the keyboard pair: a key in either slot counts, and
        /// when both slots hold the same key the check just repeats.
        /// </summary>
        public bool IsNow()
        {
            return Input.GetKey(m_iPrimary) || Input.GetKey(m_iSecondary);
        }

        public bool IsDown()
        {
            return Input.GetKeyDown(m_iPrimary) || Input.GetKeyDown(m_iSecondary);
        }

        public bool IsUp()
        {
            return Input.GetKeyUp(m_iPrimary) || Input.GetKeyUp(m_iSecondary);
        }
    }

    /// <summary>
    /// Indexed by (int)InputAction throughout; CreateDefaultBindings fills it in enum order and
    /// loading only overwrites existing entries, so it must be populated before any lookup.
    /// </summary>
    private System.Collections.Generic.List<InputActionBinding> m_Bindings = new System.Collections.Generic.List<InputActionBinding>();

    /// <summary>
    /// Gamepad button names that IsButtonRestrictedForInput reports, filled by
    /// CreateDefaultBindings.
    /// </summary>
    private System.Collections.Generic.List<ControllerSupport.Button> m_ButtonsRestrictedForInput = new System.Collections.Generic.List<ControllerSupport.Button>();
    /// <summary>
    /// Actions that IsActionRestrictedForController reports by name, filled by
    /// CreateDefaultBindings.
    /// </summary>
    private System.Collections.Generic.List<InputAction> m_ActionsRestricedForSetupForController = new System.Collections.Generic.List<InputAction>();

    /// <summary>
    /// The data path must be prefixed before Init, because InitExternal reads the combined path.
    /// </summary>
    public SettingsControls()
    {
        Instance = this;
        m_sExternalPath = Application.dataPath + m_sExternalPath;

        Init();
    }

    /// <summary>
    /// Defaults are created first because SetupFromPreset writes into existing list entries by
    /// index; any action missing from the loaded strings keeps its default.
    /// </summary>
    private void Init()
    {
        CreateDefaultBindings();

        if (!InitExternal())
        {
            InitInternal();
        }

        // Assigned only after loading, so the IsInputAction methods depend on construction having
        // finished.
        m_CS = ControllerSupport.Instance;
    }

    /// <summary>
    /// Returns true when the external file exists and was passed to Load, which stops Init from
    /// also reading the internal asset.
    /// </summary>
    bool InitExternal()
    {
        if (File.Exists(m_sExternalPath + m_sExternalFilename))
        {
            StreamReader sr = new StreamReader(m_sExternalPath + m_sExternalFilename);
            string json = sr.ReadToEnd();

            // JsonUtility leaves string fields missing from the JSON null, which SetupFromPreset
            // treats as keeping the current detection, layout and binding values.
            SettingsControlsData data = JsonUtility.FromJson<SettingsControlsData>(json);
            Load(data);

            return true;
        }

        return false;
    }

    void InitInternal()
    {
        // The 'as' cast yields null when nothing loads or the asset is not a TextAsset, and the
        // check then leaves the defaults in place.
        TextAsset textAsset = Resources.Load(m_sInternalPath) as TextAsset;
        if (textAsset)
        {
            SettingsControlsData data = JsonUtility.FromJson<SettingsControlsData>(textAsset.text);
            Load(data);
        }
    }

    void Load(SettingsControlsData data)
    {
        Debug.Log("SettingsControls.Load");
        SetupFromPreset(data);
    }

    /// <summary>
    /// Stores the JSON from ToJson in PlayerPrefs under SettingsControls_Data, the same key
    /// RestoreDefault writes.
    /// </summary>
    public void Save()
    {
        Debug.Log("SettingsControls.Save");
        PlayerPrefs.SetString("SettingsControls_Data", this.ToJson());
    }

    /// <summary>
    /// Sensitivities and Y inversion are always taken from the data; detection, layout and the two
    /// binding strings replace the current values only when they are non-empty. More entries than
    /// InputAction._MAX are cut to that count, and a shorter list leaves the remaining actions as
    /// they were.
    /// </summary>
    private void SetupFromPreset(SettingsControlsData data)
    {
        look_sensitivity = Utils.GetFloat(data.look_sensitivity);
        aim_sensitivity = Utils.GetFloat(data.aim_sensitivity);
        invert_y_axis = Utils.IsTrue(data.invert_y_axis);

        if (data.detect_controllers != "" && data.detect_controllers != null)
        {
            detect_controllers = Utils.IsTrue(data.detect_controllers);
        }

        if (data.button_layout != "" && data.button_layout != null)
        {
            button_layout = ControllerSupport.ButtonLayoutFromString(data.button_layout);
        }

        // Example: "10,20|30,30" gives MoveForward the keys 10 and 20 and MoveBackwards 30 in both
        // slots, and every later action keeps its default pair.
        if (data.key_bindings != null && data.key_bindings != "")
        {
            string[] sActions = data.key_bindings.Split(new char[] { '|' });

            int iCnt = sActions.Length;

            if (iCnt >= (int)InputAction._MAX)
            { iCnt = (int)InputAction._MAX; }

            Debug.Log("Bindings lenght: " + iCnt);

            for (int i = 0; i < iCnt; i++)
            {
                string[] sKeysKeysKeys = sActions[i].Split(new char[] { ',' });


                // int.Parse throws on a non-numeric part, and an entry without a comma has no
                // index 1, so a malformed entry ends the load with an exception after the earlier
                // entries were applied.
                int iPrimary = int.Parse(sKeysKeysKeys[0]);
                int iSecondary = int.Parse(sKeysKeysKeys[1]);

                m_Bindings[i].m_iPrimary = (KeyCode)iPrimary;
                m_Bindings[i].m_iSecondary = (KeyCode)iSecondary;


                // An old Build binding on Z is moved to B.
                if (m_Bindings[i].m_iAction == InputAction.Build && m_Bindings[i].m_iPrimary == KeyCode.Z && m_Bindings[i].m_iSecondary == KeyCode.Z)
                {
                    // Only a Build binding with Z in both slots is rewritten; Z in a single slot
                    // is left as it is.
                    m_Bindings[i].m_iPrimary = m_Bindings[i].m_iSecondary = KeyCode.B;
                }
            }
        }

        if (data.gamepad_bindings != null && data.gamepad_bindings != "")
        {
            string[] sActions = data.gamepad_bindings.Split(new char[] { '|' });

            int iCnt = sActions.Length;

            if (iCnt >= (int)InputAction._MAX)
            { iCnt = (int)InputAction._MAX; }

            for (int i = 0; i < iCnt; i++)
            {
                // "0" is the placeholder ToJson writes for an unbound input; it is mapped back to
                // "" here so unbound entries survive a round trip.
                m_Bindings[i].m_sGamepadInput = sActions[i] != "0" ? sActions[i] : "";
            }
        }
    }

    /// <summary>
    /// Overwrites one keyboard slot without checking for clashes; IsConflicted can be called
    /// afterwards to flag them.
    /// </summary>
    public void BindAction(InputAction ia, bool bPrimary, KeyCode kc)
    {
        if (bPrimary)
        {
            m_Bindings[(int)ia].m_iPrimary = kc;
        }
        else
        {
            m_Bindings[(int)ia].m_iSecondary = kc;
        }
    }

    /// <summary>
    /// Stores the name as given; the restricted button and action lists are not consulted here.
    /// </summary>
    public void BindAction(InputAction ia, string sButtonName)
    {
        m_Bindings[(int)ia].m_sGamepadInput = sButtonName;
    }

    /// <summary>
    /// Leaves the action with no keyboard key and no gamepad input; ToJson then writes it as 0,0
    /// and "0".
    /// </summary>
    public void ClearAction(InputAction ia)
    {
        m_Bindings[(int)ia].m_sGamepadInput = "";
        m_Bindings[(int)ia].m_iPrimary = KeyCode.None;
        m_Bindings[(int)ia].m_iSecondary = KeyCode.None;
    }

    /// <summary>
    /// While a controller is active the keyboard pair is ignored, and the gamepad name is ignored
    /// otherwise, so only one device family drives an action at a time.
    /// </summary>
    public bool IsInputAction(InputAction ia)
    {
        if (m_CS.IsActive())
        {
            return m_CS.IsButton(m_Bindings[(int)ia].m_sGamepadInput);
        }
        else
        {
            return m_Bindings[(int)ia].IsNow();
        }
    }
    public bool IsInputActionDown(InputAction ia)
    {
        if (m_CS.IsActive())
        {
            return m_CS.IsButtonDown(m_Bindings[(int)ia].m_sGamepadInput);
        }
        else
        {
            return m_Bindings[(int)ia].IsDown();
        }
    }
    public bool IsInputActionUp(InputAction ia)
    {
        if (m_CS.IsActive())
        {
            return m_CS.IsButtonUp(m_Bindings[(int)ia].m_sGamepadInput);
        }
        else
        {
            return m_Bindings[(int)ia].IsUp();
        }
    }

    /// <summary>
    /// Digital axis: StrafeLeft is checked first, so holding both directions gives -1 rather than
    /// 0.
    /// </summary>
    public float GetHorizontalAxis()
    {
        if (IsInputAction(InputAction.StrafeLeft))
            return -1.0f;
        if (IsInputAction(InputAction.StrafeRight))
            return 1.0f;

        return 0;
    }

    /// <summary>
    /// MoveBackwards is checked first, so holding both gives -1.
    /// </summary>
    public float GetVerticalAxis()
    {
        if (IsInputAction(InputAction.MoveBackwards))
            return -1.0f;
        if (IsInputAction(InputAction.MoveForward))
            return 1.0f;

        return 0;
    }

    //////////////////////////////////////////////////////////////////////////
    public InputActionBinding GetBinding(InputAction action)
    {
        return m_Bindings[(int)action];
    }

    /// <summary>
    /// Raw positional access for UI loops; an index outside 0 to _MAX-1 throws from the List
    /// indexer.
    /// </summary>
    public InputActionBinding GetBinding(int idx)
    {
        return m_Bindings[idx];
    }
    //////////////////////////////////////////////////////////////////////////

    public bool IsConflicted(InputAction ia, bool bPrimary)
    {
        // Checks only the chosen keyboard slot but compares it with both slots of every other
        // action; the gamepad name is compared whichever slot was asked about.
        KeyCode kcCurrent = bPrimary ? m_Bindings[(int)ia].m_iPrimary : m_Bindings[(int)ia].m_iSecondary;

        string sGamepad = m_Bindings[(int)ia].m_sGamepadInput;
        // The suffix makes "None" bindings, such as the Map and Journal defaults, match no other
        // binding's name, so they are not flagged for sharing "None".
        if (sGamepad == ControllerSupport.Button.None.ToString())
        {
            sGamepad += "_Unconflictable";
        }

        foreach (InputActionBinding iab in m_Bindings)
        {
            if (iab.m_iAction != ia)
            {
                // A keyboard clash needs the same category and a real key; for example
                // InteractMore and GearDown both default to F, but one is Character and the other
                // Vehicle, so neither is flagged.
                if ((iab.m_iPrimary == kcCurrent || iab.m_iSecondary == kcCurrent) && iab.m_iCategory == m_Bindings[(int)ia].m_iCategory)
                {
                    if (kcCurrent != KeyCode.None)
                    {
                        return true;
                    }
                }

                // An empty gamepad name skips this check, and the first same-category match
                // decides the result.
                if (sGamepad != "" && iab.m_sGamepadInput == sGamepad)
                {
                    if (iab.m_iCategory == m_Bindings[(int)ia].m_iCategory)
                    {
                        // Up/down AND left/right can be the same buttons :)
                        if ((ia == InputAction.MoveForward && iab.m_iAction == InputAction.MoveBackwards) || (ia == InputAction.MoveBackwards && iab.m_iAction == InputAction.MoveForward)
                            || (ia == InputAction.StrafeLeft && iab.m_iAction == InputAction.StrafeRight || (ia == InputAction.StrafeRight && iab.m_iAction == InputAction.StrafeLeft)))
                        {
                            // By default MoveForward and MoveBackwards share Gamepad_L_V and the
                            // strafe pair share Gamepad_L_H; reaching the opposite direction
                            // returns false at once, without looking at the remaining bindings.
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds one binding per InputAction in enum order, which is what makes (int)action a valid
    /// index; a new action needs its entry added here at the matching position.
    /// </summary>
    private void CreateDefaultBindings()
    {
        m_Bindings.Add(new InputActionBinding(InputAction.MoveForward, KeyCode.W, KeyCode.UpArrow, ControllerSupport.Axis.Gamepad_L_V, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.MoveBackwards, KeyCode.S, KeyCode.DownArrow, ControllerSupport.Axis.Gamepad_L_V, InputActionCategory.Character));

        m_Bindings.Add(new InputActionBinding(InputAction.StrafeLeft, KeyCode.A, KeyCode.LeftArrow, ControllerSupport.Axis.Gamepad_L_H, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.StrafeRight, KeyCode.D, KeyCode.RightArrow, ControllerSupport.Axis.Gamepad_L_H, InputActionCategory.Character));

        m_Bindings.Add(new InputActionBinding(InputAction.Sprint, KeyCode.LeftShift, KeyCode.RightShift, ControllerSupport.Button.Gamepad_LT, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.Sneak, KeyCode.LeftControl, KeyCode.C, ControllerSupport.Button.Gamepad_LB, InputActionCategory.Character));

        m_Bindings.Add(new InputActionBinding(InputAction.Interact, KeyCode.E, KeyCode.E, ControllerSupport.Button.Gamepad_A, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.InteractMore, KeyCode.F, KeyCode.F, ControllerSupport.Button.Gamepad_X, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.EQ, KeyCode.Tab, KeyCode.Tab, ControllerSupport.Button.Gamepad_Back, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.Map, KeyCode.M, KeyCode.M, ControllerSupport.Button.None, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.Journal, KeyCode.J, KeyCode.J, ControllerSupport.Button.None, InputActionCategory.Character));

        m_Bindings.Add(new InputActionBinding(InputAction.Build, KeyCode.B, KeyCode.B, ControllerSupport.Button.None, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.HostVision, KeyCode.Z, KeyCode.Mouse2, ControllerSupport.Button.Gamepad_Y, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.AutoRun, KeyCode.Q, KeyCode.Q, ControllerSupport.Button.Gamepad_RS, InputActionCategory.Character));

        // Vehicle actions reuse keys and buttons of Character actions, such as Space for Turbo and
        // UseItemAdditional, which IsConflicted allows because the categories differ.
        m_Bindings.Add(new InputActionBinding(InputAction.ToggleLights, KeyCode.L, KeyCode.L, ControllerSupport.Button.Gamepad_LS, InputActionCategory.Vehicle));
        m_Bindings.Add(new InputActionBinding(InputAction.GearUp, KeyCode.R, KeyCode.R, ControllerSupport.Button.Gamepad_RB, InputActionCategory.Vehicle));
        m_Bindings.Add(new InputActionBinding(InputAction.GearDown, KeyCode.F, KeyCode.F, ControllerSupport.Button.Gamepad_LB, InputActionCategory.Vehicle));
        m_Bindings.Add(new InputActionBinding(InputAction.TractorCommand1, KeyCode.T, KeyCode.T, ControllerSupport.Button.Gamepad_X, InputActionCategory.Vehicle));
        m_Bindings.Add(new InputActionBinding(InputAction.TractorCommand2, KeyCode.G, KeyCode.G, ControllerSupport.Button.Gamepad_B, InputActionCategory.Vehicle));
        m_Bindings.Add(new InputActionBinding(InputAction.Turbo, KeyCode.Space, KeyCode.Space, ControllerSupport.Button.Gamepad_RS, InputActionCategory.Vehicle));

        m_Bindings.Add(new InputActionBinding(InputAction.Zoom, KeyCode.Mouse1, KeyCode.Return, ControllerSupport.Button.Gamepad_RB, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.UseItem, KeyCode.Mouse0, KeyCode.Home, ControllerSupport.Button.Gamepad_RT, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.UseItemAdditional, KeyCode.Space, KeyCode.Space, ControllerSupport.Button.Gamepad_B, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.Holster, KeyCode.H, KeyCode.H, ControllerSupport.Button.Gamepad_DPad_Down, InputActionCategory.Character));
        m_Bindings.Add(new InputActionBinding(InputAction.ChangeView, KeyCode.V, KeyCode.V, ControllerSupport.Button.Gamepad_DPad_Down, InputActionCategory.Vehicle));

        // Both restriction lists are cleared first because RestoreDefault calls this method again.
        m_ButtonsRestrictedForInput.Clear();
        m_ButtonsRestrictedForInput.Add(ControllerSupport.Button.Gamepad_DPad_Down);
        m_ButtonsRestrictedForInput.Add(ControllerSupport.Button.Gamepad_DPad_Up);
        m_ButtonsRestrictedForInput.Add(ControllerSupport.Button.Gamepad_DPad_Left);
        m_ButtonsRestrictedForInput.Add(ControllerSupport.Button.Gamepad_DPad_Right);
        m_ButtonsRestrictedForInput.Add(ControllerSupport.Button.Gamepad_Start);

        m_ActionsRestricedForSetupForController.Clear();
        m_ActionsRestricedForSetupForController.Add(InputAction.Holster);
        m_ActionsRestricedForSetupForController.Add(InputAction.MoveForward);
        m_ActionsRestricedForSetupForController.Add(InputAction.MoveBackwards);
        m_ActionsRestricedForSetupForController.Add(InputAction.StrafeLeft);
        m_ActionsRestricedForSetupForController.Add(InputAction.StrafeRight);
    }

    /// <summary>
    /// Compares with enum names through ToString, so the caller must pass the exact
    /// ControllerSupport button name.
    /// </summary>
    public bool IsButtonRestrictedForInput(string sButtonName)
    {
        for (int i = 0; i < m_ButtonsRestrictedForInput.Count; i++)
        {
            if (m_ButtonsRestrictedForInput[i].ToString() == sButtonName)
            { return true; }
        }

        return false;
    }

    public bool IsActionRestrictedForController(string sActionName)
    {
        for (int i = 0; i < m_ActionsRestricedForSetupForController.Count; i++)
        {
            if (m_ActionsRestricedForSetupForController[i].ToString() == sActionName)
            { return true; }
        }

        return false;
    }

    /// <summary>
    /// Linear search over the enum names; it returns _MAX when no name matches, so check the result
    /// before using it as an index.
    /// </summary>
    public static InputAction InputActionFromString(string sActionName)
    {
        for (InputAction i = InputAction.MoveForward; i < InputAction._MAX; i++)
        {
            if (i.ToString() == sActionName)
                return i;
        }

        return InputAction._MAX;
    }

    public void Apply()
    {
    }

    /// <summary>
    /// The clear matters: CreateDefaultBindings appends, so without it the old entries would stay
    /// at indices 0 to 24 and the new defaults would sit unused after them.
    /// </summary>
    public void RestoreDefault()
    {
        look_sensitivity = 1.0f;
        aim_sensitivity = 1.0f;
        invert_y_axis = false;
        detect_controllers = true;
        button_layout = ControllerSupport.ButtonLayout.Auto;

        m_Bindings.Clear();
        CreateDefaultBindings();

        Apply();

        // Persists through the same PlayerPrefs key that Save uses.
        PlayerPrefs.SetString("SettingsControls_Data", this.ToJson());

    }

    /// <summary>
    /// Stores the choice right away instead of waiting for a separate Save call.
    /// </summary>
    public void ForceDetectControllers(bool b)
    {
        detect_controllers = b;
        Apply();
        Save();
    }

    /// <summary>
    /// Goes straight to SetupFromPreset, so the same non-empty and length rules apply as for config
    /// files, and the binding list must already exist.
    /// </summary>
    public void FromJson(string sJson)
    {
        Debug.Log("Loaded JSON file: " + sJson);

        SettingsControlsData data = JsonUtility.FromJson<SettingsControlsData>(sJson);

        SetupFromPreset(data);
    }

    /// <summary>
    /// Writes every value as a string and emits the bindings in list order joined by '|' with no
    /// trailing separator; two actions would give, for example, "10,20|30,30" and
    /// "Gamepad_L_V|Gamepad_L_V".
    /// </summary>
    public string ToJson()
    {
        SettingsControlsData data = new SettingsControlsData();
        data.look_sensitivity = "" + look_sensitivity;
        data.aim_sensitivity = "" + aim_sensitivity;
        data.invert_y_axis = "" + invert_y_axis;
        data.detect_controllers = "" + detect_controllers;
        data.button_layout = "" + button_layout;

        data.key_bindings = "";
        for (int i = 0; i < m_Bindings.Count; i++)
        {
            data.key_bindings += "" + (int)m_Bindings[i].m_iPrimary + "," + (int)m_Bindings[i].m_iSecondary;

            if (i < m_Bindings.Count - 1)
            {
                data.key_bindings += "|";
            }
        }

        data.gamepad_bindings = "";
        for (int i = 0; i < m_Bindings.Count; i++)
        {
            // An empty name becomes "0", so splitting on '|' at load time still finds a
            // placeholder for the unbound action.
            data.gamepad_bindings += "" + (m_Bindings[i].m_sGamepadInput != "" ? m_Bindings[i].m_sGamepadInput : "0");

            if (i < m_Bindings.Count - 1)
            {
                data.gamepad_bindings += "|";
            }
        }

        string json = JsonUtility.ToJson(data);

        return json;
    }

}
