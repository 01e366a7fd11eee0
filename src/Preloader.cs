/*
 * Drives the title screen and the hand-off into the game scene through a phase machine: a fade
 * from black, the main menu, a fade-in of the loading overlay, the asynchronous scene load and a
 * final idle state. A menu event picks a game mode, unsubscribes all menu handlers and moves to
 * preloading, which starts the load after about a second. During menu, preloading and loading, two
 * background images cross-fade, each new texture drawn from a shuffled pool into the hidden one.
 * The object survives the scene change and exposes itself through a static instance.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class Preloader : MonoBehaviour
{
	/// <summary>
	/// Seconds a background stays fully shown before the next one is picked; it is also the
	/// starting value of the per-instance timer.
	/// </summary>
	static float m_fLoadingScreenInterval = 5;

	public enum Phase
	{
		FadeIn = 0,
		MainMenu,
		Preloading,
		Loading,
		Done,
	}

	/// <summary>
	/// Starts at FadeIn; SetPhase changes it and runs each phase's entry actions.
	/// </summary>
	[SerializeField] private Phase m_iPhase = Phase.FadeIn;

	[SerializeField] private string   m_sSceneName = "";
	[SerializeField] private float    m_fFadeSpeed = 1;
	[SerializeField] private AudioSource m_asMusic = null;
	[SerializeField] private float    m_fSpinnerSpeedMul = 1;

	[SerializeField] private RawImage        m_Background1 = null;
	[SerializeField] private RawImage        m_Background2 = null;

	[Header("Suffix")]
	[SerializeField] private GameObject       m_DemoSuffix = null;
	[SerializeField] private GameObject  m_PrologueSuffix = null;
	[SerializeField] private GameObject  m_EarlyAccessSuffix = null;
	[SerializeField] private GameObject       _betaSuffix = null;

	[Header("")]
	[SerializeField] private GameObject       m_PrologueButton = null;
    [SerializeField] private Text m_PrologueInfoText = null;
	[SerializeField] private GameObject       m_WishlistButton = null;
    [SerializeField] private Text m_WishlistInfoText = null;
	[SerializeField] private GameObject       m_SocialButtonsParent = null;

    [SerializeField] private Texture[]      m_LoadingScreens = null;
	/// <summary>
	/// Read when the menu phase begins and cleared there, so it continues the last savegame once
	/// instead of opening the menu.
	/// </summary>
	public static bool ms_bAutoLoadFromLastSavegame = false;

    [SerializeField] private SurveyManager    m_Survey = null;
	[SerializeField] private NewsBar          m_NewsBar = null;


	

    /// <summary>
    /// Indices into m_LoadingScreens not yet drawn in the current round.
    /// </summary>
    List<int>	m_iLoadingScreenIDs = new List<int>();
    float		m_fNextScreenTimer = m_fLoadingScreenInterval;
    /// <summary>
    /// Cross-fade target: 2 moves m_fBackgroundFade toward 1 to show the second image, 1 moves it
    /// back toward 0 to show the first.
    /// </summary>
    int			m_iBackgroundID = 1;

    RectTransform       m_rtLoading = null;
    CanvasGroup         m_cgLoading = null;
    RectTransform       m_rtSpinner = null;
    Image m_uiFadeScreen = null;
    TextMeshProUGUI	    m_tmpLoadingText = null;
    GameObject          m_SplashScreen = null;
	/// <summary>
	/// Static, so the splash is shown only the first time this component wakes in a session.
	/// </summary>
	static bool ms_bSplashScreenShown = false;

	float		        m_fSinValue = 0;
    float               m_fSinTimer = 0;
    /// <summary>
    /// Shared by FadeIn, which raises it from 0 to 1, and Preloading, which lowers it from 1 back
    /// to 0.
    /// </summary>
    float		        m_fFade = 0;
    float		        m_fBackgroundFade = 0;
    GUIMainMenu m_MainMenu = null;


    public static Preloader Instance = null;


    AsyncOperation      m_AsyncOP;

    void Awake()
    {
        Instance = this;


        var tCanvas = transform.Find("Canvas");
		

		// The hierarchy must contain these exact child names under Canvas, since Find returns null
		// when a name is absent.
		m_rtLoading = tCanvas.Find("Loading").GetComponent<RectTransform>(); 
		m_cgLoading = m_rtLoading.GetComponent<CanvasGroup>();
		m_rtSpinner = m_rtLoading.Find("Spinner").GetComponent<RectTransform>();
        m_tmpLoadingText = m_rtLoading.Find("LoadingText").GetComponent<TextMeshProUGUI>();

		m_SplashScreen = tCanvas.Find("SplashScreen").gameObject;
		m_uiFadeScreen = tCanvas.Find("FadeScreen").GetComponent<Image>();

		m_MainMenu = GetComponentInChildren<GUIMainMenu>();
		// These subscriptions are how the menu starts a load; Clear removes all four before
		// loading begins.
		m_MainMenu.OnStartNewGame += OnStartNewGame;
		m_MainMenu.OnStartTutorial += OnStartTutorial;
		m_MainMenu.OnContinueGame += OnContinueGame;
        m_MainMenu.OnLoadGame += OnLoadGame;

        m_rtLoading.gameObject.SetActive(false); //Hide overlay
		// The splash appears only in a build run outside the editor, and only once per session
		// because of the flag set right after.
		m_SplashScreen.SetActive(Version.Instance.GetVersionData.isBuild && !ms_bSplashScreenShown && !Application.isEditor);
        ms_bSplashScreenShown = true;

        SetupLoadingScreenPool();
        // The first call fills the second image and sets the target to 2, so the first fade during
        // preloading reveals it.
        ShowRandomLoadingScreen();

        if (Version.Instance.IsDemo())
			m_NewsBar.gameObject.SetActive(false);
		else
			m_NewsBar.SetDelay(m_SplashScreen.activeSelf?8:2);

		// Keeps the preloader alive through the single-mode scene load it starts, so Update keeps
		// animating the overlay.
		DontDestroyOnLoad(gameObject);
    }

	void Start()
	{
		if(Settings.Instance == null)
			new Settings();

		// The stored value indexes the name table for the log and sets the quality level, so it
		// must be in range for both.
		if(PlayerPrefs.HasKey("SettingsVisual_QualityLevel"))
		{
			int iLevel = PlayerPrefs.GetInt("SettingsVisual_QualityLevel");
			Debug.Log("Preloader.SetQualityLevel(" + SettingsVisuals.ms_sQualityLevelNames[iLevel] + ")");
			QualitySettings.SetQualityLevel(iLevel);
		}

        Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;

        Version appVer         = Version.Instance;

        m_DemoSuffix.SetActive(appVer.IsDemo());
        m_PrologueSuffix.SetActive(false);
        m_EarlyAccessSuffix.SetActive(appVer.IsEarlyAccess());
        _betaSuffix.SetActive(appVer.GetVersionData.IsBetaVerion);

        m_PrologueInfoText.text     = LocalizedTexts.Get("PrologueButton_Info");

        Time.timeScale = 1.0f;
        Application.targetFrameRate = 144;
        Debug.Log("Current game version: " + Version.Instance.CurrentAsString);

        StartCoroutine(DelayedStart());

    }

    IEnumerator DelayedStart()
    {
	    // Each yield of 0 waits one frame, so the wishlist button and its text are set about 60
	    // frames after Start.
	    for(int i = 0; i < 60; i++)
		    yield return 0;

		Version appVer = Version.Instance;

		m_WishlistButton.SetActive(appVer.IsDemo());
        m_WishlistInfoText.text   = LocalizedTexts.Get("WishlistButton_Info");
	}

    void Update()
    {
        m_fSinTimer += Time.smoothDeltaTime; 

        // The absolute sine of twice the time pulses with a period of about 1.57 seconds; clamped
        // to 0.2..1 it drives the loading text alpha, so the text never fully disappears.
        m_fSinValue = Mathf.Abs(Mathf.Sin(m_fSinTimer * 2));




        switch(m_iPhase)
        {
            case Phase.FadeIn:

                m_fFade += Time.smoothDeltaTime * m_fFadeSpeed;

                // The clamp to 1 matters because Preloading counts down from this value.
                if(m_fFade >= 1)
                {
                    m_fFade = 1;
                    SetPhase(Phase.MainMenu);
                }

                // Music stays silent for the first half of the fade and then rises linearly: at
                // fade 0.75 the volume is 0.5, at 1 it is 1.
                if(m_fFade > 0.5f)
                {
					m_asMusic.volume = (m_fFade - 0.5f) * 2;
                }

				m_uiFadeScreen.color = new Color(0, 0, 0, 1-m_fFade);

                break;

            case Phase.Preloading:

                // Not scaled by m_fFadeSpeed, so going from 1 to 0 takes about one second while
                // the overlay alpha rises from 0 to 1.
                m_fFade -= Time.smoothDeltaTime;

                m_tmpLoadingText.color = new Color(1, 1, 1, Mathf.Clamp(m_fSinValue, 0.2f, 1.0f));

                // Turns 15 degrees per second times the multiplier.
                m_rtSpinner.Rotate(Vector3.forward * ( Time.smoothDeltaTime * 15 * m_fSpinnerSpeedMul), Space.Self);

                if(m_fFade <= 0)
                {
                    m_fFade = 0;
                    SetPhase(Phase.Loading);
                }

                m_cgLoading.alpha = 1 - m_fFade;

                break;

            case Phase.Loading:

                m_tmpLoadingText.color = new Color(1, 1, 1, Mathf.Clamp(m_fSinValue, 0.2f, 1.0f));

                m_rtSpinner.Rotate(Vector3.forward * ( Time.smoothDeltaTime * 15 * m_fSpinnerSpeedMul), Space.Self);

                // Once the load reports at least 0.8 progress, the music drops by one unit of
                // volume per second, so full volume is silent after about a second.
                if(m_AsyncOP.progress >= 0.8f && m_asMusic.volume > 0)
                {
                    m_asMusic.volume -= Time.deltaTime;
                    if(m_asMusic.volume < 0)
                        m_asMusic.volume = 0;
                }

                // Reaching Done stops the background cross-fade below; the text and spinner keep
                // animating.
                if(m_AsyncOP.isDone)
                {
                    SetPhase(Phase.Done);
                }


                break;

            case Phase.Done:
                
                m_tmpLoadingText.color = new Color(1, 1, 1, Mathf.Clamp(m_fSinValue, 0.2f, 1.0f));

                m_rtSpinner.Rotate(Vector3.forward * ( Time.smoothDeltaTime * 15 * m_fSpinnerSpeedMul), Space.Self);

                break;
        }


        if(m_iPhase != Phase.Done &&
           m_iPhase != Phase.FadeIn)
        {
            if(m_iBackgroundID == 2)
            {
                // At 0.3 per second a full cross-fade takes about 3.3 seconds, and only then does
                // the 5-second timer count down, so a new screen comes roughly every 8.3 seconds.
                m_fBackgroundFade += Time.smoothDeltaTime * 0.3f;

                if(m_fBackgroundFade >= 1.0f)
                {
                    m_fBackgroundFade = 1.0f;

                    m_fNextScreenTimer -= Time.deltaTime;
                    if(m_fNextScreenTimer <= 0)
                        ShowRandomLoadingScreen();
                }
            }
            else
            {
                m_fBackgroundFade -= Time.smoothDeltaTime * 0.3f;

                if(m_fBackgroundFade <= 0.0f)
                {
                    m_fBackgroundFade = 0.0f;

                    m_fNextScreenTimer -= Time.deltaTime;
                    if(m_fNextScreenTimer <= 0)
                        ShowRandomLoadingScreen();
                }
            }
            // The two alphas sum to 1, so at either end of the fade exactly one image is fully
            // visible.
            m_Background1.color = new Color(1, 1, 1, 1 - m_fBackgroundFade);
            m_Background2.color = new Color(1, 1, 1, m_fBackgroundFade);
        }
    }

    void SetPhase(Phase p)
    {
		m_iPhase = p;

		if(m_iPhase == Phase.MainMenu)
        {
			if(ms_bAutoLoadFromLastSavegame)
			{
				ms_bAutoLoadFromLastSavegame = false;
				OnContinueGame();
			}
			else
			{
				m_MainMenu.Open();
				// The survey waits 8 seconds when the splash is showing and starts at once
				// otherwise.
				m_Survey.DelayedInit(m_SplashScreen.activeSelf?8:0);
			}
        }
		else if(m_iPhase == Phase.Preloading)
        {
                m_rtLoading.gameObject.SetActive(true);

                // Hides the wishlist, prologue and social buttons and the survey, so only the
                // loading overlay remains.
                m_WishlistButton.SetActive(false);
                m_PrologueButton.SetActive(false);
                m_SocialButtonsParent.SetActive(false);

				m_Survey.gameObject.SetActive(false);

            }
		else if(m_iPhase == Phase.Loading)
        {
			// The load starts only once the overlay has fully faded in; Update polls this
			// operation from the Loading phase on.
			m_AsyncOP = SceneManager.LoadSceneAsync(m_sSceneName, LoadSceneMode.Single);
		}
		else if(m_iPhase == Phase.Done)
		{
		}

	}


    /// <summary>
    /// New game and tutorial both reset the stored checkpoint and differ only in the mode passed to
    /// the game manager through a static field.
    /// </summary>
    void OnStartNewGame()
    {
        // Unsubscribing first keeps a second menu event from restarting the phase sequence during
        // loading.
        Clear();
        PlayerPrefs.SetInt("Checkpoint", 0);
        GameManager.ms_iMode = GameManager.Mode.AutostartNewGame;
        SetPhase(Phase.Preloading);
    }

    void OnStartTutorial()
    {
        Clear();
        PlayerPrefs.SetInt("Checkpoint", 0);
        GameManager.ms_iMode = GameManager.Mode.AutostartTutorial;
        SetPhase(Phase.Preloading);
    }

    void OnContinueGame()
    {
        Clear();
		
		Checkpoint cp = Checkpoint.None;
        
        // A missing key counts as no checkpoint. No checkpoint continues the savegame, a tutorial
        // checkpoint restarts the tutorial, and any other checkpoint starts a new game.
        if(PlayerPrefs.HasKey("Checkpoint"))
            cp = (Checkpoint)PlayerPrefs.GetInt("Checkpoint");

        if(cp == Checkpoint.None)
			GameManager.ms_iMode = GameManager.Mode.AutostartContinueFromSavegame;
		else if(cp == Checkpoint.Tutorial)
			GameManager.ms_iMode = GameManager.Mode.AutostartTutorial;
		else
			GameManager.ms_iMode = GameManager.Mode.AutostartNewGame;

        SetPhase(Phase.Preloading);

    }

    void OnLoadGame()
    {
		Clear();

		GameManager.ms_iMode = GameManager.Mode.AutostartFromSelectedSavegame;

		SetPhase(Preloader.Phase.Preloading);
	}

	/// <summary>
	/// Each of these handlers opens a fixed web page and leaves the phase unchanged.
	/// </summary>
	public void OnWishlist()
	{
		Application.OpenURL("https://store.steampowered.com/app/1137750/Farmers_Life/");
	}

	public void OnPrologue()
	{
		Application.OpenURL("https://store.steampowered.com/app/1457730/Farmers_Life_Prologue/");
	}

	public void OnFarmersFather()
	{
		Application.OpenURL("https://store.steampowered.com/app/1905980/Farmers_Father__farm_poluj_i_przetrwaj_365_dni/");
	}

	public void OnCyberFarmer()
	{
		Application.OpenURL("https://store.steampowered.com/app/3461890/Cyber_Farmer/");
	}

	public void OnNewDLC()
	{
		Application.OpenURL("https://store.steampowered.com/app/2926840/Farmers_Life__Pimp_my_Cottage_DLC/");
	}

	public void OnNewDLC2()
	{
		Application.OpenURL("https://store.steampowered.com/app/3468940/Farmers_Life_Spread_the_Bread_DLC/");
	}

	

	public void OnFacebook()
	{
		Application.OpenURL("https://www.facebook.com/examplestudio");
	}

	public void OnDiscord()
	{
		Application.OpenURL("https://discord.gg/EXAMPLEINVITE");
	}

	public void OnTwitter()
	{
		Application.OpenURL("https://x.com/ExampleStudio");
	}

	public void OnSteamBelroRa()
	{
		Application.OpenURL("https://store.steampowered.com/publisher/examplepublisher");
	}

	public void OnSteamZalleRo()
	{
		Application.OpenURL("https://store.steampowered.com/developer/examplestudio");
	}

	public void RemoveYourself()
    {
        Destroy(gameObject);
    }

	/// <summary>
	/// Removes the four handlers added in Awake; removing a handler that is not subscribed has no
	/// effect, so repeated calls change nothing.
	/// </summary>
	void Clear()
	{
        m_MainMenu.OnStartNewGame -= OnStartNewGame;
        m_MainMenu.OnStartTutorial -= OnStartTutorial;
        m_MainMenu.OnContinueGame -= OnContinueGame;
        m_MainMenu.OnLoadGame -= OnLoadGame;
	}

    void SetupLoadingScreenPool()
    {
        // Refills the pool with every index from 0 to n-1; for example, three textures give 0, 1,
        // 2.
        m_iLoadingScreenIDs.Clear();

        for(int i = 0; i < m_LoadingScreens.Length; i++)
       	{
            m_iLoadingScreenIDs.Add(i);
        }
    }

    void ShowRandomLoadingScreen()
    {
        int iScreenID = 0;
        if(m_iLoadingScreenIDs.Count > 0)
        {
            // Draws without replacement: from pool 0, 1, 2, picking position 1 shows texture 1 and
            // leaves 0, 2. Emptying the pool refills it for the next round.
            int iID = Random.Range(0, m_iLoadingScreenIDs.Count);
            iScreenID = m_iLoadingScreenIDs[iID];
            m_iLoadingScreenIDs.RemoveAt(iID);

            if(m_iLoadingScreenIDs.Count == 0)
                SetupLoadingScreenPool();
        }

        // The new texture goes into whichever image is hidden and the target flips, so Update
        // fades it in. With target 2 the first image is invisible at fade 1, so it gets the
        // texture and the target becomes 1.
        if(m_iBackgroundID == 2)
        {
            m_Background1.texture = m_LoadingScreens[iScreenID];
            m_iBackgroundID = 1;
        }
        else
        {
            m_Background2.texture = m_LoadingScreens[iScreenID];
            m_iBackgroundID = 2;
        }

        // Restarts the hold time, which only counts down again once the new fade completes.
        m_fNextScreenTimer = m_fLoadingScreenInterval;
    }
}
