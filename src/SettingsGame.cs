/*
 * Holds general game options from two sources. Tuning values are read once at construction, from
 * an external Game.txt above the data folder or from a Resources asset when that file is absent.
 * Interface and comfort flags are written to PlayerPrefs by Save and read back by the public Load.
 * Apply pushes flags to the save, bug-report and FPS-counter singletons, skipping any that are not
 * present.
 */
using System.IO;
using UnityEngine;


public class SettingsGame
{
    /// <summary>
    /// All fields are strings; the private Load turns the tuning values into numbers and flags
    /// through Utils.
    /// </summary>
    [System.Serializable]
    private class SettingsGameData
    {
        public string kazio_movement_mul;
        public string time_mul;
        public string physiology;
        public string alcoholism;
        public string silent_protagonist;
        public string field_of_view;

        public SettingsGameData()
        {

        }
    }

    public bool silent_protagonist;
    public bool show_error_box;
    public bool show_fps;

    public static SettingsGame Instance;

    /// <summary>
    /// These initial values apply only if neither config source loads; a loaded file overwrites the
    /// first four.
    /// </summary>
    public float kazio_movement_mul = 1.0f;
    public float time_mul = 60.0f;
    public bool physiology = true;
    public bool alcoholism = true;
    public bool auto_save = true;
    public float field_of_view = 65.0f;


    private string m_sExternalPath = "/../Data/Config/";
    private string m_sExternalFilename = "Game.txt";

    private string m_sInternalPath = "Data/Config/Game";

    /// <summary>
    /// Only the file or asset is read here; PlayerPrefs values are read by the public Load, which
    /// the constructor does not call.
    /// </summary>
    public SettingsGame()
    {
        Instance = this;
        m_sExternalPath = Application.dataPath + m_sExternalPath;

        Init();
    }

    private void Init()
    {
        if (!InitExternal())
        {
            InitInternal();
        }
    }

    /// <summary>
    /// Returning true stops Init from also reading the internal asset.
    /// </summary>
    bool InitExternal()
    {
        if (File.Exists(m_sExternalPath + m_sExternalFilename))
        {
            StreamReader sr = new StreamReader(m_sExternalPath + m_sExternalFilename);
            string json = sr.ReadToEnd();
            SettingsGameData data = JsonUtility.FromJson<SettingsGameData>(json);

            Load(data);

            return true;
        }

        return false;
    }

    void InitInternal()
    {
        TextAsset textAsset = Resources.Load(m_sInternalPath) as TextAsset;
        if (textAsset)
        {
            SettingsGameData data = JsonUtility.FromJson<SettingsGameData>(textAsset.text);
            Load(data);
        }
    }

    /// <summary>
    /// Reads parsed JSON; the parameterless Load below reads PlayerPrefs instead.
    /// </summary>
    void Load(SettingsGameData data)
    {
        kazio_movement_mul = Utils.GetFloat(data.kazio_movement_mul);
        time_mul = Utils.GetFloat(data.time_mul);
        physiology = Utils.IsTrue(data.physiology);
        alcoholism = Utils.IsTrue(data.alcoholism);
    }

    /// <summary>
    /// Each singleton is tested with Unity's object truth check, so a missing or destroyed
    /// component is skipped.
    /// </summary>
    public void Apply()
    {
        if (SaveFileManager.Instance)
        {
            SaveFileManager.Instance.SetOptionsAutoSave = auto_save;
        }

        if (BugReporter.Instance)
        {
            BugReporter.Instance.SetErrorBoxVisible(show_error_box);
        }

        if (VersionPrinterWithFpsCounter.Instance)
        {
            VersionPrinterWithFpsCounter.Instance.enabled = show_fps;
        }

    }

    /// <summary>
    /// Resets and persists only the PlayerPrefs-backed options; the tuning values loaded from JSON
    /// keep their current values.
    /// </summary>
    public void RestoreDefault()
    {
        silent_protagonist = false;
        auto_save = true;
        show_error_box = false;
        show_fps = false;
        field_of_view = 65f;

        Apply();
        Save();
    }

    public void Save()
    {
        Debug.Log("SettingsGame.Save");

        // Flags are stored as 1 or 0 because PlayerPrefs has no bool type; Load treats only 1 as
        // true.
        PlayerPrefs.SetInt("SettingsGame_Silent", silent_protagonist ? 1 : 0);
        PlayerPrefs.SetInt("SettingsGame_AutoSave", auto_save ? 1 : 0);
        PlayerPrefs.SetInt("SettingsGame_ShowErrorBox", show_error_box ? 1 : 0);
        PlayerPrefs.SetInt("SettingsGame_FPSCounter", show_fps ? 1 : 0);
        PlayerPrefs.SetFloat("SettingsGame_FOV", field_of_view);
    }

    public void Load()
    {
        Debug.Log("SettingsGame.Load");

        // Each key is applied only if it exists, so a key that was never saved leaves its field
        // unchanged.
        if (PlayerPrefs.HasKey("SettingsGame_Silent"))
        {
            silent_protagonist = PlayerPrefs.GetInt("SettingsGame_Silent") == 1;
        }

        if (PlayerPrefs.HasKey("SettingsGame_AutoSave"))
        {
            auto_save = PlayerPrefs.GetInt("SettingsGame_AutoSave") == 1;
        }

        if (PlayerPrefs.HasKey("SettingsGame_ShowErrorBox"))
        {
            show_error_box = PlayerPrefs.GetInt("SettingsGame_ShowErrorBox") == 1;
        }

        if (PlayerPrefs.HasKey("SettingsGame_FPSCounter"))
        {
            show_fps = PlayerPrefs.GetInt("SettingsGame_FPSCounter") == 1;
        }

        if (PlayerPrefs.HasKey("SettingsGame_FOV"))
        {
            field_of_view = PlayerPrefs.GetFloat("SettingsGame_FOV");
        }
    }
}
