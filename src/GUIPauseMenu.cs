/*
 * Runs the in-game pause menu. Open shows the panel at currentPanelIndex and shows or hides
 * buttons from version data and custom mode. It also picks the exit and save-hint texts from the
 * current checkpoint and subscribes to the controller options button. PanelAnim, NextPage and
 * PrevPage fade the old panel out and the new one in, optionally play brush splashes, and blur the
 * background only on panel 0. Update greys out the save button by CanSaveNow, counts down an open
 * cooldown and resumes on Escape. Resume, OpenSettings and ReturnToMainMenu invoke their callback
 * before Close, which unsubscribes from the controller event and locks controller support.
 */
using System;
using System.Collections.Generic;
using Michsky.UI.Dark;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PanelManager = Michsky.UI.Dark.PanelManager;
using HorizontalSelector = Michsky.UI.Dark.HorizontalSelector;

public class GUIPauseMenu : GUIWindow, IControllerNavigationWindow
{
    [HeaderAttribute("RESOURCES")]
    public BlurManager homeBlurManager;

    [HeaderAttribute("PANEL LIST")]
    public List<GameObject> panels = new List<GameObject>();
    [HeaderAttribute("SETTINGS")]
    public int currentPanelIndex = 0;
    public bool enableBrushAnimation = true;
    public bool enableHomeBlur = true;
    /// <summary>
    /// Animator state names that each panel's Animator must contain, since Play is called with them
    /// directly.
    /// </summary>
    private string _panelFadeIn = "Panel In";
    private string _panelFadeOut = "Panel Out";

    [SerializeField]
    private CanvasGroup m_SaveButtonGroup;
    [SerializeField]
    private GameObject m_Hint_SaveNotPossible;
    [SerializeField]
    private GameObject m_HelpButton;
    [SerializeField]
    private GameObject m_ReportBugButton;
    [SerializeField]
    private GameObject _customModeButton;
    [SerializeField]
    private TextMeshProUGUI m_ExitDescription;
    [SerializeField]
    private TextMeshProUGUI m_SaveNotPossibleText;

    private GameObject _currentPanel;
    private GameObject _nextPanel;

    private Animator _currentPanelAnimator;
    private Animator _nextPanelAnimator;

    private PanelBrushManager _currentBrush;
    private PanelBrushManager _nextBrush;

    /// <summary>
    /// Counted in Update calls. Open sets it to 20, and Update lowers it by one each frame. While
    /// it is above zero the controller options button cannot resume, so a press in those first
    /// frames does not close the menu.
    /// </summary>
    private int m_iOpenCooldown = 0;

    public Action OnResume { get; set; }
    public Action OnOpenSettings { get; set; }
    public Action OnReturnToMainMenu { get; set; }

	public override void Open()
    {
        base.Open();
        // The custom mode button is shown only while CustomModeManager.CustomModeActivated is
        // true.
        _customModeButton.SetActive(CustomModeManager.CustomModeActivated);

        // The panel at the remembered index fades in, and an empty panels list throws here.
        _currentPanel = panels[currentPanelIndex];
        _currentPanelAnimator = _currentPanel.GetComponent<Animator>();
        _currentPanelAnimator.Play(_panelFadeIn);

        RefreshLoadSaveButtons();
        RefreshHelpButton();
        RefreshBugReportButton();

        if (enableHomeBlur == true)
        {
            homeBlurManager.BlurInAnim();
        }

        GetComponent<Animator>().Play("Splash Disabled");

        // The default keys cover no checkpoint and the Wedding checkpoint; any other checkpoint
        // switches both texts. CanSaveNow still refuses saving for Wedding as well.
        string exitKey = "Confirm_ReturnToMainMenu_Default";
        string doomSaveKey = "Hint_SaveNotPossible";
        if (GameManager.Instance.CurrentCheckpoint != Checkpoint.None &&
            GameManager.Instance.CurrentCheckpoint != Checkpoint.Wedding)
        {
            exitKey = "Confirm_ReturnToMainMenu_Checkpoint";
            doomSaveKey = "Hint_SaveNotPossibleTutorial";
        }
        m_ExitDescription.text = LocalizedTexts.Get(exitKey);
        m_SaveNotPossibleText.text = LocalizedTexts.Get(doomSaveKey);

        var controllerSupport = ControllerSupport.Instance;
        // Each Open adds one handler, and Close and OnDestroy each remove one, so Open and Close
        // need to alternate to keep a single subscription.
        controllerSupport.OnOptionsActionEvent += OnControllerOptionsPressed;

        GetComponent<ControllerNavigation>().OnActivated();

        // 20 Update frames must pass before the options button can resume.
        m_iOpenCooldown = 20;
    }

