/*
 * Keeps the game clock and turns elapsed frame time into calendar time, then pushes that time to
 * the sky system and to subscribers. Each frame, Update picks a path by mode: scaled time builds
 * up in an accumulator and is flushed through AddTime in chunks, while time-lapse jumps straight
 * to the next target hour. AddTime is the single path that moves CurrentDate forward in play. It
 * copies the clock onto a separate astronomical date, notifies OnTimeChanged and the listeners,
 * and steps to the next time period at midnight when periods are not blocked. SetTimePeriod
 * rebuilds both dates from the preset table and reseeds the environment and the weather.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Innovative.SolarCalculator;
using DigitalRuby.WeatherMaker;
using UnityEngine;

public class TimeController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys its GameObject.
    /// </summary>
    public static TimeController Instance { get; private set; }
    /// <summary>
    /// Changed only through SetTimePassMode, which also recomputes TimeScale; Update runs
    /// UpdateTimePass for Normal, Sleeping and FastTravel, UpdateTimeLapse for TimeLapse, and
    /// nothing for Stop.
    /// </summary>
    public TimePassMode         TimePassMode { get; private set; }

    // Time management
    public bool ApplyNormalTimeSpeedModifier { get; set; } = true;

    /// <summary>
    /// Game seconds added per real second; UpdateTimePass multiplies Time.deltaTime by it.
    /// </summary>
    public float TimeScale { get; private set; } = 1.0f;

    /// <summary>
    /// Span applied by the most recent AddTime call; it is negative when the date was set
    /// backwards.
    /// </summary>
    public TimeSpan DeltaTimeSpan { get; private set; }


    /// <summary>
    /// Game calendar date; SetTimePeriod sets its month to the period index plus one and resets the
    /// day to the first.
    /// </summary>
    public DateTime CurrentDate { get; private set; }
    /// <summary>
    /// Date used to place the sun and moon: year, month and day come from the current preset or
    /// ForceAstronomicalDate, while AddTime keeps copying in the clock time of CurrentDate.
    /// </summary>
    public DateTime CurrentAstroDate {  get; private set; }
    /// <summary>
    /// Last date handed to WeatherMaker after UpdateWMWithTime squeezed its hour; it is not updated
    /// while the skip flag is set.
    /// </summary>
    public DateTime DateInWM { get; private set; }

    /// <summary>
    /// Holds default(DateTime) until SetStartingDate is called.
    /// </summary>
    public DateTime StartingDate { get; private set; }

    /// <summary>
    /// Awake builds CurrentDate from these fields; a combination such as day 31 in a 30-day month
    /// makes the DateTime constructor throw.
    /// </summary>
    [HeaderAttribute("Default Date")]
    [SerializeField]
    private int _defaultStartingYear = 1950;
    [SerializeField]
    [Range(1, 12)]
    private int _defaultStartingMonth = 3;
    [SerializeField]
    [Range(1, 31)]
    private int _defaultStartingDay = 1;
    [SerializeField]
    [Range(0, 23)]
    private int _defaultStartingHour = 7;

    /// <summary>
    /// Time-lapse jumps to this hour of the day, waiting _timeLapseGapDuration real seconds between
    /// jumps.
    /// </summary>
    [HeaderAttribute("Time-lapse settings")]
    [SerializeField]
    private int   _timeLapseTargetHour = 13;
    [SerializeField]
    private float _timeLapseGapDuration = 1.0f; // Delay in seconds before jumping to next date to set weather.

    /// <summary>
    /// Game seconds per real second in Normal mode, before the settings and custom-mode multipliers
    /// are applied.
    /// </summary>
    [HeaderAttribute("THIS VALUE WILL BE MULTIPLIED BY Settings.Instance.Game.time_mul")]
    [HeaderAttribute("Scaled 'normal' time passing settings")]
    [SerializeField]
    private float _normalTimeScale = 1.0f;

    /// <summary>
    /// Thresholds in accumulated game seconds, not real seconds, for flushing time through AddTime:
    /// the first applies while the player stands still, the second while the player moves.
    /// </summary>
    [SerializeField]
    private float _updateIntervalStay = 1.0f;
    [SerializeField]
    private float _updateIntervalMove = 3.0f;

    /// <summary>
    /// Added to the year in GetCurrentDateName, so with the default of 10 the year 1950 is shown as
    /// 1960.
    /// </summary>
    public static int ms_iDisplayedYearsAdd = 10;

    public bool TimePeriodsBlocked
    {
        get { return m_bBlockTimePeriods; } 
    }

    /// <summary>
    /// Indexes m_TimePeriods with the current ID, so the ID has to stay inside the array.
    /// </summary>
    public TimePeriodPreset CurrentTimePeriod
    {
        get { return m_TimePeriods[m_iCurrentTimePeriodID]; }
    }

    static string[] ms_sMonthNames = { "January", "February", "March", "April", "May", "June",
                                "July", "August", "September", "October", "November", "December" };

    /// <summary>
    /// Also used as a zero-based month: the default of 5 makes June dates in SetTimePeriod.
    /// </summary>
    [SerializeField]
    int m_iCurrentTimePeriodID = 5;

    public int CurrentTimePeriodID
    {
        get { return m_iCurrentTimePeriodID; }
    }

    public string CurrentMonthName
    {
        get
        {
            // Month runs from 1 to 12, hence the minus one into the zero-based name table.
            return ms_sMonthNames[CurrentDate.Month - 1];
        }
    }

    /// <summary>
    /// While periods are blocked the label uses the calendar month name, otherwise the preset name
    /// with its first three characters dropped; both go through LocalizedTexts and end with the
    /// offset year.
    /// </summary>
    public string GetCurrentDateName()
    {
        if (m_bBlockTimePeriods)
        {
            return LocalizedTexts.Get(CurrentMonthName) + ", "
            + (CurrentDate.Year + ms_iDisplayedYearsAdd);
        }
        else
        {
            string sTimePeriod = CurrentTimePeriod.name;
            // Preset names need at least three characters, or Substring throws.
            sTimePeriod = sTimePeriod.Substring(3, sTimePeriod.Length - 3);

            return LocalizedTexts.Get(sTimePeriod) + ", "
            + (CurrentDate.Year + ms_iDisplayedYearsAdd);
        }
    }

    public string GetCurrentTimeName()
    {
        // The hour is not padded but the minutes are, so 7:05 prints as "7:05" and 14:30 as
        // "14:30".
        return   CurrentDate.Hour + ":"
                + (CurrentDate.Minute < 10 ? "0" : "") + CurrentDate.Minute;
    }


    /// <summary>
    /// AddTime increments this only on a midnight crossing while periods are unblocked.
    /// </summary>
    public int  SurvivedDays { get; set; }


    /// <summary>
    /// When true, UpdateWMWithTime returns at once, which leaves WeatherMaker and DateInWM at their
    /// last values.
    /// </summary>
    public bool GetSkipWM
    {
        get { return _skipWM; }
    }

    public bool SetSkipWM
    {
        set { _skipWM = value; }
    }

    /// <summary>
    /// Receives DeltaTimeSpan on every AddTime call, before the listener list runs and before any
    /// period change.
    /// </summary>
    public Action<TimeSpan> OnTimeChanged { get; set; }
    /// <summary>
    /// Fired at the end of SetTimePeriod, both for midnight steps and for forced changes.
    /// </summary>
    public Action OnNewTimePeriod { get; set; }
    /// <summary>
    /// Fired after SetTimePeriod on a midnight wrap, but before it in ForceTimePeriodChange.
    /// </summary>
    public Action OnNewYear { get; set; }
    public Action OnNewDateSet { get; set; }

    /// <summary>
    /// Scaled game seconds gathered by UpdateTimePass since the last flush.
    /// </summary>
    private double       _deltaTimePassingSeconds;

    private float        _timeLapseGapStart; // Time.time point (seconds) when a new gap in time-lapse has started
    /// <summary>
    /// Starts true, so no period advances and the date label shows month names until
    /// BlockTimePeriods(false) is called.
    /// </summary>
    private bool m_bBlockTimePeriods = true;    

    private List<ITimeHasChangedListener> _timeHasChangedListeners;

    private List<DateTime> _crucialDates;

    public string m_sDebug2 = "";
    private string m_sDebug = "";
    private Footsteps _playersFootStep;
    private bool      _skipWM;

    private void Awake()
    {
        // Singleton guard; a duplicate returns before the field set-up below, so its lists are
        // never created.
        if(Instance == null)
        {
            Instance = this;
        }
        else if(Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Negative infinity lets the first time-lapse update jump at once instead of waiting out a
        // gap.
        _timeLapseGapStart     = float.NegativeInfinity;
        _deltaTimePassingSeconds = 0.0;

        _timeHasChangedListeners = new List<ITimeHasChangedListener>();

        _crucialDates = new List<DateTime>();

        CurrentDate = new DateTime(_defaultStartingYear, _defaultStartingMonth, _defaultStartingDay, _defaultStartingHour, 0, 0, DateTimeKind.Utc);
    }

    private void Start()
    {
        // UpdateTimePass reads this every frame, so a Player with a Footsteps component must exist
        // when Start runs.
        _playersFootStep = Player.Instance.GetComponent<Footsteps>();

        // Without WeatherMaker, the astronomical date keeps its default until AddTime or
        // SetTimePeriod writes it.
        if (WeatherMakerDayNightCycleManagerScript.Instance)
        {
            CurrentAstroDate =  CurrentDate;
            UpdateWMWithTime(CurrentAstroDate);
        }
        else
        {
            Debug.Log("No WeatherMaker in scene");
        }

        if(GameManager.Instance)
        {
            GameManager.Instance.OnGamePaused   += OnGamePaused;
            GameManager.Instance.OnGameUnpaused += OnGameUnpaused;
            GameManager.Instance.OnTutorialStarted += OnNewGameStarted;
            GameManager.Instance.OnMainMenu += OnMainMenu;
        }
        else
        {
            Debug.Log("No GameManager in scene");
        }


        // Debug label pinned to the right edge, using the screen width at the time Start runs.
        m_Rect = new Rect(Screen.width - 150, 20, 150, 600);
    }

    void Update()
    {
        // Stop has no case, so the accumulator does not grow while time is stopped.
        switch (TimePassMode)
        {
            case TimePassMode.Normal:
            case TimePassMode.Sleeping:
            case TimePassMode.FastTravel:
                UpdateTimePass();
                break;
            case TimePassMode.TimeLapse:
                UpdateTimeLapse();
                break;
        }

        // Keypad plus and minus step the period forward or back, but only in the editor or when
        // the dev console is enabled.
        if (Version.Instance.GetVersionData.EnableDevConsole || Application.isEditor)
        {
            if (Input.GetKeyDown(KeyCode.KeypadPlus)) // Up
            {
                ForceTimePeriodChange(1);
            }
            if (Input.GetKeyDown(KeyCode.KeypadMinus)) // Down
            {
                ForceTimePeriodChange(-1);
            }
        }
    }

    /// <summary>
    /// Takes a zero-based index, 0 for January through 11 for December.
    /// </summary>
    public string GetNameOfMonthById(int id)
    {
        return ms_sMonthNames[id];
    }

    [SerializeField]
    private bool m_bShowDebugUI = false;

    Rect m_Rect;

    private void OnGUI()
    {
        // The debug label is drawn only outside builds and only when the inspector flag is on.
        if (Version.Instance.GetVersionData.isBuild) return;

        if (!m_bShowDebugUI) return;

        

        m_sDebug = "";
        if (TimePassMode == TimePassMode.TimeLapse)
        {
            m_sDebug += "Timelapse active";
        }
        else
        {
            m_sDebug += "Time scale =" + TimeScale;
        }

        m_sDebug += "\nDate: " + CurrentDate.ToShortDateString();
        m_sDebug += "\nTime: " + CurrentDate.ToLongTimeString();

        GUI.Label(m_Rect, m_sDebug);
    }

    #region Listeners
    /// <summary>
    /// The Contains check keeps each listener in the list once, so a second subscribe is ignored.
    /// </summary>
    public void SubscribeTimeHasChangedListener(ITimeHasChangedListener timeHasChangedListener)
    {
        if (!_timeHasChangedListeners.Contains(timeHasChangedListener))
        {
            _timeHasChangedListeners.Add(timeHasChangedListener);
        }
    }

    public void UnsubscribeTimeHasChangedListener(ITimeHasChangedListener timeHasChangedListener)
    {
        if (_timeHasChangedListeners.Contains(timeHasChangedListener))
        {
            _timeHasChangedListeners.Remove(timeHasChangedListener);
        }
    }
    #endregion

    public void SetTimePassMode(TimePassMode timePassMode)
    {
        // The probe and fog updates are skipped when the requested mode is already active, but the
        // time scale below is still recomputed.
        if (TimePassMode != timePassMode) // Some actions are done only on change.
        {
            if (PostProcessingManager.ms_Instance)
            {
                PostProcessingManager.ms_Instance.RefreshReflectionProbes();
            }

            // Runs only on waking, when the old mode is Sleeping and the new one is Normal.
            if(WeatherForecast.Instance && timePassMode == TimePassMode.Normal && TimePassMode == TimePassMode.Sleeping)
            {
                WeatherForecast.Instance.ForceFogGradientUpdate();
            }
            
        }

        TimePassMode = timePassMode;
        // Runs even without a mode change, so calling it again picks up a changed settings
        // multiplier.
        RefreshTimeScale();
    }

    public void RefreshTimeScale()
    {
        switch (TimePassMode)
        {
            case TimePassMode.Normal: 
                // Example: with _normalTimeScale 1, time_mul 2 and a custom multiplier of 1.5, one
                // real second adds 3 game seconds; with the modifier off, only _normalTimeScale
                // counts.
                TimeScale = _normalTimeScale * (ApplyNormalTimeSpeedModifier ? Settings.Instance.Game.time_mul * CustomModeManager.Instance.GetTimeMulti : 1.0f);
                break;
            case TimePassMode.Sleeping: 
                // At 2500, a 0.02 s frame adds 50 game seconds, so UpdateTimePass flushes every
                // frame and eight game hours pass in about 11.5 real seconds.
                TimeScale = 2500.0f; 
                break;
            case TimePassMode.TimeLapse:   
                TimeScale = -1.0f; 
                break; // Not actually anything.
            case TimePassMode.Stop:   
                TimeScale = 0.0f;  
                break;
            case TimePassMode.FastTravel:
                TimeScale = 1000.0f;
                break;
        }
    }

    /// <summary>
    /// Used when time period CHANGES to let controller know.
    /// Or manually changed by hour.
    /// </summary>
    public void SetTimePeriod(int iTimePeriodID, int iHour, int year, int minute = 0)
    {
        // iTimePeriodID has to be between 0 and 11 and inside m_TimePeriods, since it indexes the
        // array and also becomes the month of the new date.
        m_iCurrentTimePeriodID = iTimePeriodID;

        TimePeriodPreset timePeriodPreset = m_TimePeriods[m_iCurrentTimePeriodID];

        Debug.Log("TimeController.SetTimePeriod: " + timePeriodPreset.name + ", " + iHour + ":00");
        // Example: period 5, hour 7 and year 1950 give 1 June 1950 at 07:00; the earlier day and
        // seconds are dropped, and minutes reset to 0 unless passed in.
        DateTime newDateTime = new DateTime(year, iTimePeriodID + 1, 1, iHour, minute, 0);
        CurrentDate = newDateTime;

        // The sky gets the preset's fixed day at the new hour, so the sun arc follows the preset
        // rather than the calendar.
        CurrentAstroDate = new DateTime(timePeriodPreset.AstroYear, timePeriodPreset.AstroMonth, timePeriodPreset.AstroDay, newDateTime.Hour, 0, 0);

        UpdateWMWithTime(CurrentAstroDate);

        EnviroManager.Instance.SetByTimePeriod(timePeriodPreset, iTimePeriodID);
        WeatherForecast.Instance.SetupRandomWeathers(timePeriodPreset);

        // While a save is loading, the random weather pool is still set up but no weather is
        // forced.
        if (!SaveFileManager.IsLoading)
        {
            WeatherForecast.Instance.ForceRandomWeather();
        }
        

        OnNewTimePeriod?.Invoke();
    }

    public void BlockTimePeriods(bool b)
    {
        m_bBlockTimePeriods = b;
    }

    public void SetCurrentDate(DateTime newDateTime)
    {
        // The jump goes through AddTime so listeners fire; a jump back or of over two days skips
        // the period change.
        var timePassed = newDateTime - CurrentDate;
        AddTime(timePassed.TotalSeconds);

        // Fires after AddTime has already raised OnTimeChanged and the listeners.
        OnNewDateSet?.Invoke();
    }
    public void SetStartingDate(DateTime startingDate)
    {
        StartingDate = startingDate;
    }

    /// <summary>
    /// Overrides only the astronomical day; AddTime keeps it and changes only its clock part, until
    /// the next SetTimePeriod replaces it.
    /// </summary>
    public void ForceAstronomicalDate(int year, int month, int day)
    {
        CurrentAstroDate = new DateTime(year, month, day, CurrentDate.Hour, CurrentDate.Minute, CurrentDate.Second);
        UpdateWMWithTime(CurrentAstroDate);
    }

    public void AddCrucialDate(DateTime crucialDateTime)
    {
        _crucialDates.Add(crucialDateTime);

        _crucialDates.OrderBy(x => x);
    }



    /// <summary>
    /// When the tutorial starts, Unity time is unpaused and time flow returns to Normal.
    /// </summary>
    private void OnNewGameStarted()
    {
        Time.timeScale = 1f;
        SetTimePassMode(TimePassMode.Normal);
    }

    private void OnMainMenu()
    {

    }

    /// <summary>
    /// Pausing through Time.timeScale freezes both Time.deltaTime and Time.time, so both update
    /// paths stop.
    /// </summary>
    private void OnGamePaused()
    {
        Time.timeScale = 0.0f;
    }

    private void OnGameUnpaused()
    {
        Time.timeScale = 1.0f;
    }

    private void UpdateTimePass()
    {
        // Example: at scale 1 and 60 frames per second each frame adds about 0.0167, so a standing
        // player flushes about once per second of play and a moving player about every three
        // seconds.
        _deltaTimePassingSeconds += Time.deltaTime * TimeScale;

        float updateInterval = _playersFootStep.IsMoving() ? _updateIntervalMove : _updateIntervalStay;

        if (_deltaTimePassingSeconds >= updateInterval)
        {
            AddTime(_deltaTimePassingSeconds);
            // Reset after the flush; the whole amount, including any overshoot past the interval,
            // went into one AddTime call.
            _deltaTimePassingSeconds = 0.0;
        }
    }

    /// <summary>
    /// After each gap of _timeLapseGapDuration real seconds the clock moves to the next target
    /// hour: from 10:00 it goes to 13:00 the same day, then on the next gap to 13:00 the following
    /// day, so each later jump crosses one midnight.
    /// </summary>
    private void UpdateTimeLapse()
    {
        if (Time.time - _timeLapseGapStart < _timeLapseGapDuration)
        {
            return;
        }

        var timePassed = GetSoonestTimeLapseTargetDate() - CurrentDate;
        AddTime(timePassed.TotalSeconds);
       
        _timeLapseGapStart = Time.time;
    }

    [HeaderAttribute("Time periods. Every day means starting a new one.")]
    [SerializeField]
    private TimePeriodPreset[] m_TimePeriods;

    /// <summary>
    /// Single path that moves CurrentDate during play; a negative value moves it back.
    /// </summary>
    private void AddTime(double increaseBySeconds)
    {
        // The day is read before the move so that a midnight crossing can be detected below.
        int      prevDay     = CurrentDate.Day;
        DateTime newDateTime = CurrentDate.AddSeconds(increaseBySeconds);

        DeltaTimeSpan   = newDateTime - CurrentDate;
        
        CurrentDate     = CurrentDate.AddSeconds(increaseBySeconds);
        // Keeps the astronomical year, month and day, and copies only the clock time.
        CurrentAstroDate = new DateTime(CurrentAstroDate.Year, CurrentAstroDate.Month, CurrentAstroDate.Day, CurrentDate.Hour, CurrentDate.Minute, CurrentDate.Second);

        UpdateWMWithTime(CurrentAstroDate);

        OnTimeChanged?.Invoke(DeltaTimeSpan);

        // Listeners run by index after OnTimeChanged and receive the new CurrentDate.
        for (int i = 0; i < _timeHasChangedListeners.Count; i++)
        {
            _timeHasChangedListeners[i].TimeHasChanged(CurrentDate);
        }

        if(m_bBlockTimePeriods)
        {
            return;
        }

        // Jumps back or over two days, such as setting the date, skip the period change; at most
        // one period is stepped per call, even across two midnights.
        if(DeltaTimeSpan.TotalDays > 2 || DeltaTimeSpan.Ticks < 0)
        {
            Debug.Log("That is a BIG time jump. Probably date setting. Ignoring.");
            return;
        }

        // Any change of the day number counts, so a 24-hour time-lapse jump steps one period just
        // as ticking past midnight does.
        if (prevDay != CurrentDate.Day) // Switching periods at the start of a new day only.
        {
            bool bWrap = false;

            // SetTimePeriod below rewrites CurrentDate to the first day of the next period's month
            // at the same hour with minutes zeroed; for example, 00:00:30 on 2 June becomes 00:00
            // on 1 July.
            m_iCurrentTimePeriodID++;
            SurvivedDays++;

            // Past the last preset, the index wraps to 0 and the year passed below goes up by one.
            if (m_iCurrentTimePeriodID >= m_TimePeriods.Length)
            {
                m_iCurrentTimePeriodID = 0;
                bWrap = true;
            }

            if (bWrap)
            {
                // Reset back to first period, add 1 year
                SetTimePeriod(m_iCurrentTimePeriodID, CurrentDate.Hour, CurrentDate.Year + 1);
                Debug.Log("########## HAPPY NEW YEAR! #########");

                OnNewYear?.Invoke();
            }
            else
            {
                SetTimePeriod(m_iCurrentTimePeriodID, CurrentDate.Hour, CurrentDate.Year);
            }
        }
    }

    /// <summary>
    /// An iDir of +1 or -1 steps one period: going below 0 wraps to the last preset of the previous
    /// year, and going past the end wraps to the first preset of the next year.
    /// </summary>
    public void ForceTimePeriodChange(int iDir)
    {
        int year = CurrentDate.Year;

        m_iCurrentTimePeriodID += iDir;
        if (m_iCurrentTimePeriodID < 0)
        {
            year--;
            m_iCurrentTimePeriodID = m_TimePeriods.Length - 1;
        }
        else if(m_iCurrentTimePeriodID >= m_TimePeriods.Length)
        {
            year++;
            m_iCurrentTimePeriodID = 0;

            OnNewYear?.Invoke();
        }

        // Unlike the midnight step in AddTime, this runs even while periods are blocked and does
        // not count survived days.
        SetTimePeriod(m_iCurrentTimePeriodID, CurrentDate.Hour, year);
    }

    /// <summary>
    /// Squeezes the 24-hour day into 01:00 to 23:00 before handing it to WeatherMaker: 00:00
    /// becomes 01:00, 06:00 becomes 06:30, 12:00 stays 12:00 and 18:00 becomes 17:30.
    /// </summary>
    private void UpdateWMWithTime(DateTime dt)
    {
        if (_skipWM) return;

        int m = dt.Minute;
        int h = dt.Hour;

        float hf = h + m / 60.0f;
        hf = Mathf.Lerp(1.0f, 23.0f, hf / 24.0f);
        h = Mathf.FloorToInt(hf);
        m = Mathf.FloorToInt((hf - h) * 60f);

        // Seconds are kept from the input, while the hour and minute come from the squeezed value.
        dt = new DateTime(dt.Year, dt.Month, dt.Day, h, m, dt.Second);
        DateInWM = dt;
        if (WeatherMakerDayNightCycleManagerScript.Instance)
        {
            WeatherMakerDayNightCycleManagerScript.Instance.DateTime = dt;
        }
    }

    /// <summary>
    /// Returns the target hour today while it is still ahead, otherwise the same hour tomorrow; at
    /// exactly 13:00 it already picks tomorrow.
    /// </summary>
    private DateTime GetSoonestTimeLapseTargetDate()
    {
        DateTime candidate = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, _timeLapseTargetHour, 0, 0, DateTimeKind.Utc);

        if(CurrentDate.Hour >= _timeLapseTargetHour)
        {
            // Tomorrow (otherwise time could rewind)
            return candidate.AddHours(24.0f);
        }
        else
        {
            // Today
            return candidate;
        }
    }


    /// <summary>
    /// Without an earlier SetStartingDate, StartingDate is DateTime.MinValue and the span reaches
    /// back to year 1.
    /// </summary>
    public TimeSpan GetTotalGameTime()
    {
        return CurrentDate - StartingDate;
    }





    /// <summary>
    /// Reads the site location from WeatherMaker, which must exist, and uses the calendar
    /// CurrentDate rather than the astronomical date; it returns today's sunrise while that is
    /// still ahead, otherwise tomorrow's.
    /// </summary>
    public DateTime GetDateOfNextSunrise()
    {
        var latitude = WeatherMakerDayNightCycleManagerScript.Instance.Latitude;
        var longitude = WeatherMakerDayNightCycleManagerScript.Instance.Longitude;

        var date = CurrentDate;
        var dateNext = date.AddDays(1);

        var solarTimes = new SolarTimes(date, latitude, longitude);
        var solarTimesNextDay = new SolarTimes(dateNext, latitude, longitude);

        DateTime next;

        if (CurrentDate < solarTimes.Sunrise)
        {
            next = solarTimes.Sunrise;
        }
        else
        {
            next = solarTimesNextDay.Sunrise;
        }

        return next;
    }

    /// <summary>
    /// Makes the same choice as GetDateOfNextSunrise, applied to sunset.
    /// </summary>
    public DateTime GetDateOfNextSunset()
    {
        var latitude = WeatherMakerDayNightCycleManagerScript.Instance.Latitude;
        var longitude = WeatherMakerDayNightCycleManagerScript.Instance.Longitude;

        var date = CurrentDate;
        var dateNext = date.AddDays(1);

        var solarTimes = new SolarTimes(date, latitude, longitude);
        var solarTimesNextDay = new SolarTimes(dateNext, latitude, longitude);

        DateTime next;

        if (CurrentDate < solarTimes.Sunset)
        {
            next = solarTimes.Sunset;
        }
        else
        {
            next = solarTimesNextDay.Sunset;
        }

        return next;
    }

}
