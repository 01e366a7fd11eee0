/*
 * Puts the player into a forced sleep of two hours of game time. ForceActivity starts a fake
 * blackout, speaks a line and waits for the GUI's full-blackout event. OnFullBlackout then calls
 * GoSleeping and sets the wake time with the sleeping time-pass mode. GoSleeping starts the base
 * activity, freezes the body, plays the resting animation and subscribes to time changes.
 * TimeHasChanged calls GetUp once that time has passed, and GetUp restores time and camera,
 * notifies sleep listeners and schedules EndActivity two seconds later.
 */
using System;
using System.Linq;
using UnityEngine;

public class ForcedSleepingActivity : Activity, ITimeHasChangedListener
{
    private const string _ACParamIsResting = "IsResting";

    private DateTime _dateOfWakingUp;
    private Physiology m_Physiology;
    private Interaction m_Interaction;

    private bool m_bWentSleeping;

    private bool m_bWokenUp;

#region Unity methods

    /// <summary>
    /// Unsubscribes on destroy, which covers every way this component ends, even if GoSleeping
    /// never subscribed.
    /// </summary>
    private void OnDestroy()
    {
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }
#endregion


#region public methods
    /// <summary>
    /// Does not call the base start; only GoSleeping starts the base activity, once the blackout is
    /// complete.
    /// </summary>
    public override void StartActivity(Interaction interaction)
    {
        m_Interaction = interaction;

        this.m_bWentSleeping = false;
    }

    public override void ForceActivity(Interaction interaction)
    {
        Debug.Log("Forced SleepingActivity");
        m_Interaction = interaction;
        this.m_bWentSleeping = false;
        m_Physiology = GetComponent<Physiology>();

        m_Physiology.SetFakeBlackout(true);

        SpeakAbility speak = GetComponent<SpeakAbility>();
        // The integer Range gives 1 to 3, e.g. "ForcedSleep_2".
        speak.Speak("ForcedSleep_" + UnityEngine.Random.Range(1, 4));

        GUIPhysiology guiPhys = GUIManager.Instance.GUIPhysiology;
        // Handler is removed in EndActivity, whether or not sleep began.
        guiPhys.OnFullBlackout += OnFullBlackout;
    }

    void OnFullBlackout()
    {
        Debug.Log("OnFullBlackout");
        GoSleeping();

        int hoursReference = 2; 

        // This has to come after GoSleeping, which sets the wake time to DateTime.MaxValue; this
        // line overwrites it with the current date plus two hours.
        _dateOfWakingUp = TimeController.Instance.CurrentDate.AddHours(hoursReference);
        TimeController.Instance.SetTimePassMode(TimePassMode.Sleeping);

    }

    public override void EndActivity()
    {
        base.EndActivity();

        // Body, collider and animator are only restored if GoSleeping actually changed them.
        if (m_bWentSleeping)
        {
            Debug.Log("CLEAR!");

            Animator.SetBool(_ACParamIsResting, false);
            Debug.Log("Animator.IsResting " + false);
            this.InputBasedMovementController.enabled = true;
            Collider.enabled = true;
            Rigidbody.isKinematic = false;

            m_bWentSleeping = false;
        }

        GUIPhysiology guiPhys = GUIManager.Instance.GUIPhysiology;
        guiPhys.OnFullBlackout -= OnFullBlackout;

        Destroy(this);
    }

    public void TimeHasChanged(DateTime currentDateTime)
    {
        // The player wakes only once the time is strictly past the wake time.
        if(currentDateTime>_dateOfWakingUp)
        {
            GetUp();
        }
    }
    #endregion


    public void GoSleeping()
    {
        m_bWentSleeping = true;

        base.StartActivity(m_Interaction);

        Collider.enabled = false;
        Rigidbody.isKinematic = true;
        _dateOfWakingUp = DateTime.MaxValue;
        this.InputBasedMovementController.enabled = false;


        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        Animator.SetBool(_ACParamIsResting, true);
        Debug.Log("Animator.IsResting " + true);

        if (SettingsGame.Instance.physiology)
        {
            m_Physiology.SetSleeping(true, false);
        }
    }

    public void GetUp()
    {
        // Time updates keep arriving after the wake time until EndActivity runs two seconds later,
        // so this flag keeps GetUp from running again.
        if (m_bWokenUp)
            return;

        m_bWokenUp = true;
        Debug.Log("WAKE UP!");
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);

        CameraController.Instance.SetMode(CameraController.Mode.Default);

        Animator.SetBool(_ACParamIsResting, false);
        Debug.Log("Animator.IsResting " + false);

        if (SettingsGame.Instance.physiology && m_Physiology.IsSleeping)
        {
            m_Physiology.SetSleeping(false, false);
        }

        // EndActivity is scheduled by name two seconds later; the rest of GetUp runs first.
        Invoke("EndActivity",2f);

        // Every MonoBehaviour in the scene is searched for sleep listeners on each wake-up.
        foreach (var listener in FindObjectsOfType<MonoBehaviour>().OfType<IOnPlayerSleepListener>())
        {
            listener.OnGetUp();
        }

        m_Physiology.SetFakeBlackout(false);


        SpeakAbility speak = GetComponent<SpeakAbility>();
        speak.Speak("ForcedSleepWakeUp_" + UnityEngine.Random.Range(1, 4));
    }
}
