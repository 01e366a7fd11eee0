/*
 * Lets the player place an inventory item or stack, or carry a loose stack or towable object in
 * the world, by moving a ghost copy until the player confirms. StartActivity picks the source:
 * items and stacks handed over by the target's put-down helper, a Towable on the target, or an
 * ItemStack on the target. It builds the ghost and, for big items, non-dynamic helper stacks,
 * world stacks and towables, switches to FullPhysics. In Default mode LateUpdate calls Refresh
 * each frame to raycast a placement point, orient the ghost and test for obstacles, with SetProper
 * recolouring it and recording whether placement is allowed. In FullPhysics mode FixedUpdate pulls
 * the ghost or towable toward a hold point in front of the player. PutDown hands the final pose to
 * the helper or releases the carried object, and EndActivity restores state and destroys the ghost
 * and then this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class PuttingDownActivity : Activity
{
    /// <summary>
    /// Default places the ghost by raycast in LateUpdate. FullPhysics drives a rigidbody (the ghost
    /// or the towable) toward a hold point in FixedUpdate. PreparePhysics and PrepareTowablePhysics
    /// switch to FullPhysics, and this class never switches back.
    /// </summary>
    public enum Mode
    {
        Default,
        FullPhysics
    }
    /// <summary>
    /// Cast from ActivityPreset in StartActivity and null when there is no preset. PutDown reads
    /// its throw-force limits when placing through the helper.
    /// </summary>
    private PuttingDownActivityPreset _activityPreset;

    /// <summary>
    /// Maximum length of the placement raycast in Refresh.
    /// </summary>
    [SerializeField] private float m_fMaxPutDistance = 3f;
    /// <summary>
    /// Surfaces whose normal is less than this many degrees from straight up count as floor-like.
    /// Steeper surfaces can only take hangable items.
    /// </summary>
    [SerializeField] private float m_fMaxPutAngle = 15f;
    /// <summary>
    /// If either horizontal half-extent of the ghost exceeds this, PrepareGhost marks the object as
    /// big.
    /// </summary>
    [SerializeField] private float m_fBigObjectExtendThreshold = 0.5f;
    /// <summary>
    /// Multiplier on the offset from the object centre to the hold point, applied as a force every
    /// physics step.
    /// </summary>
    [SerializeField] private float m_fPullForce = 300f;
    [SerializeField] private float m_fTorque = 500f;
    /// <summary>
    /// Only y (along the actor's up) and z (along the camera forward) are read by
    /// GetPhysicalHoldPoint. The x component is not used.
    /// </summary>
    [SerializeField] private Vector3 m_vPhysicalHoldPointLocal = new Vector3(0f, 1.8f, 1.3f);
    /// <summary>
    /// Once the held object's centre is this far from the hold point, FixedUpdate lets go: PutDown
    /// for a towable or world stack, EndActivity for an inventory ghost.
    /// </summary>
    [SerializeField] private float m_fMaxLiftDistance = 2f;


    private Mode m_iMode = PuttingDownActivity.Mode.Default;
    private List<Interaction> listOfInteractions = new List<Interaction>();
    private GameObject m_ObjectGhost;
    private Rigidbody m_ObjectGhostRB;
    private Collider m_ObjectGhostCollider;
    private Rigidbody m_TowableRB;
    /// <summary>
    /// Set by PrepareGhost. It makes StartActivity add physics for helper items, and makes Refresh
    /// snap the ghost to free slots instead of free surface placement.
    /// </summary>
    private bool m_bBigObject = false;

    /// <summary>
    /// True only while the ghost is visible and the last check allowed placement. SetProper also
    /// compares against it to decide whether materials must be repainted.
    /// </summary>
    private bool m_bCanPutDown = false;

    private Renderer[] m_GhostRenderers;
    private Ray m_Ray;
    private RaycastHit[] m_Hits;
    /// <summary>
    /// Closest kept hit from the last Refresh. CheckPlacementObstaclesForHanging and PutDown reuse
    /// its collider and normal.
    /// </summary>
    private RaycastHit m_Hit;
    /// <summary>
    /// Negative of the ghost's lowest point. Adding it to a hit point lifts the ghost so its bottom
    /// rests on the surface.
    /// </summary>
    private float m_fGhostOffsetY;

    /// <summary>
    /// Reused by each Refresh to filter hits without allocating a new list.
    /// </summary>
    private List<RaycastHit> m_HitList = new List<RaycastHit>();

    /// <summary>
    /// Forward direction given to a ghost on a rejected surface. It is not changed in this class.
    /// </summary>
    private Vector3 m_vFlatRight = Vector3.right;

    /// <summary>
    /// Centre and half-size of the ghost bounds. They are used by the obstacle overlap boxes, the
    /// wait-for-space sphere and the physics pull point.
    /// </summary>
    private Vector3 m_vGhostCenter = Vector3.zero;
    private Vector3 m_vGhostHalfExtents = Vector3.one;

    private Material m_MaterialOk;
    private Material m_MaterialError;

    /// <summary>
    /// Scratch vector for FixedUpdate: the actor's right, turned by m_fRotation around world up.
    /// </summary>
    private Vector3 m_vTempRight = Vector3.right;

    /// <summary>
    /// Taken from the target's GUIItemGrabber. When it is non-null the object comes from the
    /// inventory. When it is null the target itself (a towable or world stack) is carried.
    /// </summary>
    private PutDownHelper _putDownHelper;

    private Towable m_Towable;
    private Towable.DominantAxis m_iTowableDominantAxis = Towable.DominantAxis.Y;
    /// <summary>
    /// The towable's own drag, angular drag and mass, saved by PrepareTowablePhysics and written
    /// back by RestoreTowable.
    /// </summary>
    private float m_fTowableDrag = 1f;
    private float m_fTowableAngularDrag = 1f;
    private float m_fTowableMass = 1f;

    /// <summary>
    /// A world stack being carried. It is deactivated while carried, and EndActivity moves it to
    /// the ghost and re-enables it.
    /// </summary>
    private ItemStack m_Stack;

    /// <summary>
    /// Number of stack copies PrepareGhost lays out. It is capped at the 12 entries of the offset
    /// tables.
    /// </summary>
    private int m_iStackCount = 1;
    private Vector3 m_vStackSpacing = Vector3.one;

    /// <summary>
    /// Grid cell of each stack copy for pattern 0, in units of stack spacing. PrepareGhost applies
    /// x along local forward, y along up and z along local right. Example: entry 5 (1,1,0) with
    /// spacing (0.4,0.3,0.5) moves that copy 0.4 forward and 0.3 up.
    /// </summary>
    public static Vector3[] ms_vOffsets1 = new Vector3[12]
    {
        new Vector3(0f,0f,0f),
        new Vector3(-1f,0f,0f),
        new Vector3(1f,0f,0f),

        new Vector3(0f,1f,0f),
        new Vector3(-1f,1f,0f),
        new Vector3(1f,1f,0f),

        new Vector3(0f,0f,-1f),
        new Vector3(-1f,0f,-1f),
        new Vector3(1f,0f,-1f),

        new Vector3(0f,1f,-1f),
        new Vector3(-1f,1f,-1f),
        new Vector3(1f,1f,-1f)
    };

    /// <summary>
    /// Cells used for any stacking pattern other than 0, also 12 entries. Mostly a column three
    /// high stepping back along z.
    /// </summary>
    public static Vector3[] ms_vOffsets2 = new Vector3[12]
    {
        new Vector3(0f,0f,0f),
        new Vector3(0f,1f,0f),
        new Vector3(0f,2f,0f),

        new Vector3(0f,0f,-1f),
        new Vector3(0f,1f,-1f),
        new Vector3(0f,2f,-1f),

        new Vector3(0f,0f,-2f),
        new Vector3(0f,1f,-2f),
        new Vector3(0f,2f,-2f),

        new Vector3(0f,0f,-3f),
        new Vector3(0f,1f,-3f),
        new Vector3(1f,2f,-3f)
    };
    /// <summary>
    /// 0 selects ms_vOffsets1; any other value selects ms_vOffsets2. Copied from
    /// ItemStack.GetPattern.
    /// </summary>
    private int m_iStackingPattern = 0;

    /// <summary>
    /// Accumulated yaw in degrees from scroll or D-pad input. It is not clamped or wrapped. Refresh
    /// applies it about the surface normal and FixedUpdate applies it as the torque target.
    /// </summary>
    private float m_fRotation = 0;
    private float m_fRotationSensitivity = 100f;
    private float m_fRotationSensitivityController = 5f;
    private bool _allowRotation = true;

    /// <summary>
    /// Charge from 0 to 1 built while the additional-use input is held. Releasing the input fires
    /// PutDown with this value and then zeroes it.
    /// </summary>
    private float m_fThrowForce = 0f;

    /// <summary>
    /// Copied from the item data in StartActivity. _hanged records whether the last Refresh chose
    /// wall hanging.
    /// </summary>
    private bool _hangable = false;
    private bool _hanged = false;
    private Vector3 _hangRotation = new Vector3();
    /// <summary>
    /// A hit normal between 85 and 95 degrees from up, roughly a vertical wall, allows hanging.
    /// </summary>
    private const float _maxAngleHangable = 95f;
    private const float _minAngleHangable = 85f;
    /// <summary>
    /// While hanging, Refresh pushes the ghost this far out along the wall normal. PutDown pulls it
    /// back by 0.07, leaving 0.03.
    /// </summary>
    private const float _normalHangOffset = 0.1f;
    /// <summary>
    /// Set when Refresh snaps a big object to a free slot. While it is non-null, PutDown places
    /// into this slot.
    /// </summary>
    private Transform m_tSnappedSlot = null;
    /// <summary>
    /// Parent transform from a snapper under the hit, passed to the helper on placement. Refresh
    /// resets it for non-big objects.
    /// </summary>
    private Transform m_tTransportParent = null;
    private const bool _debugMode = false;
    GameObject _cubeVis { get; set; }

    [HeaderAttribute("Debug")]
    [TextAreaAttribute(3, 20)]
    public string m_sDebug = "";

    /// <summary>
    /// Stays true until RefreshWaitForSpace finds room. Until then the physics ghost's collider
    /// stays disabled.
    /// </summary>
    private bool m_bWaitingForSpace = true;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _activityPreset = ActivityPreset == null ? null : (PuttingDownActivityPreset)ActivityPreset;

        // SetProper swaps every ghost material to one of these for allowed or blocked placement.
        m_MaterialOk = Resources.Load<Material>("Utils/Holo_Ok");
        m_MaterialError = Resources.Load<Material>("Utils/Holo_Error");

        GUIItemGrabber grabber = interaction.InteractionTarget.GetComponent<GUIItemGrabber>();
        if(grabber)
        {
            _putDownHelper = grabber.GetPutDownHelper;
        }

        // Reset so that a physics ghost starts with its collider off until RefreshWaitForSpace
        // finds clear space.
        m_bWaitingForSpace = true;
        if (_putDownHelper != null)
        {
            if (_putDownHelper.ItemStackToPutDown != null)
            {
                ItemStack itemStack = _putDownHelper.ItemStackToPutDown;

                if (itemStack.IsDynamic)
                {
                    // Dynamic stacks get one item copy per layout point instead of a copy of the
                    // stack object.
                    PrepareDynamicStackGhost(itemStack, _putDownHelper.ItemToPutDown, _putDownHelper.PutDownDuplicates);
                    if (m_bBigObject)
                    {
                        PreparePhysics(_putDownHelper.ItemStackToPutDown.gameObject);
                    }
                }
                else
                {
                    // Stacks needed = duplicates / per-stack capacity, rounded up. Example: 25
                    // items with capacity 10 gives ceil(2.5) = 3 ghost copies.
                    m_iStackCount = Mathf.CeilToInt((float)_putDownHelper.PutDownDuplicates / (float)itemStack.GetMaxItemCountToReceive(_putDownHelper.ItemToPutDown.ItemData));

                    if (m_iStackCount > ms_vOffsets1.Length)
                    {
                        m_iStackCount = ms_vOffsets1.Length;
                    }

                    m_vStackSpacing = itemStack.GetSpacing;
                    m_iStackingPattern = itemStack.GetPattern;

                    // PrepareGhost reads the count, spacing and pattern, so these must be set
                    // before it is called.
                    PrepareGhost(itemStack.gameObject);
                    PreparePhysics(itemStack.gameObject);
                }
            }
            else if (_putDownHelper.ItemToPutDown != null)
            {
                ItemData itemData = _putDownHelper.ItemToPutDown.ItemData;

                // Hang and rotation rules are taken from the item before building the ghost.
                // PrepareGhost checks Hangable again to cancel big-object mode.
                _hangable           = itemData.Hangable;
                _allowRotation      = itemData.AllowRotation;
                _hangRotation       = itemData.HangRotation;

                PrepareGhost(_putDownHelper.ItemToPutDown.gameObject);
                
                if (m_bBigObject)
                {
                    PreparePhysics(_putDownHelper.ItemToPutDown.gameObject);
                }
            }
            // The inventory window stays closed while placing. EndActivity reopens it when a
            // helper exists.
            GUIManager.Instance.CloseInventoryWindow();
        }
        else
        {
            // Without a helper the target itself is picked up. A Towable takes priority over an
            // ItemStack on the same object.
            m_Towable = interaction.InteractionTarget.GetComponent<Towable>();
            m_Stack = interaction.InteractionTarget.GetComponent<ItemStack>();

            if (m_Towable != null)
            {
                PrepareTowablePhysics(m_Towable);
            }
            else if (m_Stack != null)
            {
                // Tells an enclosing snapper that the stack has left its slot before the stack is
                // hidden.
                ISlotSnapper stackParentSnapper = m_Stack.GetComponentInParent<ISlotSnapper>();
                if (stackParentSnapper != null)
                {
                    stackParentSnapper.OnObjectRemoved(m_Stack.gameObject);
                }
                PrepareGhost(m_Stack.gameObject);
                PreparePhysics(m_Stack.gameObject);

                // Hidden while the physics ghost stands in for it.
                m_Stack.gameObject.SetActive(false);
            }
            else
            {
                // With no helper, towable or stack there is nothing to place. The activity ends
                // here, before any input hints are set up.
                Debug.LogError("Don't know what to do with this...");
                EndActivity();
                return;
            }
        }
        GUIInteractions.Instance.ShowLMBAction(true);
        GUIInteractions.Instance.SetupLMBAction("PutDown");
        GUIInteractions.Instance.SetupScrollAction("Rotate");
        GUIInteractions.Instance.ShowScrollAction(true);
        // The horizontal D-pad axis drives rotation in LateUpdate while this activity runs.
        m_bBlocksControllerDPad = true;
    }

    /// <summary>
    /// Runs each frame. The placement refresh happens only in Default mode, then input is read.
    /// EndActivity called from here destroys this component, and Unity defers that until after the
    /// current update, so the rest of this call still runs.
    /// </summary>
    private void LateUpdate()
    {
        if (m_iMode == Mode.Default)
        {
            Refresh();
        }
        // Rebuilds the single Cancel interaction every frame.
        InteractionsManagment();

        if(_allowRotation)
        {
            if (ControllerSupport.Instance.IsActive())
            {
                // With a controller the yaw changes by the D-pad axis × 5 degrees per frame. With
                // a mouse it changes by the scroll delta × 100, so a 0.1 scroll step turns 10
                // degrees.
                m_fRotation += ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_DPad_H) * m_fRotationSensitivityController;
            }
            else
            {
                m_fRotation += Input.GetAxis("Mouse ScrollWheel") * m_fRotationSensitivity;
            }
        }
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
        {
            PutDown();
        }

        if(SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || Input.GetKeyDown(KeyCode.Escape))
        {
            EndActivity();
        }
       
        // Holding adds elapsed seconds up to 1, so holding for 0.4 s gives 0.4 and full charge
        // takes one second. On release PutDown runs with the charge before it is zeroed.
        if(SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItemAdditional))
        {
            m_fThrowForce = Mathf.Clamp01(m_fThrowForce + Time.deltaTime);
        }
        else
        {
            if (m_fThrowForce > 0f)
            {
                PutDown();
                m_fThrowForce = 0f;
            }
        }
    }

    private void FixedUpdate()
    {
        // Pull force is proportional to the offset from the object centre to the hold point, e.g.
        // an offset of 0.5 gives a force of 150 with the default multiplier.
        if (m_iMode == Mode.FullPhysics)
        {
            Vector3 delta = GetPhysicalHoldPoint() - GetPhysicalObjectCenter();

            // Lets go when the object lags 2 or more units behind, for example when it is blocked.
            // For world objects PutDown just ends the activity, which releases them.
            if (delta.magnitude >= m_fMaxLiftDistance)
            {
                if (m_Towable != null || m_Stack != null)
                {
                    PutDown();
                }
                else
                {
                    EndActivity();
                }
                return;
            }

            if (m_Towable != null)
            {
                m_TowableRB.AddForce(delta * m_fPullForce);

                // Each branch applies the same two torques, using the towable's dominant local
                // axis (up, forward or right). The first is a yaw about world up, from the
                // horizontal normal to that axis. The second is a roll about the actor's forward,
                // scaled by how far the axis points along the actor's up, with its sign taken from
                // the side toward which the axis leans.
                if (m_iTowableDominantAxis == Towable.DominantAxis.Y)
                {
                    Vector3 normal = Vector3.Cross(m_Towable.transform.up, Vector3.down); // get normal to cross product
                    float dot = Vector3.Dot(normal, transform.right); //if it's in the same direction as the actor is facing
                    float sign = -Mathf.Sign(Vector3.Dot(normal, transform.forward)); // if it's left or right direction

                    m_TowableRB.AddTorque(Vector3.up * dot * sign * m_fTorque);

                    sign = -Mathf.Sign(Vector3.Dot(m_Towable.transform.up, transform.right));
                    dot = Vector3.Dot(m_Towable.transform.up, transform.up);

                    m_TowableRB.AddTorque(transform.forward * dot * sign * m_fTorque);
                }
                else if (m_iTowableDominantAxis == Towable.DominantAxis.Z)
                {
                    Vector3 normal = Vector3.Cross(m_Towable.transform.forward, Vector3.down);
                    float dot = Vector3.Dot(normal, transform.right);
                    float sign = -Mathf.Sign(Vector3.Dot(normal, transform.forward));

                    m_TowableRB.AddTorque(Vector3.up * dot * sign * m_fTorque);

                    sign = -Mathf.Sign(Vector3.Dot(m_Towable.transform.forward, transform.right));
                    dot = Vector3.Dot(m_Towable.transform.forward, transform.up);

                    m_TowableRB.AddTorque(transform.forward * dot * sign * m_fTorque);
                }
                else if (m_iTowableDominantAxis == Towable.DominantAxis.X)
                {
                    Vector3 normal = Vector3.Cross(m_Towable.transform.right, Vector3.down);
                    float dot = Vector3.Dot(normal, transform.right);
                    float sign = -Mathf.Sign(Vector3.Dot(normal, transform.forward));

                    m_TowableRB.AddTorque(Vector3.up * dot * sign * m_fTorque);

                    sign = -Mathf.Sign(Vector3.Dot(m_Towable.transform.right, transform.right));
                    dot = Vector3.Dot(m_Towable.transform.right, transform.up);

                    m_TowableRB.AddTorque(transform.forward * dot * sign * m_fTorque);
                }
            }
            else if (m_ObjectGhostRB != null)
            {
                // The force is applied at the ghost's bounds centre, the same point used to
                // measure delta. PreparePhysics freezes rotation about X and Z, so only the yaw
                // torque below turns it.
                m_ObjectGhostRB.AddForceAtPosition(delta * m_fPullForce, GetPhysicalObjectCenter());

                // Yaw target is the actor's right turned by m_fRotation. The torque about world up
                // is scaled by the dot of the ghost's right with it: 1 when aligned, 0 at 90
                // degrees, negative beyond that.
                m_vTempRight = Quaternion.AngleAxis(m_fRotation, Vector3.up) * transform.right;
                float dot = Vector3.Dot(m_ObjectGhost.transform.right, m_vTempRight);
                m_ObjectGhostRB.AddTorque(Vector3.up * dot * m_fTorque);

                // Checked every physics step until RefreshWaitForSpace reports clear space.
                if (m_bWaitingForSpace)
                {
                    RefreshWaitForSpace();
                }
            }
        }
    }

    private Collider[] m_WaitingForSpaceCols;

    /// <summary>
    /// Tests a 0.5-radius sphere at the ghost's position, raised by its half-height, against
    /// placement-layer colliders, ignoring triggers. While anything overlaps, the ghost stays
    /// visible but blocked, so PutDown refuses. When the sphere is empty, the ghost turns OK, its
    /// collider is enabled and the checks stop.
    /// </summary>
    private void RefreshWaitForSpace()
    {
        m_WaitingForSpaceCols = Physics.OverlapSphere(m_ObjectGhost.transform.position + Vector3.up * m_vGhostHalfExtents.y, 0.5f, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);

        if (m_WaitingForSpaceCols.Length == 0)
        {
            SetProper(true, true);
            m_bWaitingForSpace = false;
            if (m_ObjectGhostCollider)
            {
                m_ObjectGhostCollider.enabled = true;
            }
        }
        else
        {
            SetProper(true, false);
        }
    }

    /// <summary>
    /// Builds a visual-only copy of source (meshes and materials, no colliders) once per stack
    /// copy. It uses an instance of a "GhostOverride" child if one exists; otherwise it rebuilds
    /// the source's hierarchy two levels deep. It then computes bounds, placement offsets and
    /// whether the object is big.
    /// </summary>
    private void PrepareGhost(GameObject source)
    {
        m_ObjectGhost = new GameObject("ObjectGhost");
        m_ObjectGhost.transform.localScale = source.transform.localScale;

        Vector3 min = new Vector3(), max = new Vector3();

        for (int i = 0; i < m_iStackCount; ++i)
        {
            Transform ghostOverride = source.transform.Find("GhostOverride");

            if (ghostOverride != null)
            {
                GameObject newGhost = Instantiate(ghostOverride.gameObject);
                newGhost.name = "GhostOverride";
                newGhost.SetActive(true);
                newGhost.transform.parent = m_ObjectGhost.transform;
                newGhost.transform.localPosition = ghostOverride.localPosition;
                newGhost.transform.localRotation = ghostOverride.localRotation;

                // With an override the ghost root is reset to unit scale and identity rotation.
                // Each copy takes the source's x scale instead; its y and z scale are not used.
                m_ObjectGhost.transform.localScale = Vector3.one;
                m_ObjectGhost.transform.localRotation = Quaternion.identity;
                newGhost.transform.localScale = Vector3.one * source.transform.localScale.x;
                newGhost.transform.localRotation = Quaternion.identity;

                if (m_iStackingPattern == 0)
                {
                    // Shifts this copy to its stack cell: table x along forward, y up, z along
                    // right, each times the matching spacing.
                    newGhost.transform.localPosition += Vector3.right * ms_vOffsets1[i].z * m_vStackSpacing.z
                                                        + Vector3.up * ms_vOffsets1[i].y * m_vStackSpacing.y
                                                        + Vector3.forward * ms_vOffsets1[i].x * m_vStackSpacing.x;
                }
                else
                {
                    newGhost.transform.localPosition += Vector3.right * ms_vOffsets2[i].z * m_vStackSpacing.z
                                                        + Vector3.up * ms_vOffsets2[i].y * m_vStackSpacing.y
                                                        + Vector3.forward * ms_vOffsets2[i].x * m_vStackSpacing.x;
                }
            }
            else
            {
                MeshRenderer ghostRenderer = source.GetComponent<MeshRenderer>();
                if (ghostRenderer != null)
                {
                    m_ObjectGhost.AddComponent<MeshFilter>().sharedMesh = source.GetComponent<MeshFilter>().sharedMesh;
                    m_ObjectGhost.AddComponent<MeshRenderer>().sharedMaterials = ghostRenderer.sharedMaterials;
                }

                for (int j = 0; j < source.transform.childCount; j++)
                {
                    Transform child = source.transform.GetChild(j);

                    GameObject childGhost = new GameObject(child.name);
                    childGhost.transform.parent = m_ObjectGhost.transform;
                    childGhost.transform.localPosition = child.localPosition;
                    childGhost.transform.localRotation = child.localRotation;
                    childGhost.transform.localScale = child.localScale;

                    // Each child copy gets this iteration's stack offset, so every stack copy adds
                    // its own set of child copies under the root.
                    if (m_iStackingPattern == 0)
                    {
                        childGhost.transform.localPosition += Vector3.right * ms_vOffsets1[i].z * m_vStackSpacing.z
                                                            + Vector3.up * ms_vOffsets1[i].y * m_vStackSpacing.y
                                                            + Vector3.forward * ms_vOffsets1[i].x * m_vStackSpacing.x;
                    }
                    else
                    {
                        childGhost.transform.localPosition += Vector3.right * ms_vOffsets2[i].z * m_vStackSpacing.z
                                                            + Vector3.up * ms_vOffsets2[i].y * m_vStackSpacing.y
                                                            + Vector3.forward * ms_vOffsets2[i].x * m_vStackSpacing.x;
                    }

                    ghostRenderer = child.GetComponent<MeshRenderer>();
                    if (ghostRenderer != null)
                    {
                        childGhost.AddComponent<MeshFilter>().sharedMesh = child.GetComponent<MeshFilter>().sharedMesh;
                        childGhost.AddComponent<MeshRenderer>().sharedMaterials = ghostRenderer.sharedMaterials;

                        // The first child that has a renderer and "LOD" in its name ends the
                        // copying of further children. Its own children are skipped as well.
                        if (child.name.Contains("LOD")) { break; }
                    }

                    // Grandchildren take their source's local pose and inherit the stack offset
                    // through their parent copy.
                    for (int k = 0; k < child.childCount; k++)
                    {
                        Transform childchild = child.GetChild(k);
                        GameObject childChildGhost = new GameObject(childchild.name);
                        childChildGhost.transform.parent = childGhost.transform;
                        childChildGhost.transform.localPosition = childchild.localPosition;
                        childChildGhost.transform.localRotation = childchild.localRotation;
                        childChildGhost.transform.localScale = childchild.localScale;

                        ghostRenderer = childchild.GetComponent<MeshRenderer>();
                        if (ghostRenderer != null)
                        {
                            childChildGhost.AddComponent<MeshFilter>().sharedMesh = childchild.GetComponent<MeshFilter>().sharedMesh;
                            childChildGhost.AddComponent<MeshRenderer>().sharedMaterials = ghostRenderer.sharedMaterials;

                            if (childchild.name.Contains("LOD")) { break; }
                        }
                    }
                }
            }
        }

        // Only renderers on active objects are collected. SetProper recolours exactly these.
        m_GhostRenderers = m_ObjectGhost.GetComponentsInChildren<Renderer>(false);

        foreach (Renderer renderer in m_GhostRenderers)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // min.y is raised by 0.05 after the offset is taken, which trims the bottom of the check
        // volume. Example: min.y −0.2 and max.y 0.6 give an offset of 0.2, a centre y of 0.225 and
        // a half-height of 0.375.
        Utils.GetExtentsOf(m_ObjectGhost, ref min, ref max);
        m_fGhostOffsetY = -min.y;
        min.y += 0.05f;
        m_vGhostCenter = 0.5f * (max + min);

        m_vGhostHalfExtents = 0.5f * (max - min);
        // Stack check volumes are shrunk to 75%.
        if (source.GetComponent<ItemStack>() != null)
        {
            m_vGhostHalfExtents = m_vGhostHalfExtents * 0.75f;
        }

        // SetProper repaints only when the verdict changes, so clearing the flag first makes this
        // call paint every renderer with the OK material.
        m_bCanPutDown = false;
        SetProper(true, true);

        Item sourceItem = source.GetComponent<Item>();

        // Example: half-extents 0.6 by 0.3 exceed 0.5 on x, so the object is big. Hangable items
        // are never big; other items are also big when ItemData.Size is at least 200.
        m_bBigObject = m_vGhostHalfExtents.x > m_fBigObjectExtendThreshold || m_vGhostHalfExtents.z > m_fBigObjectExtendThreshold;

        if (sourceItem)
        {
            //If item is a trophy we dont want it to fall off because it shouldn't be as stable on it's shelf.
            if (sourceItem.ItemData.Hangable)
            {
                m_bBigObject = false;
            }
            else
            {
                m_bBigObject = m_bBigObject || sourceItem.ItemData.Size >= 200;
            }

        }

        Debug.Log(m_bBigObject + " , " + m_vGhostHalfExtents.x + ">" + m_fBigObjectExtendThreshold + ",  " + m_vGhostHalfExtents.z + ">" + m_fBigObjectExtendThreshold);
    }

    /// <summary>
    /// Places one copy of the item's first renderer (inactive ones included) at each of the first
    /// duplicates layout points of the stack's DynamicItemStack. Duplicates beyond the point count
    /// are skipped. Each copy's scale comes from the local scale of that renderer's parent.
    /// </summary>
    private void PrepareDynamicStackGhost(ItemStack itemStack, Item item, int duplicates)
    {
        m_ObjectGhost = new GameObject("ObjectGhost");

        DynamicItemStack dynamicItemStack = itemStack.GetComponentInChildren<DynamicItemStack>(true);
        Debug.Log(dynamicItemStack.name);

        Vector3 min = new Vector3(), max = new Vector3();

        for (int i = 0; i < duplicates; ++i)
        {
            if (i >= dynamicItemStack.GetMaxPointsCount()) { continue; }
            
            Transform point = dynamicItemStack.GetPoint(i);

            Renderer ghostRenderer = item.ItemData.ItemPrefab.GetComponentInChildren<Renderer>(true);

            GameObject GEGhostRenderer = new GameObject(point.name)
            {
                transform = { parent = m_ObjectGhost.transform, 
                              localPosition = point.localPosition, 
                              localRotation = point.localRotation, 
                              localScale = ghostRenderer.transform.parent.localScale
                }
            };

            GEGhostRenderer.AddComponent<MeshFilter>().sharedMesh = ghostRenderer.GetComponent<MeshFilter>().sharedMesh;
            GEGhostRenderer.AddComponent<MeshRenderer>().sharedMaterials = ghostRenderer.sharedMaterials;
        }

        m_GhostRenderers = m_ObjectGhost.GetComponentsInChildren<Renderer>(false);

        foreach (Renderer renderer in m_GhostRenderers)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }        
        
        Utils.GetExtentsOf(m_ObjectGhost, ref min, ref max);

        // The bottom is trimmed by 0.15 and the half-extents shrunk to 75%. With an offset of 0
        // the ghost's origin sits on the hit point, and a dynamic stack is never treated as big.
        min.y += 0.15f;
        m_vGhostCenter = 0.5f * (max + min);

        m_vGhostHalfExtents = 0.5f * (max - min) * 0.75f;

        m_fGhostOffsetY = 0f;
        m_bCanPutDown = false;
        SetProper(true, true);

        m_bBigObject = false;
    }

    /// <summary>
    /// Turns the ghost into a gravity-free rigidbody (drag 3, angular drag 5, mass 10). It copies a
    /// box or capsule collider from the source root, scaled by the source's x scale only, then
    /// switches to FullPhysics and places the ghost at the hold point.
    /// </summary>
    private void PreparePhysics(GameObject source)
    {
        m_ObjectGhostRB = m_ObjectGhost.AddComponent<Rigidbody>();
        m_ObjectGhostRB.useGravity = false;
        m_ObjectGhostRB.isKinematic = false;
        m_ObjectGhostRB.drag        = 3f;
        m_ObjectGhostRB.angularDrag = 5f;
        m_ObjectGhostRB.mass        = 10f;

        BoxCollider sourceBC = source.GetComponent<BoxCollider>();
        CapsuleCollider sourceCC = source.GetComponent<CapsuleCollider>();

        if (sourceBC != null)
        {
            BoxCollider ghostBC = m_ObjectGhost.AddComponent<BoxCollider>();

            ghostBC.size = sourceBC.size * source.transform.localScale.x;
            ghostBC.center = sourceBC.center * source.transform.localScale.x;

            m_ObjectGhostCollider = ghostBC;
        }
        else if (sourceCC != null)
        {
            CapsuleCollider ghostCC = m_ObjectGhost.AddComponent<CapsuleCollider>();
            ghostCC.radius = sourceCC.radius * source.transform.localScale.x;
            ghostCC.height = sourceCC.height * source.transform.localScale.x;
            ghostCC.center = sourceCC.center * source.transform.localScale.x;
            ghostCC.direction = sourceCC.direction;

            m_ObjectGhostCollider = ghostCC;
        }
        else
        {
            Debug.LogError("Collider setup error!");
        }

        // Paints the ghost OK. While space is pending, RefreshWaitForSpace overrides this.
        SetProper(true, true);        

        m_iMode = Mode.FullPhysics;

        GUIInteractions.Instance.SetupSpaceAction("Throw");
        GUIInteractions.Instance.ShowSpaceAction(true);

        // Places the root so that the bounds centre lands on the hold point. Only yaw stays free,
        // and the ghost starts facing along the actor's right.
        m_ObjectGhost.transform.position = GetPhysicalHoldPoint() - m_vGhostCenter;
        m_ObjectGhostRB.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        m_ObjectGhost.transform.rotation = Quaternion.LookRotation(transform.right, Vector3.up);
        Player.Instance.Inventory.HolsterEquippedItem();

        // The collider stays off until RefreshWaitForSpace finds the area clear.
        m_ObjectGhostCollider.enabled = false;
    }

    /// <summary>
    /// Detaches the towable from any snapper, records its dominant axis for the torques, saves its
    /// drag, angular drag and mass, and applies the same values as the ghost rigidbody. It is
    /// reparented under DynamicsHolder. While it is carried,
    /// InputBasedMovementController.LiftHeavyMul is set to 0.32, and RestoreTowable sets it back to
    /// 1.
    /// </summary>
    private void PrepareTowablePhysics(Towable t)
    {
        m_iMode = Mode.FullPhysics;

        ISlotSnapper tParentSnapper = t.GetComponentInParent<ISlotSnapper>();

        if (tParentSnapper != null)
        {
            tParentSnapper.OnObjectRemoved(t.gameObject);
        }

        m_iTowableDominantAxis = t.GetDominantAxis();

        // Reads m_Towable rather than t, so StartActivity must assign m_Towable first, as it does.
        m_TowableRB = m_Towable.GetComponent<Rigidbody>();

        m_TowableRB.useGravity = false;
        m_TowableRB.isKinematic = false;

        m_fTowableDrag = m_TowableRB.drag;
        m_fTowableAngularDrag = m_TowableRB.angularDrag;
        m_fTowableMass = m_TowableRB.mass;

        m_TowableRB.drag = 3f;
        m_TowableRB.angularDrag = 5f;
        m_TowableRB.mass = 10f;


        Player.Instance.Inventory.HolsterEquippedItem();
        m_TowableRB.transform.parent = DynamicsHolder.Instance.transform;
        InputBasedMovementController.LiftHeavyMul = 0.32f;
    }

    /// <summary>
    /// Turns gravity back on and writes back the values saved in PrepareTowablePhysics.
    /// </summary>
    private void RestoreTowable()
    {
        m_TowableRB.useGravity = true;
        m_TowableRB.drag = m_fTowableDrag;
        m_TowableRB.angularDrag = m_fTowableAngularDrag;
        m_TowableRB.mass = m_fTowableMass;
        InputBasedMovementController.LiftHeavyMul = 1f;
    }

    /// <summary>
    /// Does nothing when no ghost exists. Otherwise it destroys the whole ghost hierarchy and
    /// clears the references to it.
    /// </summary>
    private void DestroyGhost()
    {
        if (m_ObjectGhost != null)
        {
            Destroy(m_ObjectGhost);
            m_ObjectGhost = null;
            m_GhostRenderers = null;
        }
    }
    private void Refresh()
    {
        m_Ray.origin = CameraController.Instance.transform.position;
        // The ray is the camera forward tilted down by 0.2 and normalised, limited to
        // m_fMaxPutDistance.
        m_Ray.direction = (CameraController.Instance.transform.forward + Vector3.down * 0.2f).normalized;
        m_Hits = Physics.RaycastAll(m_Ray, m_fMaxPutDistance, Utils.ms_iLayerMask_Putdown, QueryTriggerInteraction.Ignore);

        m_HitList.Clear();
        foreach (RaycastHit hit in m_Hits)
        {
            if (hit.collider.tag != Utils.GetOutlineIgnoreTag()) // the problem is outline highlighted items, they block raycast
            {
                m_HitList.Add(hit);                
            }
        }
        // Copied back to an array so that GetClosestRaycastHit sees only the kept hits.
        m_Hits = new RaycastHit[m_HitList.Count];
        for (int i = 0; i < m_HitList.Count;++i)
        {
            m_Hits[i] = m_HitList[i];
        }

        if (m_Hits.Length > 0)
        {
            m_Hit = Utils.GetClosestRaycastHit(ref m_Hits);

            // Big objects may only snap to a free slot of a snapper on the hit collider or one of
            // its parents. If a slot is found, the ghost takes its pose and the rest of Refresh is
            // skipped. Otherwise the ghost falls through to surface placement.
            if(m_bBigObject)
            {
                ISlotSnapper snapper = m_Hit.collider.GetComponent<ISlotSnapper>();

                if(snapper == null)
                {
                    snapper = m_Hit.collider.GetComponentInParent<ISlotSnapper>();
                }

                if(snapper != null)
                {
                    Transform slot = snapper.GetFreeSlot();

                    if (slot != null)
                    {
                        m_tSnappedSlot = slot;
                        m_ObjectGhost.transform.position = slot.position;
                        m_ObjectGhost.transform.rotation = slot.rotation;

                        SetProper(true, true);

                        return;
                    }
                }
            }
            else
            {
                // Items that are not big take the snapper's transport parent, or null when there
                // is no snapper.
                ISlotSnapper snapper = m_Hit.collider.GetComponent<ISlotSnapper>();

                if (snapper == null)
                {
                    snapper = m_Hit.collider.GetComponentInParent<ISlotSnapper>();
                }

                m_tTransportParent = null;
                if (snapper != null)
                {
                    m_tTransportParent = snapper.GetTransportParent();
                }
            }

            m_ObjectGhost.transform.position = m_Hit.point + Vector3.up * m_fGhostOffsetY;

            // _hanged still holds the previous frame's result here.
            if(_hanged)
            {
                m_ObjectGhost.transform.position += m_Hit.normal * _normalHangOffset;
            }

            // The angle between the normal and up picks the case. Under 15 degrees the surface is
            // floor-like. Between 85 and 95 a hangable item hangs. Anything else is rejected: for
            // example, a 40-degree slope is never allowed.
            float angle = Vector3.Angle(m_Hit.normal, Vector3.up);
            if (angle < m_fMaxPutAngle)
            {
                // On a floor the ghost's forward is the normal × the camera forward, which lies on
                // the surface across the view. It is then turned by the player's yaw about the
                // normal.
                m_ObjectGhost.transform.rotation = Quaternion.LookRotation(Vector3.Cross(m_Hit.normal, CameraController.Instance.transform.forward), m_Hit.normal);
                m_ObjectGhost.transform.RotateAround(m_ObjectGhost.transform.position, m_Hit.normal, m_fRotation);

                m_sDebug = "Max angle";
                if (m_Hit.collider.tag != Utils.GetOutlineIgnoreTag())
                {
                    // The floor obstacle test; its result decides whether placement is allowed.
                    bool canHang = CheckPlacementObstacles();
                    SetProper(true, canHang);
                }
                else
                {
                    SetProper(true, false);
                }

                _hanged = false;
            }
            else if(_hangable)
            {
                if(angle > _minAngleHangable && angle < _maxAngleHangable)
                {
                    // When hanging, the ghost's forward follows the wall normal, then the item's
                    // HangRotation is applied, then the player's yaw about the normal.
                    m_ObjectGhost.transform.rotation = Quaternion.LookRotation(m_Hit.normal ,Vector3.up);
                    m_ObjectGhost.transform.Rotate(_hangRotation);
                    m_ObjectGhost.transform.RotateAround(m_ObjectGhost.transform.position, m_Hit.normal, m_fRotation);

                    m_sDebug = "Hangeable";

                    bool placeEnabled = CheckPlacementObstaclesForHanging();
                    SetProper(true, placeEnabled);

                    _hanged = true;
                }
                else
                {
                    _hanged = false;
                    // On a rejected surface the ghost is still shown, flat and turned by the
                    // player's yaw, but blocked.
                    m_ObjectGhost.transform.rotation = Quaternion.LookRotation(m_vFlatRight.normalized, Vector3.up);
                    m_ObjectGhost.transform.Rotate(Vector3.up * m_fRotation);

                    SetProper(true, false);
                    m_sDebug = "NOT hangable";
                }
            }
            else
            {
                _hanged = false;
                m_ObjectGhost.transform.rotation = Quaternion.LookRotation(m_vFlatRight.normalized, Vector3.up);
                m_ObjectGhost.transform.Rotate(Vector3.up * m_fRotation);

                SetProper(true, false);
                m_sDebug = "NOT hangable";
            } 
        }
        else
        {
            // With no hit the ghost is hidden and placement is disabled.
            SetProper(false, false);
        }
    }

    /// <summary>
    /// Overlaps a box with the ghost's half-extents at its rotated centre, raised again by the
    /// offset, triggers included. Audio zones and dynamic stacks are not counted. Placement passes
    /// only when exactly one collider remains. Example: 3 hits including one audio zone and one
    /// dynamic stack leave 1, so it passes; 0 or 2 remaining fail.
    /// </summary>
    private bool CheckPlacementObstacles()
    {
        Quaternion rotation = m_ObjectGhost.transform.rotation;
        Vector3 checkPoint = m_ObjectGhost.transform.position + rotation * m_vGhostCenter + Vector3.up * m_fGhostOffsetY;
        Vector3 halfExtents = m_vGhostHalfExtents;
        Collider[] cols = Physics.OverlapBox(checkPoint, halfExtents, rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Collide);
        int numAudioZonesInRange = 0;
        int numDynamicStacksInRange = 0;
        foreach (Collider col in cols)
        {
            if (col.GetComponent<AudioZone>())
            {
                numAudioZonesInRange ++;
            }
            else if (col.GetComponent<DynamicItemStack>())
            {
                numDynamicStacksInRange++;
            }
        }
        return cols.Length - numAudioZonesInRange - numDynamicStacksInRange == 1;
    }

    /// <summary>
    /// A wall that is a hangable item, a Door or a Bike fails at once. Otherwise a box at 70% of
    /// the ghost size, nudged 0.01 along the normal, is checked against placement and Terrain
    /// layers. Audio zones are not counted, and the test passes only when exactly one collider
    /// remains.
    /// </summary>
    private bool CheckPlacementObstaclesForHanging()
    {
        Item item = m_Hit.collider.gameObject.GetComponent<Item>();
        if(item && item.ItemData.Hangable)
        {
            return false;
        }

        if (m_Hit.collider.gameObject.GetComponent<Door>())
        {
            return false;
        }

        if (m_Hit.collider.gameObject.GetComponent<Bike>())
        {
            return false;
        }

        Quaternion rotation = m_ObjectGhost.transform.rotation;
        Vector3 checkPoint = m_ObjectGhost.transform.position + rotation * m_vGhostCenter + m_Hit.normal * 0.01f;
        Vector3 halfExtents = m_vGhostHalfExtents * 0.7f;
        Collider[] cols = Physics.OverlapBox(checkPoint, halfExtents, rotation, Utils.ms_iLayerMask_Placement | (1 << LayerMask.NameToLayer("Terrain")), QueryTriggerInteraction.Collide);

        int numAudioZonesInRange = 0;
        foreach (Collider col in cols)
        {
            if (col.GetComponent<AudioZone>())
            {
                numAudioZonesInRange++;
            }
        }
        return cols.Length - numAudioZonesInRange == 1;
    }

    /// <summary>
    /// Shows or hides the ghost. Every material slot of every ghost renderer is repainted only when
    /// the verdict differs from the stored one. The stored flag is verdict AND visible, so a hidden
    /// ghost never allows placement.
    /// </summary>
    private void SetProper(bool bVisible, bool bGoodPlacement)
    {
        m_ObjectGhost.SetActive(bVisible);

        if (m_bCanPutDown != bGoodPlacement)
        {
            foreach (Renderer renderer in m_GhostRenderers)
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; ++i)
                {
                    materials[i] = bGoodPlacement ? m_MaterialOk : m_MaterialError;
                }
                renderer.sharedMaterials = materials;
            }
        }

        m_bCanPutDown = bGoodPlacement && bVisible;
    }

    /// <summary>
    /// For a towable or world stack, PutDown only ends the activity, and EndActivity drops or
    /// throws the object. An inventory item is placed only when m_bCanPutDown is true; otherwise
    /// the player speaks a refusal line.
    /// </summary>
    private void PutDown()
    {
        if (m_Towable != null)
        {
            EndActivity();
        }
        else if (m_Stack != null)
        {
            EndActivity();
        }
        else
        { 
            if (m_bCanPutDown)
            {
                if (m_tSnappedSlot == null)
                {
                    if(_hanged)
                    {
                        // Takes back 0.07 of the 0.1 push Refresh added, so a hung item ends 0.03
                        // off the wall.
                        m_ObjectGhost.transform.position -= m_Hit.normal * 0.07f;
                    }

                    // With no charge there is no throw. Otherwise the throw is the camera forward
                    // × a value interpolated between the preset's minimum and maximum by the
                    // charge, e.g. halfway at 0.5.
                    float throwForceMul = m_fThrowForce > 0f ? Mathf.Lerp(_activityPreset.ThrowForceMulMin, _activityPreset.ThrowForceMulMax, m_fThrowForce) : 0f;
                    _putDownHelper.PutDown(m_ObjectGhost.transform, m_tTransportParent, m_iStackCount, m_vStackSpacing, CameraController.Instance.transform.forward * throwForceMul, _hanged);
                }
                else
                {
                    // A slot placement uses the slot as both the pose and the parent, with no
                    // throw and no hanging.
                    _putDownHelper.PutDown(m_tSnappedSlot, m_tSnappedSlot, m_iStackCount, m_vStackSpacing, Vector3.zero, false);
                }
                EndActivity();
            }
            else
            {
                Player.Instance.SpeakAbility.Speak("CannotPutDownHere");
            }
        }
    }

    /// <summary>
    /// Offers a single Cancel entry that calls EndActivity. It is rebuilt every frame from
    /// LateUpdate.
    /// </summary>
    private void InteractionsManagment()
    {
        listOfInteractions.Clear();
        Interaction cancelInteraction = new Interaction("Cancel", GetType(), gameObject, EndActivity);

        listOfInteractions.Add(cancelInteraction);
        GUIInteractions.Instance.SetInteractions(listOfInteractions);
        GUIInteractions.Instance.ShowLMBAction(true);
    }

    /// <summary>
    /// The world stack is posed from the ghost, so its handling has to come before DestroyGhost.
    /// The component destroys itself last.
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();
        if (m_Towable != null)
        {
            RestoreTowable();
            m_TowableRB = null;
            m_Towable = null;
        }

        if (m_Stack != null)
        {
            m_Stack.transform.position = m_ObjectGhost.transform.position;
            m_Stack.transform.rotation = m_ObjectGhost.transform.rotation;
            m_Stack.transform.parent = DynamicsHolder.Instance.transform;


            Rigidbody rb = m_Stack.GetComponent<Rigidbody>();
            rb.useGravity = true;
            rb.isKinematic = false;
            m_Stack.gameObject.SetActive(true);

            m_Stack = null;


            // The throw force scales from 1500 to 3000 with the charge, e.g. 0.5 gives 2250,
            // applied once along the camera forward. With no charge the force is zero and the
            // stack simply drops.
            float throwForceMul = m_fThrowForce > 0f ? Mathf.Lerp(1500f, 3000f, m_fThrowForce) : 0f;
            rb.AddForce(CameraController.Instance.transform.forward * throwForceMul);
        }


        if (_cubeVis != null)
        {
            GameObject.Destroy(_cubeVis);
        }

        DestroyGhost();

        // Inventory placements reopen the window and clear the helper's pending items, whether or
        // not anything was placed.
        if(_putDownHelper != null)
        {
            GUIManager.Instance.OpenInventoryWindow();
            _putDownHelper.ClearItemsToPutDown();
        }

        GUIInteractions.Instance.ShowLMBAction(false);
        GUIInteractions.Instance.ShowScrollAction(false);
        GUIInteractions.Instance.ShowSpaceAction(false);
        Destroy(this);
    }

    /// <summary>
    /// Hold point = actor position + up × 1.8 + camera forward × 1.3 with the defaults. Looking
    /// down lowers it. Example: with the actor upright and the camera pitched 30 degrees down, the
    /// point is about 1.15 up and 1.13 ahead.
    /// </summary>
    Vector3 GetPhysicalHoldPoint()
    {
        return transform.position + transform.up * m_vPhysicalHoldPointLocal.y + CameraController.Instance.transform.forward * m_vPhysicalHoldPointLocal.z;
    }

    /// <summary>
    /// m_vGhostCenter is added without rotation. A towable never builds a ghost, so its offset
    /// keeps the default zero and its pivot is used.
    /// </summary>
    Vector3 GetPhysicalObjectCenter()
    {
        if (m_TowableRB != null)
        {
            return m_TowableRB.transform.position + m_vGhostCenter;
        }
        return m_ObjectGhostRB.transform.position + m_vGhostCenter;
    }

    /// <summary>
    /// True only while go is the towable being carried.
    /// </summary>
    public bool IsHoldingTowableNow(GameObject go)
    {
        return m_Towable != null && m_Towable.gameObject == go;
    }

    /// <summary>
    /// Fast travel is refused for as long as this activity runs.
    /// </summary>
    public override bool CanFastTravelNow()
    {
        return false;
    }
}
