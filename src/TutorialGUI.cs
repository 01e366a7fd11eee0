/*
 * Manages the tutorial's UI layouts and the current-objective banner. Awake collects the
 * TutorialLayout on each direct child; Start hides them all and fills the key and gamepad hint
 * labels from the current control bindings. Layouts are looked up by GameObject name.
 * ActivateSingleLayout shows one layout, hides the rest and remembers it as current.
 * ActivateAnotherLayout shows a layout on top of whatever is already visible. RefreshBindings can
 * be called again to update the labels after bindings change.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TutorialGUI : MonoBehaviour
{
    [Header("CurrentObjective")]
    [SerializeField]
    private TextMeshProUGUI _currentObjectiveText;
    [SerializeField]
    private GameObject _currentObjectiveObject;

    /// <summary>
    /// Filled once in Awake from direct children only. Layouts added to the hierarchy later are
    /// never found by the lookups.
    /// </summary>
    List<TutorialLayout> _tutorialLayouts = new List<TutorialLayout>();

    public static TutorialGUI Instance;

    TutorialLayout _currentTutorialLayout;

    [Header("Key bindings stuff")]
    [SerializeField] private Text m_Key_EQ;
    [SerializeField] private TextMeshProUGUI m_Button_EQ;
    [SerializeField] private Text m_Key_Run;
    [SerializeField] private TextMeshProUGUI m_Button_Run;
    [SerializeField] private Text m_Key_Sneak;
    [SerializeField] private TextMeshProUGUI m_Button_Sneak;
    [SerializeField] private TextMeshProUGUI m_Button_UseItem;
    [SerializeField] private Text m_Key_Forward;
    [SerializeField] private Text m_Key_Backward;
    [SerializeField] private Text m_Key_Left;
    [SerializeField] private Text m_Key_Right;
    [SerializeField] private Text m_Key_HostVision;
    [SerializeField] private TextMeshProUGUI m_Button_HostVision;
    [SerializeField] private TextMeshProUGUI m_Button_Zoom;

    /// <summary>
    /// Awake runs before Start, so the layout list is complete before Start hides the layouts.
    /// </summary>
    void Awake()
    {
        Instance = this;
        GetAllLayouts();
    }

    void Start()
    {
        TurnOffAllLayouts();
        RefreshBindings();
    }

    /// <summary>
    /// A null name returns null and leaves the current layout untouched. Otherwise the current
    /// layout is reassigned before everything is hidden. An unknown name therefore leaves all
    /// layouts hidden, the current layout null, and returns null.
    /// </summary>
    public TutorialLayout ActivateSingleLayout(string name)
    {
        if (name == null)
        {
            return null;
        }
        // List.Find returns the first match, so if two children share a name the earlier one wins.
        _currentTutorialLayout = _tutorialLayouts.Find(x => x.name == name);
        TurnOffAllLayouts();
        if (_currentTutorialLayout != null)
        {
            _currentTutorialLayout.gameObject.SetActive(true);
            // Rebinding the animators restarts their animations each time a layout is shown.
            _currentTutorialLayout.ResetAnimators();
            return _currentTutorialLayout;
        }
        else
        {
            Debug.Log("There is no layout with this name");
            return null;
        }
    }

    /// <summary>
    /// Neither hides the other layouts nor changes _currentTutorialLayout. A layout shown this way
    /// is not affected by DeactivateCurrentLayout.
    /// </summary>
    public TutorialLayout ActivateAnotherLayout(string name)
    {
        if (name == null)
        {
            Debug.Log("No setup of default layout");
            return null;
        }
        TutorialLayout tutorialLayout = _tutorialLayouts.Find(x => x.name == name);
        if (tutorialLayout != null)
        {
            tutorialLayout.gameObject.SetActive(true);
            tutorialLayout.ResetAnimators();
            return tutorialLayout;
        }
        else
        {
            Debug.Log("There is no layout with this name");
            return null;
        }
    }

    public void UpdateCurrentObjective(string objective)
    {
        _currentObjectiveObject.SetActive(true);
        _currentObjectiveText.text = objective;
    }

    public void TurnOffCurrentObjective()
    {
        _currentObjectiveText.text = "";
        _currentObjectiveObject.SetActive(false);
    }

    public void TurnOffAllLayouts()
    {
        foreach (TutorialLayout tutorialLayout in _tutorialLayouts)
        {
            tutorialLayout.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides only the layout last chosen by ActivateSingleLayout, and does nothing when there is
    /// none.
    /// </summary>
    public void DeactivateCurrentLayout()
    {
        _currentTutorialLayout?.gameObject.SetActive(false);
    }

    /// <summary>
    /// The name must match a collected layout. Otherwise Find returns null and reading gameObject
    /// throws.
    /// </summary>
    public void DeactivateLayout(string layout)
    {
        _tutorialLayouts.Find(x => x.name == layout).gameObject.SetActive(false);
    }

    /// <summary>
    /// A child without a TutorialLayout is logged as an error and skipped.
    /// </summary>
    private void GetAllLayouts()
    {
        foreach (Transform layout in transform)
        {
            TutorialLayout layoutTemp = layout.GetComponent<TutorialLayout>();
            if (layoutTemp)
            {
                _tutorialLayouts.Add(layoutTemp);
            }
            else
            {
                Debug.LogError("Layout doest not contain script(TutorialLayout)");
            }
        }
    }

    public void RefreshBindings()
    {
        // If no Settings instance exists, one is constructed before bindings are read.
        if (Settings.Instance == null)
            new Settings();

        // The primary binding is turned into text by concatenating it with an empty string. Any
        // "Arrow" is then removed, so a value whose text is "UpArrow" is shown as "Up".
        m_Key_Forward.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.MoveForward).m_iPrimary + "";
        if (m_Key_Forward.text.Contains("Arrow"))
        {
            m_Key_Forward.text = m_Key_Forward.text.Replace("Arrow", "");
        }

        m_Key_Backward.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.MoveBackwards).m_iPrimary + "";
        if (m_Key_Backward.text.Contains("Arrow"))
        {
            m_Key_Backward.text = m_Key_Backward.text.Replace("Arrow", "");
        }

        m_Key_Left.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.StrafeLeft).m_iPrimary + "";
        if (m_Key_Left.text.Contains("Arrow"))
        {
            m_Key_Left.text = m_Key_Left.text.Replace("Arrow", "");
        }

        m_Key_Right.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.StrafeRight).m_iPrimary + "";
        if (m_Key_Right.text.Contains("Arrow"))
        {
            m_Key_Right.text = m_Key_Right.text.Replace("Arrow", "");
        }

        // "Left" and "Right" are stripped from the run and sneak keys, so text such as "LeftShift"
        // becomes "Shift".
        m_Key_Run.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Sprint).m_iPrimary + "";
        if (m_Key_Run.text.Contains("Left"))
        {
            m_Key_Run.text = m_Key_Run.text.Replace("Left", "");
        }

        if (m_Key_Run.text.Contains("Right"))
        {
            m_Key_Run.text = m_Key_Run.text.Replace("Right", "");
        }

        m_Key_Sneak.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Sneak).m_iPrimary + "";
        if (m_Key_Sneak.text.Contains("Left"))
        {
            m_Key_Sneak.text = m_Key_Sneak.text.Replace("Left", "");
        }

        if (m_Key_Sneak.text.Contains("Right"))
        {
            m_Key_Sneak.text = m_Key_Sneak.text.Replace("Right", "");
        }

        // The EQ and HostVision keys are shown without any trimming.
        m_Key_EQ.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.EQ).m_iPrimary + "";
        m_Key_HostVision.text = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.HostVision).m_iPrimary + "";

        // A non-empty gamepad binding becomes a TextMeshPro sprite tag named by
        // ControllerSupportGUI for the current platform. An empty one shows "??". The same pattern
        // repeats for each button below.
        if (SettingsControls.Instance.GetBinding(SettingsControls.InputAction.HostVision).m_sGamepadInput != "")
        {
            m_Button_HostVision.text = "<sprite name=" +
            ControllerSupportGUI.PlatformDependentButtonName(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.HostVision).m_sGamepadInput)
            + ">";
        }
        else
        {
            m_Button_HostVision.text = "??";
        }

        if (SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Sprint).m_sGamepadInput != "")
        {
            m_Button_Run.text = "<sprite name=" +
            ControllerSupportGUI.PlatformDependentButtonName(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Sprint).m_sGamepadInput)
            + ">";

        }
        else
        {
            m_Button_Run.text = "??";
        }

        if (SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Sneak).m_sGamepadInput != "")
        {
            m_Button_Sneak.text = "<sprite name=" +
            ControllerSupportGUI.PlatformDependentButtonName(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Sneak).m_sGamepadInput)
            + ">";

        }
        else
        {
            m_Button_Sneak.text = "??";
        }

        if (SettingsControls.Instance.GetBinding(SettingsControls.InputAction.UseItem).m_sGamepadInput != "")
        {
            m_Button_UseItem.text = "<sprite name=" +
            ControllerSupportGUI.PlatformDependentButtonName(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.UseItem).m_sGamepadInput)
            + ">";

        }
        else
        {
            m_Button_UseItem.text = "??";
        }

        if (SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Zoom).m_sGamepadInput != "")
        {
            m_Button_Zoom.text = "<sprite name=" +
            ControllerSupportGUI.PlatformDependentButtonName(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Zoom).m_sGamepadInput)
            + ">";

        }
        else
        {
            m_Button_Zoom.text = "??";
        }

        if (SettingsControls.Instance.GetBinding(SettingsControls.InputAction.EQ).m_sGamepadInput != "")
        {
            m_Button_EQ.text = "<sprite name=" +
            ControllerSupportGUI.PlatformDependentButtonName(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.EQ).m_sGamepadInput)
            + ">";

        }
        else
        {
            m_Button_EQ.text = "??";
        }
    }
}
