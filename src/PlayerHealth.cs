/*
 * Adapts the shared Health logic for the player. Incoming damage is ignored in immortal mode and
 * scaled by an alcohol multiplier while drunk, and HP and the damage mode are mirrored into the
 * player's animator. On death it kills and disables the puppet and triggers the death animation.
 * It then takes the camera from its controller, picks a random sunken and tilted end pose, speaks
 * a random death line, and shows the game-over screen with cause, age and survival time. Update
 * then eases the camera to that pose over about 1.25 seconds and disables this component.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class PlayerHealth : Health {

    private Animator m_Animator = null;
    private Vector3 m_vStartPos = Vector3.zero;
    private Vector3 m_vTargetPos = Vector3.zero;
    private Quaternion m_qStartRot = Quaternion.identity;
    private Quaternion m_qTargetRot = Quaternion.identity;

    private Transform m_tCamera = null;
    private float m_fDeathFade = 0.0f;

    [SerializeField] private AnimationCurve m_cDeathFadeCurve = null;

    public float AlcoholArmorMul
    {
        get;
        set;
    } = 1.0f;

    /// <summary>
    /// Cached hash of the animator parameter that receives the damage mode as an int.
    /// </summary>
    private int _damageIntAnimator = Animator.StringToHash("DamageMode");

    protected override void Start()
    {
        base.Start();
        // Relies on Player.Awake having set Instance and its Animator before this Start.
        m_Animator = Player.Instance.Animator;
    }

    private void Update()
    {
        if (IsDead())
        {
            UpdateDeath();
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        var p = Player.Instance.PuppetMaster;

        p.Kill();
        p.mode = PuppetMaster.Mode.Disabled;

        m_Animator.SetFloat("Health", 0);
        m_Animator.SetTrigger("Death");
        
        Debug.Log("---------- DEATH HAS COME FOR KASIMIR ---------------");

        // The controller is turned off so UpdateDeath alone moves the camera.
        CameraController.Instance.enabled = false;
        m_tCamera = CameraController.Instance.transform;

        m_vStartPos = m_tCamera.position;
        m_qStartRot = m_tCamera.rotation;

        // The end position is 1.2 units down plus up to 1 unit sideways.
        m_vTargetPos = m_vStartPos + Vector3.down * 1.2f +  m_tCamera.right * Random.Range(-1.0f, 1.0f);
        // The end rotation moves 20% toward a random rotation, then rolls up to 30° either way
        // about the view axis.
        m_qTargetRot = Quaternion.Lerp(m_qStartRot, Random.rotation, 0.2f);
        m_qTargetRot = Quaternion.AngleAxis(Random.Range(-30.0f,30.0f), m_tCamera.forward) * m_qTargetRot;

        int iDeathSayings = LocalizedTexts.GetCount("Death_");
        if (iDeathSayings > 0)
        {
            // The upper bound is exclusive, so with 3 sayings the keys are Death_1 to Death_3.
            GetComponent<SpeakAbility>().Speak("Death_" + Random.Range(1, iDeathSayings+1), 4.0f);
        }

        GUIManager.Instance.ShowPhysiologyUI(false);
        // The cause text is keyed by the last damage mode recorded in the base class.
        string sDeath = LocalizedTexts.Get("DeathCause_" + m_iLastDamageMode);
        string sAge = LocalizedTexts.Get("DiedAtAge") + " " + GetAgeStat();
        string sSurvival = LocalizedTexts.Get("SurvivedFor") + " " + GetSurvivalTimeStat();

        GUIManager.Instance.GameOver.SetupAndShow(sDeath, sAge, sSurvival);
    }

    public override void DealDamage(DamageMode mode, float fAmount)
    {
        if (CustomModeManager.Instance.GetImmortality)
        {
            return;
        }

        // For example, 10 damage with a multiplier of 0.5 while drunk deals 5.
        base.DealDamage(mode, fAmount * GetAlcoholArmorMul());

        // The animator and OnRefresh listeners see HP after the base class applied the damage.
        RefreshHPStatus();

        m_Animator.SetInteger(_damageIntAnimator, (int)mode); 
    }

    public void RefreshHPStatus()
    {
        m_Animator.SetFloat("Health", HP);
        OnRefresh?.Invoke();
    }

    string GetAgeStat()
    {
        string sAge = "" + Player.Instance.Physiology.Age;
        if (LocalizedTexts.ms_sLocale == "PL")
        {
            // In the PL locale, ages ending in 2, 3 or 4 use the Years2 text. For example, 23
            // gives Years2 and 25 gives Years.
            if (sAge.EndsWith("2") || sAge.EndsWith("3") || sAge.EndsWith("4"))
            {
                sAge = sAge + " " + LocalizedTexts.Get("Years2");
            }
            else
            {
                sAge = sAge + " " + LocalizedTexts.Get("Years");
            }
        }
        else
        {
            sAge = sAge + " " + LocalizedTexts.Get("Years");
        }
        return sAge;
    }

    string GetSurvivalTimeStat()
    {
        int dSurvivedDays = TimeController.Instance.SurvivedDays;

        string sDays = "";

        // 0 days gives OnlyAMoment and 1 gives "1 " plus Month. Larger counts use Months, and a
        // negative count returns an empty string.
        if (dSurvivedDays == 0)
        {
            sDays = LocalizedTexts.Get("OnlyAMoment");
        }
        else if (dSurvivedDays > 0)
        {
            sDays = sDays + dSurvivedDays + " ";
            if (dSurvivedDays == 1)
            {
                sDays += LocalizedTexts.Get("Month");
            }
            else
            {
                sDays += LocalizedTexts.Get("Months");
            }
        }

        return sDays;
    }

    private void UpdateDeath()
    {
        // Advances 0.8 per second, so the fade completes in about 1.25 seconds.
        m_fDeathFade += Time.smoothDeltaTime * 0.8f;
        if (m_fDeathFade >= 1.0f)
        {
            m_fDeathFade = 1.0f;
            // Disabling stops Update, but the final pose is still applied below in this same
            // frame.
            this.enabled = false;
        }
        // The curve shapes the easing; position and rotation share the same evaluated value.
        m_tCamera.position = Vector3.Lerp(m_vStartPos, m_vTargetPos, m_cDeathFadeCurve.Evaluate(m_fDeathFade));
        m_tCamera.rotation = Quaternion.Lerp(m_qStartRot, m_qTargetRot, m_cDeathFadeCurve.Evaluate(m_fDeathFade));
    }

    private float GetAlcoholArmorMul()
    {
        // The multiplier applies only while Player.IsDrunk is true; sober damage is unscaled.
        return Player.Instance.IsDrunk
            ? AlcoholArmorMul
            : 1.0f;
    }
}
