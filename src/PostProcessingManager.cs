/*
 * Blends day, dawn/dusk, night and death post-processing volumes to follow the WeatherMaker
 * day-night cycle, and keeps reflection probes and the shadow light in step with it. Each Update,
 * Refresh reads the cycle's multipliers and picks a target transition, and SetState changes
 * m_iState, turns volume objects on or off and queues a probe sweep. The switch in Update then
 * moves volume weights toward that state and feeds the blend into the sun's shaft multiplier. The
 * player's death event locks the state at PlayerDeath, because Refresh then returns at once. Awake
 * has to run before Start and before any public call, since it resolves every volume, helper and
 * probe.
 */
using DigitalRuby.WeatherMaker;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessingManager : MonoBehaviour
{
    /// <summary>
    /// Update only lerps in the To* states and PlayerDeath; Day, Dusk, Dawn and Night leave the
    /// weights where the finished transition put them.
    /// </summary>
    public enum State
    {
        Day,
        ToDusk,
        Dusk,
        ToNight,
        Night,
        ToDawn,
        Dawn,
        ToDay,
        PlayerDeath,
        _MAX
    }

    /// <summary>
    /// Read by Refresh and Update. SetState is where the volume objects are switched to match, so
    /// assigning it there keeps the two consistent.
    /// </summary>
    public State m_iState = State.Day;

    Camera m_Camera;
    PostProcessVolume m_VolumeDay;
    PostProcessVolume m_VolumeNight;
    PostProcessVolume m_VolumeDawnDusk;
    /// <summary>
    /// Weight change per frame is smoothDeltaTime times this value, so 0.25 takes about 4 seconds
    /// to go from 0 to 1. Death fades at double speed, so about 2 seconds.
    /// </summary>
    [SerializeField] float m_fTransitionSpeed = 0.25f;
    PostProcessVolume m_VolumeDeath;
    /// <summary>
    /// Each helper supplies the sunshaft multiplier for its volume, used as a lerp endpoint during
    /// transitions. The death volume has none because PlayerDeath leaves the shafts alone.
    /// </summary>
    PostProcessingVolumeHelper m_VolumeHelperDay;
    PostProcessingVolumeHelper m_VolumeHelperNight;
    PostProcessingVolumeHelper m_VolumeHelperDawnDusk;

    
    /// <summary>
    /// Supplies the Day, Night and DawnDusk multipliers that Refresh turns into states.
    /// </summary>
    WeatherMakerDayNightCycleManagerScript m_WM_DayNightCycle;
    /// <summary>
    /// The sun object whose ShaftMultiplier is written by SetWMShunshaftsMul.
    /// </summary>
    WeatherMakerCelestialObjectScript m_WM_Celestial;

    [Tooltip("How long between reflection probe refreshes [seconds]")]
    [SerializeField] float m_fRefProbeAutoRefreshInterval = 10f;
    ReflectionProbe[] m_RefProbes;
    /// <summary>
    /// Counts down in unscaled time, and only while no sweep is running.
    /// </summary>
    float m_fRefProbeAutoRefreshTimer = 0f;   

    // Brightness tweaking
    [Tooltip("Used for brightness. This is default value at 50%")]
    [SerializeField] float m_fBaseExposure = 1f;
    /// <summary>
    /// SetBrightness maps brightness 0..100 to x in -1..1 and sets exposure to base + x * spread.
    /// With the defaults, 0 gives -0.5, 50 gives 1 and 100 gives 2.5.
    /// </summary>
    [Tooltip("Used for brightness. Max/min exposure change.")]
    [SerializeField] float m_fExposureSpread = 1.5f;

    /// <summary>
    /// -1 means no sweep is running; otherwise it is the index of the next probe to render, one
    /// probe per frame.
    /// </summary>
    int m_iRefProbeID = -1;

#region Debug
    /// <summary>
    /// When true, Refresh rewrites _debugInfo every frame with the multipliers, the current state
    /// and the three logic flags.
    /// </summary>
    [SerializeField] bool _debugMode = false;
    [TextArea(10, 10)]
    [SerializeField] string _debugInfo = "";
    public string GetDebugInfo
    {
        get
        {
            return _debugInfo;
        }
    }
#endregion

#region Singleton
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one exposed.
    /// </summary>
    public static PostProcessingManager ms_Instance;
#endregion

#region Unity
    /// <summary>
    /// The child objects Global_Day, Global_Night, Global_DawnDusk and Global_Death, plus a scene
    /// object named ReflectionProbes, must exist; if Find returns null, the chained GetComponent
    /// throws here.
    /// </summary>
    void Awake()
    {
        // find
        ms_Instance = this;

        // Prefers the camera on CameraController and falls back to the object named Main Camera.
        if(CameraController.Instance != null)
            m_Camera = CameraController.Instance.GetComponent<Camera>();
        else
            m_Camera = GameObject.Find("Main Camera").GetComponent<Camera>();

        m_VolumeDay = transform.Find("Global_Day").GetComponent<PostProcessVolume>();
        m_VolumeNight = transform.Find("Global_Night").GetComponent<PostProcessVolume>();
        m_VolumeDawnDusk = transform.Find("Global_DawnDusk").GetComponent<PostProcessVolume>();
        m_VolumeDeath = transform.Find("Global_Death").GetComponent<PostProcessVolume>();

        m_VolumeHelperDay = m_VolumeDay.GetComponent<PostProcessingVolumeHelper>();
        m_VolumeHelperNight = m_VolumeNight.GetComponent<PostProcessingVolumeHelper>();
        m_VolumeHelperDawnDusk = m_VolumeDawnDusk.GetComponent<PostProcessingVolumeHelper>();
        
        // get probes
        GameObject RefProbesParent = GameObject.Find("ReflectionProbes");
        // Collects probes from the whole hierarchy under the parent, so every nested probe joins
        // the sweep.
        m_RefProbes = RefProbesParent.GetComponentsInChildren<ReflectionProbe>();
    }

    void Start()
    {
        // sub to player's death
        PlayerHealth health = Player.Instance.GetComponent<PlayerHealth>();
        // Death switches the state via OnPlayerDeath, and that state is never left by Refresh.
        health.OnDeathEvent += OnPlayerDeath;

        // WeatherMaker stuff
        m_WM_DayNightCycle = WeatherMakerDayNightCycleManagerScript.Instance;
        // The sun is searched by name under the cycle manager's transform.
        m_WM_Celestial = Utils.FindTransform(m_WM_DayNightCycle.transform, "Sun").GetComponent<WeatherMakerCelestialObjectScript>();
    }

    void Update()
    {
        // State is decided before the lerp below, so a transition picked this frame starts moving
        // weights in the same frame.
        Refresh();

        // A sweep renders one probe per frame to spread the cost. With 5 probes it takes 5 frames
        // and then returns to -1.
        if (m_iRefProbeID != -1)
        {
            m_RefProbes[m_iRefProbeID].RenderProbe();
            m_iRefProbeID++;

            if (m_iRefProbeID >= m_RefProbes.Length)
                m_iRefProbeID = -1;   
        }
        else
        {
            // The interval is measured from the end of the last sweep, because the timer is reset
            // when a sweep starts and only counts down while idle.
            m_fRefProbeAutoRefreshTimer -= Time.unscaledDeltaTime;

            if (m_fRefProbeAutoRefreshTimer <= 0f)
                RefreshReflectionProbes();
        }    

        // One primitive lerper to handle all types of lerping
        switch (m_iState)
        {
            // For example, with speed 0.25 and smoothDeltaTime 0.02 each weight moves 0.005 per
            // frame, so the crossfade takes about 200 frames.
            case State.ToDawn:
            {
                // A: Dawn/Dusk is in
                // B: Night goes out
                m_VolumeDawnDusk.weight += Time.smoothDeltaTime * m_fTransitionSpeed;
                m_VolumeNight.weight -= Time.smoothDeltaTime * m_fTransitionSpeed;

                if (m_VolumeDawnDusk.weight > 1)
                    m_VolumeDawnDusk.weight = 1;
                if (m_VolumeNight.weight < 0)
                    m_VolumeNight.weight = 0;

                // Both ends are checked because an interrupted transition can leave the weights at
                // unequal values. The state is set only once each has reached its limit.
                if (m_VolumeDawnDusk.weight >= 1 && m_VolumeNight.weight <= 0)
                    SetState(State.Dawn);

                // Shafts go from the outgoing volume's multiplier to the incoming one's, using the
                // incoming weight as the lerp factor.
                SetWMShunshaftsMul(m_VolumeHelperNight.m_fSunshaftsMultiplier, m_VolumeHelperDawnDusk.m_fSunshaftsMultiplier, m_VolumeDawnDusk.weight);                
            }
            break;

            case State.ToDay:
            {
                // A: Day is in
                // B: Dawn/Dusk goes out
                m_VolumeDay.weight += Time.smoothDeltaTime * m_fTransitionSpeed;
                m_VolumeDawnDusk.weight -= Time.smoothDeltaTime * m_fTransitionSpeed;

                if (m_VolumeDay.weight > 1)
                    m_VolumeDay.weight = 1;
                if (m_VolumeDawnDusk.weight < 0)
                    m_VolumeDawnDusk.weight = 0;

                if (m_VolumeDay.weight >= 1 && m_VolumeDawnDusk.weight <= 0)
                    SetState(State.Day); // volumeday is enabled in set state

                SetWMShunshaftsMul(m_VolumeHelperDawnDusk.m_fSunshaftsMultiplier, m_VolumeHelperDay.m_fSunshaftsMultiplier, m_VolumeDay.weight);
            }
            break;

            // Mirror of ToDawn, with the day volume fading out instead of night.
            case State.ToDusk:
            {
                // A: Dawn/Dusk is in
                // B: Day goes out
                m_VolumeDawnDusk.weight += Time.smoothDeltaTime * m_fTransitionSpeed;
                m_VolumeDay.weight -= Time.smoothDeltaTime * m_fTransitionSpeed;

                if (m_VolumeDawnDusk.weight > 1)
                    m_VolumeDawnDusk.weight = 1;
                if (m_VolumeDay.weight < 0)
                    m_VolumeDay.weight = 0;

                if (m_VolumeDawnDusk.weight >= 1 && m_VolumeDay.weight <= 0)
                    SetState(State.Dusk);

                SetWMShunshaftsMul(m_VolumeHelperDay.m_fSunshaftsMultiplier, m_VolumeHelperDawnDusk.m_fSunshaftsMultiplier, m_VolumeDawnDusk.weight);
            }
            break;

            // Here the incoming weight is night, so the shaft lerp uses the night weight.
            case State.ToNight:
            {
                // A: Dawn/Dusk goes out
                // B: Night is in
                m_VolumeDawnDusk.weight -= Time.smoothDeltaTime * m_fTransitionSpeed;
                m_VolumeNight.weight += Time.smoothDeltaTime * m_fTransitionSpeed;

                if (m_VolumeDawnDusk.weight < 0)
                    m_VolumeDawnDusk.weight = 0;
                if (m_VolumeNight.weight > 1)
                    m_VolumeNight.weight = 1;

                if (m_VolumeDawnDusk.weight <= 0 && m_VolumeNight.weight >= 1)
                    SetState(State.Night);

                SetWMShunshaftsMul(m_VolumeHelperDawnDusk.m_fSunshaftsMultiplier, m_VolumeHelperNight.m_fSunshaftsMultiplier, m_VolumeNight.weight);
            }
            break;

            // when player dies
            case State.PlayerDeath:
            {
                // All volumes out
                m_VolumeDay.weight -= Time.smoothDeltaTime * m_fTransitionSpeed * 2f;
                m_VolumeDawnDusk.weight -= Time.smoothDeltaTime * m_fTransitionSpeed * 2f;
                m_VolumeNight.weight -= Time.smoothDeltaTime * m_fTransitionSpeed * 2f;

                // Death on
                m_VolumeDeath.weight += Time.smoothDeltaTime * m_fTransitionSpeed * 2f;

                if (m_VolumeDay.weight < 0)
                    m_VolumeDay.weight = 0;
                if (m_VolumeDawnDusk.weight < 0)
                    m_VolumeDawnDusk.weight = 0;
                if (m_VolumeNight.weight < 0)
                    m_VolumeNight.weight = 0;

                if (m_VolumeDeath.weight > 1)
                    m_VolumeDeath.weight = 1;

            }
            break;
        }
    }

    void OnDestroy()
    {
        // reset profile overrides, if we are ending an instance with gameinstance alive (eg. trial restart of the game without many system resets)
        m_VolumeDay.profile.GetSetting<ColorGrading>().postExposure.Override(m_fBaseExposure);
        m_VolumeNight.profile.GetSetting<ColorGrading>().postExposure.Override(m_fBaseExposure);
        m_VolumeDawnDusk.profile.GetSetting<ColorGrading>().postExposure.Override(m_fBaseExposure);
    }
#endregion

    /// <summary>
    /// Turns the cycle multipliers into one target (night, dawn, dusk or day), checked in that
    /// priority. It calls SetState only when the state is neither at that target nor already moving
    /// toward it.
    /// </summary>
    void Refresh()
    {
        // m_iState changes only in "set state", dont return too early
        if (m_iState == State.PlayerDeath)
            return;

        // Check if we hit night, infinite night as of now if we dont come from twilights
        bool bLogicNight = m_WM_DayNightCycle.NightMultiplier >= 0.9f;
        bool bLogicDawn = false;
        bool bLogicDusk = false;

        // X. Two transitions from day -> dawndusk -> night
        if (m_WM_DayNightCycle.DawnDuskMultiplier > 0.5f)
        {            
            // if we were night or going to night, go backwards
            if (m_iState == State.Night || m_iState == State.ToDawn || m_iState == State.Dawn)
            {
                bLogicDawn = true;
            }
            // if we were day or going to day, go forward
            else if (m_iState == State.Day || m_iState == State.ToDusk || m_iState == State.Dusk)
            {
                bLogicDusk = true;
            }
        }
        // X. Going directly from day to night
        // Also there is a moment (i.e. middle) without much twilight
        // where we will hit night, thus only for day -> night skip twilight
        else if (m_WM_DayNightCycle.NightMultiplier > 0f && m_WM_DayNightCycle.DawnDuskMultiplier > 0f && !bLogicNight)
        {
            // if we were dawn/dusk pick adequate transition
            if (m_iState == State.ToDawn || m_iState == State.Dawn)
                bLogicDawn = true;
            else if (m_iState == State.ToDusk || m_iState == State.Dusk)
                bLogicDusk = true;
            // if we were night, then dont punish to-day, skip twilight
            else if (m_iState == State.Night)
                bLogicNight = true;
        }

        // debug
        if (_debugMode)
        {
            // Multipliers show as truncated percentages, so 0.734 prints as 73%.
            _debugInfo = "DawnDusk (R): " + (int)(m_WM_DayNightCycle.DawnDuskMultiplier * 100f) + "%";
            _debugInfo += "\nDay (G): " + (int)(m_WM_DayNightCycle.DayMultiplier * 100f) + "%";
            _debugInfo += "\nNight (B): " + (int)(m_WM_DayNightCycle.NightMultiplier * 100f) + "%";
            _debugInfo += "\nCurrently: " + m_iState;
            _debugInfo += "\n" + bLogicDawn + "," + bLogicDusk + "," + bLogicNight;
        }

        // set state - logic
        if (bLogicNight)
        {
            // The guard stops the transition being restarted, and probes re-queued, on every frame
            // of the same target.
            if (m_iState != State.Night && m_iState != State.ToNight)
                SetState(State.ToNight);
        }
        else if (bLogicDawn)
        {
            if (m_iState != State.Dawn && m_iState != State.ToDawn)
                SetState(State.ToDawn);
        }
        else if (bLogicDusk)
        {
            if (m_iState != State.Dusk && m_iState != State.ToDusk)
                SetState(State.ToDusk);
        }
        else // day
        {
            if (m_iState != State.Day && m_iState != State.ToDay)
                SetState(State.ToDay);
        }
    }

    void SetState(State s)
    {
        // A probe sweep is queued only on a real change, so repeated calls with the same state do
        // not trigger one.
        if(m_iState != s)
            RefreshReflectionProbes();

        m_iState = s;
        Debug.Log("PPM.state: " + s);

        // Volumes
        m_VolumeDay.gameObject.SetActive(m_iState == State.ToDay || m_iState == State.Day || m_iState == State.ToDusk);
        m_VolumeNight.gameObject.SetActive(m_iState == State.ToNight || m_iState == State.Night || m_iState == State.ToDawn);
        m_VolumeDawnDusk.gameObject.SetActive(m_iState != State.Night && m_iState != State.Day);
        m_VolumeDeath.gameObject.SetActive(m_iState == State.PlayerDeath);

        // Light source setting
        if (s == State.ToNight || s == State.Night)
            SetNGSSDirLight(m_WM_DayNightCycle.transform.Find("MoonRoot/Moon").GetComponent<Light>());
        else
            SetNGSSDirLight(m_WM_DayNightCycle.transform.Find("SunRoot/Sun").GetComponent<Light>());
    }

    public void SetQuality(SettingsVisuals.PostProcessQuality pq)
    {
        Debug.Log("PPM.SetQuality(" + pq + ")");

        // Cant disable post processing really if we use it
        if(pq == SettingsVisuals.PostProcessQuality.Off)
            pq = SettingsVisuals.PostProcessQuality.Low;

        PostProcessLayer layer = m_Camera.GetComponentInChildren<PostProcessLayer>();
        layer.enabled = (pq != SettingsVisuals.PostProcessQuality.Off);

        // Enable or disable
        m_VolumeDay.enabled = m_VolumeNight.enabled = layer.enabled;

        if (pq != SettingsVisuals.PostProcessQuality.Off)
        {
            // Set profile
            m_VolumeDay.profile = (PostProcessProfile)Resources.Load("PostProcessing/Day_" + pq);
            m_VolumeNight.profile = (PostProcessProfile)Resources.Load("PostProcessing/Night_" + pq);
            m_VolumeDawnDusk.profile = (PostProcessProfile)Resources.Load("PostProcessing/DawnDusk_" + pq);

            // Refresh transparency for extra, refreshes profile overrides as well
            SetBrightness(SettingsVisuals.Instance.brightness);
        }
    }

    public void SetBrightness(float fBrightness)
    {
        // Mathf.Lerp clamps its factor, so brightness outside 0..100 acts as 0 or 100. For
        // example, 75 gives x = 0.5 and exposure 1 + 0.5 * 1.5 = 1.75.
        float x = Mathf.Lerp(-1f, 1f, fBrightness / 100f);

        // use profile overrides so that values are restored on restart, but you can alter PP instance
        m_VolumeDay.profile.GetSetting<ColorGrading>().postExposure.value = m_fBaseExposure + x * m_fExposureSpread;
        m_VolumeNight.profile.GetSetting<ColorGrading>().postExposure.value = m_fBaseExposure + x * m_fExposureSpread;
        m_VolumeDawnDusk.profile.GetSetting<ColorGrading>().postExposure.value = m_fBaseExposure + x * m_fExposureSpread;
    }

    /// <summary>
    /// Calls made during a running sweep are ignored. Starting a sweep also restarts the
    /// auto-refresh countdown.
    /// </summary>
    public void RefreshReflectionProbes()
    {
        if(m_iRefProbeID == -1)
        {
            m_iRefProbeID = 0;
            m_fRefProbeAutoRefreshTimer = m_fRefProbeAutoRefreshInterval;
        }
    }

    void SetWMShunshaftsMul(float fFrom, float fTo, float fLerp)
    {        
        // Lerp clamps fLerp, which is a volume weight already kept within 0..1.
        m_WM_Celestial.ShaftMultiplier = Mathf.Lerp(fFrom, fTo, fLerp);
    }

#region Events
    void OnPlayerDeath()
    {
        SetState(State.PlayerDeath);
    }
#endregion

#region Setters
    /// <summary>
    /// Assumes CameraController.Instance has an NGSS_FrustumShadows component; the light is given
    /// to it as the main shadow caster.
    /// </summary>
    void SetNGSSDirLight(Light l)
    {
        CameraController.Instance.GetComponent<NGSS_FrustumShadows>().mainShadowsLight = l;
    }
#endregion

#region Getters
    public bool IsEnabled()
    {
        // Reads the layer on the camera object itself, whereas SetQuality searches the camera's
        // children.
        return m_Camera.GetComponent<PostProcessLayer>().enabled;
    }

    public bool IsLightUsingTime()
    {
        // True in every state except Day, including PlayerDeath.
        return m_iState != State.Day;
    }

    public bool IsDark()
    {
        // Same set of states in which SetState keeps the night volume active.
        return m_iState == State.Night || m_iState == State.ToNight || m_iState == State.ToDawn;
    }
#endregion
}
