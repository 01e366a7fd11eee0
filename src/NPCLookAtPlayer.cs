/*
 * Makes an NPC notice the camera when it is close and in front, turning the head toward it and, in
 * FacePlayer mode, the body too, and blinking the eyes through blend shapes. Refresh samples the
 * camera position and decides whether the player is noticed; Update turns the body and fades the
 * head weight in or out; LateUpdate applies the head rotation after animation and measures how far
 * the head is turned for the next Update. GlanceAtPlayer moves only the head, and IgnorePlayer
 * moves neither head nor body.
 */
using UnityEngine;

public class NPCLookAtPlayer : MonoBehaviour
{
    public enum Mode
    {
        FacePlayer,
        GlanceAtPlayer,
        IgnorePlayer
    }

    [SerializeField]
    private Mode m_iMode = Mode.FacePlayer;

    /// <summary>
    /// Distance from the head to the camera within which the player can be noticed.
    /// </summary>
    [SerializeField]
    private float m_fNoticeRange = 4f;
    /// <summary>
    /// Head turn in degrees, measured on the horizontal plane, beyond which FacePlayer starts
    /// turning the body.
    /// </summary>
    [SerializeField]
    private float m_fMaxHeadTurnAngle = 30f;
    [SerializeField]
    private float m_fTurnRate = 2f;
    [SerializeField]
    private Transform m_tHead = null;
    [SerializeField]
    private bool m_bEyesFollowing = true;
    [SerializeField]
    private bool m_bEyesBlinking = true;
    [SerializeField]
    private float m_fBlinkInterval = 4f;
    [SerializeField]
    private SkinnedMeshRenderer m_smrBlendShapes = null;
    [SerializeField]
    private string m_sLeftEyeBlinkName = "Eye_Blink_L";
    [SerializeField]
    private string m_sRightEyeBlinkName = "Eye_Blink_R";

    public SkinnedMeshRenderer GetBlendShapes
    {
        get
        {
            return m_smrBlendShapes;
        }
    }
    public SkinnedMeshRenderer SetBlendShape
    {
        set
        {
            m_smrBlendShapes = value;
        }
    }
    /// <summary>
    /// Sets the flag that UpdateEyeBlinking checks before writing any blend-shape weight.
    /// </summary>
    public bool SetBlendShapesConnected
    {
        set
        {
            _blendShapesConnected = value;
        }
    }

    private bool m_bPlayerNoticed = false;

    private Vector3 m_vToPlayer = Vector3.zero;
    private float m_fToPlayer = 100;

    private float m_fRefreshTimer = 1f;

    private float m_fHeadTurnAngle;
    /// <summary>
    /// Blend weight of the head look from 0 to 1; at a rate of 2 per second it takes half a second
    /// to fade fully in or out.
    /// </summary>
    private float m_fHeadFade;

    public enum EyeBlink
    {
        Down,
        Up,
        None
    }
    EyeBlink m_iEyeBlink = EyeBlink.None;

    private int m_iIndexEyeBlinkL = 0;
    private int m_iIndexEyeBlinkR = 0;
    private float m_fEyeBlinkTimer;
    private float m_fBlinkFade;

    private Vector3 m_vDefaultDir = Vector3.zero;
    private Vector3 m_vTemp = Vector3.zero;
    private Quaternion m_qTarget = Quaternion.identity;

    /// <summary>
    /// True until Start, so the OnEnable that runs before Start does nothing.
    /// </summary>
    private bool _firstEnable { get; set; } = true;

    public bool ChangeDefaultDirOnEnable = false;

    private bool _blendShapesConnected = false;

    #region MONOBEHAVIOUR

    void Start()
    {
        _firstEnable = false;
        // A random first delay spreads the camera checks of many NPCs over different frames.
        m_fRefreshTimer = UnityEngine.Random.Range(1f, 2f);
        // Starting the look vector as the body's forward keeps LateUpdate from turning the head
        // anywhere before the first Refresh.
        m_vDefaultDir = m_vToPlayer = transform.forward;
        SetToDefaultLookDir();
        PrepareBlendshapes();
    }

