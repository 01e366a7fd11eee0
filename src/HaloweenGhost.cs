/*
 * A ghost that guides the player to a chest. After a random wait it appears behind the player and
 * runs along a fixed line toward the chest, then plays a death animation when it arrives. Update
 * runs the handler for the current mode and then advances the alpha fade. SetMode sets the timer,
 * fade direction and particle emission for each mode. RefreshVectors recomputes flat distances
 * between the ghost, the player and the chest, and digs the chest out once the player is within 5
 * units of it. SetChest must be called before SetActive(true), because every mode reads m_Chest.
 */
using UnityEngine;

public class HaloweenGhost : MonoBehaviour
{
    [SerializeField] private float m_fSpeed = 5f;

    /// <summary>
    /// How far the ghost jumps toward the chest on each frame that the player is more than 11 units
    /// ahead of it.
    /// </summary>
    [SerializeField] private float m_fSkipForwardDistance = 6f;

    private enum FadeMode
    {
        None,
        In,
        Out
    }
    public enum Mode
    {
        Waiting,
        GoingTowardsChest,
        ShowingChest
    }
    [SerializeField] private Mode m_iMode = Mode.Waiting;

    [SerializeField] private GameObject m_Root;
    [SerializeField] private Animator m_AC;

    [SerializeField] private Transform m_tRifleHolder;
    [SerializeField] private Transform m_tRifleHolderTarget;

    /// <summary>
    /// The animator parameter hash is computed once so each SetBool call avoids a string lookup.
    /// </summary>
    int _runningBoolAnimator = Animator.StringToHash("Running");

    Player m_Player;
    HaloweenChest m_Chest;

    FadeMode m_iFadeMode = FadeMode.None;
    Color m_cTintColor = Color.white;

    [SerializeField] private Renderer[] m_Renderers;
    [SerializeField] private ParticleSystem m_fxEmission;

    /// <summary>
    /// These are horizontal values with y zeroed, rewritten by RefreshVectors.
    /// m_fPlayerToChestAlong is the ghost's offset from the player, measured along the
    /// player-to-chest direction. It is positive when the ghost is on the chest side of the player.
    /// </summary>
    Vector3 m_vToChest = Vector3.zero;
    Vector3 m_vPlayerToChest = Vector3.zero;
    Vector3 m_vPlayerToChestPerp = Vector3.zero;
    float m_fToChest = 0;
    float m_fChestPlayerDistance = 0;
    Vector3 m_vToPlayer = Vector3.zero;
    float m_fToPlayer = 0;
    float m_fPlayerToChestAlong = 0;

    Ray m_Ray;
    RaycastHit[] m_RayHits;

    float m_fTimer;
    bool m_bDead = false;

    bool m_bMaterialsInitialized;

    /// <summary>
    /// This direction is fixed when the ghost spawns. CourseCorrection holds the ghost on this
    /// line.
    /// </summary>
    Vector3 m_vInitialToChestDir = Vector3.zero;

    ParticleSystem.EmissionModule m_fxEM;

    void Awake()
    {
        // The emission module is fetched once. Setting its enabled flag later switches the
        // particle system's emission on or off.
        m_fxEM = m_fxEmission.emission;
    }

    void Update()
    {
        switch (m_iMode)
        {
            case Mode.Waiting:
                UpdateWaiting();
                break;
            case Mode.GoingTowardsChest:
                UpdateGoingTowardsChest();
                break;
            case Mode.ShowingChest:
                UpdateShowingChest();
                break;
        }
        UpdateFade();
    }
    /// <summary>
    /// The rifle holder is aimed in LateUpdate so the aim is applied after Update for this frame.
    /// It stops once the ghost has died.
    /// </summary>
    void LateUpdate()
    {
        if (!m_bDead)
        {
            m_tRifleHolder.LookAt(m_tRifleHolderTarget);
        }
    }

    private void UpdateFade()
    {
        if(m_iFadeMode == FadeMode.In)
        {
            // Fading in adds 0.5 alpha per second, so it takes about 2 s from 0 to 1. Fading out
            // below removes 0.2 per second, so it takes about 5 s.
            m_cTintColor.a += Time.smoothDeltaTime * 0.5f;
            if(m_cTintColor.a >= 1)
            {
                m_cTintColor.a = 1;
                m_iFadeMode = FadeMode.None;
            }
            RefreshMaterials();
        }
        else if(m_iFadeMode == FadeMode.Out)
        {
            m_cTintColor.a -= Time.smoothDeltaTime * 0.2f;
            if(m_cTintColor.a <= 0)
            {
                m_cTintColor.a = 0;
                m_iFadeMode = FadeMode.None;
            }
            RefreshMaterials();
        }
    }

