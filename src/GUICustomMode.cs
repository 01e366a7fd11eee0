/*
 * Edits custom-mode settings through three sliders and three switches, loading them from
 * CustomModeManager on Open and writing them back on Close. The values only take effect when the
 * window closes, and only if custom mode is active and the game, custom-mode and time singletons
 * exist. Closing also unpauses a paused game and sets the time scale to 1.
 */
using Michsky.UI.Dark;
using UnityEngine;
using UnityEngine.UI;

public class GUICustomMode : GUIWindow
{
    [SerializeField]
    private Slider _timeSlider;

    [SerializeField] 
    private Slider _movementSpeedSlider;

    [SerializeField]
    private Slider _capacityMulti;

    [SerializeField]
    private SwitchManager _animalsDyingSwitch;

    [SerializeField]
    private SwitchManager _immortalitySwitch;

    [SerializeField]
    private SwitchManager _rotSwitch;

    [SerializeField]
    private Button _resetButton;

    public override void Init()
    {
        base.Init();

        // Registered once in Init, so the reset button has a single listener.
        _resetButton.onClick.AddListener(ResetToDefault);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    public override void Open()
    {
        base.Open();

        _timeSlider.value = CustomModeManager.Instance.GetTimeMulti;

        _movementSpeedSlider.value = CustomModeManager.Instance.GetMovementSpeedMulti;

        _capacityMulti.value = CustomModeManager.Instance.GetCapacityMulti;

        _animalsDyingSwitch.isOn = CustomModeManager.Instance.GetAnimalsDying;
        // Each switch is refreshed after isOn is set, so that its display follows the new value.
        _animalsDyingSwitch.Refresh();

        _immortalitySwitch.isOn = CustomModeManager.Instance.GetImmortality;
        _immortalitySwitch.Refresh();

        _rotSwitch.isOn = CustomModeManager.Instance.GetRot;
        _rotSwitch.Refresh();

        nl.OnActivated();
    }

    public override void Close()
    {
        base.Close();

        if (!CustomModeManager.CustomModeActivated)
        {
            return;
        }

        if (GameManager.Instance == null || CustomModeManager.Instance == null || TimeController.Instance == null)
        {
            return;
        }

        if (GameManager.Instance.CurrentGameState == GameState.Paused)
        {
            GameManager.Instance.PauseGame(false);
        }

        if (CustomModeManager.Instance)
        {
            CustomModeManager cmm = CustomModeManager.Instance;

            // Each control's value is pushed to the manager through its own setup call.
            cmm.SetupTimeMulti(_timeSlider.value);

            cmm.SetupAnimalsDying(_animalsDyingSwitch.isOn);

            cmm.SetupMovementSpeedMulti(_movementSpeedSlider.value);

            cmm.SetupImmortality(_immortalitySwitch.isOn);

            cmm.SetupRot(_rotSwitch.isOn);

            cmm.SetupCapacityMulti(_capacityMulti.value);
        }

        Time.timeScale = 1;
    }

    public void ResetToDefault()
    {
        // Resets only the controls: multipliers to 1, animals dying and rot on, immortality off.
        // The manager receives these values on Close.
        _timeSlider.value = 1;

        _movementSpeedSlider.value = 1;

        _capacityMulti.value = 1;

        _animalsDyingSwitch.isOn = true;
        _animalsDyingSwitch.Refresh();

        _immortalitySwitch.isOn = false;
        _immortalitySwitch.Refresh();

        _rotSwitch.isOn = true;
        _rotSwitch.Refresh();
    }
}
