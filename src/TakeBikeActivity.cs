/*
 * Carries a bike in front of the player. On start the bike's rigidbody becomes kinematic and the
 * colliders in its hierarchy are switched off. Each frame the bike is snapped to an offset and
 * tilt relative to the player, and a single Drop interaction is published. Dropping first tests a
 * box at the carry point for blocking placement colliders. EndActivity restores the colliders and
 * physics and destroys the component, so StartActivity must run before Update, which reads _bike.
 */
using System.Collections.Generic;
using UnityEngine;

public class TakeBikeActivity : Activity
{
    /// <summary>
    /// Only y (height) and z (forward distance) are read, both here in Update and in CheckPutBike;
    /// x has no effect.
    /// </summary>
    [SerializeField]
    private Vector3 m_vOffset = new Vector3(0f, 0.5f, 1f);
    /// <summary>
    /// Extra local Euler rotation applied on top of the player's rotation each frame.
    /// </summary>
    [SerializeField]
    private Vector3 m_vRotation = new Vector3(2f, 94f, -9f);
    private Bike _bike;
    private List<Interaction> listOfInteractions = new List<Interaction>();
    private Vector3 _positionBike = Vector3.zero;
    private Collider[] m_BikeColliders;
    private float _power;
    private const float _timerToTalk = 2f;
    private float _timeLeftToTalk;
    private float _timeLeftCheckPut = 0.0f;
    private const float _timerCheckPut = 0.4f;
    public bool _canPutBike = false;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _bike = interaction.InteractionTarget.GetComponent<Bike>();

        _bike.GetComponent<Rigidbody>().isKinematic = true;

        // The array is kept so EndActivity can re-enable exactly these colliders and
        // IsBikeCollider can exclude them from the drop test.
        m_BikeColliders = _bike.GetComponentsInChildren<Collider>();
        foreach (Collider col in m_BikeColliders)
        {
            col.enabled = false;
        }
        // Computed from mass times 60, but it is not read anywhere in this class.
        _power = _bike.GetComponent<Rigidbody>().mass * 60f;
    }

    private void Update()
    {
        _timeLeftCheckPut -= Time.deltaTime;

        InteractionsManagment();

        // This uses the same point as the centre of the CheckPutBike box, so the drop test covers
        // where the bike is currently held.
        _bike.transform.position = transform.position + Vector3.up * m_vOffset.y + transform.forward * m_vOffset.z;
        _bike.transform.rotation = transform.rotation;
        _bike.transform.Rotate(m_vRotation, Space.Self);
    }

    private bool CheckPutBike()
    {
        // The box has half-extents of 1.1 by 1 by 0.15 in the player's orientation, and trigger
        // colliders are ignored. Any hit that is not one of the bike's own colliders counts as
        // blocking, and those names are logged.
        Collider[] colliders = Physics.OverlapBox(transform.position + Vector3.up * m_vOffset.y + transform.forward * m_vOffset.z , new Vector3(1.1f, 1f, 0.15f), transform.rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);
        int iCount = 0;
        string blockingNames = "";
        for (int i = 0; i < colliders.Length; i++)
        {
            if (!IsBikeCollider(colliders[i]))
            {
                iCount++;
                blockingNames += colliders[i].name + ",";
            }
        }
        if (blockingNames != "")
        {
            Debug.Log(blockingNames);
        }

        // True only when no foreign collider overlaps the box.
        return iCount == 0 ? true : false;
    }

    private void InteractionsManagment()
    {
        listOfInteractions.Clear();

        // The Drop entry is rebuilt every frame and handed to the GUI, which replaces the previous
        // list.
        listOfInteractions.Add(new Interaction("Drop", GetType(), _bike.gameObject, delegate () { TryToPutDown(); }));

        _timeLeftToTalk -= Time.deltaTime;

        GUIInteractions.Instance.SetInteractions(listOfInteractions);
    }

    /// <summary>
    /// On success, EndActivity gives the bike back its physics, so it drops from where it was held.
    /// Otherwise the player only speaks and keeps carrying it.
    /// </summary>
    public void TryToPutDown()
    {
        
        if (CheckPutBike())
        {
            EndActivity();
        }
        else
        {
            SpeakAbility.Speak("Bike_CannotPut");
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();

        foreach(Collider col in m_BikeColliders)
        {
            col.enabled = true;
        }
        // Cleared only after the colliders are re-enabled, so IsBikeCollider must not run after
        // this point.
        m_BikeColliders = null;

        _bike.GetComponent<Rigidbody>().isKinematic = false;

        Destroy(this);
    }

    private bool IsBikeCollider(Collider col)
    {
        for (int i = 0; i < m_BikeColliders.Length; i++)
        {
            if (m_BikeColliders[i] == col)
            {
                return true;
            }
        }
        return false;
    }

}
