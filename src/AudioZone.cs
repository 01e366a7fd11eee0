/*
 * Marks a trigger volume that carries target levels for wind, weather and ambient sound, each with
 * its own change speed, plus an optional clip with its own volume and change speed. When a
 * collider with one fixed name enters or leaves the trigger, the zone passes itself to the
 * SoundZonesManager. That manager must be injected through SetSoundZonesManager before any trigger
 * event fires.
 */
using UnityEngine;

public class AudioZone : MonoBehaviour
{ 
	[Header("Wind")]
	[SerializeField]
	private float _windSound = 0.5f;
	[SerializeField]
	private float _speedChangeWind = 1.0f;

	[Header("Weather")]
	[SerializeField]
	private float _weatherSound = 0.5f;
	[SerializeField]
	private float _speedChangeWeatherSound = 1.0f;

	[Header("Ambient")]
	[SerializeField]
	private float _ambient = 0.5f;
	[SerializeField]
	private float _speedChangeAmbient = 1.0f;

	[Header("Audio override")]
	[SerializeField]
	private AudioClip _overrideAudio;
	[SerializeField]
	private float _overrideAudioVolume = 1.0f;
	[SerializeField]
	private float _overrideAudioChange = 1.0f;

	/// <summary>
	/// Read-only accessors through which the manager reads the inspector values of the active zone.
	/// </summary>
	public float GetWindSound { get { return _windSound; } }
	public float GetSpeedChangeWind { get { return _speedChangeWind; } }
	public float GetAmbient { get { return _ambient; } }
	public float GetSpeedChangeAmbient { get { return _speedChangeAmbient; } }
	public float GetWeatherSound { get { return _weatherSound; } }
	public float GetSpeedChangeWeatherSound { get { return _speedChangeWeatherSound; } }
	public AudioClip GetAudioOverride { get { return _overrideAudio; } }
	public float GetOverrideAudioVolume { get { return _overrideAudioVolume; } }
	public float GetOverrideAudioChange { get { return _overrideAudioChange; } }
	
	private SoundZonesManager _soundZonesManager;
	public SoundZonesManager SetSoundZonesManager { set { _soundZonesManager = value; } }

	void OnTriggerEnter(Collider other)
	{
		// Only a collider with exactly this GameObject name activates or deactivates the zone. All
		// other colliders are ignored.
		if (other.name == "KazimierzPrefab")
		{
			_soundZonesManager.ActivateAudioZone(this);
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.name == "KazimierzPrefab")
		{
			_soundZonesManager.DeactivateAudioZone(this);
		}
	}
}
