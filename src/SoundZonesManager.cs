/*
 * Blends wind, ambient, weather and an extra override ambient source toward targets set by the
 * audio zone the player is in. Zones call ActivateAudioZone and DeactivateAudioZone, and the zones
 * entered are kept as a stack in _activeAudioZones whose newest entry supplies the targets and
 * fade speeds. Update moves each volume toward its target on every frame. Leaving the last zone,
 * or the player's collider being disabled, resets all targets to their defaults.
 */
using DigitalRuby.WeatherMaker;
using UnityEngine;

public class SoundZonesManager : MonoBehaviour
{
    [SerializeField] private AmbientAudio _ambientAudio;
    [SerializeField] private WeatherMakerWindScript _weatherMakerWindScript;
    [SerializeField] private WeatherMakerAudioManagerScript _weatherMakerAudioManager;

    [SerializeField] private Transform _audioZonesParent;

    [SerializeField] private AudioSource _additionalAmbient;

    private Collider _playersCollider;

    /// <summary>
    /// Gathered once in Awake from the children of _audioZonesParent, and Start gives each of them
    /// this manager.
    /// </summary>
    private AudioZone[] _audioZones;
    private WeatherMakerLoopingAudioSource _windAudio;

    /// <summary>
    /// The defaults leave wind, ambient and weather at a multiplier of 1 and fade the override
    /// source to 0, each changing by 1 per second.
    /// </summary>
    private const float _defaultTargetWindSound = 1f;
    private const float _defaultSpeedChangeWindSound = 1f;
    private float _targetWindSound = 1f;
    private float _speedChangeWindSound = 1f;

    private const float _defaultTargetWeatherSound = 1f;
    private const float _defaultSpeedChangeWeatherSound = 1f;
    private float _targetWeatherSound = 1f;
    private float _speedChangeWeatherSound = 1f;

    private const float _defaultAmbient = 1f;
    private const float _defaultSpeedChangeAmbient = 1f;
    private float _targetAmbient = 1f;
    private float _speedChangeAmbient = 1f;

    private const float _defaultTargetOverrideAudioVolume = 0f;
    private const float _defaultSpeedChangeOverrideAudio = 1f;
    private float _targetOverrideAudio = 1f;
    private float _speedChangeOverrideAudio = 1f;

    private AudioZone _currentAudioZone;

    /// <summary>
    /// Has a fixed capacity of 20, so a 21st zone active at once would overflow the array.
    /// _numberOfActiveZones is both the count and the next free index.
    /// </summary>
    private AudioZone[] _activeAudioZones;
    private int _numberOfActiveZones;

    [Header("Debug")]
    [SerializeField] private bool _debugMode;
    [SerializeField, TextArea(10, 100)] private string _debug;

    private void Awake()
    {
        ResetToDefault();
        _activeAudioZones = new AudioZone[20];
        _audioZones = _audioZonesParent.GetComponentsInChildren<AudioZone>();

        // The override source starts silent and only fades in when a zone with an override clip
        // sets its target.
        _additionalAmbient.volume = 0f;
    }
    private void Start()
    {
        _windAudio = _weatherMakerWindScript.AudioSourceWind;
        for (int i = 0; i < _audioZones.Length; i++)
        {
            _audioZones[i].SetSoundZonesManager = this;
        }
        _playersCollider = Player.Instance.Collider;
    }
    private void Update()
    {
        // While the player's collider is off, no zone stays active; this check runs every frame
        // but returns early once the stack is empty.
        if (!_playersCollider.enabled)
        {
            DeactiveAllAudioZones();
        }
        float dTime = Time.deltaTime;
        // MoveTowards steps by at most speed × deltaTime, so a fade from 1 to 0 at speed 0.5 takes
        // 2 seconds at any frame rate.
        _windAudio.ExternalModifier = Mathf.MoveTowards(_windAudio.ExternalModifier, _targetWindSound, dTime * _speedChangeWindSound);
        _ambientAudio.ExternalMulti = Mathf.MoveTowards(_ambientAudio.ExternalMulti, _targetAmbient, dTime * _speedChangeAmbient);
        _additionalAmbient.volume = Mathf.MoveTowards(_additionalAmbient.volume, _targetOverrideAudio, dTime * _speedChangeOverrideAudio);
        _weatherMakerAudioManager.VolumeModifier = Mathf.MoveTowards(_weatherMakerAudioManager.VolumeModifier, _targetWeatherSound, dTime * _speedChangeWeatherSound);

        // With debug mode on, the inspector text is rebuilt every frame with the targets, current
        // values, speeds and all 20 stack slots.
        if (_debugMode)
        {
            string name = _currentAudioZone != null ? _currentAudioZone.name : "null";
            _debug = "Active sound zone: " + name + "\n";
            _debug += "\n";
            _debug += $"Target wind sound: {_targetWindSound}\n";
            _debug += $"Current wind sound: {_windAudio.ExternalModifier}\n";
            _debug += $"Speed change wind sound: {_speedChangeWindSound}\n";
            _debug += "\n";
            _debug += $"Target ambient: {_targetAmbient}\n";
            _debug += $"Current ambient: {_ambientAudio.ExternalMulti}\n";
            _debug += $"Change speed ambient: {_speedChangeAmbient}\n";
            _debug += "\n";
            _debug += $"Target weather sound: {_targetWeatherSound}\n";
            _debug += $"Current weather sound: {_weatherMakerAudioManager.VolumeModifier}\n";
            _debug += $"Change speed weather sound: {_speedChangeWeatherSound}\n";
            _debug += "\n";
            string audioName = _additionalAmbient.clip == null ? "null" : _additionalAmbient.clip.name;
            _debug += "Target override audio: " + audioName + "\n";
            _debug += $"Target override audio volume: {_targetOverrideAudio}\n";
            _debug += $"Current override volume: {_additionalAmbient.volume}\n";
            _debug += $"Change speed override volume: {_speedChangeOverrideAudio}\n";
            _debug += "\n";
            for (int i = 0; i < _activeAudioZones.Length; i++)
            {
                string response = _activeAudioZones[i] == null ? "null" : "AudioZone";
                string res = $"{i}: {response}";
                _debug += res;
                _debug += "\n";
            }
            _debug += "\n";
            _debug += $"Number of active zones: {_numberOfActiveZones}";
        }
    }

