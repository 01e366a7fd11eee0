/*
 * Runs the game's top-level flow as a scene singleton: it holds eight day director objects,
 * activates one of them at a time, and tracks whether play is in the main menu, gameplay or
 * paused. On Start it wires itself to the main, pause and thank-you menus. It then reads the
 * static ms_iMode to choose between showing index 0, starting a new game or a stored checkpoint,
 * or starting index 6 and loading a save shortly after. Escape from the keyboard or a controller
 * toggles pause through PauseGame, which only changes CurrentGameState and fires events for other
 * systems. A checkpoint number is kept in PlayerPrefs, and a beta flag travels through the
 * ISaveManager string methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour, ISaveManager
{
    [Header("Days")]
    [SerializeField] private ZeroDayDirector _day00;
    [SerializeField] private TutorialDayDirector _dayTutorial;
    [SerializeField] private FirstDayDirector _day01;
    [SerializeField] private SecondDayDirector _day02;
    [SerializeField] private ThirdDayDirector _day03;
    [SerializeField] private FourthDayDirector _day04;
    [SerializeField] private FifthDayDirector _day05;
    [SerializeField] private SixthDayDirector _day06;

    private GUIMainMenu _gUIMainMenu;
    private GUIPauseMenu _gUIPauseMenu;
    private GUIThankYou _gUIThankYou;
    private DatePrinter _gUIDatePrinter;
    /// <summary>
    /// Built in Awake in a fixed order, so a SetDay index maps to a director: 0 is _day00, 1 is
    /// _dayTutorial, 2 is _day01, and so on up to 7 for _day06.
    /// </summary>
    private List<GameObject> _days;
    /// <summary>
    /// Written by SetBetaInfo and saved by SaveInformation; loading fills _beta instead, which is
    /// what GetBeta returns.
    /// </summary>
    private bool _betaInfo;

    /// <summary>
    /// Seconds left before Escape can toggle pause again; counted down in unscaled time by Update
    /// and set to 0.5 after each accepted press.
    /// </summary>
    public float EscapeCooldown { get; set; } = 0f;
    public static GameManager Instance { get; private set; }
    public GameState CurrentGameState { get; private set; }
    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    public Action OnGamePaused { get; set; }
    public Action OnMainMenu { get; set; }
    public Action OnGameUnpaused { get; set; }
    public Action OnTutorialStarted { get; set; }
    public Action OnNewGameStarted { get; set; }

    public ZeroDayDirector Day00 { get { return _day00; } }
    public TutorialDayDirector DayTutorial { get { return _dayTutorial; } }
    public FirstDayDirector Day01 { get { return _day01; } }
    public SecondDayDirector Day02 { get { return _day02; } }
    public ThirdDayDirector Day03 { get { return _day03; } }
    public FourthDayDirector Day04 { get { return _day04; } }
    public FifthDayDirector Day05 { get { return _day05; } }
    public SixthDayDirector Day06 { get { return _day06; } }

    public CultureInfo CurrentDateStringCulture { get; set; }

    public bool SetBetaInfo { set { _betaInfo = value; } }
    public bool GetBeta { get { return _beta; } }

    public Checkpoint CurrentCheckpoint { get; set; }

    // ---------------------------------------------------- START MENU STUFF

    public enum Mode
    {
        Default = 0,
        AutostartNewGame,
        AutostartTutorial,
        AutostartContinueFromSavegame,
        AutostartFromSelectedSavegame,
        _MAX
    }

    /// <summary>
    /// Static, so the value outlives scene loads and is read again by Start and StartDay of
    /// whichever GameManager runs next.
    /// </summary>
    public static Mode ms_iMode = Mode.Default;
    private bool _beta = false;

    /// <summary>
    /// Read only by LoadSelectedGame, which runs when Start is in AutostartFromSelectedSavegame
    /// mode.
    /// </summary>
    public static string ms_sSelectedSavefileName = "";
    // ---------------------------------------------------- END MENU STUFF

    [Header("Setup for Version data")]
    [SerializeField] private TextAsset _dataFile;

    void Awake()
    {
        // The first instance wins; a later duplicate destroys its whole GameObject and returns
        // before building the day list.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _days = new List<GameObject>()
        {
            _day00.gameObject,
            _dayTutorial.gameObject,
            _day01.gameObject,
            _day02.gameObject,
            _day03.gameObject,
            _day04.gameObject,
            _day05.gameObject,
            _day06.gameObject
        };

        // Every day starts inactive; nothing runs until SetDay activates one.
        foreach (GameObject g in _days)
        {
            g.SetActive(false);
        }

        CurrentDateStringCulture = CultureInfo.InvariantCulture;
    }

    void Start()
    {
        // GUIManager.Instance must already be set when this Start runs, because the menu
        // references are taken here.
        _gUIMainMenu = GUIManager.Instance.MainMenu;
        _gUIPauseMenu = GUIManager.Instance.PauseMenu;
        _gUIThankYou = GUIManager.Instance.ThankYou;
        _gUIDatePrinter = GUIManager.Instance.DatePrinter;

        _gUIMainMenu.OnStartTutorial += StartTutorialPressed;
        _gUIMainMenu.OnStartNewGame += StartNewGamePressed;

        _gUIPauseMenu.OnReturnToMainMenu += ReturnToMainMenuPressed;
        _gUIPauseMenu.OnResume += ResumePressed;
        _gUIPauseMenu.OnOpenSettings += OpenSettingsPressed;

        _gUIThankYou.OnReturnToMainMenu += ReturnToMainMenuPressed;
        _gUIThankYou.OnFreeRoamEvent += OnFreeRoam;

        // Each branch also sets SaveFileManager.StartGameFromLoad, which is true only for the two
        // save-loading modes.
        if (ms_iMode == Mode.Default)
        {
            SaveFileManager.StartGameFromLoad = false;
            SetDay(0);
        }
        else if (ms_iMode == Mode.AutostartNewGame)
        {
            SaveFileManager.StartGameFromLoad = false;
            // Reads the stored checkpoint; with any checkpoint other than Nothing, the run resumes
            // from it instead of starting index 6.
            RefreshCurrentContinueMode();

            if (CurrentCheckpoint == Checkpoint.Nothing)
            {
                StartNewGamePressed();
            }
            else
            {
                StartCheckpoint();
            }

            Preloader.Instance.RemoveYourself();
        }
        else if (ms_iMode == Mode.AutostartContinueFromSavegame)
        {
            SaveFileManager.StartGameFromLoad = true;
            // The streaming manager is put on hold, the day at index 6 is started, and the save
            // load follows 0.3 s later.
            MultiSceneManager.Instance.SetHoldForLoading(true);
            StartNewGamePressed();

            // Invoke looks the method up by its string name and waits in scaled time, so renaming
            // LoadContinuedGame breaks this call without a compile error.
            Invoke("LoadContinuedGame", 0.3f);
        }
        else if (ms_iMode == Mode.AutostartFromSelectedSavegame)
        {
            SaveFileManager.StartGameFromLoad = true;
            MultiSceneManager.Instance.SetHoldForLoading(true);
            StartNewGamePressed();

            Invoke("LoadSelectedGame", 0.3f);
        }
        else if (ms_iMode == Mode.AutostartTutorial)
        {
            SaveFileManager.StartGameFromLoad = false;
            Preloader.Instance.RemoveYourself();
            SetDay(0);
        }

        // The controller options button goes through the same handler as the Escape key checked in
        // Update.
        ControllerSupport.Instance.OnOptionsActionEvent += OnEscapePressed;
    }

    void OnDestroy()
    {
        ControllerSupport.Instance.OnOptionsActionEvent -= OnEscapePressed;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnEscapePressed();
        }

        if (EscapeCooldown > 0.0f)
        {
            // Unscaled time keeps the cooldown running whatever Time.timeScale is; the value may
            // end slightly below zero, which the <= 0 checks accept.
            EscapeCooldown -= Time.unscaledDeltaTime;
        }
    }

    public void StartTutorialPressed()
    {
        // SetDay runs StartDay at once up to its 0.2 s wait, so InitStory is called while the
        // _day00 object is still inactive.
        SetDay(0);
        _day00.InitStory(false);

        OnTutorialStarted?.Invoke();
    }

    private void StartNewGamePressed()
    {
        // Index 6 is the _day05 object in the _days order.
        SetDay(6);
        
        OnNewGameStarted?.Invoke();
    }

    private void StartCheckpoint()
    {
        Debug.Log("Starting from checkpoint: " + CurrentCheckpoint);
        if (CurrentCheckpoint == Checkpoint.Tutorial)
        {
            // Switching the mode makes StartDay print the date even for index 0, which Default
            // mode would skip.
            ms_iMode = Mode.AutostartTutorial;
            StartTutorialPressed();
        }
        else if (CurrentCheckpoint == Checkpoint.BikeReturn)
        {
            // Checkpoints map to _days indices as follows: BikeReturn 4 (_day03), Fire 2 (_day01),
            // Rebuilding 3 (_day02) and CrowShooting 7 (_day06). Any other value starts no day.
            SetDay(4);
            OnNewGameStarted?.Invoke();
        }
        else if (CurrentCheckpoint == Checkpoint.Fire)
        {
            SetDay(2);
            OnNewGameStarted?.Invoke();
        }
        else if (CurrentCheckpoint == Checkpoint.Rebuilding)
        {
            SetDay(3);
            OnNewGameStarted?.Invoke();
        }
        else if (CurrentCheckpoint == Checkpoint.CrowShooting)
        {
            SetDay(7);
            OnNewGameStarted?.Invoke();
        }
    }

    private void ResumePressed()
    {
        PauseGame(false);
    }

    public void ReturnToMainMenuPressed()
    {
        // The quitting flag and OnMainMenu run before scene 0 replaces the current scene, so
        // listeners still find their objects.
        QuitManager.SetIsApplicationQuitting = true;
        OnMainMenu.Invoke();
        SceneManager.LoadScene(0);
        Debug.Log("Unloading stuff");
        Resources.UnloadUnusedAssets();
    }

    private void OpenSettingsPressed()
    {
        GUIManager.Instance.OpenPauseSettings();
    }

    /// <summary>
    /// Raised by the thank-you screen; it restarts at index 6, the same day a new game uses.
    /// </summary>
    public void OnFreeRoam()
    {
        SetDay(6);
    }

    private void LoadContinuedGame()
    {
        SaveFileManager.Instance.LoadContinue();
    }

    private void LoadSelectedGame()
    {
        SaveFileManager.Instance.LoadSaveFile(ms_sSelectedSavefileName);
    }

    public void PauseGame(bool v)
    {
        Debug.Log("Pause? "+v.ToString());
        // Nothing here touches Time.timeScale or menus; any reaction to pausing is left to the
        // event subscribers.
        if (v)
        {
            CurrentGameState = GameState.Paused;
            OnGamePaused?.Invoke();
        }
        else
        {
            CurrentGameState = GameState.Gameplay;
            OnGameUnpaused?.Invoke();
        }
    }

    private void OnEscapePressed()
    {
        // Presses are ignored while a save is loading or the date printer is fading.
        if (SaveFileManager.IsLoading) { return; }
        if (DatePrinter.Instance && DatePrinter.Instance.IsFading()) { return; }

        // Both this cooldown and GUIManager's must have run out, the player must be alive, and no
        // closable window may be open.
        if (EscapeCooldown <= 0.0f && GUIManager.Instance.EscapeCooldown <= 0.0f && !Player.Instance.IsDead() && !GUIManager.Instance.IsAnyClosableWindowOpened)
        {
            Debug.Log(CurrentGameState + ", " + GUIManager.Instance.IsAnyWindowButPauseOpened);
            if (CurrentGameState == GameState.Gameplay)
            {
                PauseGame(true);
            }
            else if (CurrentGameState == GameState.Paused)
            {
                PauseGame(false);
            }

            // The cooldown is set even in MainMenu state, where nothing toggles, so a press there
            // still blocks the next 0.5 s.
            EscapeCooldown = 0.5f;
        }
    }

    /// <summary>
    /// Valid indices are 0 to 7; an index outside that range fails only when StartDay reaches the
    /// activation after its delay, by which time every day is already off.
    /// </summary>
    public void SetDay(int dayIndex)
    {
        foreach (GameObject g in _days)
        {
            g.SetActive(false);
        }

        StartCoroutine(StartDay(dayIndex));
    }

    private IEnumerator StartDay(int index)
    {
        // Index 0 counts as the main menu, and every other index as gameplay.
        if (index == 0)
        {
            CurrentGameState = GameState.MainMenu;
        }
        else
        {
            CurrentGameState = GameState.Gameplay;
        }

        // Date text works as follows. Default prints every index except 0, the new-game and
        // tutorial autostart modes print every index, and the save-loading modes always pass 8.
        // Example: index 6 prints 6 in Default but 8 in AutostartContinueFromSavegame.
        if (ms_iMode == Mode.Default)
        {
            if (index != 0)
            {
                _gUIDatePrinter.PrintDay(index);
            }
        }
        else if (ms_iMode == Mode.AutostartNewGame || ms_iMode == Mode.AutostartTutorial)
        {
            _gUIDatePrinter.PrintDay(index);
        }
        else
        {
            _gUIDatePrinter.PrintDay(8);
        }

        Player.Instance.ResetPlayer();

        // A realtime wait, so the day activates after 0.2 s even when the time scale is zero.
        yield return new WaitForSecondsRealtime(0.2f);

        _days[index].SetActive(true);
    }

    public void EndDemo()
    {
        ReturnToMainMenuPressed();
    }

    public void SetCheckpoint(Checkpoint cp)
    {
        // Stored as its int value under the key Checkpoint, so RefreshCurrentContinueMode can read
        // it back on a later AutostartNewGame start.
        CurrentCheckpoint = cp;

        PlayerPrefs.SetInt("Checkpoint", (int)CurrentCheckpoint);

        Debug.Log("Checkpoint: " + cp);
    }

    private void RefreshCurrentContinueMode()
    {
        // start from checkpoint?
        if (PlayerPrefs.HasKey("Checkpoint"))
        {
            // Without the key, CurrentCheckpoint keeps whatever value it already holds.
            CurrentCheckpoint = (Checkpoint)PlayerPrefs.GetInt("Checkpoint");
        }
    }

    public string SaveInformation()
    {
        // bool.ToString gives True or False, and bool.TryParse in LoadInformation accepts both.
        return _betaInfo.ToString();
    }

    public void LoadInformation(string info)
    {
        // Text that does not parse leaves _beta unchanged.
        if (bool.TryParse(info, out bool b))
        {
            _beta = b;
        }
    }

    public void PostLoad()
    {

    }
}
