/*
 * Runs the church mass and donations. OnAttemptMass refuses a second attempt in the same time
 * period or a visit while the church is closed; otherwise OnMassStarted switches time to sleeping
 * pace, moves the camera to a random view point and starts the praying animation. While the player
 * is at mass, TimeHasChanged counts down one hour of game time, then OnMassFinished restores
 * normal time and the camera and reports a church visit to MoralitySystem. OnNewTimePeriod clears
 * the attempt flag, and OnDonation charges a fixed sum when the player can afford it.
 */
using System;
using UnityEngine;


public class Church : NPCPlace, ITimeHasChangedListener {

    /// <summary>
    /// Assigned in Awake; each newly woken Church overwrites it.
    /// </summary>
    public static Church Instance = null;

    [SerializeField] private Transform[] m_tCamPoints;
    [SerializeField] private Transform m_tPriestPoint;


    [SerializeField] private int m_iRequiredDonation = 20;

    /// <summary>
    /// Gates the countdown in TimeHasChanged and selects which camera setup SetupCamera applies.
    /// </summary>
    private bool m_bPlayerAtMass = false;
    /// <summary>
    /// Blocks a second mass until OnNewTimePeriod resets it.
    /// </summary>
    private bool m_bPlayerAttemptedMass = false;

    /// <summary>
    /// Remaining mass duration in game seconds.
    /// </summary>
    private float m_fMassTime = 0;

    void Awake()
    {
        Instance = this;
    }

    protected override void Start () {
        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;

        base.Start();
    }

    public bool OnAttemptMass()
    {
        if (m_bPlayerAttemptedMass)
        {
            Player.Instance.SpeakAbility.Speak("Church_WasAtMassAlready");
            return false;
        }

        if (IsOpen() == false)
        {
            Player.Instance.SpeakAbility.Speak("Church_BadTimeForMass");
            return false;
        }
        
        OnMassStarted();
        return true;
    }

    public bool OnDonation()
    {
        if (Player.Instance.GetMoney >= m_iRequiredDonation)
        {
            Player.Instance.ChangeMoneyViaGameMechanic(-m_iRequiredDonation);

            MoralitySystem.Instance.OnAction(MoralityActionType.DonateChurch);
            return true;
        }
        Player.Instance.SpeakAbility.Speak("Church_TooPoorToDonate");
        return false;
    }

    public void TimeHasChanged(DateTime date)
    {
        if ( m_bPlayerAtMass == true)
        {
            TimeSpan delta = TimeController.Instance.DeltaTimeSpan;
            float delt = (float) delta.TotalSeconds;
            // Subtracts the game-time step rather than real time, so the mass ends after one hour
            // on the game clock however fast time is passing.
            m_fMassTime -= delt;
            if (m_fMassTime <= 0)
            {
                OnMassFinished();
            }
        }
    }

    public void OnNewTimePeriod()
    {
        m_bPlayerAttemptedMass = false;
    }

    public void OnMassStarted()
    {
        m_bPlayerAtMass = true;
        m_bPlayerAttemptedMass = true; 
        m_fMassTime = 60 * 60; // One hour, 3600 seconds
        TimeController.Instance.SetTimePassMode(TimePassMode.Sleeping);
        
        SetupCamera();
        
        Player.Instance.GetComponent<Animator>().SetBool("IsPraying", true);

        GUIManager.Instance.CloseAllWindows();
    }

    void OnMassFinished()
    {
        m_bPlayerAtMass = false;
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);

        SetupCamera();
        
        Player.Instance.GetComponent<Animator>().SetBool("IsPraying", false);
        MoralitySystem.Instance.OnAction(MoralityActionType.VisitChurch);
    }

    void SetupCamera()
    {
        if (m_bPlayerAtMass == true)
        {
            // The controller is disabled so it does not move the camera away from the fixed view
            // point set below.
            CameraController.Instance.enabled = false;
            CameraController.Instance.ShowPlayerMesh(true);
            
            Transform tPoint = GetRandomCamPoint();
            CameraController.Instance.transform.position = tPoint.position;
            CameraController.Instance.transform.rotation = tPoint.rotation;
        }
        else
        {
            CameraController.Instance.ShowPlayerMesh(false);
            CameraController.Instance.enabled = true;
        }
    }

    private Transform GetRandomCamPoint()
    {
        // Random.Range with int bounds excludes the upper value, so any index in the array can be
        // picked; an empty array throws here.
        return m_tCamPoints[UnityEngine.Random.Range(0, m_tCamPoints.Length)];
    }

    public override Vector3 GetPos()
    {
        return m_tPriestPoint.position;
    }

    public override Vector3 GetForward()
    {
        return m_tPriestPoint.transform.forward;
    }

    /// <summary>
    /// Returns whether the player is at mass right now, not whether a mass was attempted this
    /// period.
    /// </summary>
    public bool PlayerAttemptedMass
    {
        get { return m_bPlayerAtMass; }
    }
}
