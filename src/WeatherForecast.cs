/*
 * Drives the scene's weather by choosing a Weather Maker profile for one weather zone and matching
 * fog, sun light, wind, snow, rain ripples and ambient audio to it. The time controller calls
 * TimeHasChanged whenever game time changes. After a set number of hours in the base weather, it
 * forces a random nice or bad type from lists filled by SetupRandomWeathers. After a shorter span
 * away from the base weather, it returns to the base type. ForceWeather shortens the zone's
 * transition and hold times so the switch happens at once, and an Invoke later restores the
 * durations captured in Start; Update blends fog and sun toward the active profile every frame.
 */
using System;
using System.Collections.Generic;
using DigitalRuby.WeatherMaker;
using UnityEngine;
using Random = UnityEngine.Random;

public class WeatherForecast : MonoBehaviour,ITimeHasChangedListener
{
    /// <summary>
    /// Game hours the base weather lasts, counted from m_WeatherStartDate, before TimeHasChanged
    /// rolls a random type.
    /// </summary>
    [SerializeField] private int m_iHoursToChangeWeather = 8;
    /// <summary>
    /// Game hours a non-base weather lasts before TimeHasChanged returns to the base type.
    /// </summary>
    [SerializeField] private int m_iHoursToRestoreWeather = 2;

    [SerializeField] private List<PlannedWeather> _plannedWeathers;

    /// <summary>
    /// ForceWeather swaps this zone's SingleProfile, and the fog, sun and wind values are all read
    /// from that profile.
    /// </summary>
    [SerializeField] private WeatherMakerWeatherZoneScript _weatherZone;

    //weather states
    [SerializeField] private WeatherMakerProfileScript _storm;
    [SerializeField] private WeatherMakerProfileScript _clear;
    [SerializeField] private WeatherMakerProfileScript _rain;
    [SerializeField] private WeatherMakerProfileScript _heavy;
    [SerializeField] private WeatherMakerProfileScript _lightClouds;
    [SerializeField] private WeatherMakerProfileScript _foggySunny;
    [SerializeField] private WeatherMakerProfileScript _snow;
    [SerializeField] private WeatherMakerProfileScript _blizzard;

    /// <summary>
    /// ForceWeather hides this object first and shows it again only for Rain and Storm.
    /// </summary>
    [SerializeField] private GameObject _rainRipples;

    //always revert these after forcing a new weather type
    private RangeOfFloats _originalTransitionDuration;
    /// <summary>
    /// Both are read from the zone in Start and written back by
    /// ResetWeatherZoneWeatherChangeDurations once a forced change has played out.
    /// </summary>
    private RangeOfFloats _originalHoldDuration;

    //wind
    [SerializeField] private WindZone m_WindZone;

    /// <summary>
    /// The sun for the main camera, looked up in Start. Its gradient lookup picks the fog color,
    /// and it receives the profile's base intensity and shadow strength.
    /// </summary>
    private WeatherMakerCelestialObjectScript m_Sun;

    /// <summary>
    /// Seconds a forced change takes: 1% goes to the zone's transition and 99% to its hold. The
    /// same value is the delay before the original durations are restored.
    /// </summary>
    [SerializeField] private float _forcedWeatherChangeTimeDuration = 1.0f;
    
    //Overcast
    private float m_fOvercast;
    private float m_fOvercastTarget;

    //Fog
    [SerializeField] private float m_fFogTransitionRate = 1.0f;


    //Date
    private DateTime m_WeatherStartDate;

    //Weather
    private WeatherType m_BaseType;
    private List<WeatherType> _niceWeatherTypes = new List<WeatherType>();
    private List<WeatherType> _badWeatherTypes = new List<WeatherType>();
    
    private bool _lastWeatherNice = false;
    /// <summary>
    /// Probability in 0..1, taken from the preset, that ForceRandomWeather uses the bad list when
    /// both lists have entries.
    /// </summary>
    private float _chanceForBadWeather;
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static WeatherForecast Instance { get; private set; }

    /// <summary>
    /// When false, TimeHasChanged returns early, so the current weather stays until ForceWeather is
    /// called directly.
    /// </summary>
    public bool RandomWeatherEnabled { get; set; } = true;

    public bool IsRaining => CurrentWeatherType == WeatherType.Rain || CurrentWeatherType == WeatherType.Storm;
    public bool IsSnowing => CurrentWeatherType == WeatherType.Snow || CurrentWeatherType == WeatherType.Blizzard;

    /// <summary>
    /// Only ClearSunny counts here; LightClouds and FoggySunny do not.
    /// </summary>
    public bool IsThawing => CurrentWeatherType == WeatherType.ClearSunny;

