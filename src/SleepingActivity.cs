/*
 * Puts the player to sleep for a chosen number of hours, driven by game-time ticks rather than
 * frames. StartActivity refuses on a restricted bed, starvation or thirst, and otherwise opens the
 * sleep/wait window. GoSleeping freezes the player, subscribes to TimeController and notifies
 * sleep listeners. SleepForHours sets the duration and time mode, and TimeHasChanged counts it
 * down and updates the progress bar. GetUp undoes that state and schedules EndActivity one second
 * later.
 */
using System;
using System.Linq;
using UnityEngine;

public class SleepingActivity : Activity, ITimeHasChangedListener
{
    private void OnDestroy()
    {
        // Unsubscribing here as well covers destruction that does not go through EndActivity.
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    public override void StartActivity(Interaction interaction)
    {
        m_Physiology = Player.Instance.Physiology;

        // If the target has Sleep Restriction, can't wait until morning.
        if (interaction.InteractionTarget != null)
        {
            _bed = interaction.InteractionTarget.GetComponent<Bed>();
            if (_bed != null)
            {
                if (_bed.ReasonWhyCantSleep != null)
                {
                    GetComponent<Player>().SpeakAbility.Speak(_bed.ReasonWhyCantSleep);
                    EndActivity();
                    return;
                }
            }
        }

        // Stored for GoSleeping, which passes it to base.StartActivity later rather than now.
        m_Interaction = interaction;

        m_bWentSleeping = false;

        // If too hungry or thirsty can't wait until morning :).
        if (m_Physiology.IsStarving)
        {
            SpeakAbility.Speak("SleepCancel_Hunger");
            EndActivity();
            return;
        }
        if (m_Physiology.IsDyingOfThirst)
        {
            SpeakAbility.Speak("SleepCancel_Thirst");
            EndActivity();
            return;
        }

        GUIManager.Instance.GUISleepWaitWindow.SetActivity(this);
        if (GUIManager.Instance.GUISleepWaitWindow)
        {
            GUIManager.Instance.OpenSleepWaitWindow();
        }
    }

    public override void ForceActivity(Interaction interaction)
    {
        // If the target is specified fall asleep imeediately.
        if (interaction.InteractionTarget != null)
        {
            // With a target there are no checks and no window, and sleep starts at once. The
            // countdown stays at zero until a duration is set, so TimeHasChanged does nothing
            // until then.
            m_Interaction = interaction;
            m_bWentSleeping = false;
            GoSleeping();
            return;
        }

        StartActivity(interaction);
    }

    public override void EndActivity()
    {
        base.EndActivity();
        InputBasedMovementController.enabled = true;
        Collider.enabled = true;
        Rigidbody.isKinematic = false;
        m_bWentSleeping = false;
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);

        if (SettingsGame.Instance.physiology)
        {
            if (m_Physiology.IsSleeping) m_Physiology.SetSleeping(false, false);
        }
        GUIManager.Instance.GUIPhysiology.SetupDreamHints(false);

        Destroy(this);
    }

    public void SleepWithoutChangingTimePassMode()
    {
        // Sets a 10000-second countdown without calling GoSleeping or changing the time pass mode;
        // TimeHasChanged counts it only if this activity is already subscribed.
        m_fSleepTime = m_fSleepTimeSet = 10000;
        Debug.Log("======== SleepWithoutChangingTimePassMode ========");
    }

    public void SleepForHours(int iHours)
    {
        Debug.Log("Sleep for " + iHours);
        SendInfoAnalytics.Instance.AddToSleepSum(iHours);
        GoSleeping();
        // Hours become game-time seconds: 8 hours gives 28800.
        m_fSleepTime = m_fSleepTimeSet = 3600f * iHours;
        TimeController.Instance.SetTimePassMode(TimePassMode.Sleeping);
        // Dream hints show only for sleeps longer than two hours.
        GUIManager.Instance.GUIPhysiology.SetupDreamHints(iHours > 2);
    }

    public void Cancel()
    {
        EndActivity();
    }

    #region ITimeHasChangedListener