    public override void Close()
    {
        base.Close();
        // BugReporter.Instance is null-checked before use, so closing works when there is no
        // reporter.
        if (BugReporter.Instance != null)
        {
            BugReporter.Instance.Show(false);
        }

        // Uses Unity's object truth test, so a destroyed ControllerSupport is skipped as well as a
        // missing one.
        if (ControllerSupport.Instance)
        {
            var controllerSupport = ControllerSupport.Instance;
            controllerSupport.OnOptionsActionEvent -= OnControllerOptionsPressed;

            ControllerSupport.Instance.Lock(0.2f);
        }

        GetComponent<ControllerNavigation>().OnDeactivated();
    }

    private void OnDestroy()
    {
        var controllerSupport = ControllerSupport.Instance;
        // Removing a handler that is not subscribed has no effect on a C# event, so this does
        // nothing harmful after Close has already run.
        controllerSupport.OnOptionsActionEvent -= OnControllerOptionsPressed;
    }

    private void Update()
    {
        // CanSaveNow is evaluated each frame. When it is false the group drops to alpha 0.3, stops
        // taking clicks and the hint appears.
        m_SaveButtonGroup.alpha = CanSaveNow() ? 1 : 0.3f;
        m_SaveButtonGroup.blocksRaycasts = m_SaveButtonGroup.interactable = CanSaveNow();
        m_Hint_SaveNotPossible.SetActive(!CanSaveNow());
        if(m_iOpenCooldown > 0)
        {
            m_iOpenCooldown--;
        }
        // Escape is not gated by m_iOpenCooldown, unlike the controller options button.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Resume();
        }
    }

    private void OnControllerOptionsPressed()
    {
        if(IsOpened)
        {
            // The cooldown gate: resume only once the 20 frames after Open have run out.
            if(m_iOpenCooldown == 0)
            {
                Resume();
            }
        }
    }

    /// <summary>
    /// Replays the fade-in and blur for the panel at currentPanelIndex without changing the index.
    /// Unlike Open, it does not refresh buttons or subscribe to the controller.
    /// </summary>
    public void OpenFirstTab()
    {
        _currentPanel = panels[currentPanelIndex];
        _currentPanelAnimator = _currentPanel.GetComponent<Animator>();
        _currentPanelAnimator.Play(_panelFadeIn);

        if (enableHomeBlur == true)
        {
            homeBlurManager.BlurInAnim();
        }
    }

    /// <summary>
    /// Does nothing when newPanel is already current. Otherwise the old panel fades out and the new
    /// one fades in, for example 0 to 2 fades panel 0 out, fades panel 2 in and blurs out because 2
    /// is not 0. An out-of-range newPanel throws.
    /// </summary>
    public void PanelAnim(int newPanel)
    {
        if (newPanel != currentPanelIndex)
        {
            _currentPanel = panels[currentPanelIndex];
            currentPanelIndex = newPanel;
            _nextPanel = panels[currentPanelIndex];

            _currentPanelAnimator = _currentPanel.GetComponent<Animator>();
            _nextPanelAnimator = _nextPanel.GetComponent<Animator>();

            _currentPanelAnimator.Play(_panelFadeOut);
            _nextPanelAnimator.Play(_panelFadeIn);

            if (enableBrushAnimation == true)
            {
                _currentBrush = _currentPanel.GetComponent<PanelBrushManager>();
                // GetComponent must find a PanelBrushManager on the panel; a missing brushAnimator
                // only skips that splash.
                if (_currentBrush.brushAnimator != null)
                    _currentBrush.BrushSplashOut();

                _nextBrush = _nextPanel.GetComponent<PanelBrushManager>();
                if (_nextBrush.brushAnimator != null)
                    _nextBrush.BrushSplashIn();
            }

            // The background blur is on only for panel 0, the home panel, and off for any other
            // panel.
            if (currentPanelIndex == 0 && enableHomeBlur)
                homeBlurManager.BlurInAnim();

            else if (currentPanelIndex != 0 && enableHomeBlur)
                homeBlurManager.BlurOutAnim();
        }
    }

    public void NextPage()
    {
        // Moves only when a later panel exists. With 4 panels, index 2 moves to 3, and index 3
        // stays.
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
                if (_currentBrush.brushAnimator != null)
                    _currentBrush.BrushSplashOut();

                _nextBrush = _nextPanel.GetComponent<PanelBrushManager>();
                if (_nextBrush.brushAnimator != null)
                    _nextBrush.BrushSplashIn();
            }

            if (currentPanelIndex == 0 && enableHomeBlur)
                homeBlurManager.BlurInAnim();

            else if (currentPanelIndex != 0 && enableHomeBlur)
                homeBlurManager.BlurOutAnim();
        }
    }

    public void PrevPage()
    {
        // Index 0 stays put. Moving from 1 lands on 0, which triggers BlurInAnim below.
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
                if (_currentBrush.brushAnimator != null)
                    _currentBrush.BrushSplashOut();

                _nextBrush = _nextPanel.GetComponent<PanelBrushManager>();
                if (_nextBrush.brushAnimator != null)
                    _nextBrush.BrushSplashIn();
            }

            if (currentPanelIndex == 0 && enableHomeBlur)
                homeBlurManager.BlurInAnim();

            else if (currentPanelIndex != 0 && enableHomeBlur)
                homeBlurManager.BlurOutAnim();
        }
    }

    public void Resume()
    {
        // The callback runs before Close, so handlers see the menu still open.
        OnResume?.Invoke();
        Close();
    }

    public void OpenSettings()
    {
        OnOpenSettings?.Invoke();
        Close();
    }

    public void ReturnToMainMenu()
    {
        // The quit flag is set before OnReturnToMainMenu runs, so its handlers already see it.
        QuitManager.SetIsApplicationQuitting = true;

        OnReturnToMainMenu?.Invoke();
        Close();
    }

    public void SaveGame()
    {
        // Checks again at call time, so saving is refused even if the button is triggered while
        // greyed out. A successful save also resumes, which closes the menu.
        if (!CanSaveNow())
            return;

        Debug.Log("Saving...");
        SaveFileManager.Instance.SaveGame();
        Player.Instance.SpeakAbility.Speak("GameSavedSuccessfully");

        Resume();
    }

    public void CustomModeMenu()
    {
        Debug.Log("Custom mode");
        // The pause menu closes first, then the custom mode window opens.
        Close();
        GUIManager.Instance.GUICustomMode.Open();

    }

    public void ShowHelp()
    {
        Debug.Log("HELP");
        Close();
        GUIKnowledgeBase.Instance.ShowTopic("WelcomeToBackersDemo", true);
    }

    public void ReportBug()
    {
        // Leaves the menu open; Close hides the reporter again.
        BugReporter.Instance.Show(true);
    }


    /// <summary>
    /// Checks in order: danger nearby, current activity (only if checkActivity), player dead, then
    /// any checkpoint other than None. The first failing check returns false.
    /// </summary>
    public bool CanSaveNow(bool checkActivity = true)
    {
        if (CheckNearDanger())
            return false;

        if (checkActivity)
        {
            if (Player.Instance.CurrentActivity != null)
                return false;
        }

        if (Player.Instance.Health.IsDead())
            return false;

        if (GameManager.Instance.CurrentCheckpoint != Checkpoint.None)
            return false;

        return true;
    }

    private void RefreshLoadSaveButtons()
    {
        // When the version disables saving the whole group is hidden, though Update keeps
        // adjusting its alpha.
        bool activeByVersion = Version.Instance.GetVersionData.EnableSavegame;
        m_SaveButtonGroup.gameObject.SetActive(activeByVersion);
    }

    private void RefreshHelpButton()
    {
        m_HelpButton.SetActive(Version.Instance.GetVersionData.ShowHelpInPauseMenu);
    }

    private void RefreshBugReportButton()
    {
        m_ReportBugButton.SetActive(Version.Instance.GetVersionData.EnableBugReporting);
    }

    /// <summary>
    /// Reports danger, and so blocks saving, both when bears are near and when
    /// AnimalDelayedBuffer.Instance is null.
    /// </summary>
    private bool CheckNearDanger()
    {
        var animalDelayedBuffer = AnimalDelayedBuffer.Instance;
        if (animalDelayedBuffer != null)
        {
            if (animalDelayedBuffer.CheckNearBears())
                return true;
        }
        else
            return true;

        return false;
    }

    public bool OnBackAction()
    {
        // Always returns false.
        return false;
    }

    public void OnActivated()
    {
    }

    /// <summary>
    /// Disables the ControllerNavigation component, unlike Close, which calls its OnDeactivated.
    /// OnReactivated re-enables it.
    /// </summary>
    public void OnDeactivated()
    {
        var controllerNavigation = GetComponent<ControllerNavigation>();
        if (controllerNavigation != null)
            controllerNavigation.enabled = false;
    }

    public void OnReactivated()
    {
        var controllerNavigation = GetComponent<ControllerNavigation>();
        if (controllerNavigation != null)
            controllerNavigation.enabled = true;
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        // Always returns null; the pause menu accepts no item transfers.
        return null;
    }
}
