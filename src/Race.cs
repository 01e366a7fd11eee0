/*
 * Runs one race as a timed state machine. It goes from Idle through Preparing (one second),
 * Countdown (three seconds) and Underway, until the last gate or the time limit is reached. It
 * then passes through Finished or TimeOut and Restoring (one second) back to Idle. SetMode resets
 * the timer and calls the hooks for the mode being entered, and Update advances the timer and
 * moves the race to the next mode. Gates report crossings through OnGateTriggeredBy, which tracks
 * each driver's progress and sets the winner; driver 0 is the player. Init must run first, because
 * it fills the gate and driver arrays the other methods index.
 */
using UnityEngine;

public class Race: MonoBehaviour
{
    [SerializeField]
    protected string m_sNPCRacerName = "";
    /// <summary>
    /// Name used to fetch the opponent NPC from NPCDelayedBuffer; m_sNPCRacerName is only compared
    /// by IsForNPC.
    /// </summary>
    [SerializeField]
    protected string m_sNPCRacerBufforName = "";
    [SerializeField]
    private string m_sDescriptionTextID = "Description";
    [SerializeField]
    private string m_sNotReadyTextID = "NotReadyToRace";
    [SerializeField]
    private string m_sRaceTimeoutTextID = "RaceTimeout";
    public string GetNPCName { get { return m_sNPCRacerBufforName; } }

    [SerializeField]
    protected float m_fMinRangeFromNPC = 50f;

    [SerializeField] protected Transform m_tPlayerStart;
    [SerializeField] protected Transform m_tOpponentStart;
    [SerializeField] protected Transform m_tStarterPoint;
    [SerializeField] protected GameObject m_Props;

    [SerializeField]
    protected AudioClip[] m_acObstaclesHitSounds;

    [Header("Entry")]
    [SerializeField]
    protected int m_iEntryFee = 0;

    [Header("Rewards")]
    [SerializeField]
    protected int m_iMoney = 0;
    [SerializeField]
    protected Ingredient[] m_Items;

    /// <summary>
    /// Seconds allowed while Underway before the race switches to TimeOut.
    /// </summary>
    [SerializeField]
    private float m_fMaxRaceTime = 30f;

    /// <summary>
    /// CooldownDays is set to this after a win; OnNewTimePeriod lowers it by one per call.
    /// </summary>
    [SerializeField]
    private int m_iDaysToCooldown = 2;

    protected RaceGate[] m_Gates;

    /// <summary>
    /// Index of the last gate each driver has passed in order, or -1 before the first gate. The two
    /// slots hold driver IDs 0 and 1.
    /// </summary>
    protected int[] m_iDriverGateIDs;
    /// <summary>
    /// 0 means the player won, 1 means the opponent won, -1 means no winner yet.
    /// </summary>
    private int m_iWinnerID = -1;
    /// <summary>
    /// -1 is the money step; 0 and up index m_Items.
    /// </summary>
    private int m_iRewardStep = -1;
    private int m_iRewardsSum = 0;
    public int CooldownDays { get; set; }

    public enum Mode
    {
        Idle,
        Preparing,
        Countdown,
        Underway,
        Finished,
        Restoring,
        TimeOut
    }

    protected Mode m_iMode;
    /// <summary>
    /// Counts up in Preparing, Underway and Restoring, and down in Countdown, Finished and TimeOut.
    /// </summary>
    private float m_fTimer = 0f;
    private float m_fRaceTime = 0f;

    public virtual void Update ()
    {
        switch (m_iMode) {
            case Mode.Preparing:
                // Called every frame in this mode, so new interaction prompts are cleared while
                // the race prepares.
                GUIInteractions.Instance.ClearInteractions("RacePreparing");

                m_fTimer += Time.deltaTime;
                if (m_fTimer > 1.0f) {
                    SetMode(Mode.Countdown);
                }
                break;

            case Mode.Countdown:
                GUIInteractions.Instance.ClearInteractions("RaceCountdown");

                m_fTimer -= Time.deltaTime;
                // Rounds up, so a timer of 2.4 shows 3 and 0.1 shows 1.
                GUIRacing.Instance.SetCountdown(true, Mathf.CeilToInt(m_fTimer));
                if (m_fTimer <= 0.0f) {
                    SetMode(Mode.Underway);
                }
                break;

            case Mode.Underway:
                m_fRaceTime += Time.deltaTime;

                m_fTimer += Time.deltaTime;
                if (m_fTimer > m_fMaxRaceTime) {
                    SetMode(Mode.TimeOut);
                }
                break;

            case Mode.Finished:
                // While reward steps remain, one reward is given each time the one-second timer
                // runs out, and then the last wait leads to Restoring. With two items the sum is
                // 3: money at step -1, then items 0 and 1, then a one-second wait. After a loss
                // the step is never below the sum minus one, so only the five-second wait runs.
                if (m_iRewardStep < (m_iRewardsSum - 1)) {
                    m_fTimer -= Time.deltaTime;
                    if (m_fTimer <= 0.0f) {
                        OnNextReward();
                    }
                } else {
                    m_fTimer -= Time.deltaTime;
                    if (m_fTimer <= 0.0f) {
                        SetMode(Mode.Restoring);
                    }
                }
                break;


            case Mode.TimeOut:
                m_fTimer -= Time.deltaTime;
                if (m_fTimer <= 0.0f) {
                    SetMode(Mode.Restoring);
                }
                break;

            case Mode.Restoring:
                m_fTimer += Time.deltaTime;
                if (m_fTimer > 1.0f) {
                    SetMode(Mode.Idle);
                }
                break;
        }
    }

