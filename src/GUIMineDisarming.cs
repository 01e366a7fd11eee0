/*
 * Runs a timed bolt puzzle. Each bolt starts one or two steps left or right of center. Left click
 * or the right trigger nudges the hovered bolt right, and right click or the left trigger nudges
 * it left, until every bolt is centered. The countdown starts at the first nudge, and the progress
 * image shows the share of time left. Reaching zero raises OnFailureEvent, centering all bolts
 * raises OnSuccessEvent, and only one of them fires per Open. With a mouse, the hovered bolt comes
 * from a UI raycast every frame; with a gamepad, the bumpers cycle a highlighted bolt.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIMineDisarming : GUIWindow
{
    /// <summary>
    /// Horizontal distance, in anchored units, that one offset step moves a bolt image.
    /// </summary>
    [SerializeField] private float      m_fBoltStep = 15;
    [SerializeField] private float      m_fTimeToSolve = 4f;
    [SerializeField] private float      m_fTimeBonusIfDrunk = 1.5f;
    [SerializeField] private float      m_fTimeBonusControllers = 1f;

    [SerializeField] private RectTransform[]            m_rtBoltButtons = null;
    [SerializeField] private Image                      m_Progress = null;
    [SerializeField] private GameObject                 m_DrunkHint = null;
    [SerializeField] private AudioClip[]                m_acScrewClips = null;
    [SerializeField] private AudioClip                  m_acSuccessClip = null;
    [SerializeField] private GameObject                 m_AdditionalControllerHint = null;
    public Action                       OnSuccessEvent { get; set; } = null;
    public Action                       OnFailureEvent { get; set; } = null;

    /// <summary>
    /// Signed offset of each bolt from center, kept within -2 to 2; zero means centered.
    /// </summary>
    private int[]                       m_iOffsets = null;
    private RectTransform[]             m_rtBolts = null;
    private GameObject[]                m_Selections = null;

    /// <summary>
    /// Index of the bolt that clicks act on, or -1 for none.
    /// </summary>
    private int                         m_iHoveredBoltID = -1;
    /// <summary>
    /// Seconds left; counts down only after m_bStarted is set.
    /// </summary>
    private float                       m_fTimer = 4f;
    private float                       m_fTimerTotal = 4f;
    private bool                        m_bStarted;
    private bool                        m_bCompleted;

    public override void                Open()
    {
        base.Open();
        
        // Setup builds the selection array that RefreshHints reads, so Setup must come first.
        Setup();
        RefreshHints();
        ControllerSupport.Instance.OnActivatedEvent += OnGamepadInUse;
        ControllerSupport.Instance.OnDeactivatedEvent += OnMouseInUse;
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnLeftBumper;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnRightBumper;
    }

    public override void                Close()
    {
        base.Close();
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnActivatedEvent -= OnGamepadInUse;
            ControllerSupport.Instance.OnDeactivatedEvent -= OnMouseInUse;
            ControllerSupport.Instance.OnLeftBumperActionEvent -= OnLeftBumper;
            ControllerSupport.Instance.OnRightBumperActionEvent -= OnRightBumper;
        }
    }

    private void                        Update()
    {
        // Once success or failure is decided, input and the timer stop and the progress bar keeps
        // its last value.
        if (m_bCompleted)
            return;

        CheckForHoveredBoltButton();
        if (ControllerSupport.Instance.IsActive())
        {
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_RT))
                OnClickLMB();
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_LT))
                OnClickRMB();
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
                OnClickLMB();
            if (Input.GetMouseButtonDown(1))
                OnClickRMB();
        }

        // The clock stays frozen until the first nudge, so the bar stays full while the player
        // inspects the bolts.
        if (m_bStarted)
        {
            m_fTimer -= Time.deltaTime;
            if (m_fTimer <= 0)
            {
                m_fTimer = 0;
                OnFailed();
            }
        }

        // For example, a total of 6.5 s with 3.25 s left fills half the bar.
        m_Progress.fillAmount = m_fTimer / m_fTimerTotal;
    }

    private void                        Setup()
    {
        m_bStarted = m_bCompleted = false;
        // Time budget is the base plus the drunk bonus plus the controller bonus, e.g. 4 + 1.5 + 1
        // = 6.5 s with the default values. The total is kept so the bar can show the fraction
        // left.
        m_fTimer = m_fTimeToSolve;
        if (Player.Instance.IsDrunk)
        {
            m_fTimer += m_fTimeBonusIfDrunk;
        }

        if (ControllerSupport.Instance.IsActive())
        {
            m_fTimer += m_fTimeBonusControllers;
        }

        m_fTimerTotal = m_fTimer;

        m_iOffsets = new int[m_rtBoltButtons.Length];
        m_rtBolts = new RectTransform[m_rtBoltButtons.Length];
        m_Selections = new GameObject[m_rtBoltButtons.Length];

        for (int i = 0; i < m_iOffsets.Length; i++)
        {
            // Range(1, 3) on ints excludes 3, so the size is 1 or 2, and Utils.Chance(50) picks
            // the sign; no bolt starts centered.
            m_iOffsets[i] = UnityEngine.Random.Range (1, 3) * (Utils.Chance(50) ? 1 : -1);
            m_rtBolts[i] = m_rtBoltButtons[i].Find ("Image").GetComponent<RectTransform>();
            m_Selections[i] = m_rtBoltButtons[i].Find ("Selection").gameObject;
        }
        RefreshFromOffsets ();
        RefreshSelections();
        // The hint is shown only when the player is not drunk.
        m_DrunkHint.SetActive(!Player.Instance.IsDrunk);

        if(ControllerSupport.Instance.IsActive())
        {
            // With a gamepad, the first bolt starts selected because there is no pointer to hover
            // with.
            m_iHoveredBoltID = 0;
        }
    }

    /// <summary>
    /// Places each bolt image at offset times step; with the default step of 15, an offset of -2
    /// sits 30 units left of center.
    /// </summary>
    private void                        RefreshFromOffsets()
    {
        for (int i = 0; i < m_iOffsets.Length; i++)
            m_rtBolts[i].anchoredPosition = Vector2.right * m_iOffsets[i] * m_fBoltStep;
    }

    /// <summary>
    /// A nudge that leaves any bolt off center plays a random screw sound; once all offsets are
    /// zero the puzzle succeeds.
    /// </summary>
    private void                        CheckForCompletion()
    {
        bool allOffsetsCompleted = true;
        for (int i = 0; i < m_iOffsets.Length; i++)
        {
            if (m_iOffsets[i] != 0)
            {
                allOffsetsCompleted = false;
            }
        }

        if(allOffsetsCompleted)
        {
            OnCompleted();
        }
        else
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acScrewClips[UnityEngine.Random.Range (0, m_acScrewClips.Length)]);
    }

    /// <summary>
    /// Mouse mode only: clears the hover, raycasts the UI at the mouse position and takes the first
    /// hit with a RectTransform. A bolt counts as hovered only when that hit is the bolt button
    /// itself, so a child or overlapping element on top blocks it. In gamepad mode, the index set
    /// by the bumpers is left alone.
    /// </summary>
    private void                        CheckForHoveredBoltButton()
    {
        if (!ControllerSupport.Instance.IsActive())
        {
            m_iHoveredBoltID = -1;
            PointerEventData pointer = new PointerEventData(EventSystem.current)
            {
                pointerId = -1
            };
            pointer.position = Input.mousePosition;

            System.Collections.Generic.List<RaycastResult> raycastResults = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);
            RectTransform result = null;
            for (int i = 0; i < raycastResults.Count; i++)
            {
                result = raycastResults[i].gameObject.GetComponent<RectTransform>();
                if (result)
                {
                    break;
                }
            }
            if (result)
                for (int i = 0; i < m_iOffsets.Length; i++)
                    if (result == m_rtBoltButtons[i])
                    {
                        m_iHoveredBoltID = i;
                        break;
                    }
        }
    }

    private void                        OnClickLMB()
    {
        // Moves the hovered bolt one step right, clamped at 2. Even a clamped nudge plays the
        // screw sound and starts the clock.
        if (m_iHoveredBoltID != -1)
        {
            m_iOffsets[m_iHoveredBoltID]++;
            if (m_iOffsets[m_iHoveredBoltID] > 2)
                m_iOffsets[m_iHoveredBoltID] = 2;
            RefreshFromOffsets();
            CheckForCompletion();
            m_bStarted = true;
        }
    }

    private void                        OnClickRMB()
    {
        // Same as OnClickLMB but toward the left, clamped at -2.
        if (m_iHoveredBoltID != -1)
        {
            m_iOffsets[m_iHoveredBoltID]--;
            if (m_iOffsets[m_iHoveredBoltID] < -2)
                m_iOffsets[m_iHoveredBoltID] = -2;
            RefreshFromOffsets();
            CheckForCompletion();
            m_bStarted = true;
        }
    }

    private void                        OnCompleted()
    {
        // The shared m_bCompleted flag lets only the first of success or failure raise its event.
        if(m_bCompleted)
            return;

        m_bCompleted = true;
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acSuccessClip);
        OnSuccessEvent?.Invoke();
    }

    private void                        OnFailed()
    {
        if(m_bCompleted)
            return;

        m_bCompleted = true;
        OnFailureEvent?.Invoke();
    }

    /// <summary>
    /// Cycles the gamepad selection left with wraparound, so bolt 0 goes to the last bolt.
    /// </summary>
    private void                        OnLeftBumper()
    {
        m_iHoveredBoltID--;
        if (m_iHoveredBoltID < 0)
        {
            m_iHoveredBoltID = m_rtBoltButtons.Length - 1;
        }
        RefreshSelections();
    }

    private void                        OnRightBumper()
    {
        m_iHoveredBoltID++;
        if (m_iHoveredBoltID >= m_rtBoltButtons.Length)
        {
            m_iHoveredBoltID = 0;
        }
        RefreshSelections();
    }

    /// <summary>
    /// Switching to a gamepad selects the first bolt.
    /// </summary>
    private void                        OnGamepadInUse()
    {
        m_iHoveredBoltID = 0;
        RefreshHints();
    }

    private void                        OnMouseInUse()
    {
        m_iHoveredBoltID -= -1;
        RefreshHints();
    }

    private void                        RefreshHints()
    {
        m_AdditionalControllerHint.SetActive(ControllerSupport.Instance.IsActive());
        RefreshSelections();
    }

    /// <summary>
    /// Clears every highlight, then highlights the selected bolt only in gamepad mode and only when
    /// the index is valid.
    /// </summary>
    private void                        RefreshSelections()
    {
        for (int i = 0; i < m_Selections.Length; i++)
        {
            m_Selections[i].SetActive(false);
        }

        if (!ControllerSupport.Instance.IsActive() || m_iHoveredBoltID == -1)
        {
            return;
        }

        m_Selections[m_iHoveredBoltID].SetActive(true);
    }
}
