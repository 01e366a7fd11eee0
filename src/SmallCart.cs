/*
 * Models a hand-pulled cart that a user or a connector can hitch to with a spring joint. It turns
 * loose physics objects that come to rest in its load zone into kinematic cargo, and it writes and
 * restores its own state as a tagged string for the save system. SetActive creates or removes the
 * SpringJoint on the puller and toggles the leg, tire audio and wheel brakes; TryToAttach,
 * ForceAttach and Detach all go through it. Zone enter and leave callbacks fill m_LoadedObjects,
 * and every Update RefreshLoadedObjects freezes resting objects under the load zone and records
 * their save IDs in _idsOfObjects. Saving depends on call order: PreSave unparents cargo and
 * blocks the zone callbacks, and PostSave reparents it by ID. On load, ReadAdditionaInfoFromSave
 * stores connection and ID data, which PostLoad later turns back into an attachment and cargo.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmallCart : Vehicle, IInteractive, ISlotSnapper, ISaveObject, IZoneTarget, IItemCarryingVehicle, IPrePostSave, IJointConnectee
{
    [SerializeField]
    private string m_sLocName = "VehicleSmallCart";

    [SerializeField]
    private LayerMask m_ConnectorLayerMask;                     // Layers to look for connection points

    [SerializeField]
    private GameObject m_Leg = null;                            // Leg that disappears when it's hooked up

    [SerializeField]
    private Transform m_tHandleFollowPoint;                     // Point from which target should be followed

    [SerializeField]
    private WheelCollider[] m_WheelColliders;                   // Wheel colliders, mostly used for finding vertical point of contact

    [SerializeField]
    private Transform[] m_Wheels;                               // Wheel transforms, rotated if the cart is moving

    [SerializeField]
    private Transform m_tBigSlot;                               // Where to place large items

    [SerializeField]
    private Transform m_tCenterOfMass;

    [SerializeField] 
    private AudioSource m_AudioSource = null;                   // Plays sound of tires offroading

    [SerializeField]
    private HelperZone m_LoadZone;                              // Zone used to detect, if anything is loaded, and if something should get unloaded

    [SerializeField]
    private AudioClip[] m_acItemPlacingClips;                     // What sound is played when an item is lerping to anchor

    [SerializeField]
    private float m_fHandleForce = 100f;

    [SerializeField]
    private float m_fFollowPointHeight = 0.6f;      // Height off the ground for the follow point


    [SerializeField]
    private float m_fAntiRollMul = 1f;          // Helps prevent from rolling over from high speeds

    [SerializeField]
    private float m_fDownForce;


    [Tooltip("Those colliders will be ignored by objects loaded into the load zone")]
    [SerializeField]
    private Collider[] m_InternalColliders;   // Sometimes "bumps are not really smooth"

    /// <summary>
    /// True while hitched. It gates wheel spinning, the physics forces and the set of offered
    /// interactions.
    /// </summary>
    private bool m_bActive = false;

    /// <summary>
    /// Transform of whatever pulls the cart; null while detached. CheckForAttachment refuses new
    /// attachments while it is set.
    /// </summary>
    private Transform m_tFollowPoint = null;
    /// <summary>
    /// Distance from the handle to the raised follow point. It is recomputed each active
    /// FixedUpdate and returned by GetFollowDistance.
    /// </summary>
    private float m_fToDriver = 0f;
    private Vector3 m_vToDriver = Vector3.zero;

    private Rigidbody m_RB = null;
    private VehicleConnectionLimitter m_VCL = null;
    /// <summary>
    /// Runs from 0 to 1 after each hitch and drives the spring strength from 0 to 6000 in
    /// LateUpdate.
    /// </summary>
    private float m_fJointFade = 0f;


    private AudioTires m_AudioTires = null;

    /// <summary>
    /// This joint is added to the puller's GameObject, not to the cart, and IsConnected reports
    /// whether it exists.
    /// </summary>
    private SpringJoint m_SJoint = null;

    /// <summary>
    /// Horizontal part of the cart's velocity for GetFlatVelocity; reset to zero on detach.
    /// </summary>
    private Vector3 m_vFlatVelocity = Vector3.zero;
     
    private Vector3 m_vVel = Vector3.zero;

    public float m_fSideVelKillThreshold = 0.2f;

    /// <summary>
    /// Non-kinematic rigidbodies that entered the load zone. Entries stay listed after they are
    /// frozen, until they leave or are removed.
    /// </summary>
    private List<Rigidbody> m_LoadedObjects = new List<Rigidbody>();

    /// <summary>
    /// Set by PreSave and cleared by PostSave, so moving cargo in and out of the hierarchy during a
    /// save does not run the zone enter and leave logic.
    /// </summary>
    private bool _blockTriggerExit { get; set; }


    // Save item ids here
    private List<string> _idsOfObjects = new List<string>();

    /// <summary>
    /// These paintables are written inside this cart's own save string, not as separate save
    /// objects.
    /// </summary>
    [Header("Save")]

    [SerializeField]
    private List<Paintable> _paints = new List<Paintable>();


    /// <summary>
    /// Joins IDs in GetIDInfo and splits them again in PostLoad, so it must never appear inside an
    /// ID string.
    /// </summary>
    private const string _divider = "nitm";
    /// <summary>
    /// Holds the IDs section between ReadAdditionaInfoFromSave and PostLoad; "NULL" means there is
    /// no cargo to restore.
    /// </summary>
    private string _infoForPostLoad;

    /* Save system specific */
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    /// <summary>
    /// base.Awake runs first, then the components are fetched. SetActive(false) comes last because
    /// it uses m_VCL and m_AudioTires; it shows the leg and brakes the wheels so a new cart stands
    /// still.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_RB = GetComponent<Rigidbody>();
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;

        m_VCL = GetComponent<VehicleConnectionLimitter>();
        m_VCL.Disable();

        m_AudioTires = GetComponent<AudioTires>();

        SetActive(false, null, null);

        /* Save related start */
        foreach (Paintable paint in this._paints)
        {
            paint.IgnoreSave = true; // Do not want to save it's main paintable
        }
    }

    /// <summary>
    /// Set by CheckForAttachment or ForceAttach and consumed by TryToAttach, so the Attach
    /// interaction acts on whatever was found when the interactions were last gathered.
    /// </summary>
    IJointConnector m_PotentialAttachment = null;
    IJointConnector m_Attachment = null;

    // Start is called before the first frame update
    void Start()
    {
        // Registers with SaveFileManager to obtain a SaveID.
        SendRequestID();
    }

    private void Update()
    {
        // Runs every frame whether or not the cart is hitched, so cargo settles even while it
        // stands still.
        RefreshLoadedObjects();
    }

    private float m_fVel = 0f;

    private void LateUpdate()
    {
        if (m_bActive)
        {
            // 57.29578 converts radians to degrees. Dividing the contact-point speed by the radius
            // gives the wheel's angular speed in radians per second.
            float fRotAmount = Time.smoothDeltaTime * 57.29578f;
            for (int i = 0; i < m_WheelColliders.Length; i++)
            {
                // Samples the body's velocity at the wheel's contact point, which is one radius
                // below the collider centre along the cart's up axis. Example: 2 m/s at radius 0.4
                // gives 5 rad/s, about 286 degrees per second, scaled by the frame time.
                m_vVel = m_RB.GetPointVelocity(m_WheelColliders[i].transform.position - transform.up * m_WheelColliders[i].radius);
                m_fVel = Vector3.Dot(m_vVel, transform.forward);
                // Rotating around the local left axis makes forward motion roll the wheel forward;
                // reversing gives a negative speed and the opposite spin.
                m_Wheels[i].Rotate(Vector3.left * (m_fVel * fRotAmount / m_WheelColliders[i].radius));
            }
        }

        // Joint fade
        if (m_SJoint != null && m_fJointFade < 1f)
        {
            // Grows by 0.5 per unscaled second, so the spring reaches full strength after 2
            // seconds whatever Time.timeScale is. Example: after 1 s the fade is 0.5 and the
            // spring is 3000, which avoids a jolt on hitching.
            m_fJointFade += Time.unscaledDeltaTime * 0.5f;

            if (m_fJointFade > 1f)
                m_fJointFade = 1f;

            m_SJoint.spring = Mathf.Lerp(0f, 6000f, m_fJointFade);
        }
    }

    private void FixedUpdate()
    {
        if (m_bActive)
        {
            // Points from the handle to a spot m_fFollowPointHeight above the puller.
            m_vToDriver = (m_tFollowPoint.position + Vector3.up * m_fFollowPointHeight) - m_tHandleFollowPoint.position;
            m_fToDriver = m_vToDriver.magnitude; 

            // Orient the cart
            Vector3 vFlatRight = transform.right;
            vFlatRight.y = 0f;

            float fDot = Vector3.Dot(Vector3.up, vFlatRight.normalized);

            if (Mathf.Abs(fDot) > 0.4f)
                m_RB.AddTorque(transform.forward * fDot * m_fAntiRollMul * 1000f);

            Vector3 vFlatFwd = transform.forward;
            vFlatFwd.y = 0f;

            fDot = Vector3.Dot(Vector3.up, vFlatFwd.normalized);

            if (Mathf.Abs(fDot) > 0.4f)
                m_RB.AddTorque(transform.right * fDot * m_fAntiRollMul * 1000f);

            // Only the vertical component is dropped, so GetFlatVelocity reports ground speed.
            m_vFlatVelocity = m_RB.velocity;
            m_vFlatVelocity.y = 0f;

            m_RB.AddForce(-transform.up * m_fDownForce);
        }
    }

    /// <summary>
    /// Builds the interaction list. A detached cart offers Pull, plus Attach when a free connector
    /// is near; a hitched cart offers Detach. Either way it adds ResetVehicle if tipped over, or
    /// Inspect otherwise.
    /// </summary>
    public void GetInteractions(List<Interaction> list)
    {
        if (!m_bActive)
        {
            // Besides returning a result, this call stores the found connector that TryToAttach
            // will use.
            if (CheckForAttachment())
                list.Add(new Interaction("Attach", null, gameObject, TryToAttach));

            // Carries an activity type instead of a callback, unlike the other entries.
            list.Add(new Interaction("Pull", typeof(SmallCartDrivingActivity), gameObject));
        }
        else
        {
            list.Add(new Interaction("Detach", null, gameObject, Detach));
        }

        if (CheckFallenOver())
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
        else
            list.Add(new Interaction("Inspect", null, gameObject, Inspect));
    }

    /// <summary>
    /// Hands out the big slot only while it has no children, so it holds at most one large item.
    /// </summary>
    public Transform GetFreeSlot()
    {
        if (m_tBigSlot.childCount == 0)
            return m_tBigSlot;

        return null;
    }

    public Transform GetTransportParent()
    {
        return transform;
    }

    /// <summary>
    /// Freezes the placed item and stops it colliding with the cart's internal colliders. It then
    /// parents the item to the load zone so it rides along, and records its save ID once.
    /// </summary>
    public void OnItemPlaced(Item item)
    {
        Rigidbody rb = item.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        Utils.ZeroRigidbody(rb);

        Collider col = item.GetComponent<Collider>();
        SetInternalCollisions(col, false);

        item.transform.SetParent(m_LoadZone.transform);

        /* Save start */
        item.SendRequestID();

        // SendRequestID runs first so that SaveID holds an assigned value before its string is
        // stored; the Contains check stops duplicates.
        string itemIdStr = item.SaveID.ToString();
        if (!this._idsOfObjects.Contains(itemIdStr))
        {
            this._idsOfObjects.Add(itemIdStr);
        }
        /* Save end */
    }

    /// <summary>
    /// Forgets the save ID of an Item or ItemStack on the object and lets its collider hit the
    /// internal colliders again. Removing an ID that is not in the list changes nothing.
    /// </summary>
    public void OnObjectRemoved(GameObject go)
    {
        Utils.DebugRed("Object removed: " + go.name + " from " + name);

        Item item = go.GetComponent<Item>();
        if (item)
        {
            this._idsOfObjects.Remove(item.SaveID.ToString());
        }

        ItemStack stack = go.GetComponent<ItemStack>();
        if (stack)
        {
            this._idsOfObjects.Remove(stack.SaveID.ToString());
        }

        Collider col = go.GetComponent<Collider>();
        SetInternalCollisions(col, true);
    }

    /// <summary>
    /// bSet true lets collisions happen, so the value passed to IgnoreCollision is the inverse.
    /// </summary>
    private void SetInternalCollisions(Collider c, bool bSet)
    {
        for (int i = 0; i < m_InternalColliders.Length; i++)
        {
            Physics.IgnoreCollision(c, m_InternalColliders[i], !bSet);
        }
    }

    /// <summary>
    /// base.SetActive runs first. When hitching, tUser must be non-null, because the joint is added
    /// to its GameObject and connected to this Rigidbody.
    /// </summary>
    public override void SetActive(bool b, Transform tUser, Transform tConnector)
    {
        base.SetActive(b, tUser, tConnector);

        m_bActive = b;

        m_Leg.SetActive(!b);

        m_AudioTires.enabled = b;

        if (b)
        {
            m_tFollowPoint = tUser;

            m_SJoint = tUser.gameObject.AddComponent<SpringJoint>();

            m_SJoint.autoConfigureConnectedAnchor = false;

            // Without a connector, the anchor sits at the follow-point height above the puller's
            // origin; otherwise it is the connector's local position.
            if (tConnector == null)
                m_SJoint.anchor = new Vector3(0f, m_fFollowPointHeight, 0f);
            else
                m_SJoint.anchor = tConnector.localPosition;

            m_SJoint.connectedBody = m_RB;
            m_SJoint.connectedAnchor = m_tHandleFollowPoint.localPosition;
            m_SJoint.enablePreprocessing = false;

            // The spring starts at zero and LateUpdate ramps it up. A maxDistance of 0.1 leaves a
            // little slack before the spring pulls.
            m_SJoint.spring = 0f;
            m_SJoint.damper = 300f;

            m_SJoint.minDistance = 0f;
            m_SJoint.maxDistance = 0.1f;

            m_fJointFade = 0f;

            // The connection limiter is only enabled for connector hitches, not when a user pulls
            // directly.
            if (tConnector != null)
                m_VCL.Enable(tUser, tConnector, false);
        }
        else
        {
            m_tFollowPoint = null;

            // Destroy only takes effect at the end of the frame, so the field is nulled right away
            // and IsConnected returns false at once.
            Destroy(m_SJoint);
            m_SJoint = null;

            m_vFlatVelocity = Vector3.zero;

            m_VCL.Disable();
        }

        // Wheel Colliders
        foreach (WheelCollider wc in m_WheelColliders)
        {
            // Hitched: no brake and almost no motor torque. Detached: a brake torque of 1 holds
            // the cart.
            wc.motorTorque = b ? 0.00001f : 0f;
            wc.brakeTorque = b ? 0 : 1f;
        }
    }

    /// <summary>
    /// Filters out players, the Animal layer, bikes, horse-pullable towables, doors, tractors,
    /// motorcycles and anything with AIAnimal2_0 on itself or a parent. Any other non-kinematic
    /// Rigidbody is added once for RefreshLoadedObjects to watch.
    /// </summary>
    public void OnZoneEntered(GameObject zone, GameObject who)
    {
        if (_blockTriggerExit == true) { return; }

        if (zone == m_LoadZone.gameObject)
        {
            if (who.tag == "Player")
                return;

            if (who.layer == LayerMask.NameToLayer ("Animal"))
                return;

            if (who.GetComponent<Bike>() != null)
                return;

            if (who.GetComponent<Towable>() != null && who.GetComponent<Towable>().CanBeHorsePulled())
                return;

            if (who.GetComponent<Door>() != null)
                return;

            if (who.GetComponent<Tractor>())
                return;


			if (who.GetComponent<Motorcycle>())
				return;
            
            // -- just animal to avoid wierd glitches.
            AIAnimal2_0 aiAnimal = who.GetComponent<AIAnimal2_0>();

            if (aiAnimal == null)
                aiAnimal = who.GetComponentInParent<AIAnimal2_0>();

            if (aiAnimal != null)
                return;

            Rigidbody rb = who.GetComponent<Rigidbody>();

            if (rb && !rb.isKinematic && !m_LoadedObjects.Contains(rb))
                m_LoadedObjects.Add(rb);
        }
    }

    /// <summary>
    /// Only players and the Animal layer are filtered here. An object without a Rigidbody gives a
    /// null rb and normally removes nothing.
    /// </summary>
    public void OnZoneLeft(GameObject zone, GameObject who)
    {
        if (_blockTriggerExit == true) { return; }

        if (zone == m_LoadZone.gameObject)
        {
            if (who.tag == "Player")
                return;
            if (who.layer == LayerMask.NameToLayer("Animal"))
                return;

            Rigidbody rb = who.GetComponent<Rigidbody>();

            if (m_LoadedObjects.Contains(rb))
                m_LoadedObjects.Remove(rb);
        }
    }


    /// <summary>
    /// If the rigidbody still exists and has an Item that is saved, the item leaves the ID list,
    /// moves under DynamicsHolder and collides with the cart again. The list entry is removed in
    /// every case, destroyed objects included.
    /// </summary>
    private void RemoveLoadedObjectAt(int idx)
    {
        if (m_LoadedObjects[idx])
        {


            Item item = m_LoadedObjects[idx].gameObject.GetComponent<Item>();
            if (item != null)
            {
                if (item.IgnoreSave == false)
                {
                    this._idsOfObjects.Remove(item.SaveID.ToString());
                    item.transform.SetParent(DynamicsHolder.Instance.transform);
                    Collider col = item.GetComponent<Collider>();
                    SetInternalCollisions(col, true);
                }
            }
        }
        m_LoadedObjects.RemoveAt(idx);
    }

    /// <summary>
    /// Freezes an object once it is nearly still, its drag is below 3 and its bounds centre lies
    /// inside the load box. It is then parented to the load zone and its ID is recorded.
    /// </summary>
    private void RefreshLoadedObjects()
    {

        for (int i = 0; i < m_LoadedObjects.Count; i++)
        {

            if (!m_LoadedObjects[i])
            {
                // Returns after one removal because RemoveAt shifts later entries; the rest are
                // checked on the next frame.
                RemoveLoadedObjectAt(i);
                return;
            }

            if (!m_LoadedObjects[i].gameObject.activeSelf) //Put here, if gameobject is disabled (basket..)
            {
                RemoveLoadedObjectAt(i);
                return;
            }


            if (!m_LoadedObjects[i].isKinematic)
            {
                if (m_LoadedObjects[i].drag < 3f)   // Make sure that the object speed has decreased (get's higher drag when loaded)
                {
                    if (m_LoadedObjects[i].velocity.magnitude < 0.05f)
                    {
                        // Both linear and angular speed must be below 0.05, and IsProperlyPlaced
                        // needs the object's Collider.
                        if (m_LoadedObjects[i].angularVelocity.magnitude < 0.05f && IsProperlyPlaced(m_LoadedObjects[i]))
                        {
                            Utils.ZeroRigidbody(m_LoadedObjects[i]);
                            m_LoadedObjects[i].isKinematic = true;
                            Utils.ZeroRigidbody(m_LoadedObjects[i]);

                            Collider col = m_LoadedObjects[i].GetComponent<Collider>();
                            SetInternalCollisions(col, false);

                            m_LoadedObjects[i].transform.position += transform.up * 0.03f;
                            m_LoadedObjects[i].transform.parent = m_LoadZone.transform;

                            // Requires Player.Instance and its speaking audio source to exist.
                            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acItemPlacingClips[Random.Range(0, m_acItemPlacingClips.Length)]);

                            Item item = m_LoadedObjects[i].gameObject.GetComponent<Item>();
                            ItemStack stack = m_LoadedObjects[i].gameObject.GetComponent<ItemStack>();
                            WoodworkItem woodItem = m_LoadedObjects[i].gameObject.GetComponent<WoodworkItem>();
                            bool isItem = item != null;
                            bool isStack = stack != null;

                            // An object that has both an Item and an ItemStack is recorded as an
                            // Item only.
                            if (isItem)
                            {
                                string itemIdStr = item.SaveID.ToString();
                                if (!this._idsOfObjects.Contains(itemIdStr))
                                {
                                    this._idsOfObjects.Add(itemIdStr);
                                }
                                item.transform.SetParent(m_LoadZone.transform);
                            }
                            else if (isStack)
                            {
                                string stackIdStr = stack.SaveID.ToString();
                                if (!this._idsOfObjects.Contains(stackIdStr))
                                {
                                    this._idsOfObjects.Add(stackIdStr);
                                }
                                stack.transform.SetParent(m_LoadZone.transform);
                            }
                        }
                    }
                }
            }
            else
            {
                // A frozen object whose drag rises above 2.5 becomes dynamic again; for example a
                // drag of 2.6 releases it, while 2.5 keeps it frozen.
                if (m_LoadedObjects[i].drag > 2.5f)
                    m_LoadedObjects[i].isKinematic = false;
            }
        }
    }

    public Transform GetHandlePoint()
    {
        return m_tHandleFollowPoint;
    }

    public float GetFlatVelocity()
    {
        return m_vFlatVelocity.magnitude;
    }

    /// <summary>
    /// Holds the value from the last active FixedUpdate.
    /// </summary>
    public float GetFollowDistance()
    {
        return m_fToDriver;
    }

    /// <summary>
    /// Objects already parented to the load zone move with the cart through the hierarchy. Only
    /// objects that have not settled yet are shifted by hand.
    /// </summary>
    public void OffsetLoadedItems(Vector3 vOff)
    {
        for (int i = 0; i < m_LoadedObjects.Count; i++)
        {
            if (m_LoadedObjects[i])
                if (m_LoadedObjects[i].transform.parent != m_LoadZone.transform)
                    m_LoadedObjects[i].transform.position += vOff;
        }
    }

    /// <summary>
    /// Tests the centre of the collider's world bounds, so the rigidbody must carry a Collider.
    /// </summary>
    private bool IsProperlyPlaced(Rigidbody rb)
    {
        Collider col = rb.GetComponent<Collider>();
        Bounds b = col.bounds;

        if (!IsWithinSafetyLimit(b.center, "center"))
            return false;

        return true;
    }

    /// <summary>
    /// Each dot product of the normalized offset times its length is the offset's projection on one
    /// zone axis. The centre passes inside a box: at most 0.55 sideways, 0.6 forward or back, and
    /// from 0.5 below to 1.5 above. Example: a local offset of (0.5, 1.0, 0.7) fails on forward,
    /// since 0.7 &gt; 0.6.
    /// </summary>
    private bool IsWithinSafetyLimit(Vector3 v, string sDbg)
    {
        Vector3 vToItem = (v - m_LoadZone.transform.position);
        float fToItem = vToItem.magnitude;

        if (Mathf.Abs(Vector3.Dot(vToItem.normalized, m_LoadZone.transform.right) * fToItem) > 0.55f)
        {
            return false;
        }

        if (Mathf.Abs(Vector3.Dot(vToItem.normalized, m_LoadZone.transform.forward) * fToItem) > 0.6f)
        {
            return false;
        }

        // A zero offset normalizes to zero, so a centre exactly at the zone origin passes.
        float fDot = Vector3.Dot(vToItem.normalized, m_LoadZone.transform.up) * fToItem;

        if (fDot > 1.5f || fDot < -0.5f)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lifts the cart by 0.2 and sets it upright facing world forward, dropping its previous
    /// heading.
    /// </summary>
    private void Reset()
    {
        transform.position += Vector3.up * 0.2f;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    private void Inspect()
    {
        GUIManager.Instance.OpenCartWindow(this, null);
    }

    /// <summary>
    /// A dot product of 0.2 or less means the cart's up axis is tilted about 78.5 degrees or more
    /// from vertical.
    /// </summary>
    private bool CheckFallenOver()
    {
        if (Vector3.Dot(transform.up, Vector3.up) <= 0.2f)
            return true;

        return false;
    }

    private bool CheckForAttachment()
    {
        if (m_tFollowPoint != null)
            return false;

        // Trigger colliders are ignored; only solid colliders on the connector layers within 1.5
        // of the handle are checked.
        Collider[] cols = Physics.OverlapSphere(m_tHandleFollowPoint.position, 1.5f, m_ConnectorLayerMask, QueryTriggerInteraction.Ignore);

        if (cols != null)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                IJointConnector cjc = cols[i].GetComponent<IJointConnector>();

                if (cjc == null)
                    cjc = cols[i].GetComponentInParent<IJointConnector>();

                if (cjc != null && !cjc.IsConnected() && cjc.GetConnectorPoint() != null)
                {
                    // The sphere only proves the collider is near. The connector point itself must
                    // also be within 1.5 of the handle, and the first such free connector wins.
                    float fDist = Vector3.Distance(GetHandlePoint().position, cjc.GetConnectorPoint().position);

                    if (fDist <= 1.5f)
                    {
                        m_PotentialAttachment = cjc;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Informs the connector before SetActive hitches the cart to the connector's main transform at
    /// its connector point. Nothing happens when no candidate is stored.
    /// </summary>
    private void TryToAttach()
    {
        if (m_PotentialAttachment != null)
        {
            m_Attachment = m_PotentialAttachment;
            m_PotentialAttachment = null;

            m_Attachment.OnConnectedWith(gameObject);

            SetActive(true, m_Attachment.GetMain(), m_Attachment.GetConnectorPoint());

            return;
        }
    }

    /// <summary>
    /// Skips the proximity search, so the connector is used wherever it is; PostLoad uses this to
    /// restore a saved hitch.
    /// </summary>
    public void ForceAttach(IJointConnector jc)
    {
        m_PotentialAttachment = jc;
        TryToAttach();
    }

    /// <summary>
    /// Acts only when m_Attachment is set. The connector is told first, then the joint is removed,
    /// and both connector fields are cleared.
    /// </summary>
    public void Detach()
    {
        if (m_Attachment != null)
        {
            m_Attachment.OnDisconnected();

            SetActive(false, null, null);

            m_Attachment = m_PotentialAttachment = null;
            return;
        }
    }

    public Transform GetMain()
    {
        return transform;
    }

    public void Offset(Vector3 vOffset)
    {
        OffsetLoadedItems(vOffset);
    }

    /// <summary>
    /// True for any existing spring joint, whether it came from a connector or from a direct pull.
    /// </summary>
    public bool IsConnected()
    {
        return m_SJoint != null;
    }

    public List<string> GetExternalCommands()
    {
        return null;
    }

    public void OnExternalCommand(int iCommandID)
    {
        
    }

    public void AutoDisconnect()
    {
        Detach();
    }

    #region CART_INTERFACE_IMPLEMENTATION

    public GameObject GetGO()
    {
        return gameObject;
    }

    public string GetName()
    {
        return m_sLocName;
    }

    /// <summary>
    /// Counts by ItemData over the load zone's direct children. A loose Item adds 1 unless it is a
    /// WoodworkItem or LivestockTradeItem, and a stack adds every count it contains. Example: two
    /// loose Items of one data plus a stack holding 3 of it gives 5.
    /// </summary>
    public Dictionary<ItemData, int> GetAllCarriedItemDatas()
    {
        Dictionary<ItemData, int> foundItems = new Dictionary<ItemData, int>();

        int iChilds = m_LoadZone.transform.childCount;

        for (int i = 0; i < iChilds; i++)
        {
            Transform tChild = m_LoadZone.transform.GetChild(i);

            Item itemComp = tChild.GetComponent<Item>();
            if (itemComp != null)
            {
                // Items saved in a save window do not count
                if (itemComp.GetComponent<WoodworkItem>() != null || itemComp.GetComponent<LivestockTradeItem>() != null)
                    continue;

                if (foundItems.ContainsKey(itemComp.ItemData))
                {
                    foundItems[itemComp.ItemData]++;
                }
                else
                {
                    foundItems.Add(itemComp.ItemData, 1);
                }
            }

            ItemStack itemStack = tChild.GetComponent<ItemStack>();

            if (itemStack != null)
            {
                foreach (KeyValuePair<Item, int> pair in itemStack.ItemContainer.ContainedItems)
                {
                    if (foundItems.ContainsKey(pair.Key.ItemData))
                    {
                        foundItems[pair.Key.ItemData] += pair.Value;
                    }
                    else
                    {
                        foundItems.Add(pair.Key.ItemData, pair.Value);
                    }
                }
            }
        }

        return foundItems;
    }

    /// <summary>
    /// Linear search that merges by ItemData and keeps the first Item seen as the entry's
    /// representative.
    /// </summary>
    private void AddToItemsInfo(Item item, int count, ref List<ItemFullInfo> infos)
    {
        for (int i = 0; i < infos.Count; i++)
        {
            if (infos[i].Data == item.ItemData)
            {
                infos[i].Count += count;
                return;
            }
        }

        infos.Add(new ItemFullInfo(item, count));
    }

    /// <summary>
    /// Unlike GetAllCarriedItemDatas, this does not skip woodwork or livestock items. Its keys are
    /// one representative Item per ItemData, with the total count for that data.
    /// </summary>
    public Dictionary<Item, int> GetAllCarriedItems()
    {
        Dictionary<Item, int> foundItems = new Dictionary<Item, int>();

        List<ItemFullInfo> itemsFullInfo = new List<ItemFullInfo>();

        int iChilds = m_LoadZone.transform.childCount;

        for (int i = 0; i < iChilds; i++)
        {
            Transform tChild = m_LoadZone.transform.GetChild(i);

            Item itemComp = tChild.GetComponent<Item>();
            if (itemComp != null)
            {
                AddToItemsInfo(itemComp, 1, ref itemsFullInfo);
            }

            ItemStack itemStack = tChild.GetComponent<ItemStack>();

            if (itemStack != null)
            {
                foreach (KeyValuePair<Item, int> pair in itemStack.ItemContainer.ContainedItems)
                {
                    AddToItemsInfo(pair.Key, pair.Value, ref itemsFullInfo);
                }
            }
        }

        for (int i = 0; i < itemsFullInfo.Count; i++)
        {
            foundItems.Add(itemsFullInfo[i].Item, itemsFullInfo[i].Count);
        }

        return foundItems;
    }

    /// <summary>
    /// Walks the direct children, draining stacks fully or partly and queuing matching loose Items
    /// until iCount are found. Example: asking for 5 with a 3-item stack first empties the stack,
    /// then queues two matching loose items.
    /// </summary>
    public void RemoveAndDestoyItems(ItemData itemData, int iCount)
    {
        List<GameObject> objectsForDelay = new List<GameObject>();

        int iItemsLeftToFind = iCount;

        int iChilds = m_LoadZone.transform.childCount;
        for (int i = 0; i < iChilds; i++)
        {
            Transform tChild = m_LoadZone.transform.GetChild(i);

            ItemStack itemStack = tChild.GetComponent<ItemStack>();

            if (itemStack != null)
            {
                int iStackedItems = itemStack.ItemContainer.GetNumberOfItems(itemData);
                if (iStackedItems <= iItemsLeftToFind)
                {
                    itemStack.ItemContainer.RemoveAndDestroyAllItemsByData(itemData);
                    iItemsLeftToFind -= iStackedItems;
                }
                else
                {
                    itemStack.RemoveItems(itemData, iItemsLeftToFind);
                    iItemsLeftToFind = 0;
                }

                if (iItemsLeftToFind <= 0)
                    break;
            }

            Item itemComp = tChild.GetComponent<Item>();
            if (itemComp != null)
            {
                if (itemComp.ItemData == itemData)
                {
                    objectsForDelay.Add(itemComp.gameObject);
                    iItemsLeftToFind--;
                }

                if (iItemsLeftToFind <= 0)
                    break;
            }
        }

        // Loose matches are destroyed only after the walk over the children has finished.
        for (int i = 0; i < objectsForDelay.Count; i++)
        {
            GameObject.Destroy(objectsForDelay[i]);
        }
        objectsForDelay.Clear();
    }

    public void AutoDropContents()
    {
        int iLoadZoneChild = m_LoadZone.transform.childCount;

        // Walks backwards because each reparenting removes a child from the load zone and shrinks
        // childCount.
        for (int i = iLoadZoneChild - 1; i >= 0; i--)
        {
            Transform child = m_LoadZone.transform.GetChild(i);

            ItemStack stack = child.GetComponent<ItemStack>();

            if (stack != null)
            {
                stack.InitDropped();
                stack.transform.parent = DynamicsHolder.Instance.transform;
            }

            Item item = child.GetComponent<Item>();

            if (item != null)
            {
                item.Initialize(Item.ItemState.DROPPED);
                item.transform.parent = DynamicsHolder.Instance.transform;
            }
        }

        // The cart is detached only after its contents are dropped.
        if (m_bActive)
            Detach();
    }

    #endregion

    public bool EnableSellingDirectly()
    {
        return true;
    }

    /// <summary>
    /// Builds tagged sections in a fixed order: Basic&gt;x:y:z|qx:qy:qz:qw&lt;Basic,
    /// Conn&gt;flag:id&lt;Conn, BigSlot&gt;name or 0&lt;BigSlot, IDs&gt;...&lt;IDs and
    /// Color&gt;p0&amp;p1&lt;Color. ReadAdditionaInfoFromSave extracts each section by its tags.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string defaultValue = "";


        // Position, and rotation info
        string baseInfo = "Basic>";
        Vector3 position = transform.position;
        baseInfo += position.x + ":" + position.y + ":" + position.z + "|";
        Quaternion rotation = transform.rotation;
        baseInfo += rotation.x + ":" + rotation.y + ":" + rotation.z + ":" + rotation.w;
        baseInfo += "<Basic";

        // Connection
        string connection = "Conn>";
        if (this.m_bActive == true)
        {
            if (this.m_tFollowPoint != null)
            {
                // Requires the follow point's GameObject to carry an ISaveObject, whose SaveID is
                // stored so PostLoad can find the puller again.
                connection += "1:" + this.m_tFollowPoint.GetComponent<ISaveObject>().SaveID;
            }
            else
            {
                connection += "0:0";
            }
        }
        else
        {
            connection += "0:0";
        }
        connection += "<Conn";

        // Bigslot Item
        Item itemInSlot = m_tBigSlot.GetComponentInChildren<Item>();
        string bigslotItem = "BigSlot>";
        if (itemInSlot == null)
        {
            bigslotItem += "0";
        }
        else
        {
            bigslotItem += itemInSlot.ItemData.name;
        }
        bigslotItem += "<BigSlot";


        string sIDs = "IDs>";
        sIDs += GetIDInfo();
        sIDs += "<IDs";


        string pnt = "Color>";
        for (int paintIndex = 0; paintIndex < _paints.Count; paintIndex++)
        {
            Paintable paint = _paints[paintIndex];
            pnt += paint.GiveAdditionalInfoSave();
            // Puts & between paint entries but not after the last one, so splitting on & gives one
            // part per paintable.
            if (paintIndex != _paints.Count - 1) { pnt += "&"; }
        }
        pnt += "<Color";




        defaultValue += baseInfo;
        defaultValue += connection;
        defaultValue += bigslotItem;
        defaultValue += sIDs;
        defaultValue += pnt;
        return defaultValue;
    }

    /// <summary>
    /// Applies position and rotation at once. The connection flag, follower ID and cargo IDs are
    /// only stored, because PostLoad resolves them through SaveFileManager; the return value is
    /// always null.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        // Base
        string[] baseValues = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
        string[] positionStr = baseValues[0].Split(':');
        Vector3 position = new Vector3(Utils.GetFloat(positionStr[0]), Utils.GetFloat(positionStr[1]), Utils.GetFloat(positionStr[2]));

        string[] rotationStr = baseValues[1].Split(':');
        Quaternion rotation = new Quaternion(Utils.GetFloat(rotationStr[0]), Utils.GetFloat(rotationStr[1]), Utils.GetFloat(rotationStr[2]), Utils.GetFloat(rotationStr[3]));
        this.transform.position = position;
        this.transform.rotation = rotation;

        // Connection
        string[] connectionValues = Utils.ExtractString(info, "Conn>", "<Conn").Split(':');
        m_bPostLoadActive = connectionValues[0] == "1";
        // int.Parse throws if the ID part is not an integer.
        m_iFollowPointID = int.Parse(connectionValues[1]);

        // Bigslot
        string bigSlot = Utils.ExtractString(info, "BigSlot>", "<BigSlot");
        // The big slot entry is only logged and restores nothing.
        if (bigSlot != "0")
        {
            Debug.Log(bigSlot.Split('|')[0]);
        }

        // If the IDs section is missing, "NULL" is stored, which makes PostLoad skip cargo
        // restoration.
        if (info.Contains("IDs>"))
            this._infoForPostLoad = Utils.ExtractString(info, "IDs>", "<IDs");
        else
            _infoForPostLoad = "NULL";


        // Paint entries are matched to _paints by position; each one reads its own part and then
        // runs its PostLoad.
        if (info.Contains("Color>") && _paints.Count > 0)
        {
            string[] paintsString = Utils.ExtractString(info, "Color>", "<Color").Split('&');
            for (int paints = 0; paints < paintsString.Length; paints++)
            {
                this._paints[paints].ReadAdditionaInfoFromSave(paintsString[paints]);
                this._paints[paints].PostLoad();
            }

        }

        return null;
    }


    /// <summary>
    /// Joins every ID followed by the divider, then trims the trailing divider. An empty list gives
    /// "NULL", the same value PostLoad checks for. Example: ids 12 and 40 give 12, the divider,
    /// then 40.
    /// </summary>
    private string GetIDInfo()
    {
        string info = null;

        foreach (string id in this._idsOfObjects)
        {
            info += id + _divider;
        }

        // Delete last "divider"
        if (info == null)
            return "NULL";

        info = info.Remove(info.Length - _divider.Length, _divider.Length);
        return info;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Zero means no connection, matching the "0:0" that is written when the cart is not hitched.
    /// </summary>
    private int m_iFollowPointID = 0;
    private bool m_bPostLoadActive = false;
    /// <summary>
    /// Re-hitches to the saved follower when the flag is set and its ID is non-zero. It then
    /// rebuilds the ID list and parents every object found to the load zone, frozen and out of
    /// collision with the cart. Each restored object needs a Collider and a Rigidbody.
    /// </summary>
    public void PostLoad()
    {
        // Connection
        if (m_bPostLoadActive && m_iFollowPointID != 0)
        {
            MonoBehaviour objectByID = SaveFileManager.Instance.GetSaveObjectByID(m_iFollowPointID);
            if (objectByID != null)
            {
                GameObject go = objectByID.gameObject;
                if (go != null)
                {
                    IJointConnector jc = go.GetComponent<IJointConnector>();
                    if (jc != null)
                    {
                        // Still could try to attach by yourself, anyway
                        ForceAttach(jc);
                    }
                }
            }
        }

        // Attached Items
        if (this._infoForPostLoad == "NULL")
            return;

        string[] toId = _infoForPostLoad.Split(new[] { _divider }, System.StringSplitOptions.None);

        // Cleared so that after loading the list holds only the saved IDs.
        this._idsOfObjects.Clear();

        foreach (string itemId in toId)
        {
            if (!this._idsOfObjects.Contains(itemId))
            {
                this._idsOfObjects.Add(itemId);
            }

            int itemIdNumber = Utils.StringToInt(itemId);

            MonoBehaviour item = SaveFileManager.Instance.GetSaveObjectByID(itemIdNumber);
            if (item != null)
            {
                Transform itemTransform = item.transform;
                itemTransform.SetParent(this.m_LoadZone.transform);
                Collider col = itemTransform.GetComponent<Collider>();
                SetInternalCollisions(col, false);
                var rb = itemTransform.GetComponent<Rigidbody>();
                rb.isKinematic = true;
            }
        }
    }

    /// <summary>
    /// Blocks the zone callbacks, then moves every load-zone child under DynamicsHolder while the
    /// save is written. It iterates backwards because each move shrinks childCount.
    /// </summary>
    public void PreSave()
    {
        _blockTriggerExit = true;
        for (int i = this.m_LoadZone.transform.childCount - 1; i >= 0; i--)
            this.m_LoadZone.transform.GetChild(i).SetParent(DynamicsHolder.Instance.transform);
    }

    /// <summary>
    /// Puts every object whose ID is recorded back under the load zone, logs IDs it cannot find,
    /// and only then lets the zone callbacks run again.
    /// </summary>
    public void PostSave()
    {
        foreach (string item in this._idsOfObjects)
        {
            MonoBehaviour itemMB = SaveFileManager.Instance.GetSaveObjectByID(Utils.StringToInt(item));
            if (itemMB)
            {
                itemMB.transform.SetParent(this.m_LoadZone.transform);
            }
            else
            {
                Debug.Log("Warning: Small cart, cannot find object by ID " + item);
            }
        }
        _blockTriggerExit = false;
    }
}
