/*
 * Lets the player pull this vehicle by hand. A Pull interaction is offered only while the vehicle
 * isn't joint-connected and the player stands ahead of it. Connecting adds a stiff spring joint on
 * the player tied to this rigidbody; disconnecting destroys it, and each step broadcasts a message
 * and plays the clip.
 */
using UnityEngine;
using System.Collections.Generic;

public class HandPulledVehicle : MonoBehaviour, IInteractive
{
    [SerializeField]
    private AudioClip m_acConnectClip;

    private GameObject	m_ManualPuller;
    private Rigidbody	m_RB;
    private SpringJoint	m_SJoint;
    private IJointConnectee m_JC;

    void Awake()
    {
        m_RB = GetComponent<Rigidbody>();
        m_JC = GetComponent<IJointConnectee>();
    }

    public void GetInteractions(List<Interaction> list)
    {
        if(CanBePulledNow() == true) { list.Add(new Interaction("Pull", typeof(CartPullingActivity), gameObject)); }
    }

    public void ConnectPlayerDirectly()
    {
        m_ManualPuller		= Player.Instance.gameObject;
        m_SJoint			= m_ManualPuller.gameObject.AddComponent<SpringJoint>();
        // Off, so the joint uses the serialized anchor instead of deriving one from current
        // positions.
        m_SJoint.autoConfigureConnectedAnchor	= false;
        m_SJoint.anchor				= new Vector3(0.0f, 0.5f, 0.0f);
        m_SJoint.connectedBody		= m_RB;
        m_SJoint.connectedAnchor	= m_vConnectedAnchor;
        m_SJoint.enablePreprocessing	= false;
        m_SJoint.spring				= 4000;
        m_SJoint.damper				= 500;
        m_SJoint.minDistance		= 0;
        // No spring force until the anchors drift over 0.1 apart, so the vehicle trails closely.
        m_SJoint.maxDistance		= 0.1f;
        gameObject.BroadcastMessage("OnHandPullingStarted", SendMessageOptions.DontRequireReceiver);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
    }

    public void DisconnectPlayer()
    {
        Destroy(m_SJoint);
        m_SJoint			= null;
        // Clearing the puller makes IsBeingPulled return false.
        m_ManualPuller		= null;
        gameObject.BroadcastMessage("OnHandPullingCanceled", SendMessageOptions.DontRequireReceiver);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
    }

    public bool CanBePulledNow()
    {
        if(m_JC.IsConnected() == true) { return false; }

        // Player has to stand in front of this vehicle to pull it
        Vector3 vToVehicle = Player.Instance.transform.position - transform.position;
        vToVehicle.y = 0.0f;
        // The product is the player's distance along forward: 3 units straight ahead gives 3 and
        // passes, while 0.8 ahead or anywhere behind is refused.
        if(Vector3.Dot(vToVehicle.normalized, transform.forward) * vToVehicle.magnitude <= 1.0f) { return false; }

        return true;
    }

    public float MovementDrag		{ get { return m_fMovementDrag; } }
    public Vector3 ConnectedAnchor	{ get { return m_vConnectedAnchor; } }

    public bool IsBeingPulled()
    {
        return (m_ManualPuller != null);
    }

    public Vector3 GetPullPoint()
    {
        // Needs a current puller; otherwise m_ManualPuller is null.
        return m_ManualPuller.transform.position + Vector3.up;
    }

    [SerializeField]
    private float m_fMovementDrag		= 2500f;

    [SerializeField]
    private Vector3 m_vConnectedAnchor	= Vector3.zero;

}
