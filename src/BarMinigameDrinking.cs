/*
 * Runs a drinking contest with the NPC opponent. A pour animation fills the shot, the opponent
 * raises a glass, and the player must take their own glass before a short timer runs out or lose.
 * Phase changes come from animation events (DonePouring, DoneGulping) and from the player's
 * interaction on the glass; SetPhase sets the glass objects, hint and animator triggers for each
 * phase. Each completed shot increases the camera sway, the NPC spine sway and the player's drunk
 * level until the shot target, scaled by difficulty, is reached. Clear resets the shake and drunk
 * level and reparents the opponent glass back to this object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Steamworks;

public class BarMinigameDrinking : BarMinigame
{
    [Header("Drinking")]
    [SerializeField] int m_iMinShots = 3;
    [SerializeField] int m_iMaxShotsFromRep = 7;
    [SerializeField] float m_fTimeToGrabGlass = 2.0f;

    /// <summary>
    /// Added to the sway strength and the drunk level after each non-final shot, so both stay zero
    /// during the first round.
    /// </summary>
    [SerializeField] private float m_fDistorionPerShot = 0.1f;
    [SerializeField] private float m_fDrunkLevelPerShot = 0.1f;

    [SerializeField] private GameObject m_PlayerGlass = null; 
    [SerializeField] private GameObject m_OpponentGlassInHand = null;
    [SerializeField] private GameObject m_OpponentGlassTable = null;
    [SerializeField] private GameObject m_Hint = null; 

    // UI
    [SerializeField] private Image m_Flash = null;
    [SerializeField] private Image m_TimerBar = null;
    [SerializeField] private TextMeshProUGUI m_HintText = null;


    public enum Phase
    {
        Pouring,
        TryingToDrink,
        Gulping,
        _MAX,
    }
    private Phase m_iPhase;
    private float m_fPhaseProgress;
    private int m_iShotsToSuccess = 5;
    private int m_iShotsSoFar = 0;
    private float m_fGlassDistortionPower = 0.0f;
    private float m_fDrunkVisionPower = 0.0f;
    private Color m_cFlashColor = Color.white;

    private Animator m_OpponnentAC;
    private Animator m_MyAC;
    private CameraController m_CC;
    private Transform m_tNPCSpineBone;

    /// <summary>
    /// Sway shape: two sinusoids with amplitudes m_A1 and m_A2 and rates m_P1 and m_P2, with the
    /// phase advanced by m_fSinRate per second.
    /// </summary>
    public float m_fSinRate = 1.0f;

    public float m_A1 = 0.2f;
    public float m_P1 = 1.0f;

    public float m_A2 = 0.35f;
    public float m_P2 = 1.5f;
    private float m_fSinTimer = 0.0f;
    private Vector3 m_vCamAimDistorion = Vector3.zero;


    public override void Init(BarManager bm, int iStakes, AINPC opponent)
    {
        base.Init(bm, iStakes, opponent);

        // Shot target with the defaults (3 minimum, 7 from reputation) and difficulty 0.5: Lerp
        // gives 3.5, ceiled to 4, so 7 shots are needed. Mathf.Lerp clamps its factor, so the
        // target stays between 3 and 10.
        m_iShotsToSuccess = m_iMinShots + Mathf.CeilToInt(Mathf.Lerp(0.0f, m_iMaxShotsFromRep, m_fDifficultyNormalized));
        m_iShotsSoFar = 0;

        m_OpponnentAC = opponent.Animator;
        // Resets the opponent's dancing and idle animation state before the contest starts.
        m_OpponnentAC.SetInteger("Dancing", 0);
        m_OpponnentAC.SetInteger("Idle", 0);
        m_OpponnentAC.SetTrigger("ClearIdle");
        m_OpponnentAC.SetTrigger("ClearDancing");

        m_MyAC = GetComponent<Animator>();

        m_CC = CameraController.Instance;
        // Hands camera aim shake over to this minigame; Clear turns it back off.
        m_CC.ExternalAimShake = true;

        // Position between player and AI
        Vector3 vPos = 0.5f * (opponent.GetComponent<BarCustomer>().MySeat.TablePoint.position + Player.Instance.InputBasedMovementController.SitPoint.GetComponentInParent<FurnitureSeat>().TablePoint.position);
        transform.position = vPos;

        // The opponent glass rides on the NPC's right-hand bone at a fixed local pose. It stays
        // hidden, with the table copy shown, until the opponent drinks.
        Transform t = Utils.FindTransform(opponent.transform, "hand_r");
        m_OpponentGlassInHand.transform.parent = t;
        m_OpponentGlassInHand.transform.localPosition = new Vector3(0.028f, 0.096f, 0.0126f);
        m_OpponentGlassInHand.transform.localEulerAngles = new Vector3(3.442f, 89.91f, 74.66f);
        m_OpponentGlassInHand.SetActive(false);
        m_OpponentGlassTable.SetActive(true);

        m_tNPCSpineBone = Utils.FindTransform(opponent.transform, "spine_01");

        // HINT
        SettingsControls.InputActionBinding binding = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Interact);
        // With a controller active, the hint shows a gamepad button sprite; otherwise it shows the
        // key name of the Interact binding.
        if (ControllerSupport.Instance.IsActive())
            m_HintText.text = LocalizedTexts.Get("Bar_Drinking_GrabGlass") + " (<sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(binding.m_sGamepadInput) + ">)";
        else
            m_HintText.text = LocalizedTexts.Get("Bar_ArmWrestling_Mash") + " (" + LocalizedTexts.NameOfKey(binding.m_iPrimary) + ")";         

        Flash(0.0f);
        m_Hint.SetActive(false);

        SetPhase(Phase.Pouring);
    }

    public override void Clear()
    {
        base.Clear();

        m_OpponentGlassInHand.transform.parent = transform;
        m_CC.SetExternalAimShake(Vector3.zero);
        m_CC.ExternalAimShake = false;
        Player.Instance.SetDrunkLevel(0.0f);
    }

    public override void UpdateNow()
    {
        base.UpdateNow();

        switch (m_iPhase)
        {
            case Phase.Pouring: UpdateNow_Pouring(); break;
            case Phase.TryingToDrink: UpdateNow_Drinking(); break;
            case Phase.Gulping: UpdateNow_Gulping(); break;
        }

        // Distort player vision for being drunk 
        Player.Instance.SetDrunkLevel(m_fDrunkVisionPower);

        // x sums two sines at full rate, while y sums cosines at half rate, giving a looping
        // wobble. Scaling by m_fGlassDistortionPower keeps it at zero until the first shot is
        // done.
        m_fSinTimer += Time.deltaTime * m_fSinRate;
        m_vCamAimDistorion.x = (m_A1 * Mathf.Sin(m_fSinTimer * m_P1)) + (m_A2 * Mathf.Sin(m_fSinTimer * m_P2));
        m_vCamAimDistorion.y = (m_A1 * Mathf.Cos(m_fSinTimer * m_P1 * 0.5f)) + (m_A2 * Mathf.Cos(m_fSinTimer * m_P2 * 0.5f));
        m_CC.SetExternalAimShake(m_vCamAimDistorion * m_fGlassDistortionPower);

        // Fade out effects
        if (m_cFlashColor.a > 0.0f)
        {
            // Flash alpha fades by 3 per second, so a full flash disappears in about a third of a
            // second.
            m_cFlashColor.a -= Time.deltaTime * 3.0f;
            if (m_cFlashColor.a < 0.0f)
            {
                m_cFlashColor.a = 0.0f;
            }
            m_Flash.color = m_cFlashColor;
        }
    }

    private void LateUpdate()
    {
        // LateUpdate runs after the Animator has posed the skeleton, so the spine sway is added on
        // top of the animated pose each frame.
        m_tNPCSpineBone.Rotate(m_vCamAimDistorion.x * m_fGlassDistortionPower, 0, m_vCamAimDistorion.y * m_fGlassDistortionPower, Space.Self);
    }

    public override void UpdateInteractions()
    {
        base.UpdateInteractions();
        // Drinking interactions are rebuilt on each call. The Drink option exists only while
        // waiting to drink and aiming at the player's glass.
        GUIInteractions.Instance.ClearInteractions("Drinking");

        if (m_iPhase == Phase.TryingToDrink && CameraController.Instance.AimedAt == m_PlayerGlass)
        {
            GUIInteractions.Instance.SetInteraction(new Interaction("Drink", m_PlayerGlass, OnElementPickedByPlayer));
        }
    }

    private void OnElementPickedByPlayer()
    {
        // Callback form of the pick: forwards only if the aimed object carries a
        // BarMinigameElement.
        if (CameraController.Instance.AimedAt)
        {
            BarMinigameElement bme = CameraController.Instance.AimedAt.GetComponent<BarMinigameElement>();
            if (bme != null)
            {
                OnElementPickedByPlayer(bme.gameObject);
            }
        }
    }

    public override void OnElementPickedByPlayer(GameObject element)
    {
        base.OnElementPickedByPlayer(element);

        // Picks outside TryingToDrink are ignored, so grabbing the glass while pouring or gulping
        // does nothing.
        if (m_iPhase == Phase.TryingToDrink)
        {
            SetPhase(Phase.Gulping);            
        }
    }

    private void SetPhase(Phase p)
    {
        m_fPhaseProgress = 0.0f;
        if (p == Phase.Pouring)
        {
            m_MyAC.SetTrigger("Pour");

            m_OpponentGlassInHand.SetActive(false);
            m_OpponentGlassTable.SetActive(true);

            m_Hint.SetActive(false);
        }
        else if (p == Phase.TryingToDrink)
        {
            m_OpponnentAC.SetTrigger("Cheers");

            m_OpponentGlassInHand.SetActive(true);
            m_OpponentGlassTable.SetActive(false);

            m_Hint.SetActive(true);
        }
        else if (p == Phase.Gulping)
        {
            m_MyAC.SetTrigger("Gulp");

            m_OpponentGlassInHand.SetActive(false);
            m_OpponentGlassTable.SetActive(true);

            m_Hint.SetActive(false);

            // Random.Range with integers excludes the upper bound, so the toast line index is 4 to
            // 12.
            Player.Instance.SpeakAbility.Speak("WeddingToast_" + Random.Range(4, 13));
        }

        m_iPhase = p;
    }

    public void OnAnimEvent_DonePouring()
    {
        SetPhase(Phase.TryingToDrink);
    }

    /// <summary>
    /// Called by the gulp animation's event. The win check comes before the effects grow, so the
    /// final shot does not raise them.
    /// </summary>
    public void OnAnimEvent_DoneGulping()
    {
        m_iShotsSoFar += 1;
        if (m_iShotsSoFar >= m_iShotsToSuccess)
        {
            OnWin();
        }
        else
        {
            m_fGlassDistortionPower += m_fDistorionPerShot;
            m_fDrunkVisionPower += m_fDrunkLevelPerShot;

            SetPhase(Phase.Pouring);
        }
    }

    public void OnAnimEvent_Audio(string sID)
    {
        PlayRandomSound(sID);
    }

    private void UpdateNow_Pouring()
    {
    }

    private void UpdateNow_Drinking()
    {
        m_fPhaseProgress = m_fPhaseProgress + Time.deltaTime;
        // Not grabbing the glass within m_fTimeToGrabGlass loses the contest.
        if (m_fPhaseProgress > m_fTimeToGrabGlass)
        {
            OnLoose();
        }

        // After 1.9 s, the opponent glass returns to the table if it is still held.
        if (m_OpponentGlassInHand.activeSelf == true && m_fPhaseProgress > 1.9f)
        {
            // Open hand from too many drinks
            m_OpponentGlassInHand.SetActive(false);
            m_OpponentGlassTable.SetActive(true);
        }

        // With a 2 s limit, the bar is at 0.75 half a second into the phase.
        m_TimerBar.fillAmount = 1.0f - (m_fPhaseProgress / m_fTimeToGrabGlass);
    }

    private void UpdateNow_Gulping()
    {
    }

    /// <summary>
    /// Sets the flash alpha immediately; UpdateNow fades it back to zero.
    /// </summary>
    private void Flash(float fAmount)
    {
        m_cFlashColor.a = fAmount;
        m_Flash.color = m_cFlashColor;
    }    
}