    /// <summary>
    /// The zone becomes current at once and is then pushed on top of the stack.
    /// </summary>
    public void ActivateAudioZone(AudioZone az)
    {
        SetCurrentAudioZone(az, true);

        _activeAudioZones[_numberOfActiveZones] = az;
        _numberOfActiveZones++;
    }
    /// <summary>
    /// Copies every target and speed from the zone. entered is true on a fresh entry and false when
    /// a zone takes over again after another zone was left.
    /// </summary>
    private void SetCurrentAudioZone(AudioZone az, bool entered)
    {
        _currentAudioZone = az;
        _targetWindSound = az.GetWindSound;
        _speedChangeWindSound = az.GetSpeedChangeWind;
        _targetAmbient = az.GetAmbient;
        _speedChangeAmbient = az.GetSpeedChangeAmbient;
        _targetWeatherSound = az.GetWeatherSound;
        _speedChangeWeatherSound = az.GetSpeedChangeWeatherSound;
        _speedChangeOverrideAudio = az.GetOverrideAudioChange;

        if (az.GetAudioOverride != null)
        {
            // The override clip restarts from the beginning every time such a zone is entered;
            // going back to a zone restarts it only where another clip plays.
            if (entered || _additionalAmbient.clip != az.GetAudioOverride || !_additionalAmbient.isPlaying)
            {
                _additionalAmbient.clip = az.GetAudioOverride;
                _additionalAmbient.Play();
            }
            _targetOverrideAudio = az.GetOverrideAudioVolume;
        }
        else
        {
            // A zone without an override clip fades the extra source to 0 but leaves its clip in
            // place.
            _targetOverrideAudio = _defaultTargetOverrideAudioVolume;
        }
    }
    /// <summary>
    /// Finds the zone among the active entries, removes it and shifts later entries down one slot.
    /// For a stack of A, B, C, leaving B gives A, C and applies C again, while leaving C gives A, B
    /// with B current. Leaving a zone that is not in the stack changes nothing.
    /// </summary>
    public void DeactivateAudioZone(AudioZone az)
    {
        int index = -1;
        for (int i = 0; i < _numberOfActiveZones; i++)
        {
            if (_activeAudioZones[i] == az)
            {
                _activeAudioZones[i] = null;
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            for (int i = index; i < _activeAudioZones.Length - 1; i++)
            {
                _activeAudioZones[i] = _activeAudioZones[i + 1];
            }
            _activeAudioZones[_activeAudioZones.Length - 1] = null;
            _numberOfActiveZones--;

            if (_numberOfActiveZones == 0)
            {
                _currentAudioZone = null;
                ResetToDefault();
            }
            else
            {
                // The previous zone becomes current again and its targets and speeds are restored.
                SetCurrentAudioZone(_activeAudioZones[_numberOfActiveZones - 1], false);
            }
        }
    }
    private void DeactiveAllAudioZones()
    {
        if (_numberOfActiveZones == 0)
        {
            return;
        }

        // All 20 slots are cleared, not only the active ones.
        for (int i = 0; i < _activeAudioZones.Length; i++)
        {
            _activeAudioZones[i] = null;
        }
        _numberOfActiveZones = 0;

        _currentAudioZone = null;
        ResetToDefault();
    }
    /// <summary>
    /// Targets and speeds return to their defaults, and Update then fades the current values toward
    /// them.
    /// </summary>
    private void ResetToDefault()
    {
        _targetWindSound = _defaultTargetWindSound;
        _speedChangeWindSound = _defaultSpeedChangeWindSound;
        _targetAmbient = _defaultAmbient;
        _speedChangeAmbient = _defaultSpeedChangeAmbient;
        _speedChangeOverrideAudio = _defaultSpeedChangeOverrideAudio;
        _targetOverrideAudio = _defaultTargetOverrideAudioVolume;
        _targetWeatherSound = _defaultTargetWeatherSound;
        _speedChangeWeatherSound = _defaultSpeedChangeWeatherSound;
    }
}
