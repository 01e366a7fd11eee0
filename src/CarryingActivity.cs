/*
 * Lets the player carry up to four physics objects in front of them, held by forces rather than by
 * parenting. StartActivity stores the first target, and FixedUpdate attaches it on the next
 * physics step. From then on, each FixedUpdate pulls every carried body toward a slot near the
 * camera and turns it toward a yaw set by scroll or D-pad. LateUpdate reads input, which can drop
 * all objects, charge and release a throw, or add another object through the Lift prompt. Each
 * object's original mass and drag are kept in parallel lists indexed like the carried objects, and
 * OnDrop restores them before the activity ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarryingActivity : Activity
{
   
    CarryingActivityPreset _activityPreset;
    Player m_Player;
    CameraController m_CC;
    GUIInteractions m_GI;

    /// <summary>
    /// Spring strength: each physics step applies a force equal to the offset from the hold point
    /// times this value.
    /// </summary>
    [SerializeField] private float m_fPullForce = 600f;
    [SerializeField] private float m_fTorque = 500f;
    [SerializeField] private float m_fForwardDist = 1.3f;
    [SerializeField] private float m_fOriginY = 1f;
    /// <summary>
    /// If any carried body ends up farther than this from its hold point, everything is dropped.
    /// </summary>
    [SerializeField] private float m_fMaxLiftDistance = 2f;

    /// <summary>
    /// These lists grow together in AddCarriedObject, so index i refers to the same carried object
    /// in each of them.
    /// </summary>
    private List<GameObject> m_CarriedObjects = new List<GameObject>();
    private List<Rigidbody> m_CarriedItemRBs = new List<Rigidbody>();
    private List<Vector3> m_vSizes = new List<Vector3>();
    private List<float> m_CarriedRBDrags = new List<float>();
    private List<float> m_CarriedRBAngularDrags = new List<float>();
    private List<float> m_CarriedRBMasses = new List<float>();

    /// <summary>
    /// Sum of item sizes. An ItemStack counts as the full 50, and a total above 30 with one object
    /// switches to centered holding.
    /// </summary>
    private float m_fTotalCarriedSize = 0f;
    private const float m_fMaxCarriedSize = 50f;

    private GameObject m_DelayedCarriedObject = null;
    private float m_fRotation = 0f;
    private float m_fThrowForce = 0f;
    private float m_fRotationSensitivityController = 5f;
    private float m_fRotationSensitivity = 100f;

    private Vector3 m_vTempRight = Vector3.zero;

    void LateUpdate()
    {
        UpdateInteractions();

        // Dropping is ignored while any GUI window is open, so clicks inside a window don't
        // release the load.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem) &&
            !GUIManager.Instance.IsAnyWindowOpened)
        {
            OnDrop();
        }


        if (ControllerSupport.Instance.IsActive())
        {
            // Rotation adds up without limit; the D-pad gives 5 degrees per frame at full
            // deflection, while the scroll wheel is scaled by 100.
            m_fRotation += ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_DPad_H) * m_fRotationSensitivityController;
        }
        else
        {
            m_fRotation += Input.GetAxis("Mouse ScrollWheel") * m_fRotationSensitivity;
        }

        if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItemAdditional))
        {
            // Holding the throw input charges m_fThrowForce from 0 to 1 over one second of held
            // time. Releasing with any charge throws, so a half-second hold gives 0.5.
            m_fThrowForce = Mathf.Clamp01(m_fThrowForce + Time.deltaTime);
        }
        else
        {
            if (m_fThrowForce > 0f)
            {
                OnThrow();
            }
        }
    }

    void FixedUpdate()
    {
        UpdateCarriedItems();
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        // The preset supplies the throw force range that OnThrow reads.
        _activityPreset = ActivityPreset == null ? null : (CarryingActivityPreset)ActivityPreset;

        m_Player = Player.Instance;
        m_CC = CameraController.Instance;
        m_GI = GUIInteractions.Instance;
        m_GI.SetupLMBAction("PutDown");
        m_GI.SetupScrollAction("Rotate");
        m_GI.ShowScrollAction(true);
        m_GI.SetupSpaceAction("Throw");
        m_GI.ShowSpaceAction(true);
        m_Player.Inventory.HolsterEquippedItem();

        // The horizontal D-pad rotates the load here, so the activity claims the D-pad from other
        // controller uses.
        m_bBlocksControllerDPad = true;

        if (!interaction.InteractionTarget)
        {
            EndActivity();
            return;
        }

        var target = interaction.InteractionTarget;
        if (target != null)
        {
            // The target is not attached here. UpdateCarriedItems picks it up on the next
            // FixedUpdate, so the Rigidbody changes happen during the physics step.
            m_DelayedCarriedObject = target;
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();
        m_GI.ClearInteractions("CarryingActivity");
        m_GI.ShowLMBAction(false);
        m_GI.ShowScrollAction(false);
        m_GI.ShowSpaceAction(false);
        Destroy(this);
    }


    private void UpdateInteractions()
    {
        m_GI.ShowLMBAction(m_CarriedObjects.Count > 0);

        if (m_CC.AimedAt != null)
        {
            Item item = m_CC.AimedAt.GetComponent<Item>();
            ItemStack itemStack = m_CC.AimedAt.GetComponent<ItemStack>();
            VehicleEntryPoint vehEntryPoint = m_CC.AimedAt.GetComponent<VehicleEntryPoint>();
            AnimalDead animalDead = m_CC.AimedAt.GetComponent<AnimalDead>();

            // Lift is offered for must-be-carried items, item stacks and active dead animals.
            // Climb is offered for an open vehicle entry point.
            if ((item != null && item.ItemData.MustBeCarried) || itemStack != null ||
                (animalDead != null && animalDead.IsActive))
            {
                var list = new List<Interaction>();
                list.Add(new Interaction("", null, gameObject, null));
                list.Add( new Interaction("Lift", null, gameObject, PickAnother));
                m_GI.SetInteractions(list);
            }
            else if (vehEntryPoint != null && !vehEntryPoint.IsClosed())
            {
                m_GI.SetInteraction(new Interaction("Climb", null, gameObject, TryToClimbOnVehicle));
            }
        }
        else
        {
            m_GI.ClearInteractions("Carrying 1");
        }
    }

    private void UpdateCarriedItems()
    {
        bool bDrop = false;

        if (m_DelayedCarriedObject != null)
        {
            AddCarriedObject(m_DelayedCarriedObject);
            m_DelayedCarriedObject = null;
        }

        // A single large load, such as an ItemStack counting 50, is held centered in front of the
        // camera with no slot offset.
        if (m_CarriedObjects.Count == 1 && m_fTotalCarriedSize > 30f)
        {
            GameObject carriedItemObj = m_CarriedObjects[0];
            // The cast to object tests for a truly null reference, and only then is the entry
            // removed. The Unity null check below also catches a destroyed object, which triggers
            // a drop.
            if ((object) carriedItemObj == null)
            {
                m_CarriedObjects.RemoveAt(0);
                carriedItemObj = null;
            }

            if (carriedItemObj == null)
            {
                bDrop = true;
            }
            else
            {
                if (m_CarriedItemRBs[0].isKinematic)
                {
                    // A body that has become kinematic is made dynamic again, with gravity off, so
                    // the pull force can move it.
                    m_CarriedItemRBs[0].isKinematic = m_CarriedItemRBs[0].useGravity = false;
                }

                // Offset from the body to its hold point: 1 unit above the player's feet and 1.3
                // units along the camera's forward direction.
                Vector3 vOutPosition = m_Player.transform.position +
                                       Vector3.up * m_fOriginY + m_CC.transform.forward * m_fForwardDist -
                                       m_CarriedItemRBs[0].transform.position;

                if (!bDrop && vOutPosition.magnitude > m_fMaxLiftDistance)
                {
                    bDrop = true;
                }

                m_CarriedItemRBs[0].AddForce(vOutPosition * m_fPullForce);

                // Yaw torque is scaled by the dot product of the body's right axis and the
                // player's right axis rotated by m_fRotation about world up.
                m_vTempRight = Quaternion.AngleAxis(m_fRotation, Vector3.up) * transform.right;
                float fDot = Vector3.Dot(m_CarriedItemRBs[0].transform.right, m_vTempRight);
                m_CarriedItemRBs[0].AddTorque(Vector3.up * fDot * m_fTorque);

                // A second torque about the player's forward axis is scaled by how far the body's
                // up axis leans along the player's right.
                fDot = Vector3.Dot(m_CarriedItemRBs[0].transform.up, transform.right);
                m_CarriedItemRBs[0].AddTorque(transform.forward * fDot * m_fTorque);
            }
        }
        else
        {
            for (int i = 0; i < m_CarriedObjects.Count; i++)
            {
                if (m_CarriedObjects[i] == null)
                {
                    bDrop = true;
                    break;
                }

                if (m_CarriedItemRBs[i].isKinematic)
                {
                    m_CarriedItemRBs[i].isKinematic = m_CarriedItemRBs[i].useGravity = false;
                }

                // Slot offset: ms_vOffsets[i].x pushes sideways along the rotated player right,
                // scaled by m_vSizes[i].z, and .y lifts by m_vSizes[i].y. For a box collider of
                // size (0.5, 0.4, 0.8), m_vSizes is (0.48, 0.44, 0.5), so slot 2 sits 1.44 units
                // up and 0.5 units to the left.
                Vector3 vOutPosition = m_Player.transform.position +
                                       Vector3.up * (m_fOriginY + ms_vOffsets[i].y * m_vSizes[i].y) +
                                       m_CC.transform.forward * m_fForwardDist +
                                       Quaternion.AngleAxis(m_fRotation, Vector3.up) * m_Player.transform.right *
                                       ms_vOffsets[i].x * m_vSizes[i].z -
                                       m_CarriedItemRBs[i].transform.position;

                if (!bDrop && vOutPosition.magnitude > m_fMaxLiftDistance)
                {
                    bDrop = true;
                }

                m_CarriedItemRBs[i].AddForce(vOutPosition * m_fPullForce);

                m_vTempRight = Quaternion.AngleAxis(m_fRotation, Vector3.up) * transform.right;
                float fDot = Vector3.Dot(m_CarriedItemRBs[i].transform.right, m_vTempRight);
                m_CarriedItemRBs[i].AddTorque(Vector3.up * fDot * m_fTorque);

                fDot = Vector3.Dot(m_CarriedItemRBs[i].transform.up, transform.right);
                m_CarriedItemRBs[i].AddTorque(transform.forward * fDot * m_fTorque);
            }
        }

        if (bDrop)
        {
            OnDrop();
        }
    }

    private void AddCarriedObject(GameObject carriedObject)
    {
        if ((object) carriedObject == null)
        {
            return;
        }

        // Returns without carrying anything when the object or its Rigidbody reference is null,
        // before any list is touched, so the parallel lists stay aligned.
        if (!(carriedObject.GetComponent<Rigidbody>() is var rb) || (object) rb == null)
        {
            return;
        }

        m_CarriedObjects.Add(carriedObject);
        m_CarriedItemRBs.Add(rb);

        rb.useGravity = false;
        rb.isKinematic = false;

        m_CarriedRBMasses.Add(rb.mass);
        m_CarriedRBAngularDrags.Add(rb.angularDrag);
        m_CarriedRBDrags.Add(rb.drag);

        // Fixed mass and high drag make every carried body respond the same way to the pull force
        // and settle quickly. The originals are restored on drop.
        rb.drag = 6f;
        rb.angularDrag = 20f;
        rb.mass = 10f;

        Item item = carriedObject.GetComponent<Item>();
        ItemStack itemStack = carriedObject.GetComponent<ItemStack>();

        if (item != null)
        {
            m_fTotalCarriedSize += item.ItemData.Size;
        }

        if (itemStack != null)
        {
            m_fTotalCarriedSize += m_fMaxCarriedSize;
        }

        BoxCollider boxCollider = carriedObject.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            // Axes are reordered into the layout read by UpdateCarriedItems: .z holds the
            // collider's width for sideways spacing and .y its height, padded by 10 percent, for
            // stacking.
            m_vSizes.Add(new Vector3(boxCollider.size.z * 0.6f, boxCollider.size.y * 1.1f, boxCollider.size.x));
        }
        else
        {
            m_vSizes.Add(new Vector3(0.6f, 0.6f, 1.2f));
        }

        // Moved to the Character layer while carried; OnDrop puts it back on the Item layer.
        carriedObject.layer = LayerMask.NameToLayer("Character");

        ISlotSnapper snapper = carriedObject.GetComponentInParent<ISlotSnapper>();
        if (snapper != null)
        {
            // Lets any slot holder in the parent hierarchy know the object has been taken out.
            snapper.OnObjectRemoved(carriedObject);
        }

        if (item != null)
        {
            item.OnCarried();
        }

        rb.WakeUp();

        if (m_CC != null)
        {
            m_CC.ClearAimedObject();
        }
    }

    private void OnDrop()
    {
        for (int i = 0; i < m_CarriedObjects.Count; i++)
        {
            // Destroyed objects are skipped, so their Rigidbody settings are not restored.
            if (m_CarriedObjects[i])
            {
                m_CarriedObjects[i].gameObject.layer = LayerMask.NameToLayer("Item");
                var item = m_CarriedObjects[i].GetComponent<Item>();
                if (item != null)
                {
                    item.Initialize(Item.ItemState.DROPPED);
                }

                m_CarriedItemRBs[i].useGravity = true;
                m_CarriedItemRBs[i].isKinematic = false;
                m_CarriedItemRBs[i].mass = m_CarriedRBMasses[i];
                m_CarriedItemRBs[i].angularDrag = m_CarriedRBAngularDrags[i];
                m_CarriedItemRBs[i].drag = m_CarriedRBDrags[i];

                m_CarriedItemRBs[i].constraints = RigidbodyConstraints.None;
                m_CarriedItemRBs[i].WakeUp();
            }
        }

        // Only the object and size lists are cleared. The Rigidbody list keeps its entries, which
        // OnThrow relies on right after this call.
        m_CarriedObjects.Clear();
        m_vSizes.Clear();
        EndActivity();
    }

    private void OnThrow()
    {
        if (m_fThrowForce <= 0f)
        {
            return;
        }

        // With a charge of 0.5, the multiplier is halfway between the preset's minimum and
        // maximum. It is read before OnDrop, which ends the activity.
        float fForceMul = Mathf.Lerp(_activityPreset.ThrowForceMulMin,_activityPreset.ThrowForceMulMax, m_fThrowForce);
        OnDrop();

        for (int i = 0; i < m_CarriedItemRBs.Count; i++)
        {
            if (m_CarriedItemRBs[i])
            {
                // Runs after OnDrop has restored each body's own mass, so scaling by mass gives
                // every thrown body a similar speed change.
                m_CarriedItemRBs[i].AddForce(m_CC.transform.forward * fForceMul * m_CarriedItemRBs[i].mass);

                ItemStack itemStack = m_CarriedItemRBs[i].GetComponent<ItemStack>();
                if (itemStack != null)
                {
                    itemStack.AddTemporaryCollisionReaction(3f, true, null);
                }
            }
        }
    }

    private void PickAnother()
    {
        if (m_CC.AimedAt == null)
        {
            return;
        }

        GameObject target = m_CC.AimedAt;
        var animalDead = target.GetComponent<AnimalDead>();
        var item = m_CC.AimedAt.GetComponent<Item>();
        var itemStack = m_CC.AimedAt.GetComponent<ItemStack>();

        if (animalDead != null)
        {
            if (animalDead.IsActive)
            {
                // An active dead animal is swapped for its item form, and that returned object is
                // what gets carried. An inactive one cannot be lifted.
                target = animalDead.SwitchToItemNow();
            }
            else
            {
                return;
            }
        }
        else if (item != null && item.ItemData.MustBeCarried)
        {
            target = item.gameObject;
        }
        else if (itemStack != null)
        {
            target = itemStack.gameObject;
        }

        if (target == null)
        {
            return;
        }

        // An ItemStack is never accepted as an extra object; an item is refused once the total
        // size would pass 50 or all four carry slots are taken.
        if ((item != null && m_fTotalCarriedSize + item.ItemData.Size > m_fMaxCarriedSize) ||
            (itemStack != null) || m_CarriedObjects.Count >= ms_vOffsets.Length)
        {
            // Plays one of three randomly chosen refusal lines, since Random.Range with int
            // arguments excludes the upper bound 4.
            m_Player.SpeakAbility.Speak("CannotCarryMore_" + Random.Range(1, 4));
            return;
        }


        AddCarriedObject(target);

    }


    private void TryToClimbOnVehicle()
    {
        if (m_CC.AimedAt == null)
        {
            return;
        }

        var vehicleEntryPoint = m_CC.AimedAt.GetComponent<VehicleEntryPoint>();
        if (vehicleEntryPoint != null && !vehicleEntryPoint.IsClosed())
        {
            Vector3 vPrevPos = m_Player.transform.position;

            vehicleEntryPoint.TryToClimb();

            // Carried objects are shifted by the same amount the climb moved the player, so they
            // stay in their hold points instead of being pulled or dropped for distance.
            Vector3 vPosDelta = m_Player.transform.position - vPrevPos;
            for (int i = 0; i < m_CarriedObjects.Count; i++)
            {
                m_CarriedObjects[i].transform.position += vPosDelta;
            }
        }
    }

    public override bool CanFastTravelNow()
    {
        return true;
    }

    /// <summary>
    /// Returning true means fast travel goes through OnFastTravelTo below, which moves the player
    /// and carried objects together.
    /// </summary>
    public override bool IsCustomFastTravel()
    {
        return true;
    }

    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        Vector3 vPrevPos = m_Player.transform.position;
        // The player is moved directly, and every surviving carried object gets the same offset,
        // keeping its place relative to the player.
        m_Player.transform.position = tTarget.position;
        Vector3 vPosDelta = tTarget.position - vPrevPos;
        for (int i = 0; i < m_CarriedObjects.Count; i++)
        {
            if (m_CarriedObjects[i] != null)
            {
                m_CarriedObjects[i].transform.position += vPosDelta;
            }
        }
    }

    public override void OnItemEquipped()
    {
        base.OnItemEquipped();
        // Equipping an item or being forced into another activity releases the whole load and ends
        // this activity.
        OnDrop();
    }

    public override void OnOtherActivityForced()
    {
        base.OnOtherActivityForced();
        OnDrop();
    }

    public float m_fMul = 1f;

    /// <summary>
    /// Four carry slots: two side by side at the base, and two more one object-height above. The
    /// array length is the carry limit checked in PickAnother.
    /// </summary>
    private static Vector2[] ms_vOffsets =
    {
        new Vector2(-1f, 0f), new Vector2(1f, 0f),
        new Vector2(-1f, 1f), new Vector2(1f, 1f)
    };
}