    public virtual void Init()
    {
        m_iMode = Mode.Idle;

        m_Gates = GetComponentsInChildren<RaceGate>(false);
        m_iDriverGateIDs = new int[2];
        m_iDriverGateIDs[0] = m_iDriverGateIDs[1] = -1;

        m_iWinnerID = -1;

        m_fRaceTime = 0f;

        Show(false);
    }

    public virtual void Show(bool b)
    {
        foreach (RaceGate gate in m_Gates) {
            gate.Show(b);
        }
        if (m_Props != null) {
            m_Props.SetActive(b);
        }

    }

    public virtual void SetMode(Mode m)
    {
        // Every branch below runs before m_iMode changes, so code called from here still sees the
        // previous mode.
        Debug.Log("RaceMode " + m_iMode + " -> " + m);

        if (m == Mode.Preparing) {
            m_fTimer = 0f;
            m_fRaceTime = 0f;

            m_iDriverGateIDs[0] = m_iDriverGateIDs[1] = -1;
            m_iWinnerID = -1;

            GUIRacing.Instance.InitFade();
        } else if (m == Mode.Countdown) {
            m_fTimer = 3f;
            Show(true);
            SetupDrivers();
            GUIRacing.Instance.SetCountdown(true, Mathf.CeilToInt(m_fTimer));

            RaceManager.Instance.OnCountdownStarted(this);
        } else if (m == Mode.Underway) {
            m_fTimer = 0f;
            m_fRaceTime = 0f;
            OnStarted();
        } else if (m == Mode.Finished) {
            // After a win, OnFinished lowers this to one second so that the rewards begin sooner;
            // a loss keeps five seconds.
            m_fTimer = 5f;
            OnFinished();
        } else if (m == Mode.TimeOut) {
            m_fTimer = 5f;

            // A timeout counts as an opponent win, so OnFinished takes the loss branch.
            m_iWinnerID = 1;

            Player.Instance.SpeakAbility.Speak(m_sRaceTimeoutTextID);
            OnFinished();
        } else if (m == Mode.Restoring) {
            m_fTimer = 0f;
            GUIRacing.Instance.InitFade();
        } else if (m == Mode.Idle) {
            // Only a change from Restoring hides the course and calls OnRestored. Init sets Idle
            // directly without passing through here.
            if (m_iMode == Mode.Restoring) {
                Show(false);

                OnRestored();
            }
        }

        m_iMode = m;
    }

    public virtual void SetupStarter(GameObject starter)
    {
        starter.SetActive(true);
        starter.transform.position = m_tStarterPoint.position;
        starter.transform.rotation = m_tStarterPoint.rotation;
        // Keeps the opponent NPC from being turned off during the race; OnFinished lifts this
        // block.
        NPCDelayedBuffer.Instance.GetNPCByName(m_sNPCRacerBufforName, true).GetComponent<AINPC>().SetBlockTurningOff = true;
    }

    public virtual void SetupDrivers()
    {
    }

    public void OnNewTimePeriod()
    {
        // Stops at zero, so IsCooldown turns false once the days run out.
        if (CooldownDays > 0)
            CooldownDays--;
    }

    public virtual void OnStarted()
    {
        SendInfoAnalytics.Instance.AddToRace();

        GUIRacing.Instance.SetCountdown(false, 0);
        GUIRacing.Instance.SetGo(true);

        RaceManager.Instance.OnRaceStarted();
    }

    public virtual void OnFinished()
    {
        if (m_iWinnerID == 0) {
            GUIRacing.Instance.OnPlayerWon(m_fRaceTime);

            m_fTimer = 1.0f;
            m_iRewardStep = -1;
            // Step -1 is the money step, spent by OnNextReward even when m_iMoney is 0.
            m_iRewardsSum = m_Items.Length + 1;

            // The race's GameObject name identifies it to the quest system.
            QuestManager.Instance.OnQuestEvent(Quest.Event.RaceWon, name);

            CooldownDays = m_iDaysToCooldown;

            OnPlayerWon();
        } else {
            GUIRacing.Instance.OnPlayerLost();
        }

        NPCDelayedBuffer.Instance.GetNPCByName(m_sNPCRacerBufforName, true).GetComponent<AINPC>().SetBlockTurningOff = false;
    }