    /// <summary>
    /// Time since m_WeatherStartDate as of the last TimeHasChanged. It is kept in a field so the
    /// debug text can show it.
    /// </summary>
    private TimeSpan _span;
    public WeatherType CurrentWeatherType { get; private set; }
    
    private AmbientAudio m_AA;

    [Header("Debug")]
    [SerializeField] private bool _debugMode = false;
    [TextArea(30, 30)]
    [SerializeField] private string _debugInfo = "";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if(Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _plannedWeathers = new List<PlannedWeather>();
    }

    private void Start()
    {
        // Subscribing makes TimeHasChanged run on game-time changes; OnDisable removes the
        // subscription.
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        // These must be read before any ForceWeather call overwrites the zone's durations, because
        // the reset writes exactly these values back.
        _originalTransitionDuration = _weatherZone.TransitionDuration;
        _originalHoldDuration = _weatherZone.HoldDuration;
        _rainRipples.SetActive(false);
        
        m_Sun = WeatherMakerLightManagerScript.SunForCamera(CameraController.Instance.GetComponent<Camera>());
        m_AA = AmbientAudio.Instance;
    }

    private void Update()
    {
        UpdateFogColor();
        

        #region Debug
        UpdateDebug();
        #endregion
    }

    private void UpdateDebug()
    {
        // In debug mode the text is rebuilt every frame into the serialized text area, so it can
        // be read in the inspector during play.
        if (_debugMode)
        {
            _debugInfo = $"Current weather type: {CurrentWeatherType}\n";
            _debugInfo += $"Base type: {m_BaseType}\n";
            // True whenever the current type differs from the base, because TimeHasChanged then
            // restores the base after m_iHoursToRestoreWeather.
            _debugInfo += $"Next weather will be base: {CurrentWeatherType != m_BaseType}\n";
            _debugInfo += "\n";
        
            _debugInfo += $"Hours to change weather: {m_iHoursToChangeWeather}\n";
            _debugInfo += $"Hours to restore normal weather: {m_iHoursToRestoreWeather}\n";
            _debugInfo += $"Span hours: {_span.TotalHours}\n";
        
            _debugInfo += "\n";
            _debugInfo += $"Last weather nice: {_lastWeatherNice}\n";
        }
    }

