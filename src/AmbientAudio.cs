/*
 * Plays looping ambient beds through two audio sources that crossfade into each other, plus
 * randomly timed one-shot sounds placed around the camera. Clips are chosen by matching keywords
 * from the current biome, day or night, and wind against clip names in the season's pool, with a
 * separate storm pool that ignores keywords. Update drives everything: it fades the mute level,
 * advances a running crossfade or else polls Refresh every interval, counts down to the next
 * one-shot, and then writes the combined volumes to all three sources. Day-start events, terrain
 * texture changes and the periodic poll all go through Refresh, which does nothing while a
 * crossfade is running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DigitalRuby.WeatherMaker;

public class AmbientAudio : MonoBehaviour 
{
    /// <summary>
    /// Extra volume factor applied to all three sources on every Update, on top of the mute fade
    /// and the crossfade levels.
    /// </summary>
    public float ExternalMulti { get => _externalMulti; set => _externalMulti = value; }
    /// <summary>
    /// The enum value's name is added as a clip-name keyword, so Meadow and Forest must appear
    /// literally in loop and one-shot clip names.
    /// </summary>
    public enum AudioBiome { Meadow = 0, Forest, _MAX }
    /// <summary>
    /// Bounds in seconds for the random delay between one-shots; a new delay is drawn after each
    /// attempt, even when no clip is found.
    /// </summary>
    [SerializeField] private float m_fMinOneShotWait = 15f;
    [SerializeField] private float m_fMaxOneShotWait = 60f;
    /// <summary>
    /// Seconds for a full crossfade and a full mute fade, and also the remaining clip time at which
    /// the next loop starts fading in; Update divides by it, so it must not be zero.
    /// </summary>
    [SerializeField] private float m_fTransitionTime = 2f;
    /// <summary>
    /// Peak level of whichever loop source is fully faded in.
    /// </summary>
    [SerializeField] private float m_fGlobalVolume = 2f;

    [Header("Debug")]
    [SerializeField] private bool _debugMode = false;
    [SerializeField, TextArea(10, 10)] private string _debug;

    [SerializeField] private AudioClip[] m_Storm;
    [SerializeField] private AudioClip[] m_Spring;
    [SerializeField] private AudioClip[] m_Summer;
    [SerializeField] private AudioClip[] m_Autumn;
    [SerializeField] private AudioClip[] m_Winter;

    [SerializeField] private AudioClip[] m_OneShotsSpring;
    [SerializeField] private AudioClip[] m_OneShotsSummer;
    [SerializeField] private AudioClip[] m_OneShotsAutumn;
    [SerializeField] private AudioClip[] m_OneShotsWinter;

    /// <summary>
    /// Substrings that, when found in a terrain texture name, switch the biome to Forest.
    /// </summary>
    [SerializeField] private string[] m_sForestKeywords;

    private AudioSource m_AS1;
    private AudioSource m_AS2;
    private AudioSource m_ASOneShots;

    /// <summary>
    /// Per-source loop levels, set from m_fCrossfade while a fade runs.
    /// </summary>
    private float _as1MasterVolume = 1f;
    private float _as2MasterVolume = 1f;
    
    /// <summary>
    /// Crossfade position: 1 means AS1 is fully in and AS2 silent, 0 the reverse.
    /// </summary>
    private float m_fCrossfade = 1f;
    /// <summary>
    /// Fade direction: -1 moves toward AS2, +1 toward AS1, 0 means no fade is running.
    /// </summary>
    private int m_iCrossfading = 0;
    private bool m_bMute = false;
    /// <summary>
    /// Current mute level, moved toward 0 or 1 in Update according to m_bMute.
    /// </summary>
    private float m_fMute = 1f;
    /// <summary>
    /// Accumulates time between Refresh polls; it only counts while no crossfade runs.
    /// </summary>
    private float m_fTimer = 0f;
    private float m_fTimeUntilOneShot = 15f;
    private float m_fInterval = 2f;
    private float _externalMulti = 1f;

    /// <summary>
    /// True only after day 1 starts; switches loops to the storm pool and suppresses one-shots.
    /// </summary>
    private bool m_bStorm = false;

    public static AmbientAudio Instance;

    /// <summary>
    /// Shared scratch list: ChooseClip and ChooseOneShotClip clear and refill it before
    /// CheckForKeywords reads it.
    /// </summary>
    private List<string> m_sKeywords = new List<string>();
    private WeatherMakerDayNightCycleManagerScript m_WM_DayNightCycle;
    private AudioBiome m_iCurrentAudioBiome;
    private WeatherForecast m_WF;
    private TimeController m_TC;

    private void Awake()
    {
        // If more than one instance exists, the last one to wake is kept.
        Instance = this;

        // Child objects named AS1, AS2 and ASOneShots must each carry an AudioSource. AS1 starts
        // as the audible loop, matching crossfade 1, while AS2 starts disabled at zero level.
        m_AS1 = this.transform.Find("AS1").GetComponent<AudioSource>();
        _as1MasterVolume = m_fGlobalVolume;
        m_AS2 = this.transform.Find("AS2").GetComponent<AudioSource>();
        m_AS2.enabled = false;
        m_ASOneShots = this.transform.Find("ASOneShots").GetComponent<AudioSource>();
        _as2MasterVolume = 0f;
    }

    private void Start()
    {
        m_WM_DayNightCycle = WeatherMakerDayNightCycleManagerScript.Instance; 
        m_WF = WeatherForecast.Instance;
        m_TC = TimeController.Instance;

        // AS1 is enabled and not yet playing here, so this first Refresh picks and starts its
        // initial clip without a fade.
        Refresh(false);

        // Each day's start is routed to OnDayStarted with its number; OnDestroy removes the same
        // five handlers.
        GameManager.Instance.Day01.OnDayStarted += OnFirstDayStarted;
        GameManager.Instance.Day02.OnDayStarted += OnSecondDayStarted;
        GameManager.Instance.Day03.OnDayStarted += OnThirdDayStarted;
        GameManager.Instance.Day04.OnDayStarted += OnFourthDayStarted;
        GameManager.Instance.Day05.OnDayStarted += OnFifthDayStarted;

        // The first one-shot delay comes from the same range as later ones.
        m_fTimeUntilOneShot = UnityEngine.Random.Range(m_fMinOneShotWait, m_fMaxOneShotWait);
    }

    private void OnDestroy()
    {
        GameManager.Instance.Day01.OnDayStarted -= OnFirstDayStarted;
        GameManager.Instance.Day02.OnDayStarted -= OnSecondDayStarted;
        GameManager.Instance.Day03.OnDayStarted -= OnThirdDayStarted;
        GameManager.Instance.Day04.OnDayStarted -= OnFourthDayStarted;
        GameManager.Instance.Day05.OnDayStarted -= OnFifthDayStarted;
    }

    #region Day started
    private void OnFirstDayStarted() => OnDayStarted(1);
    private void OnSecondDayStarted() => OnDayStarted(2);
    private void OnThirdDayStarted() => OnDayStarted(3);
    private void OnFourthDayStarted() => OnDayStarted(4);
    private void OnFifthDayStarted() => OnDayStarted(5);
    #endregion

    private void Update()
    {
        // mute 
        m_fMute = Mathf.MoveTowards(m_fMute, m_bMute ? 0f : 1f, Time.smoothDeltaTime / this.m_fTransitionTime);


        // crossfade timer and cleanup
        if (this.IsCrossfading()) {
            // Example: with a 2 s transition and a 0.02 s frame, the position moves 0.01 per frame
            // and finishes in about 100 frames. The source that ends silent is disabled, so
            // Refresh treats the other one as current.
            this.m_fCrossfade += this.m_iCrossfading * Time.smoothDeltaTime / this.m_fTransitionTime;
            if (this.m_fCrossfade <= 0f) {
                this.m_fCrossfade = 0f;
                this.m_iCrossfading = 0;
                this.m_AS1.enabled = false;
            } else if (this.m_fCrossfade >= 1f) {
                this.m_fCrossfade = 1f;
                this.m_iCrossfading = 0;
                this.m_AS2.enabled = false;
            }

            // During a fade the two levels always sum to m_fGlobalVolume; at crossfade 0.25 with
            // volume 2, AS1 gets 0.5 and AS2 gets 1.5.
            this._as1MasterVolume = this.m_fCrossfade * m_fGlobalVolume;
            this._as2MasterVolume = (1f - this.m_fCrossfade) * m_fGlobalVolume;
        } else {
            // Polling happens only while idle, since Refresh would return early during a fade
            // anyway.
            this.m_fTimer += Time.deltaTime;
            if (this.m_fTimer >= this.m_fInterval) {
                this.m_fTimer = 0f;
                this.Refresh(false);
            }
        }

        // oneshots
        this.m_fTimeUntilOneShot -= Time.deltaTime;
        if (this.m_fTimeUntilOneShot <= 0f) {
            this.OnOneShotNow();
        }

        // Loop levels combine the crossfade share, the external multiplier and the mute fade; the
        // one-shot source skips the crossfade share.
        this.m_AS1.volume = _as1MasterVolume * _externalMulti * m_fMute;
        this.m_AS2.volume = _as2MasterVolume * _externalMulti * m_fMute;
        this.m_ASOneShots.volume = _externalMulti * m_fMute;

        // debug
        if (_debugMode) {
            _debug =  $"Crossfade: {this.m_fCrossfade}";
        }
    }

    /// <summary>
    /// Day 1 turns the storm on and every later day turns it off. The forced Refresh starts a
    /// crossfade to a new clip at once, unless one is already running, in which case the request is
    /// dropped.
    /// </summary>
    public void OnDayStarted(int iDayID) {
         m_bStorm = iDayID == 1;
        this.Refresh(true);
    }

    private void Refresh(bool bForceCrossfade) 
    {
        if (this.IsCrossfading()) {
            return;
        }

        // An enabled AS1 is the current loop; if it isn't playing, a clip is picked and started
        // directly, with no fade.
        if (this.m_AS1.enabled) {
            if (!this.m_AS1.isPlaying) {
                this.m_AS1.clip = this.ChooseClip(null, true);
                this.m_AS1.Play();
                return;
            }

            // When AS1 is current the fade heads toward AS2 (direction -1); when AS2 is current it
            // heads toward AS1 (+1).
            this.RefreshCrossFadeForAudioSource(this.m_AS2, this.m_AS1, -1, bForceCrossfade);
        } else if (this.m_AS2.enabled) {
            this.RefreshCrossFadeForAudioSource(this.m_AS1, this.m_AS2, 1, bForceCrossfade);
        }
    }

    /// <summary>
    /// Starts the fade once no more than m_fTransitionTime seconds remain in the current clip, or
    /// at once when forced. Example: a 60 s clip with a 2 s transition begins fading at 58 s. The
    /// new clip must differ from the current one; if none is available, nothing changes and the
    /// next poll tries again.
    /// </summary>
    private void RefreshCrossFadeForAudioSource(AudioSource to, AudioSource from, int crossFadingValue, bool ForceCrossfade) {
        if (from.clip.length - from.time <= this.m_fTransitionTime | ForceCrossfade) {
            AudioClip ac = this.ChooseClip(from.clip, true);
            if (ac == null) {
                return;
            }

            // The target starts at zero level so it fades in from silence; Update sets its level
            // from the next frame on.
            to.enabled = true;
            if (to.name == "AS1")
            {
                this._as1MasterVolume = 0f;
            }else {
                this._as2MasterVolume = 0f;
            }

            to.clip = ac;
            to.Play();

            this.m_iCrossfading = crossFadingValue;
        }
    }

    /// <summary>
    /// Builds the keyword list, then keeps every clip in the season's pool whose name contains all
    /// the keywords, skipping except. Example: Forest at night with wind power 0.95 needs "Forest",
    /// "Night" and "Breeze" in the name. If nothing matches, it logs an error and retries once
    /// without the wind keyword; a second failure returns null.
    /// </summary>
    private AudioClip ChooseClip(AudioClip except, bool bCheckWeather) {
        this.m_sKeywords.Clear();

        bool bIsNight = WeatherMakerUtils.IsNight(m_WM_DayNightCycle);
        TimePeriodPreset.Season eSeason = m_TC.CurrentTimePeriod.PeriodSeason;

        // Converting the enum to a string gives "Meadow" or "Forest".
        this.m_sKeywords.Add("" + m_iCurrentAudioBiome);

        if (bIsNight) {
            this.m_sKeywords.Add("Night");
        } else {
            this.m_sKeywords.Add("Day");
        }

        if (bCheckWeather) {    

            // Wind power at or above 0.9 counts as breezy.
            if (m_WF.GetWindPower() >= 0.9f) {
                this.m_sKeywords.Add("Breeze");
            } else {
                this.m_sKeywords.Add("Calm");
            }
        }

        AudioClip[] acAVAudioClips = null;
        if (eSeason == TimePeriodPreset.Season.WINTER) {
            acAVAudioClips = this.m_Winter;
        } else if (eSeason == TimePeriodPreset.Season.AUTUMN) {
            acAVAudioClips = this.m_Autumn;
        } else if (eSeason == TimePeriodPreset.Season.SPRING) {
            acAVAudioClips = this.m_Spring;
        } else if (eSeason == TimePeriodPreset.Season.SUMMER) {
           acAVAudioClips = this.m_Summer;
        }
        
        List<AudioClip> acAudioClipsFound = new List<AudioClip>();
        // Storm clips are taken regardless of keywords and season, excluding only the current
        // clip.
        if (m_bStorm) {
            foreach (AudioClip ac in m_Storm) {
                if (ac != except) {
                    acAudioClipsFound.Add(ac);
                }
            }
        } else {
            foreach (AudioClip ac in acAVAudioClips) {
                if (ac == except) {
                    continue;
                }

                if (this.CheckForKeywords(ac.name)) {
                    acAudioClipsFound.Add(ac);
                }
            }
        }

        if (acAudioClipsFound.Count > 0) {
            // The integer Random.Range excludes its upper bound, so the result is always a valid
            // index.
            return acAudioClipsFound[Random.Range(0, acAudioClipsFound.Count)];
        }

        Debug.LogError("AmbientAudio has 0 sounds to choose from!");
        if (!bCheckWeather) {
            return null;
        }
        return ChooseClip(except, false);
    }

    /// <summary>
    /// Uses the same keyword rules as ChooseClip minus the wind keyword, drawing from the seasonal
    /// one-shot pools. It returns null during a storm or when no clip matches, with no fallback
    /// retry.
    /// </summary>
    private AudioClip ChooseOneShotClip() {
        this.m_sKeywords.Clear();
        
        bool bIsNight = WeatherMakerUtils.IsNight(m_WM_DayNightCycle);
        TimePeriodPreset.Season eSeason = m_TC.CurrentTimePeriod.PeriodSeason;

        this.m_sKeywords.Add("" + m_iCurrentAudioBiome);

        if (bIsNight) {
            this.m_sKeywords.Add("Night");
        } else {
            this.m_sKeywords.Add("Day");
        }
        
        AudioClip[] acAVAudioClips = null;
        if (eSeason == TimePeriodPreset.Season.WINTER) {
            acAVAudioClips = this.m_OneShotsWinter;
        } else if (eSeason == TimePeriodPreset.Season.AUTUMN) {
            acAVAudioClips = this.m_OneShotsAutumn;
        } else if (eSeason == TimePeriodPreset.Season.SPRING) {
            acAVAudioClips = this.m_OneShotsSpring;
        } else if (eSeason == TimePeriodPreset.Season.SUMMER) {
           acAVAudioClips = this.m_OneShotsSummer;
        }

        List<AudioClip> acAudioClipsFound = new List<AudioClip>();
        if (m_bStorm) {
            return null;
        }

        foreach (AudioClip ac in acAVAudioClips) {
            if (this.CheckForKeywords(ac.name)) {
                acAudioClipsFound.Add(ac);
            }
        }

        if (acAudioClipsFound.Count > 0) {
            return acAudioClipsFound[Random.Range(0, acAudioClipsFound.Count)];
        }
        return null;
    }

    /// <summary>
    /// Case-sensitive substring test that is true only when every keyword appears in the name, and
    /// also true for an empty list.
    /// </summary>
    private bool CheckForKeywords(string sClipName) {
        bool bOK = true;
        for (int i = 0; i < this.m_sKeywords.Count; i++) {
            if (!sClipName.Contains(this.m_sKeywords[i])) {
                bOK = false;
            }
        }
        return bOK;
    }

    /// <summary>
    /// Any forest keyword found in the texture name selects Forest, otherwise Meadow. A change of
    /// biome forces a crossfade, which is dropped if one is already running.
    /// </summary>
    public void OnTerrainTextureChanged(string sTexName) {

        AudioBiome biome = AudioBiome.Meadow;
        foreach (string s in m_sForestKeywords)
        {
            if (sTexName.Contains(s))
            {
                biome = AudioBiome.Forest;
                break;
            }
        }

        if (m_iCurrentAudioBiome != biome) {
            m_iCurrentAudioBiome = biome;
            Refresh(true);
        }
    }

    private void OnOneShotNow() {
        // The next delay is drawn before choosing, so a failed choice still waits a full new
        // delay.
        m_fTimeUntilOneShot = UnityEngine.Random.Range(m_fMinOneShotWait, m_fMaxOneShotWait);

        AudioClip ac = this.ChooseOneShotClip();
        
        if (ac != null) {
            // Places the source in a random horizontal direction from the camera, 5 to 40 units
            // away at the camera's height.
            Vector3 vPos = CameraController.Instance.transform.position + UnityEngine.Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up) * (Vector3.forward * UnityEngine.Random.Range(5f, 40f));
            m_ASOneShots.transform.position = vPos;

            m_ASOneShots.PlayOneShot(ac);
        }
    }

    /// <summary>
    /// Only sets the target; Update fades the actual level over m_fTransitionTime.
    /// </summary>
    public void SetMute(bool b) {
        this.m_bMute = b;
    }

    private bool IsCrossfading() {
        return this.m_iCrossfading != 0;
    }

    /// <summary>
    /// Checks only the four seasonal loop pools; the storm and one-shot pools are not checked.
    /// </summary>
    public void TestClips() {
        this.CheckAudioArray(this.m_Spring, "m_Spring");
        this.CheckAudioArray(this.m_Summer, "m_Summer");
        this.CheckAudioArray(this.m_Autumn, "m_Autumn");
        this.CheckAudioArray(this.m_Winter, "m_Winter");
    }

    /// <summary>
    /// Tests all 8 combinations of wind, time of day and biome, logging an error for each one
    /// matched by fewer than two clips. With a single match, ChooseClip's exclusion of the current
    /// clip leaves that combination empty when a crossfade is due.
    /// </summary>
    private void CheckAudioArray(AudioClip[] clips, string nameOfSeason) {
        List<string> weatherKeywords = new List<string>() {
            "Calm", "Breeze"
        };

        List<string> dayKeywords = new List<string>() {
            "Day", "Night"
        };

        List<string> biomeKeywords = new List<string>() {
            "Forest", "Meadow"
        };

        foreach (string weather in weatherKeywords) {
            foreach (string dayKeyword in dayKeywords) {
                foreach (string biomeKeyword in biomeKeywords) {

                    List<AudioClip> found = new List<AudioClip>();
                    foreach (AudioClip ac in clips) {
                        if (ac.name.Contains(weather) && ac.name.Contains(dayKeyword) && ac.name.Contains(biomeKeyword)) {
                            found.Add(ac);
                        }
                    }

                    if (found.Count < 2) {
                        Debug.LogError("Name of season: " + nameOfSeason + ", place: " + biomeKeyword + ", time of day: " + dayKeyword + ", type of weather: " + weather);
                    }
                }
            }
        }
    }
}
