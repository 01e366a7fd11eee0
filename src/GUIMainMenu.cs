/*
 * Runs the pre-game menu window, keeping one panel from a list visible by index and cross-fading
 * panels with animator states, optional brush splashes and a home blur. Open, OpenSettingsExternal
 * and OpenFirstTab fade in the panel at currentPanelIndex. PanelAnim, NextPage, PrevPage and
 * MainPage read the old panel from that index, move it, then fade the old panel out and the new
 * one in. Toggle buttons set flags by their object name, and StartNewGame reads those flags when a
 * game is launched. Button handlers raise the public callbacks, and Close saves the settings
 * singletons before the base window closes.
 */
using Michsky.UI.Dark;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Version of the GUIMainWindow for the menu scene (Preloader) before a game has started.
/// Shows the New game/Continue/Load etc option menus.
/// </summary>
public class GUIMainMenu : GUIWindow, IControllerNavigationWindow
{
    [SerializeField] private GUITipsAndTricks _gUITipsAndTricks;

    [SerializeField] private Button _gUISettingsButton;
    [SerializeField] private PanelTabManager _gUISettings;
    /// <summary>
    /// Its active state is set by RefreshContinueButton and also decides whether m_uiLoad may show.
    /// </summary>
    [SerializeField] private GameObject m_uiContinue = null;
    [SerializeField] private GameObject m_uiLoad = null;
    [SerializeField] private GameObject m_uiWishlist = null;
    [SerializeField] private GameObject m_uiPrologue = null;
    [SerializeField] private Text m_uiVersion = null;


    [Header("PANEL LIST")]
    public List<GameObject> panels = new List<GameObject>();

    [Header("RESOURCES")]
    public BlurManager homeBlurManager;
	public bool enableBrushAnimation = true;
	public bool enableHomeBlur = true;

    [Header("SETTINGS")]
    public int currentPanelIndex;
	/// <summary>
	/// Animator state names played on each panel, so every panel's Animator needs states with
	/// exactly these names.
	/// </summary>
	string _panelFadeIn = "Panel In";
	string _panelFadeOut = "Panel Out";

	GameObject _currentPanel;
	GameObject _nextPanel;

	Animator _currentPanelAnimator;
	Animator _nextPanelAnimator;

    [SerializeField] private GameObject _olgAge = null;
    [SerializeField] private GameObject _ownRules = null;
    /// <summary>
    /// The next three flags are set by toggle buttons through OnSwitchOn and OnSwitchOff and read
    /// by StartNewGame; introduction defaults to on, so a new game takes the tutorial path unless
    /// it is switched off.
    /// </summary>
    private bool m_bOldAge = false;
    private bool _customMode;
    private bool m_bIntroduction = true;

	PanelBrushManager _currentBrush;
	PanelBrushManager _nextBrush;

    /// <summary>
    /// Callbacks raised by the menu buttons; each is invoked with ?. so an unset one does nothing.
    /// </summary>
    public System.Action OnStartTutorial { get; set; } = null;
    public System.Action OnStartNewGame { get; set; } = null;
    public System.Action OnContinueGame { get; set; } = null;
    public System.Action OnLoadGame { get; set; } = null;
    public System.Action OnOpenSettings { get; set; } = null;
    public System.Action OnQuit { get; set; } = null;

    /// <summary>
    /// currentPanelIndex is not reset here, so reopening fades in whichever panel was last shown.
    /// </summary>
    public override void Open()
    {
        base.Open();
        
        _currentPanel = panels[currentPanelIndex];
        _currentPanelAnimator = _currentPanel.GetComponent<Animator>();
        _currentPanelAnimator.Play(_panelFadeIn);

		if (enableHomeBlur == true)
            homeBlurManager.BlurInAnim();

        _gUITipsAndTricks.gameObject.SetActive(true);
        RefreshContinueButton();
        GetComponent<Animator>().Play("Start");

        // BroadcastMessage calls RefreshFromSettings on this object and all its children that
        // define it; DontRequireReceiver keeps it from logging an error when none does.
        if (Settings.Instance != null)
        {
            Debug.Log("RefreshFromSettings called");
            this.gameObject.BroadcastMessage("RefreshFromSettings", SendMessageOptions.DontRequireReceiver);
        }

        // Refresh version number.
        m_uiVersion.text = Version.Instance.CurrentAsString;

        _olgAge.SetActive(false);
        // The own rules option is hidden in demo builds.
        _ownRules.SetActive(Version.Instance.IsDemo()==false);
    }