    private void OnDisable()
    {
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    /// <summary>
    /// Switching also resets m_WeatherStartDate, so the hour counts in TimeHasChanged restart from
    /// this moment.
    /// </summary>
    public void ForceWeather(WeatherType weatherType, bool bInstant = false)
    {
        Debug.Log("Forcing weather: " + weatherType);
        CurrentWeatherType = weatherType;
        m_WeatherStartDate = TimeController.Instance.CurrentDate;
        _rainRipples.SetActive(false);
        // Defaults to the clear profile, so a value without a case, such as _MAX, still gets a
        // profile; the overcast target is then left unchanged.
        WeatherMakerProfileScript type = _clear;
        // Stays 0 for every type except Snow (1) and Blizzard (3), and is passed to EnviroManager
        // after the switch.
        float snowPower = 0;
        switch (weatherType)
        {
            case WeatherType.ClearSunny:
                type = _clear;
                m_fOvercastTarget = 0;
                // Ambient audio is muted only for Storm and Blizzard and unmuted for the other
                // cases.
                m_AA.SetMute(false);
                break;
            case WeatherType.Storm:
                type = _storm;
                m_fOvercastTarget = 1;
                _rainRipples.SetActive(true);
                m_AA.SetMute(true);
                break;
            case WeatherType.LightClouds:
                type = _lightClouds;
                m_fOvercastTarget = 0.15f;
                m_AA.SetMute(false);
                break;
            case WeatherType.FoggySunny:
                m_fOvercastTarget = 0.15f;
                type = _foggySunny;
                m_AA.SetMute(false);
                break;
            case WeatherType.Snow:
                m_fOvercastTarget = 0.5f;
                snowPower = 1.0f;
                type = _snow;
                m_AA.SetMute(false);
                break;
            case WeatherType.Rain:
                m_fOvercastTarget = 0.5f;
                type = _rain;
                _rainRipples.SetActive(true);
                m_AA.SetMute(false);
                break;
            case WeatherType.Blizzard:
                m_fOvercastTarget = 1f;
                snowPower = 3.0f;
                type = _blizzard;
                m_AA.SetMute(true);
                break;
        }
        EnviroManager.Instance.SetSnowPower(snowPower);
        
        // Zeroing the remaining hold and transition ends the zone's current phase, so it moves to
        // the new profile now instead of finishing the old cycle.
        _weatherZone.secondsRemainingHold = 0;
        _weatherZone.secondsRemainingTransition = 0;
        
        // An instant change uses a fixed 1-second transition. Otherwise the transition is 1% of
        // the forced duration: a duration of 1.0 gives 0.01 s of transition plus 0.99 s of hold,
        // which adds up to the Invoke delay below.
        if (bInstant)
        {
            _weatherZone.TransitionDuration.Minimum = 1;
            _weatherZone.TransitionDuration.Maximum = 1;
        }
        else
        {
            _weatherZone.TransitionDuration.Minimum = _forcedWeatherChangeTimeDuration * 0.01f;
            _weatherZone.TransitionDuration.Maximum = _forcedWeatherChangeTimeDuration * 0.01f;
        }
        
        _weatherZone.HoldDuration.Minimum = _forcedWeatherChangeTimeDuration * 0.99f;
        _weatherZone.HoldDuration.Maximum = _forcedWeatherChangeTimeDuration * 0.99f;
        _weatherZone.SingleProfile = type;

        // Instant changes also snap fog, sun and wind to the new profile instead of letting
        // UpdateFogColor blend them over many frames.
        if (bInstant)
        {
            ForceFogGradientUpdate();
        }
        
        m_WindZone.windMain = _weatherZone.SingleProfile.m_fWindzoneMainPower;

        // Runs after the forced duration has passed and puts back the zone's own durations for
        // later cycles.
        Invoke(nameof(ResetWeatherZoneWeatherChangeDurations), _forcedWeatherChangeTimeDuration);
        PostProcessingManager.ms_Instance.RefreshReflectionProbes();
    }

    /// <summary>
    /// Jumps of more than two days are skipped, so setting the date by hand does not trigger a
    /// weather change.
    /// </summary>
    public void TimeHasChanged(DateTime currentDateTime)
    {
        //Skip operation if we are modifing date via date panel.
        if (TimeController.Instance.DeltaTimeSpan.TotalDays > 2)
        {
            Debug.Log("That is a BIG time jump. Probably date setting. Ignoring.");
            return;
        }
        
        if (!RandomWeatherEnabled)
        {
            return;
        }
        
        // Measured from the last forced change; every ForceWeather sets m_WeatherStartDate.
        _span = currentDateTime - m_WeatherStartDate;

        // Example with the defaults: base weather that started at 06:00 is replaced by a random
        // type from 14:00. That type gives way to the base again from 16:00.
        if (CurrentWeatherType == m_BaseType)
        {
            if (_span.TotalHours >= m_iHoursToChangeWeather)
            {
                ForceRandomWeather();
            }
        }
        else
        {
            if (_span.TotalHours >= m_iHoursToRestoreWeather)
            {
                ForceBaseWeather();
            }
        }
    }

    /// <summary>
    /// Each value moves blendSpeed of its remaining gap per frame. For example, smoothDeltaTime
    /// 0.02 at rate 1.0 moves about 2% per frame, so values approach the profile without
    /// overshooting. Mathf.Lerp clamps t to 0..1, so a rate high enough to reach 1 snaps
    /// immediately.
    /// </summary>
    private void UpdateFogColor()
    {
        if (_weatherZone != null && _weatherZone.SingleProfile != null && _weatherZone.SingleProfile.m_FogGradient != null)
        {
            // The sun's gradient lookup selects the point on the profile's fog gradient, so fog
            // color follows the sun as well as the weather.
            float sunLookup = m_Sun.GetGradientLookup();
            Color fogGradientColor = _weatherZone.SingleProfile.m_FogGradient.Evaluate(sunLookup);
            float fogNearRange = _weatherZone.SingleProfile.m_fFogNearRange;
            float fogFarRange = _weatherZone.SingleProfile.m_fFogFarRange;
            float blendSpeed = Time.smoothDeltaTime * m_fFogTransitionRate;
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, fogGradientColor, blendSpeed);
            RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, fogNearRange, blendSpeed);
            RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, fogFarRange, blendSpeed);
            m_Sun.LightBaseIntensity = Mathf.Lerp(m_Sun.LightBaseIntensity, _weatherZone.SingleProfile.m_fSunBaseIntensity, blendSpeed);
            m_Sun.LightBaseShadowStrength = Mathf.Lerp(m_Sun.LightBaseShadowStrength, _weatherZone.SingleProfile.m_fSunShadowStrength, blendSpeed);
        }
    }

    /// <summary>
    /// Sets the same targets as UpdateFogColor directly, plus wind power. Nothing happens when the
    /// zone, the profile or its gradient is missing.
    /// </summary>
    public void ForceFogGradientUpdate()
    {
        if (_weatherZone != null && _weatherZone.SingleProfile != null && _weatherZone.SingleProfile.m_FogGradient != null)
        {
            Debug.Log("WeatherForcast.ForceFogGradientUpdate");
            float sunLookup = m_Sun.GetGradientLookup();
            Color fogGradientColor = _weatherZone.SingleProfile.m_FogGradient.Evaluate(sunLookup);
            float fogNearRange = _weatherZone.SingleProfile.m_fFogNearRange;
            float fogFarRange = _weatherZone.SingleProfile.m_fFogFarRange;
            RenderSettings.fogColor = fogGradientColor;
            RenderSettings.fogStartDistance = fogNearRange;
            RenderSettings.fogEndDistance = fogFarRange;
            m_Sun.LightBaseIntensity = _weatherZone.SingleProfile.m_fSunBaseIntensity;
            m_Sun.LightBaseShadowStrength = _weatherZone.SingleProfile.m_fSunShadowStrength;

            m_WindZone.windMain = _weatherZone.SingleProfile.m_fWindzoneMainPower;
        }
    }

    /// <summary>
    /// Writes back the Minimum and Maximum captured in Start, undoing the short durations
    /// ForceWeather set.
    /// </summary>
    private void ResetWeatherZoneWeatherChangeDurations()
    {
        _weatherZone.TransitionDuration.Minimum = _originalTransitionDuration.Minimum;
        _weatherZone.TransitionDuration.Maximum = _originalTransitionDuration.Maximum;
        _weatherZone.HoldDuration.Minimum = _originalHoldDuration.Minimum;
        _weatherZone.HoldDuration.Maximum = _originalHoldDuration.Maximum;
    }

    /// <summary>
    /// The lists are cleared first, so a new preset replaces the old types instead of adding to
    /// them. Until this runs, both lists are empty and ForceRandomWeather does nothing.
    /// </summary>
    public void SetupRandomWeathers(TimePeriodPreset preset)
    {
        m_BaseType = preset.BaseWeatherType;
        _niceWeatherTypes.Clear();
        _badWeatherTypes.Clear();
        
        preset.FillNiceWeatherTypes(_niceWeatherTypes);
        preset.FillBadWeatherTypes(_badWeatherTypes);
        _chanceForBadWeather = preset.GetChanceForBadWeather;
    }

    public void ForceRandomWeather()
    {
        bool bNoNiceWeatherTypes = _niceWeatherTypes.Count == 0;
        bool bNoBadWeatherTypes = _badWeatherTypes.Count == 0;

        // With no types at all, nothing changes and m_WeatherStartDate is not reset, so
        // TimeHasChanged tries again on the next tick.
        if (bNoNiceWeatherTypes && bNoBadWeatherTypes)
        {
            return;
        }
        
        if (bNoNiceWeatherTypes)
        {
            RandomizeBadWeather();
        }
        else if(bNoBadWeatherTypes)
        {
            RandomizeNiceWeather();
        }
        else
        {
            // Float Random.Range includes both ends. With a chance of 0.3, rolls from 0 to 0.3
            // pick the bad list, about 30% of calls.
            if (Random.Range(0.0f, 1.0f) <= _chanceForBadWeather)
            {
                RandomizeBadWeather();
            }
            else
            {
                RandomizeNiceWeather();
            }
        }

        m_WeatherStartDate = TimeController.Instance.CurrentDate;
    }

    void RandomizeNiceWeather()
    {
        // Integer Random.Range excludes its upper bound, and the caller has checked that the list
        // is non-empty, so the index is in range.
        int random = Random.Range(0, _niceWeatherTypes.Count);
        ForceWeather(_niceWeatherTypes[random]);
        // Records which list was used; inside this class the flag is read only by the debug text.
        _lastWeatherNice = true;
    }

    void RandomizeBadWeather()
    {
        int random = Random.Range(0, _badWeatherTypes.Count);
        ForceWeather(_badWeatherTypes[random]);
        _lastWeatherNice = false;
    }

    /// <summary>
    /// Returns to the preset's base type. Before SetupRandomWeathers runs, this is the enum
    /// default, ClearSunny.
    /// </summary>
    public void ForceBaseWeather()
    {
        ForceWeather(m_BaseType);
        m_WeatherStartDate = TimeController.Instance.CurrentDate;
    }

    public enum WeatherType
    {
        ClearSunny,
        Storm,
        LightClouds,
        FoggySunny,
        Snow,
        Blizzard,
        Rain,
        _MAX
    }

    [Serializable]
    class PlannedWeather
    {
        public PlannedWeather(WeatherMakerProfileScript weatherProfile, DateTime dateTime)
        {
            this.DateTime = dateTime;
            this.WeatherProfile = weatherProfile;
        }
        public DateTime DateTime { get; }
        public WeatherMakerProfileScript WeatherProfile { get; }
    }

    /// <summary>
    /// Returns the wind zone's main power, as last set from a profile by ForceWeather or
    /// ForceFogGradientUpdate.
    /// </summary>
    public float GetWindPower()
    {
        return m_WindZone.windMain;
    }
}