    private void InitializeMaterials()
    {
        m_bMaterialsInitialized = true;
        foreach(Renderer rend in m_Renderers)
        {
            // Each renderer gets its own material copy so tint changes affect only this ghost. The
            // starting tint is read from the first renderer, so the array must not be empty.
            rend.material = new Material(rend.material);
        }
        m_cTintColor = m_Renderers[0].material.GetColor("_TintColor");
    }

    void RefreshMaterials()
    {
        // Before the materials are copied, tint changes are only stored and not pushed to the
        // materials.
        if (m_bMaterialsInitialized)
        {
            foreach (Renderer rend in m_Renderers)
            {
                rend.material.SetColor("_TintColor", m_cTintColor);
            }
        }
    }

    private void UpdateWaiting()
    {
        m_fTimer -= Time.deltaTime;
        if(m_fTimer <= 0)
        {
            RefreshVectors();
            // If the player is already within 5 units of the chest, guiding is skipped and the
            // ghost goes straight to showing the chest.
            if(m_fChestPlayerDistance <= 5)
            {
                SetMode(Mode.ShowingChest);
            }
            else
            {
                SetMode(Mode.GoingTowardsChest);
            }
        }
    }
    void UpdateGoingTowardsChest()
    {
        // Fast travel cancels guiding and sends the ghost back to waiting.
        if (GUIManager.Instance.Map.IsFastTravelling())
        {
            SetMode(Mode.Waiting);
            m_AC.SetBool(_runningBoolAnimator, false);
            return;
        }
        RefreshVectors(); 
        // The ghost is more than 10 units ahead of the player, so it stops and waits. If the
        // player does not catch up before the timer runs out, it falls back to Waiting. The timer
        // is the 5 s set on the last running frame, or the 10–15 s from SetMode if it never ran.
        if(m_fPlayerToChestAlong > 10)
        {
            m_AC.SetBool(_runningBoolAnimator, false);
            m_fTimer -= Time.deltaTime;
            if(m_fTimer <= 0)
            {
                SetMode(Mode.Waiting);
            }
            return;
        }
        m_fTimer = 5;
        if (m_fToChest > 4)
        {
            m_AC.SetBool(_runningBoolAnimator, true);

            // The player is more than 11 units past the ghost along the route. The ghost jumps 6
            // units forward on every such frame until it is back within range.
            if(m_fPlayerToChestAlong < -11)
            {
                SkipForward();
            }
            // CourseCorrection removes sideways drift from the fixed line, then StickToGround sets
            // the height from the terrain.
            CourseCorrection();
            StickToGround();
        }
        else
        {
            // Within 4 units of the chest, guiding ends and the ghost shows the chest.
            m_AC.SetBool(_runningBoolAnimator, false);
            SetMode(Mode.ShowingChest);
        }
    }


    void UpdateShowingChest()
    {
        RefreshVectors();
    }
    void SkipForward()
    {
        transform.position += m_vToChest.normalized * m_fSkipForwardDistance;
    }

    public void SetActive(bool b)
    {
        gameObject.SetActive(b);
        if (b)
        {
            if (!m_bMaterialsInitialized)
            {
                InitializeMaterials();
            }
            m_Player = Player.Instance;
            SetMode(Mode.Waiting);
            m_cTintColor.a = 0;
            RefreshMaterials();
            m_iFadeMode = FadeMode.In;

            m_fxEM.enabled = true;
        }
        else
        {
            if (m_bDead)
            {
                m_AC.SetTrigger("Reset");
                m_bDead = false;
            }
        }
    }

    public void SetChest(HaloweenChest chest)
    {
        m_Chest = chest;
    }