    public override void Close()
    {
        // The check on SettingsVisuals alone guards all four saves.
        if( SettingsVisuals.Instance != null )
        {
            SettingsVisuals.Instance.Save();
            SettingsAudio.Instance.Save();
            SettingsControls.Instance.Save();
            SettingsGame.Instance.Save();
        }

        base.Close();
    }

    public void OpenSettingsExternal()
    {
        base.Open();

        // Jumps straight to panel 4 and stores it as currentPanelIndex without fading the previous
        // panel out. A later PanelAnim call will therefore fade out the settings panel.
        currentPanelIndex = 4;
        _currentPanel = panels[currentPanelIndex];
        _currentPanelAnimator = _currentPanel.GetComponent<Animator>();
        _currentPanelAnimator.Play(_panelFadeIn);

        _gUITipsAndTricks.gameObject.SetActive(false);
        GetComponent<Animator>().Play("Start");

        // Opens the first tab of the settings panel.
        _gUISettings.OpenFirstTab();

        if (Settings.Instance != null)
        {
            Debug.Log("RefreshFromSettings called");
            this.gameObject.BroadcastMessage("RefreshFromSettings", SendMessageOptions.DontRequireReceiver);
        }

        // Hands controller navigation to the settings panel so a gamepad can move within it.
        _currentPanel.GetComponent<ControllerNavigation>().OnActivated();
    }

    /// <summary>
    /// Does the panel fade-in and blur part of Open without opening the base window or touching
    /// tips.
    /// </summary>
    public void OpenFirstTab()
	{
		_currentPanel = panels[currentPanelIndex];
		_currentPanelAnimator = _currentPanel.GetComponent<Animator>();
		_currentPanelAnimator.Play(_panelFadeIn);

		if (enableHomeBlur == true)
			homeBlurManager.BlurInAnim();
	}
		
    /// <summary>
    /// The per-target side effects run first, even when newPanel equals currentPanelIndex: index 0
    /// shows tips, shows the wishlist only in demo builds, and closes the menu back to the pause
    /// screen if a game is paused; any other index hides tips, prologue and wishlist. Example:
    /// going from 0 to 1 fades panel 0 out, fades panel 1 in and animates the blur out because the
    /// new index is not 0.
    /// </summary>
    public void PanelAnim(int newPanel)
	{
        if (newPanel == 0)
        {
            _gUITipsAndTricks.gameObject.SetActive(true);
            if (m_uiWishlist != null)
            {
                m_uiWishlist.SetActive(Version.Instance.IsDemo());
            }
            if (GameManager.Instance != null && GameManager.Instance.CurrentGameState == GameState.Paused)
            {
                Close();
                GUIManager.Instance.OnPause();
            }
        }
        else 
        { 
            _gUITipsAndTricks.gameObject.SetActive(false);
            if (m_uiPrologue != null)
            {
                m_uiPrologue.SetActive(false);
            }
            if (m_uiWishlist != null)
            {
                m_uiWishlist.SetActive(false);
            }
        }
		if (newPanel != currentPanelIndex)
		{
			_currentPanel = panels[currentPanelIndex];
            ControllerNavigation currentNavigation = _currentPanel.GetComponent<ControllerNavigation>();

			currentPanelIndex = newPanel;

			_nextPanel = panels[currentPanelIndex];
            ControllerNavigation nextNavigation = _nextPanel.GetComponent<ControllerNavigation>();
            // The old panel's navigation is disabled only when the new panel has its own, so
            // moving to a panel without navigation leaves the old one enabled.
            if (nextNavigation != null)
            {
                nextNavigation.OnActivated();
                if (currentNavigation != null)
                {
                    currentNavigation.enabled = false;
                }
            }

			_currentPanelAnimator = _currentPanel.GetComponent<Animator>();
			_nextPanelAnimator = _nextPanel.GetComponent<Animator>();
            _currentPanelAnimator.Play(_panelFadeOut);
			_nextPanelAnimator.Play(_panelFadeIn);

			// Brush splashes need a PanelBrushManager on both panels; each splash plays only when
			// its animator is assigned.
			if (enableBrushAnimation == true)
			{
				_currentBrush = _currentPanel.GetComponent<PanelBrushManager>();
				_nextBrush = _nextPanel.GetComponent<PanelBrushManager>();

				if (_currentBrush.brushAnimator != null)
					_currentBrush.BrushSplashOut();
				if (_nextBrush.brushAnimator != null)
					_nextBrush.BrushSplashIn();
			}

			// Blur animates in on the home panel and out on every other panel.
			if (currentPanelIndex == 0 && enableHomeBlur == true)
				homeBlurManager.BlurInAnim();
			else if (currentPanelIndex != 0 && enableHomeBlur == true)
				homeBlurManager.BlurOutAnim();

            // Lets controls on the newly shown panel reload their values from settings.
            this.gameObject.BroadcastMessage("RefreshFromSettings", SendMessageOptions.DontRequireReceiver);
        }
	}