    public virtual void OnPlayerWon()
    {
    }

    public virtual void OnPlayerCheated()
    {
        // Counts as an opponent win, so OnFinished reports a loss and gives no rewards.
        m_fTimer = 5f;

        m_iWinnerID = 1;
        SetMode(Mode.Finished);

    }

    public virtual void OnRestored()
    {
        RaceManager.Instance.OnRestored();
    }

    protected void OnNextReward()
    {
        m_fTimer = 1.0f;

        if (m_iRewardStep == -1) {
            if (m_iMoney > 0) {
                Player.Instance.ChangeMoneyViaGameMechanic(m_iMoney);
            }
        } else {
            Ingredient item = m_Items[m_iRewardStep];
            // The amount is truncated toward zero, so 2.9 gives 2 items.
            Player.Instance.Inventory.AddItemsToInventory(item._itemData, (int)item._fAmount);

            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(item._itemData.Icon, (int)item._fAmount, true);
        }

        m_iRewardStep++;
    }

    /// <summary>
    /// Returns -1 by default, so the base race ignores every gate trigger.
    /// </summary>
    protected virtual int IdentifyDriver(Collider c)
    {
        return -1;
    }

    public virtual int OnGateTriggeredBy(RaceGate gate, Collider c)
    {
        if (m_iMode != Mode.Underway)
            return -1;

        int iDriverID = IdentifyDriver(c);
        // An unknown or out-of-range driver ID is returned unchanged, and the gate is left
        // untouched.
        if (iDriverID < 0 || iDriverID >= m_iDriverGateIDs.Length)
            return iDriverID;

        // Each gate counts at most once per driver.
        if (gate.WasVisitedBy(iDriverID))
            return iDriverID;

        // The gate number comes from the name, so "Gate_3" gives 3. A name that does not parse
        // makes int.Parse throw. The finish is the gate numbered m_Gates.Length - 1.
        int iGateID = int.Parse(gate.name.Replace("Gate_", ""));
        gate.AddVisitedDriverID(iDriverID);

        // Only the next gate in order advances a driver. A driver at gate 2 advances on Gate_3; on
        // Gate_5 nothing is counted, and the player hears a wrong-gate line.
        if (iGateID == (m_iDriverGateIDs[iDriverID] + 1)) {
            m_iDriverGateIDs[iDriverID] = iGateID;

            if (iGateID == (m_Gates.Length - 1)) {
                m_iWinnerID = iDriverID;
                SetMode(Mode.Finished);
            }
        } else {
            if (iDriverID == 0) {
                // The integer Random.Range excludes its upper bound, so the variants picked are 1
                // to 3.
                Player.Instance.SpeakAbility.Speak("Race_WrongGate_" + Random.Range(1, 4));
            }
        }

        // A missed-jump check runs for every identified driver on its first visit to a gate,
        // whether or not that gate was in order.
        if (gate.CheckForJumpOverFail(c)) {
            if (iDriverID == 0) {
                Player.Instance.SpeakAbility.Speak("Race_MissJump_" + Random.Range(1, 4));

                if (m_acObstaclesHitSounds.Length > 0) {
                    Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acObstaclesHitSounds[UnityEngine.Random.Range(0, m_acObstaclesHitSounds.Length)]);
                }
            }

            OnGateJumpMissed(iDriverID);
        }

        return iDriverID;
    }

    public virtual void OnGateJumpMissed(int iDriverID)
    {
    }

    public RaceGate GetGate(int idx)
    {
        return m_Gates[idx];
    }

    public bool IsUnderway()
    {
        // True in every mode except Idle, including Preparing and Restoring.
        return m_iMode != Mode.Idle;
    }

    public virtual bool IsPlayerPrepared()
    {
        return false;
    }

    public bool IsForNPC(string sNPCName)
    {
        return sNPCName == m_sNPCRacerName;
    }

    public bool IsCooldown()
    {
        return CooldownDays > 0;
    }

    public string NotReadyTextID { get { return m_sNotReadyTextID; } }
    public string DescriptionTextID { get { return m_sDescriptionTextID; } }

    public int MoneyReward { get { return m_iMoney; } }
    public int EntryFee { get { return m_iEntryFee; } }
    public int ItemRewardsCount { get { return m_Items.Length; } }
    public Ingredient GetItemReward(int idx) { return m_Items[idx]; }

    public bool HasItemRewards() { return m_Items.Length > 0; }
    public virtual bool IsOpponentCheating() { return false; }

    public virtual int GetCheatingItemCount() { return 0; }
}