    void Update()
    {
        m_fRefreshTimer -= Time.deltaTime;
        // The timer is only reset while the player is unnoticed, so once noticed Refresh runs
        // every frame until the player leaves range or goes behind.
        if (m_fRefreshTimer <= 0)
        {
            Refresh();
        }

        if (m_bPlayerNoticed)
        {
            // Example: with the default 30 degrees, a head turned 40 degrees makes the body rotate
            // toward the camera on the horizontal plane until the head angle falls back under 30.
            if (m_fHeadTurnAngle > m_fMaxHeadTurnAngle && m_iMode == Mode.FacePlayer)
            {
                m_vTemp = m_vToPlayer;
                m_vTemp.y = 0;
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(m_vTemp, Vector3.up), Time.smoothDeltaTime * m_fTurnRate);
            }

            m_fHeadFade = Mathf.Clamp01(m_fHeadFade + Time.smoothDeltaTime * 2f);

            if (m_bEyesBlinking)
            {
                UpdateEyeBlinking();
            }
        }
        else
        {
            m_fHeadFade = Mathf.Clamp01(m_fHeadFade - Time.smoothDeltaTime * 2f);

            if (m_iMode == Mode.FacePlayer)
            {
                // Returns the body to the default direction computed in SetToDefaultLookDir.
                transform.rotation = Quaternion.Lerp(transform.rotation, m_qTarget, Time.smoothDeltaTime * m_fTurnRate);
            }
        }
    }

    void LateUpdate()
    {
        if (m_iMode == Mode.FacePlayer || m_iMode == Mode.GlanceAtPlayer)
        {
            // Runs after the animator so the look overrides the animated head pose, weighted by
            // m_fHeadFade; with a fade of 0 the animated pose stays.
            m_tHead.rotation = Quaternion.Lerp(m_tHead.rotation, Quaternion.LookRotation(m_vToPlayer, Vector3.up), m_fHeadFade);
            m_vTemp = m_tHead.forward;
            m_vTemp.y = 0;
            m_fHeadTurnAngle = Vector3.Angle(m_vTemp, transform.forward);
        }
    }

    private void OnEnable()
    {
        // Also skipped for NPCs whose AINPC has a shop place.
        if (_firstEnable || GetComponent<AINPC>().ShopPlace)
        {
            return;
        }

        if (ChangeDefaultDirOnEnable)
        {
            ChangeDefaultRotation(transform.forward);
        }
    }
    #endregion

    #region PRIVATE METHODS
    private void Refresh()
    {
        Vector3 playerPos = CameraController.Instance.transform.position;
        m_vToPlayer = playerPos - m_tHead.position;
        m_fToPlayer = m_vToPlayer.magnitude;
        playerPos.y = transform.position.y;
        // The dot product is positive only when the camera is in front of the body; the 0.1 margin
        // excludes points almost exactly to the side.
        float forward = Vector3.Dot(transform.forward, playerPos - m_tHead.position);

        m_bPlayerNoticed = m_fToPlayer <= m_fNoticeRange && forward > 0.1f;

        if (m_bPlayerNoticed == false)
        {
            SetToDefaultLookDir();

            m_fRefreshTimer = 1f;
        }
    }
    private void UpdateEyeBlinking()
    {
        if (_blendShapesConnected == false)
        {
            return;
        }

        // A blink closes over 0.2 seconds at fade rate 5, opens over the same time, then waits
        // m_fBlinkInterval before the next; it only advances while the player is noticed.
        switch (m_iEyeBlink)
        {
            case EyeBlink.None:
                m_fEyeBlinkTimer += Time.deltaTime;
                if (m_fEyeBlinkTimer >= m_fBlinkInterval)
                {
                    m_iEyeBlink = EyeBlink.Down;
                    m_fEyeBlinkTimer = 0;
                }
                break;
            case EyeBlink.Down:
                m_fBlinkFade += Time.deltaTime * 5;
                if (m_fBlinkFade >= 1)
                {
                    m_fBlinkFade = 1;
                    m_iEyeBlink = EyeBlink.Up;
                }
                // Blend-shape weights run from 0 to 100, so the fade is scaled by 100.
                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkL, m_fBlinkFade * 100);
                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkR, m_fBlinkFade * 100);
                break;
            case EyeBlink.Up:
                m_fBlinkFade -= Time.deltaTime * 5;
                if (m_fBlinkFade <= 0)
                {
                    m_fBlinkFade = 0;
                    m_iEyeBlink = EyeBlink.None;
                }
                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkL, m_fBlinkFade * 100);
                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkR, m_fBlinkFade * 100);
                break;
        }
    }

    private void SetToDefaultLookDir()
    {
        m_vTemp = m_vDefaultDir;
        // Flattening keeps the default turn on the horizontal plane.
        m_vTemp.y = 0;
        m_qTarget = Quaternion.LookRotation(m_vTemp.normalized, Vector3.up);
    }
    #endregion

    #region PUBLIC METHODS
    public void PrepareBlendshapes()
    {
        if (m_smrBlendShapes == null)
        {
            return;
        }

        m_iIndexEyeBlinkL = m_smrBlendShapes.sharedMesh.GetBlendShapeIndex(m_sLeftEyeBlinkName);
        m_iIndexEyeBlinkR = m_smrBlendShapes.sharedMesh.GetBlendShapeIndex(m_sRightEyeBlinkName);
        // Blinking stays off unless a renderer is assigned when this runs.
        _blendShapesConnected = true;
    }

    public void SetMode(Mode m)
    {
        m_iMode = m;
    }

    public void ChangeDefaultRotation(Vector3 newForward)
    {
        m_vDefaultDir = newForward;
        // Refresh recomputes the target rotation from the new direction when the player is not
        // noticed.
        Refresh();
    }

    public void ForceNoticePlayer()
    {
        m_bPlayerNoticed = true;
    }
    #endregion
}
