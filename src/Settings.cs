/*
 * Root of the settings system: the constructor makes the object the shared instance, reads the
 * debug and god-mode flags, and then creates the visual, audio, game and control settings objects.
 * The flags come from an external Ini.txt file when it exists, otherwise from a Resources asset.
 * ApplyAll and RestoreDefaultAll pass the call on to the four sub-objects.
 */
using System;
using System.IO;
using UnityEngine;

public class Settings
{
    [Serializable]
    private class SettingsData
    {
        public string debug_enabled;
        public string god_mode;
    }

    public static Settings Instance;
    public SettingsVisuals Visuals;
    public SettingsAudio Audio;
    public SettingsGame Game;
    public SettingsControls Controls;

    private string m_sExternalPath = "/../Data/Config/";

    private string m_sExternalFilename = "Ini.txt";

    private string m_sInternalPath = "Data/Config/Ini";

    public bool debug_enabled;

    public bool god_mode;

    public Settings()
    {
        Instance = this;
        // The external file is therefore looked for at Application.dataPath +
        // "/../Data/Config/Ini.txt", one level above the data folder.
        m_sExternalPath = Application.dataPath + m_sExternalPath;
        Init();
    }

    public void Init()
    {
        if (!InitExternal())
        {
            // If neither source exists, the flags keep their false defaults and only a warning is
            // logged.
            InitInternal();
        }
        // The sub-settings are created after the flags load, whether or not loading succeeded.
        Visuals = new SettingsVisuals();
        Audio = new SettingsAudio();
        Game = new SettingsGame();
        Controls = new SettingsControls();
    }

    private bool InitExternal()
    {
        if (File.Exists(m_sExternalPath + m_sExternalFilename))
        {
            Debug.Log("Loading external settings at '" + m_sExternalPath + m_sExternalFilename + "'");
            SettingsData sd = JsonUtility.FromJson<SettingsData>(new StreamReader(m_sExternalPath + m_sExternalFilename).ReadToEnd());
            Load(sd);
            Debug.Log("External settings loaded");
            return true;
        }
        Debug.Log("File: '" + m_sExternalPath + m_sExternalFilename + "' not found");
        return false;
    }

    private void InitInternal()
    {
        TextAsset textAsset = (TextAsset)Resources.Load(m_sInternalPath);
        if (textAsset)
        {
            SettingsData sd = JsonUtility.FromJson<SettingsData>(textAsset.text);
            Load(sd);
            Debug.Log("Internal settings loaded");
        }
        else
        {
            Debug.LogWarning("Unable to load settings");
        }
    }

    private void Load(SettingsData sd)
    {
        // The JSON holds the flags as strings, so each one goes through Utils.IsTrue.
        debug_enabled = Utils.IsTrue(sd.debug_enabled);
        god_mode = Utils.IsTrue(sd.god_mode);
    }

    public void ApplyAll()
    {
        Visuals.Apply();
        Audio.Apply();
        Controls.Apply();
        Game.Apply();
    }

    public void RestoreDefaultAll()
    {
        Visuals.RestoreDefault();
        Audio.RestoreDefault();
        Controls.RestoreDefault();
        Game.RestoreDefault();
    }
}