	/// <summary>
	/// Steps one panel forward; the guard keeps the index at most panels.Count - 1, so with 5
	/// panels the last step goes from 3 to 4 and at 4 nothing happens. Unlike PanelAnim it touches
	/// neither controller navigation nor tips.
	/// </summary>
	public void NextPage()
	{
		if (currentPanelIndex <= panels.Count - 2)
		{
			_currentPanel = panels[currentPanelIndex];
			_currentPanelAnimator = _currentPanel.GetComponent<Animator>();
			_currentPanelAnimator.Play(_panelFadeOut);

			currentPanelIndex += 1;

			_nextPanel = panels[currentPanelIndex];
			_nextPanelAnimator = _nextPanel.GetComponent<Animator>();
			_nextPanelAnimator.Play(_panelFadeIn);

			if (enableBrushAnimation == true)
			{
				_currentBrush = _currentPanel.GetComponent<PanelBrushManager>();
				_nextBrush = _nextPanel.GetComponent<PanelBrushManager>();

				if (_currentBrush.brushAnimator != null)
					_currentBrush.BrushSplashOut();
				if (_nextBrush.brushAnimator != null)
					_nextBrush.BrushSplashIn();
			}

			if (currentPanelIndex == 0 && enableHomeBlur == true)
				homeBlurManager.BlurInAnim();
			else if (currentPanelIndex != 0 && enableHomeBlur == true)
				homeBlurManager.BlurOutAnim();
		}
	}

	/// <summary>
	/// Steps one panel back and does nothing at index 0.
	/// </summary>
	public void PrevPage()
	{
		if (currentPanelIndex >= 1)
		{
			_currentPanel = panels[currentPanelIndex];
			_currentPanelAnimator = _currentPanel.GetComponent<Animator>();
			_currentPanelAnimator.Play(_panelFadeOut);

			currentPanelIndex -= 1;

			_nextPanel = panels[currentPanelIndex];
			_nextPanelAnimator = _nextPanel.GetComponent<Animator>();
			_nextPanelAnimator.Play(_panelFadeIn);

			if (enableBrushAnimation == true)
			{
				_currentBrush = _currentPanel.GetComponent<PanelBrushManager>();
				_nextBrush = _nextPanel.GetComponent<PanelBrushManager>();

				if (_currentBrush.brushAnimator != null)
					_currentBrush.BrushSplashOut();
				if (_nextBrush.brushAnimator != null)
					_nextBrush.BrushSplashIn();
			}

			if (currentPanelIndex == 0 && enableHomeBlur == true)
				homeBlurManager.BlurInAnim();
			else if (currentPanelIndex != 0 && enableHomeBlur == true)
				homeBlurManager.BlurOutAnim();
		}
	}

	/// <summary>
	/// Returns to panel 0 from any other panel; at 0 nothing happens.
	/// </summary>
	public void MainPage()
	{
		if (currentPanelIndex >= 1)
		{
			_currentPanel = panels[currentPanelIndex];
			_currentPanelAnimator = _currentPanel.GetComponent<Animator>();
			_currentPanelAnimator.Play(_panelFadeOut);

			currentPanelIndex = 0;

			_nextPanel = panels[currentPanelIndex];
			_nextPanelAnimator = _nextPanel.GetComponent<Animator>();
			_nextPanelAnimator.Play(_panelFadeIn);

			if (enableBrushAnimation == true)
			{
				_currentBrush = _currentPanel.GetComponent<PanelBrushManager>();
				_nextBrush = _nextPanel.GetComponent<PanelBrushManager>();

				if (_currentBrush.brushAnimator != null)
					_currentBrush.BrushSplashOut();
				if (_nextBrush.brushAnimator != null)
					_nextBrush.BrushSplashIn();
			}

			if (currentPanelIndex == 0 && enableHomeBlur == true)
				homeBlurManager.BlurInAnim();
			else if (currentPanelIndex != 0 && enableHomeBlur == true)
				homeBlurManager.BlurOutAnim();
		}
	}

    /// <summary>
    /// Close also saves settings, so the tutorial callback runs before that save.
    /// </summary>
    public void StartTutorial()
    {
        OnStartTutorial?.Invoke();
        Close();
    }