    void SetVisible(bool s)
    {
        m_Root.SetActive(s);
    }
    public void SetMode(Mode m)
    {
        if(m == Mode.Waiting)
        {
            // Waiting lasts a random 4–8 s while the ghost fades out and its particles stop.
            m_fTimer = Random.Range(4f, 8f);
            m_iFadeMode = FadeMode.Out;

            m_fxEM.enabled = false;
        }
        else if(m == Mode.GoingTowardsChest)
        {
            SetVisible(true);
            m_fTimer = Random.Range(10f, 15f);
            // The ghost is only moved to a new start point when it comes from Waiting. Other
            // transitions keep its current position.
            if(m_iMode == Mode.Waiting)
            {
                SetAtGuidingStartPosition();
            }
            m_iFadeMode = FadeMode.In;

            m_fxEM.enabled = true;
        }
        else if (m == Mode.ShowingChest)
        {
            SetVisible(true);
            // The death animation plays here. SetActive(false) later fires "Reset" to undo it.
            m_AC.SetTrigger("Death");
            m_bDead = true;
            m_iFadeMode = FadeMode.Out;

            m_fxEM.enabled = false;
        }
        m_iMode = m;
        Debug.Log(this.name + " mode " + m);
    }

    
    void SetAtGuidingStartPosition()
    {
        RefreshVectors();
        // The ghost spawns 10 units behind the player, opposite the chest, and 1–2 units to a
        // random side. For example, with the player at the origin and the chest at (0,0,20), the
        // side vector is (-1,0,0), so the ghost lands at x = ±1..2, z = -10.
        float fXDist = Random.Range(1f, 2f);
        if (Utils.Chance(50))
        {
            fXDist = -fXDist;
        }
        float fZDist = -10f;
        transform.position = m_Player.transform.position + (m_vPlayerToChestPerp.normalized * fXDist) + (m_vPlayerToChest.normalized * fZDist);

        m_vToChest = m_Chest.transform.position - transform.position;
        m_vToChest.y = 0;
        m_fToChest = m_vToChest.magnitude;
        transform.rotation = Quaternion.LookRotation(m_vToChest.normalized, Vector3.up);

        m_vInitialToChestDir = m_vToChest.normalized;

        StickToGround();
        m_cTintColor.a = 0;
        RefreshMaterials();
        m_iFadeMode = FadeMode.In;

        m_fxEM.enabled = true;
    }

    void RefreshVectors()
    {
        m_vPlayerToChest = m_Chest.transform.position - m_Player.transform.position;
        m_vPlayerToChest.y = 0;
        m_vPlayerToChestPerp = Vector3.Cross(m_vPlayerToChest.normalized, Vector3.up);
        m_fChestPlayerDistance = m_vPlayerToChest.magnitude;

        m_vToPlayer = transform.position - m_Player.transform.position;
        m_vToPlayer.y = 0;
        m_fToPlayer = m_vToPlayer.magnitude;
        // For example, a ghost 3 units straight ahead of the player toward the chest gives a dot
        // product of 1 and an along value of 3. A ghost 3 units straight behind the player gives
        // -3.
        m_fPlayerToChestAlong = Vector3.Dot(m_vToPlayer.normalized, m_vPlayerToChest.normalized) * m_fToPlayer;

        // Every refresh in any mode digs the chest out once the player is this close. DigOut
        // ignores repeat calls.
        if(m_fChestPlayerDistance <= 5)
        {
            m_Chest.DigOut();
        }

        m_vToChest = m_Chest.transform.position - transform.position;
        m_vToChest.y = 0;
        m_fToChest = m_vToChest.magnitude;
    }

    void StickToGround()
    {
        // The ray starts 1000 units up and casts 2000 down, so it finds terrain within 1000 units
        // of the ghost's height. Without a hit, the position is left unchanged.
        m_Ray.origin = transform.position + (Vector3.up * 1000f);
        m_Ray.direction = Vector3.down;
        m_RayHits = Physics.RaycastAll(m_Ray, 2000f, Utils.ms_iLayerMask_Terrain);
        if (m_RayHits.Length > 0)
        {
            RaycastHit rhOne = Utils.GetClosestRaycastHit(ref m_RayHits);
            transform.position = rhOne.point;
        }
    }

    void CourseCorrection()
    {
        // Only the part of the chest offset that lies along the initial direction is kept.
        // Rebuilding the position from the chest keeps the ghost on its spawn line at the same
        // distance.
        var vToChestOnRay = Vector3.Project(m_vToChest, m_vInitialToChestDir);

        this.transform.position = m_Chest.transform.position - vToChestOnRay;
    }
}
