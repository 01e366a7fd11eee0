/*
 * Holds the settings of a custom game (multipliers for movement speed, time and backpack capacity,
 * and switches for animals dying, rot and immortality) on a scene-wide singleton, and exposes them
 * through read-only properties. Two setters act at once: the time multiplier makes the
 * TimeController refresh its time scale, and the capacity multiplier is written into the player's
 * backpack container. The settings are saved as one pipe-separated string, and only while the
 * static CustomModeActivated flag is set. Loading splits that string and replays the Setup methods
 * in the same field order, so SaveInformation and LoadInformation must change together.
 */
using UnityEngine;

public class CustomModeManager : MonoBehaviour, ISaveManager
{
    /// <summary>
    /// Set in Awake, so it points at the last instance to wake.
    /// </summary>
    public static CustomModeManager Instance;

    private float _movementSpeedMulti = 1f;
    private float _timeMulti = 1f;
    private float _capacityMulti = 1f;
    private bool _animalsDying = true;
    private bool _rot = true;
    private bool _immortality = false;

    /// <summary>
    /// Static, so it is kept apart from any one instance; LoadInformation sets it from field 0 of
    /// the saved string.
    /// </summary>
    public static bool CustomModeActivated = false;

    public float GetMovementSpeedMulti { get => _movementSpeedMulti;}
    public float GetTimeMulti { get => _timeMulti; }
    public float GetCapacityMulti { get => _capacityMulti; }
    public bool GetAnimalsDying { get => _animalsDying; }
    public bool GetImmortality { get => _immortality; }
    public bool GetRot { get => _rot; }

    public (int, int) LoadedSeasonID { get; set; }

    private void Awake()
    {
        Instance = this;
    }

    #region Setups
    public void SetupTimeMulti(float timeMulti)
    {
        _timeMulti = timeMulti;
        TimeController.Instance.RefreshTimeScale();
    }

    public void SetupMovementSpeedMulti(float speedMutli)
    {
        _movementSpeedMulti = speedMutli;
    }

    public void SetupCapacityMulti(float capacityMulti)
    {
        _capacityMulti = capacityMulti;
        Player.Instance.Inventory.Backpack.ItemContainer.SetCustomCapacityMod = _capacityMulti;
    }

    public void SetupAnimalsDying(bool animalsDying)
    {
        _animalsDying = animalsDying;
    }

    public void SetupImmortality(bool immortality)
    {
        _immortality = immortality;
    }

    public void SetupRot(bool rot)
    {
        _rot = rot;
    }
    #endregion

    #region Save Manager
    public string SaveInformation()
    {
        // An empty string makes LoadInformation return at once, so a normal save leaves the
        // current settings untouched.
        if (!CustomModeActivated)
            return "";

        // Field order is activated, time, animalsDying, movement, immortality, rot, capacity; for
        // example "True|1.5|False|1|False|True|2".
        string toReturn =
            CustomModeActivated.ToString() + "|"
             + _timeMulti.ToString() + "|"
            + _animalsDying.ToString() + "|"
            + _movementSpeedMulti + "|"
            +_immortality.ToString() + "|"
            +_rot.ToString() + "|"
            +_capacityMulti;

        return toReturn;
    }

    public void LoadInformation(string info)
    {
        if (string.IsNullOrEmpty(info))
            return;

        // Fewer than seven fields throws IndexOutOfRangeException, and a field that is not "True"
        // or "False" makes bool.Parse throw FormatException.
        string[] fields = info.Split('|');

        CustomModeActivated = bool.Parse(fields[0]);
        // SetupTimeMulti and SetupCapacityMulti reach TimeController.Instance and Player.Instance,
        // so both must already exist when loading.
        SetupTimeMulti(Utils.GetFloat(fields[1]));
        SetupAnimalsDying(bool.Parse(fields[2]));
        SetupMovementSpeedMulti(Utils.GetFloat(fields[3]));
        SetupImmortality(bool.Parse(fields[4]));
        SetupRot(bool.Parse(fields[5]));
        SetupCapacityMulti(Utils.GetFloat(fields[6]));
    }

    public void PostLoad()
    {

    }
    #endregion
}