    public void TimeHasChanged(DateTime currentDateTime)
    {
        if (m_fSleepTime > 0f)
        {
            // Uses the game time passed since the last tick, so faster time pass modes shorten the
            // real wait.
            m_fSleepTime -= (float) TimeController.Instance.DeltaTimeSpan.TotalSeconds;

            float value = 1f - m_fSleepTime / m_fSleepTimeSet;


            // Hours slept so far: with 28800 set and 14400 left, value is 0.5 and the label reads
            // "4 h".
            int hours = Convert.ToInt32(Mathf.Floor(value * m_fSleepTimeSet / 3600));

            string displayedHourString = hours.ToString() + " h";

            
            _guiProgressBar.SetAmountCustomText(value, displayedHourString);

            // Wakes the player early on hunger, thirst or death, checked on every tick.
            if (m_fSleepTime <= 0f || m_Physiology.IsStarving || m_Physiology.IsDyingOfThirst || Player.Instance.IsDead())
            {
                GetUp();
            }
        }
    }

    #endregion

    #region Sleeping methods

    public void GoSleeping()
    {
        _guiProgressBar = GUIProgressBar.Instance;

        m_bWentSleeping = true;
        // The base start happens here, not in StartActivity, so the activity is registered only
        // once sleep actually begins.
        base.StartActivity(m_Interaction);
        if (m_Interaction.InteractionTarget != null)
        {
            _bed = m_Interaction.InteractionTarget.GetComponent<Bed>();
        }
        else
        {
            _bed = null;
        }

        m_Physiology = GetComponent<Physiology>();
        // Turning the collider off and making the body kinematic keep physics from moving the
        // player while asleep.
        Collider.enabled = false;
        Rigidbody.isKinematic = true;
        InputBasedMovementController.enabled = false;

        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        // Without a bed, the player is teleported to their current pose.
        if (_bed != null) Player.Instance.Teleport(_bed.Entrance.position, _bed.Entrance.rotation);
        else Player.Instance.Teleport(
            Player.Instance.transform.position, Player.Instance.transform.rotation);

        if (SettingsGame.Instance.physiology)
        {
            m_Physiology.SetSleeping(true, _bed != null);
        }

        // Notify all scripts slaved to player sleep.
        foreach (IOnPlayerSleepListener playerSleepListener in FindObjectsOfType<MonoBehaviour>().OfType<IOnPlayerSleepListener>())
        {
            // Scans every MonoBehaviour in the scene on each call.
            playerSleepListener.OnSleep(_bed != null);
        }
    }

    public void GetUp()
    {
        // The guard keeps a second wake-up from re-running the time mode change, the listeners and
        // a duplicate delayed EndActivity.
        if (!m_bWentSleeping)
        {
            return;
        }

        m_bWentSleeping = false;
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
        CameraController.Instance.SetMode(CameraController.Mode.Default);

        if (SettingsGame.Instance.physiology)
        {
            if (m_Physiology.IsSleeping) m_Physiology.SetSleeping(false, false);
        }

        // Invoked by method name one second later; the component stays in place until then.
        Invoke("EndActivity", 1.0f);

        // Notify all scripts slaved to player sleep.
        foreach (
            IOnPlayerSleepListener playerSleepListener in
            FindObjectsOfType<MonoBehaviour>().OfType<IOnPlayerSleepListener>())
        {
            playerSleepListener.OnGetUp();
        }
    }

    #endregion

    public bool WentSleeping => m_bWentSleeping;

    #region Private & protected

    public bool IsInBed()
    {
        return _bed != null;
    }

    private Bed _bed;

    private Physiology m_Physiology;

    private Interaction m_Interaction;
    /// <summary>
    /// True between GoSleeping and either GetUp or EndActivity.
    /// </summary>
    private bool m_bWentSleeping;
    /// <summary>
    /// Remaining sleep in game seconds; m_fSleepTimeSet holds the total for the progress ratio.
    /// </summary>
    private float m_fSleepTime;
    private float m_fSleepTimeSet;

    private GUIProgressBar _guiProgressBar;

    private const string _ACParamIsResting = "IsResting";

    #endregion
}