    public void ShowNewGameSetup()
    {
        PanelAnim(1);
    }

    public void ContinueGame()
    {
        OnContinueGame?.Invoke();
        Close();
    }

    public void LoadGame()
    {
        OnLoadGame?.Invoke();
        Close();
    }

    /// <summary>
    /// Raises OnQuit before asking the application to quit.
    /// </summary>
    public void Quit()
    {
        OnQuit?.Invoke();
        Application.Quit();
        Close();
    }
    /// <summary>
    /// Continue shows when a continuable save exists and the version allows saving, or when a
    /// stored checkpoint differs from None. Load shows only when Continue shows and saving is
    /// enabled, so a stored checkpoint in a build without saving shows Continue but not Load.
    /// </summary>
    public void RefreshContinueButton()
    {
        Checkpoint loadingCheckpoint = Checkpoint.None;
        if (PlayerPrefs.HasKey("Checkpoint"))
        {
            loadingCheckpoint = (Checkpoint)PlayerPrefs.GetInt("Checkpoint");
        }
        // Only the yes/no answer is used; the out value is discarded.
        bool bAllowContinue = SaveFileManager.CheckIfThereIsFileToContinue(out string _);
        m_uiContinue.SetActive(
            (bAllowContinue && Version.Instance.GetVersionData.EnableSavegame)
            || loadingCheckpoint != Checkpoint.None);

        m_uiLoad.SetActive(m_uiContinue.activeSelf && Version.Instance.GetVersionData.EnableSavegame);
    }

    /// <summary>
    /// With introduction on, the tutorial path runs and the old-age flag is not written; otherwise
    /// the static old-age flag is set before the new-game callback. Custom mode is assigned after
    /// either path, so after the callbacks have already run.
    /// </summary>
    public void StartNewGame()
    {
        if (m_bIntroduction)
        {
            StartTutorial();
        }
        else
        {
            Physiology.ms_bOldAgeEnabled = m_bOldAge;
            OnStartNewGame?.Invoke();
            Close();
        }

        CustomModeManager.CustomModeActivated = _customMode;
    }

    /// <summary>
    /// In the Preloader scene New Game opens the setup panel at index 1; in any other scene it
    /// starts a new game at once without applying the setup flags.
    /// </summary>
    public void OnNewGamePressed()
    {
        if (SceneManager.GetActiveScene().name.Contains("Preloader"))
        {
            ShowNewGameSetup();
        }
        else
        {
            OnStartNewGame?.Invoke();
            Close();
        }
    }

    /// <summary>
    /// The button's GameObject name selects the flag, so renaming a toggle breaks its link, and
    /// names not listed here are ignored.
    /// </summary>
    public void OnSwitchOn(Button b)
    {
        switch (b.name)
        {
            case "Introduction":
                m_bIntroduction = true;
                break;
            case "OldAge":
                m_bOldAge = true;
                break;
            case "CustomMode":
                _customMode = true;
                break;
        }
    }

    public void OnSwitchOff(Button b)
    {
        switch (b.name)
        {
            case "Introduction":
                m_bIntroduction = false;
                break;
            case "OldAge":
                m_bOldAge = false;
                break;
            case "CustomMode":
                _customMode = false;
                break;
        }
    }
    /// <summary>
    /// Opens the settings by invoking the settings button after a short real-time delay.
    /// </summary>
    public IEnumerator ForceOpenSettings()
    {
        // Must be started as a coroutine; a real-time wait still elapses when time scale is 0,
        // such as while paused.
        yield return new WaitForSecondsRealtime(0.5f);

        Debug.Log("...now");

        _gUISettingsButton.onClick.Invoke();
        this.gameObject.BroadcastMessage("RefreshFromSettings", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Returns true when the back press was used to go to the main page, and false at panel 0 so
    /// the caller can handle it.
    /// </summary>
    public bool OnBackAction()
    {
        if (currentPanelIndex != 0)
        {
            MainPage();
            return true;
        }
        return false;
    }

    public void OnActivated()
    {
    }

    /// <summary>
    /// Disables navigation on the panel last stored in _currentPanel by the opening or navigation
    /// methods.
    /// </summary>
    public void OnDeactivated()
    {
        ControllerNavigation navigation = _currentPanel.GetComponent<ControllerNavigation>();
        if (navigation != null)
        {
            navigation.enabled = false;
        }
    }

    public void OnReactivated()
    {

    }

    /// <summary>
    /// Returning null means no item transfer happens in this window.
    /// </summary>
    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        return null;
    }


}
