/*
 * Holds five volume levels, loads them at construction from an external Audio.txt or a Resources
 * asset, and pushes the master and sfx levels to the AudioManager mixers. Files and PlayerPrefs
 * share one JSON shape: Save and RestoreDefault write it, FromJson reads it back, and each load
 * path ends in Apply.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;

public class SettingsAudio
{
	[Serializable]
	private class SettingsAudioData
	{
		public string master_volume;

		public string sfx_volume;

		public string music_volume;

		public string voice_volume;

		public string steps_volume;
	}

	public static SettingsAudio Instance;

	public float master_volume = 1f;

	public float sfx_volume = 1f;

	public float music_volume = 1f;

	public float voice_volume = 1f;

	public float steps_volume = 1f;

	private string m_sExternalPath = "/../Data/Config/";

	private string m_sExternalFilename = "Audio.txt";

	private string m_sInternalPath = "Data/Config/Audio";

	public SettingsAudio()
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

	private bool InitExternal()
	{
		if (!File.Exists(m_sExternalPath + m_sExternalFilename))
		{
			return false;
		}
		SettingsAudioData data = JsonUtility.FromJson<SettingsAudioData>(new StreamReader(m_sExternalPath + m_sExternalFilename).ReadToEnd());
		Load(data);
		return true;
	}

	private void InitInternal()
	{
		TextAsset textAsset = (TextAsset)Resources.Load(m_sInternalPath);
		if (textAsset)
		{
			SettingsAudioData data = JsonUtility.FromJson<SettingsAudioData>(textAsset.text);
			Load(data);
		}
	}

	private void Load(SettingsAudioData data)
	{
		SetupFromPreset(data);
	}

	public void Save()
	{
		Debug.Log("SettingsAudio.Save");
		PlayerPrefs.SetString("SettingsAudio_Data", ToJson());
	}

	private void SetupFromPreset(SettingsAudioData data)
	{
		master_volume = Utils.GetFloat(data.master_volume);
		sfx_volume = Utils.GetFloat(data.sfx_volume);
		music_volume = Utils.GetFloat(data.music_volume);
		// Voice and steps are only overwritten when present, so data lacking those keys keeps
		// their current values, 1 by default.
		if (data.voice_volume != "" && data.voice_volume != null)
		{
			voice_volume = Utils.GetFloat(data.voice_volume);
		}
		if (data.steps_volume != "" && data.steps_volume != null)
		{
			steps_volume = Utils.GetFloat(data.steps_volume);
		}
		Apply();
	}

	public void Apply()
	{
		AudioManager audioManager = AudioManager.Instance;
		if (audioManager != null)
		{
			// Converts a linear level to decibels at 40 per decade: 1 gives 0, 0.5 gives about
			// -12, and 0 or below is clamped to 0.001, giving -120, because Log10 of zero is
			// negative infinity.
			audioManager._masterMixer.SetFloat("Volume", Mathf.Log10((master_volume <= 0f) ? 0.001f : master_volume) * 40f);
			audioManager._sfxMixer.SetFloat("Volume", Mathf.Log10((sfx_volume <= 0f) ? 0.001f : sfx_volume) * 40f);
		}
		else
		{
			Debug.Log("No AudioManager present");
		}
	}

	public void RestoreDefault()
	{
		master_volume = 1f;
		sfx_volume = 1f;
		music_volume = 1f;
		voice_volume = 1f;
		steps_volume = 1f;
		Apply();
		// The defaults are stored straight away under the same PlayerPrefs key that Save uses.
		PlayerPrefs.SetString("SettingsAudio_Data", ToJson());
	}

	public void FromJson(string sJson)
	{
		Debug.Log(sJson);
		SettingsAudioData data = JsonUtility.FromJson<SettingsAudioData>(sJson);
		SetupFromPreset(data);
	}

	public string ToJson()
	{
		SettingsAudioData settingsAudioData = new SettingsAudioData();
		// Each float becomes a string to fit the string fields of SettingsAudioData.
		settingsAudioData.master_volume = master_volume + "";
		settingsAudioData.sfx_volume = sfx_volume + "";
		settingsAudioData.music_volume = music_volume + "";
		settingsAudioData.voice_volume = voice_volume + "";
		settingsAudioData.steps_volume = steps_volume + "";
		return JsonUtility.ToJson(settingsAudioData);
	}
}
