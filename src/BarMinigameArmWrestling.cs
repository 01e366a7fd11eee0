/*
 * An arm-wrestling minigame played as a tug of war on a value from -1 to 1, where negative favours
 * the player. Play runs through three phases: a short wait, timed wrestling and a one-second pause
 * before the result, with SetPhase switching hints and animator state on each step. During
 * wrestling the required input switches every few seconds between mashing, holding and releasing
 * the button, and the opponent pushes back at rates set by difficulty. The smoothed value drives
 * the opponent's wrestling animation blend, and each frame the opponent's body is nudged so the
 * forearm stays on the table.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BarMinigameArmWrestling : BarMinigame
{
    public enum Mode
    {
        Spam,
        Hold,
        Release,
        _MAX
    }

    public enum Phase
    {
        GetReady,
        Wrestling,
        ResultCheck,
        _MAX
    }

    [SerializeField]
    GameObject m_Hint;
    [SerializeField]
    Image m_Flash;
    [SerializeField]
    TextMeshProUGUI m_MashHint;
    [SerializeField]
    TextMeshProUGUI m_HoldHint;
    [SerializeField]
    TextMeshProUGUI m_ReleaseHint;
    [SerializeField]
    TextMeshProUGUI m_WaitHint;
    [SerializeField]
    TextMeshProUGUI m_Debug;

    [Header("Arm wrestling")]
    [SerializeField]
    float m_fGetReadyDuration = 1f;
    [SerializeField]
    float m_fMaxDuration = 10f;
    [SerializeField]
    float m_fModeSwitchInterval = 2f;
    [SerializeField]
    float m_fPlayerGainPerSpam = 0.05f;
    [SerializeField]
    float m_fNotHoldingLossRate = 0.5f;
    [SerializeField]
    float m_fNotReleasedLossRate = 0.5f;
    [SerializeField]
    float m_fOpponentSpamMul = 0.15f;

    Phase m_iPhase;
    Mode m_iMode;
    float m_fPhaseProgress;
    /// <summary>
    /// Signed balance in [-1, 1]: each player gain subtracts and each opponent gain adds, and a
    /// value of 0 or below when time runs out counts as a player win.
    /// </summary>
    float m_fWrestleSideNorm;
    float m_fWrestleSideNormSmooth;
    float m_fModeSwitchTimer = 1f;
    float m_fOpponentSpamTimer;
    float m_fOpponentSpamInterval;
    float m_fOpponentGainPerSpam = 0.05f;
    float m_fLossRateMul = 1f;
    Animator m_OpponnentAC;
    Transform m_tForeArmBone;
    Transform m_tTablePoint;
    float m_fOpponentY;

    Color m_cFlashColor = Color.white;

    public override void Init(BarManager bm, int iStakes, AINPC opponent)
    {
        base.Init(bm, iStakes, opponent);

        m_fWrestleSideNorm = 0f;

        // difficulty factor: spam interval

        m_fOpponentSpamInterval = Mathf.Lerp(1f, 0.5f, m_fDifficultyNormalized) * m_fOpponentSpamMul;
        m_OpponnentAC = opponent.Animator;

        // get out of "idle" / dancing, then set the wrestling pose
        m_OpponnentAC.SetInteger("Dancing", 0);
        m_OpponnentAC.SetInteger("Idle", 0);
        m_OpponnentAC.SetTrigger("ClearIdle");
        m_OpponnentAC.SetTrigger("ClearDancing");
        m_OpponnentAC.SetBool("ArmWrestling", true);
        m_OpponnentAC.SetFloat("WrestleNormalized", 0.5f);

        RefreshUI(ControllerSupport.Instance.IsActive());

        Flash(0f);

        // opponent strength - affects game difficulty
        FightAnimatorEventHandler af = opponent.GetComponent<FightAnimatorEventHandler>();
        if (af != null) // hitting strength is the main driver of attribute in NPC
        {
            // From here on difficulty comes from the opponent's hit damage, with 15 or more giving
            // the maximum, or a random value up to 0.5 when there is no fight handler.
            m_fDifficultyNormalized = Mathf.Clamp01(af.HitDamageNPC / 15f);
        }
        else
        {
            m_fDifficultyNormalized = UnityEngine.Random.Range(0f, 0.5f);
        }

        // Example: hit damage 7.5 gives difficulty 0.5, so the opponent gains 0.045 per push and
        // the player's losses run 1.15 times faster.
        m_fOpponentGainPerSpam = m_fPlayerGainPerSpam * Mathf.Lerp(0.8f, 1f, m_fDifficultyNormalized); // 80%~100% of player max
        m_fLossRateMul = Mathf.Lerp(1f, 1.3f, m_fDifficultyNormalized);

        // prepare stuckness fix
        m_tForeArmBone = Utils.FindTransform(opponent.transform, "lowerarm_r");
        // The forearm bone and the seat's table point are cached for the per-frame snapping, and
        // the starting height is kept so the result phase can restore it.
        m_tTablePoint = opponent.GetComponent<BarCustomer>().MySeat.TablePoint;
        m_fOpponentY = opponent.transform.position.y;

        SetPhase(Phase.GetReady);
    }

    public override void Clear()
    {
        m_OpponnentAC.SetBool("ArmWrestling", false);

        base.Clear();
    }

    public override void UpdateNow()
    {
        base.UpdateNow();

        switch (m_iPhase)
        {
            case Phase.GetReady:
                UpdateNow_GetReady();
                break;
            case Phase.Wrestling:
                UpdateNow_Wrestling();
                break;
            case Phase.ResultCheck:
                UpdateNow_ResultCheck();
                break;
        }
    }

    void SetMode(Mode m)
    {
        m_iMode = m;
        // Every mode change restarts the switch timer and flashes the screen, which fades out at 3
        // per second, about a third of a second.
        m_fModeSwitchTimer = m_fModeSwitchInterval;

        m_MashHint.enabled = m == Mode.Spam;
        m_HoldHint.enabled = m == Mode.Hold;
        m_ReleaseHint.enabled = m == Mode.Release;

        Flash(1f);
    }

    void SetPhase(Phase p)
    {
        m_fPhaseProgress = 0f;

        if (p == Phase.GetReady)
        {
            m_Hint.SetActive(true);
            m_MashHint.enabled = m_HoldHint.enabled = m_ReleaseHint.enabled = false;
            m_WaitHint.enabled = true;
        }
        else if (p == Phase.Wrestling)
        {
            m_WaitHint.enabled = false;
            SetMode(Mode.Spam);
        }
        else
        {
            // Entering the result phase ends the wrestling pose and puts the opponent back at the
            // height recorded in Init, undoing the vertical snapping.
            m_OpponnentAC.SetBool("ArmWrestling", false);

            Flash(0f);
            m_Hint.SetActive(false);

            // hack to make sure after a loss/tie transition, NPC has not moved closer/sunk into the table
            Opponent.transform.position = new Vector3(Opponent.transform.position.x, m_fOpponentY, Opponent.transform.position.z);
        }
        m_iPhase = p;
    }

    void UpdateNow_GetReady()
    {
        m_fPhaseProgress += Time.deltaTime;
        if (m_fPhaseProgress >= m_fGetReadyDuration)
        {
            SetPhase(Phase.Wrestling);
        }

        SnapYToTableFix();
        SnapZToTableFix();
    }

    void UpdateNow_Wrestling()
    {
        m_fPhaseProgress += Time.deltaTime;

        if (m_cFlashColor.a > 0f)
        {
            m_cFlashColor.a -= Time.deltaTime * 3f;
            if (m_cFlashColor.a < 0f)
            {
                m_cFlashColor.a = 0f;
            }
            m_Flash.color = m_cFlashColor;
        }

        if (m_fPhaseProgress >= m_fMaxDuration)
        {
            SetPhase(Phase.ResultCheck);
        }
        else
        {
            m_fModeSwitchTimer -= Time.deltaTime;
            if (m_fModeSwitchTimer <= 0f)
            {
                RandomizeMode();
            }
            else
            {
                if (m_iMode == Mode.Spam)
                {
                    // Each press pushes by a fixed step; against the example opponent, 0.045 every
                    // 0.1125 seconds is 0.4 per second, so the player must mash 8 times a second
                    // to break even.
                    if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItemAdditional))
                    {
                        m_fWrestleSideNorm -= m_fPlayerGainPerSpam;
                    }

                    m_fOpponentSpamTimer -= Time.deltaTime;
                    if (m_fOpponentSpamTimer <= 0f)
                    {
                        // The opponent's next push comes after 80% to 120% of the interval, and
                        // the timer keeps running only while in spam mode.
                        m_fOpponentSpamTimer = UnityEngine.Random.Range(m_fOpponentSpamInterval * 0.8f, m_fOpponentSpamInterval * 1.2f);

                        m_fWrestleSideNorm += m_fOpponentGainPerSpam;
                    }
                }
                else if (m_iMode == Mode.Hold)
                {
                    // In hold mode, letting go drifts toward the opponent at the difficulty-scaled
                    // rate and holding pushes back at the base rate; release mode is the mirror
                    // image.
                    if (!SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItemAdditional))
                    {
                        m_fWrestleSideNorm += Time.deltaTime * m_fNotHoldingLossRate * m_fLossRateMul;
                    }
                    else
                    {
                        m_fWrestleSideNorm -= Time.deltaTime * m_fNotHoldingLossRate;
                    }
                }
                else if (m_iMode == Mode.Release)
                {
                    if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItemAdditional))
                    {
                        m_fWrestleSideNorm += Time.deltaTime * m_fNotReleasedLossRate * m_fLossRateMul;
                    }
                    else
                    {
                        m_fWrestleSideNorm -= Time.deltaTime * m_fNotReleasedLossRate;
                    }
                }
                //
                m_fWrestleSideNorm = Mathf.Clamp(m_fWrestleSideNorm, -1f, 1f);
            }
        }
        // The shown value catches up at 2 per second and is mapped from [-1, 1] to the animator's
        // [0, 1], so -1 becomes 0 and 0 becomes 0.5.
        m_fWrestleSideNormSmooth = Mathf.MoveTowards(m_fWrestleSideNormSmooth, m_fWrestleSideNorm, Time.deltaTime * 2f);
        m_OpponnentAC.SetFloat("WrestleNormalized", (m_fWrestleSideNormSmooth + 1f) * 0.5f);
        m_Debug.text = (int) (m_fWrestleSideNorm * 100f) + "%";

        // Snapping is skipped on the frame the phase switches to ResultCheck, so it cannot undo
        // the height SetPhase just restored.
        if (m_iPhase == Phase.Wrestling)
        {
            SnapYToTableFix();
            SnapZToTableFix();
        }
    }

    void UpdateNow_ResultCheck()
    {
        m_fPhaseProgress += Time.deltaTime;

        // wait a moment then decide for winner
        if (m_fPhaseProgress >= 1f)
        {
            // An exact 0 counts as a win, so this game never ends in a tie.
            if (m_fWrestleSideNorm <= 0f)
            {
                OnWin();
            }
            else
            {
                OnLoose();
            }
        }
    }

    void RandomizeMode()
    {
        // The next mode is always one of the other two, each with a 50% chance, so the same mode
        // never repeats.
        if (m_iMode == Mode.Spam)
        {
            SetMode(Utils.Chance(50) ? Mode.Hold : Mode.Release);
        }
        else if (m_iMode == Mode.Hold)
        {
            SetMode(Utils.Chance(50) ? Mode.Spam : Mode.Release);
        }
        else // release
        {
            SetMode(Utils.Chance(50) ? Mode.Spam : Mode.Hold);
        }

        PlayRandomSound("Strain");
        Opponent.SpeakAblity.SnarlRandomly();
    }

    void RefreshUI(bool bController)
    {
        SettingsControls.InputActionBinding b = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.UseItemAdditional);

        // The hint text is built once in Init, so a later switch between controller and keyboard
        // does not update the shown button.
        if (bController)
        {
            m_MashHint.text = LocalizedTexts.Get("Bar_ArmWrestling_Mash") + " <sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(b.m_sGamepadInput) + ">";
            m_HoldHint.text = LocalizedTexts.Get("Bar_ArmWrestling_Hold") + " <sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(b.m_sGamepadInput) + ">";
        }
        else
        {
            m_MashHint.text = LocalizedTexts.Get("Bar_ArmWrestling_Mash") + " " + LocalizedTexts.NameOfKey(b.m_iPrimary);
            m_HoldHint.text = LocalizedTexts.Get("Bar_ArmWrestling_Hold") + " " + LocalizedTexts.NameOfKey(b.m_iPrimary);
        }
        m_ReleaseHint.text = LocalizedTexts.Get("Bar_ArmWrestling_Release");
        m_WaitHint.text = LocalizedTexts.Get("Bar_ArmWrestling_Wait");
    }

    void Flash(float fAmount)
    {
        m_cFlashColor.a = fAmount;
        m_Flash.color = m_cFlashColor;
    }

    void SnapYToTableFix()
    {
        // Moves the opponent vertically so the forearm bone sits 0.06 above the table point.
        float yOffset = m_tTablePoint.position.y + 0.06f - m_tForeArmBone.position.y;
        Opponent.transform.position += Vector3.up * yOffset;
    }

    void SnapZToTableFix()
    {
        // Moves the opponent horizontally so the forearm sits 0.1 behind the table point along the
        // table's forward; y is zeroed to leave height to the vertical snap.
        Vector3 zOffset = m_tTablePoint.position - m_tTablePoint.forward * 0.1f - m_tForeArmBone.position;
        zOffset.y = 0f;
        Opponent.transform.position += zOffset;
    }
}
