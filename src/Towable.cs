/*
 * Lets an object be towed by a horse or tractor: a SpringJoint is added to the puller and attached
 * to this object's rigidbody at one of its connect points, with a ConnectionVisualizer drawing the
 * straps. While connected the body's mass drops to 50 and FixedUpdate drags the other connect
 * point against its motion. Disconnect removes the joint and the visual and restores the mass of
 * 200. GetInteractions offers Connect, Resume, Disconnect or Lift depending on that state.
 */
using UnityEngine;
using System.Collections.Generic;

public class Towable : MonoBehaviour, IInteractive
{
	public enum DominantAxis
	{
		X, 
		Y, 
		Z
	}

	[SerializeField] private float m_fConnectionSpread = 0.2f;
	[SerializeField] private Transform[] m_tConnectPoints;

	private bool m_bConnected;
	private Transform m_tUsedConnection;
	private Transform m_tOtherConnection;
	private SpringJoint m_SJoint;
	private ConnectionVisualizer m_CV;
	private Rigidbody m_RB;
	private Collider m_Collider;
	
	private float m_fDrag = 1000;
	
	[SerializeField] private DominantAxis m_iDominantAxis = DominantAxis.Y;

	[SerializeField] bool m_bCanBeHorsePulled = true;

	Vector3 m_vLocalAngularVel;
	Vector3 m_vDragPointVel;

	private const float m_fOriginalMass = 200;

	private AIHorseV2_0 m_HorseAI;
	private Tractor m_Tractor;

	public System.Action OnDestroyed { get; set; }

	void Awake()
	{
	}

	void OnEnable()
	{
		m_RB = GetComponent<Rigidbody>();
		m_Collider = GetComponent<Collider>();
	}

	public void GetInteractions( List<Interaction> list )
	{
		// While connected only Resume and Disconnect can be offered; the early return keeps Lift
		// out.
		if(m_bConnected)
		{
			if( m_SJoint != null && m_SJoint.connectedBody != null )
			{
				if( m_SJoint.connectedBody.GetComponent<AIHorseV2_0>() != null)
				{
					list.Add( new Interaction( "Resume", null, gameObject, Continue ));
				}
			}
			list.Add( new Interaction( "Disconnect", null, gameObject, Disconnect ) );
			return;
		}
		else
		{
			if(m_bCanBeHorsePulled)
				list.Add( new Interaction( "Connect", null, gameObject, TryToConnect ) );
		}

		// Lift is not offered while the player stands on this object, and a watched RandomLoot
		// turns Lift into the watcher's message.
		if(!Player.Instance.InputBasedMovementController.IsStandingOn( m_Collider ))
		{
			RandomLoot randomLoot = GetComponent<RandomLoot>();
			if(randomLoot == null || !randomLoot.IsWatched())
			{
				list.Add( new Interaction( "Lift", typeof( PuttingDownActivity ), gameObject ) );
			}
			else
			{
				list.Add( new Interaction( "Lift", null, gameObject, randomLoot.WatcherNPCMessage ) );
			}
		}
	}

	void FixedUpdate()
	{
		// Nothing to do for a missing or sleeping body.
		if(m_RB == null || m_RB.IsSleeping() == true)
		{
			return;
		}

		if(m_bConnected)
		{
			m_vDragPointVel = m_RB.GetPointVelocity( m_tOtherConnection.position );
			// The force is the free point's velocity times -1000, so a point moving at 0.2 per
			// second gets 200 opposite its motion, which damps the towed end.
			m_RB.AddForceAtPosition( -m_vDragPointVel * m_fDrag, m_tOtherConnection.position);
		}
	}

	void OnDestroy()
	{
		// Listeners run before the joint is removed.
		OnDestroyed?.Invoke();

		if(m_bConnected)
			Disconnect();
	}

	void TryToConnect()
	{
		if(m_bConnected == true)
		{
			return;
		}

		Debug.Log( "Trying to connect" );

		// Each connect point searches 3 units on the towing layer; for each collider a horse is
		// tried before a tractor, and the first accepted connection ends the search.
		foreach( Transform tConnection in m_tConnectPoints )
		{
			Collider[] inSphere = Physics.OverlapSphere( tConnection.position, 3.0f,
				Utils.ms_iLayerMask_TowingObjects, QueryTriggerInteraction.Ignore );
			foreach( Collider col in inSphere )
			{
				AIHorseV2_0 ai = col.gameObject.GetComponentInParent<AIHorseV2_0>();
				if(ai != null)
				{
					if(TryToConnectTo( ai, tConnection ))
						return;
				}

				Tractor tractor = col.gameObject.GetComponentInParent<Tractor>();
				if(tractor != null)
				{
					if(TryToConnectTo( tractor, tConnection ))
						return;
				}
			}
		}
		Player.Instance.SpeakAbility.Speak( "Tow_NoTransport" );
	}

	public bool TryToConnectTo( AIHorseV2_0 ai, Transform tConnection )
	{
		// A horse with any SpringJoint or a Connectee is refused, so it pulls one object at a
		// time.
		if(ai.GetComponent<SpringJoint>() != null)	
		{
			Debug.Log( "Horse has a joint already" );
			return false;
		}

		if(ai.Connectee != null)
			return false;

		m_SJoint = ai.gameObject.AddComponent<SpringJoint>();
		m_SJoint.autoConfigureConnectedAnchor = false;
		m_SJoint.anchor = new Vector3( 0, 0.4f, -0.6f );
		m_SJoint.connectedBody = GetComponent<Rigidbody>();
		m_SJoint.connectedAnchor = tConnection.localPosition;
		m_SJoint.enablePreprocessing = false;
		// Spring 3000 and damper 300, with up to 0.5 of slack; the horse's anchor sits 0.6 behind
		// and 0.4 above its origin in its local space.
		m_SJoint.spring = 3000;
		m_SJoint.damper = 300;
		m_SJoint.minDistance = 0;
		m_SJoint.maxDistance = 0.5f;

		GameObject connection = Instantiate( Resources.Load<GameObject>( "Various/Connections/Connection_LeatherStipes" ) );
		m_CV = connection.GetComponent<ConnectionVisualizer>();
		m_CV.SetTarget( ai.gameObject, tConnection, "HorseCollar", m_fConnectionSpread );

		m_bConnected = true;
		m_tUsedConnection = tConnection;
		// m_tOtherConnection becomes the last connect point that is not the used one, and
		// FixedUpdate drags at it.
		foreach( Transform tCon in m_tConnectPoints )
		{
			if(tCon != m_tUsedConnection)
				m_tOtherConnection = tCon;
		}

		m_RB.mass = 50.0f;
		m_HorseAI = ai;

		// Only the horse path, here and in Continue, forces the towing activity on the player.
		Player.Instance.ForceSetActivity( typeof( TowingWithHorseActivity ), gameObject );

		return true;
	}

	public bool TryToConnectTo(Tractor tractor, Transform tConnection)
	{
		if(tractor.Connectee != null)
		{
			Debug.Log("Tractor pulls something already!");
			return false;
		}

		SpringJoint[] towingWithSpringJoints = tractor.GetComponents<SpringJoint>();
		// A tractor takes up to three joints; the first of the centre, left or right rear anchors
		// not already in use is selected.
		if(towingWithSpringJoints.Length >= 3)
		{
			Debug.Log("Tractor pulls 3 things already!");
			return false;
		}

		m_SJoint = tractor.gameObject.AddComponent<SpringJoint>();
		m_SJoint.autoConfigureConnectedAnchor = false;
		// Anchors sit 2 behind the tractor's origin: centre, then 0.5 left and right. An anchor
		// equal to an existing joint's anchor is skipped.
		Vector3[] vAnchors = { new Vector3( 0, 0.4f, -2f ), new Vector3( -0.5f, 0.4f, -2f ), new Vector3( 0.5f, 0.4f, -2f ) };
		foreach( Vector3 vAnchor in vAnchors )
		{
			bool bUsed = false;
			foreach( SpringJoint sj in towingWithSpringJoints )
			{
				if(sj.anchor == vAnchor)
					bUsed = true;
			}
			if(!bUsed)
			{
				m_SJoint.anchor = vAnchor;
				break;
			}
		}
		m_SJoint.connectedBody = GetComponent<Rigidbody>();
		m_SJoint.connectedAnchor = tConnection.localPosition;
		m_SJoint.enablePreprocessing = false;
		m_SJoint.spring = 3000;
		m_SJoint.damper = 300;
		m_SJoint.minDistance = 0;
		m_SJoint.maxDistance = 0.5f;

		GameObject connection = Instantiate( Resources.Load<GameObject>( "Various/Connections/Connection_LeatherStipes" ) );
		m_CV = connection.GetComponent<ConnectionVisualizer>();
		m_CV.SetTarget( tractor.gameObject, tConnection, "RearConnectorPoint", m_fConnectionSpread );

		m_bConnected = true;
		m_tUsedConnection = tConnection;
		foreach( Transform tCon in m_tConnectPoints )
		{
			if(tCon != m_tUsedConnection)
				m_tOtherConnection = tCon;
		}

		m_RB.mass = 50.0f;
		m_Tractor = tractor;

		return true;
	}


	public void Continue()
	{
		Player.Instance.ForceSetActivity( typeof( TowingWithHorseActivity ), gameObject );
	}

	public void Disconnect()
	{
		m_bConnected = false;
		if(m_SJoint != null)
		{
			Destroy( m_SJoint );
			m_SJoint = null;
		}

		if(m_CV != null)
		{
			Destroy( m_CV.gameObject );
			m_CV = null;
		}

		// m_tUsedConnection is left as it was, so GetFreeConnectPoint still skips the last used
		// point after a disconnect.
		m_RB.mass = m_fOriginalMass;
		m_Tractor = null;
		m_HorseAI = null;
	}

	public Transform GetFreeConnectPoint()
	{
		foreach(Transform connectionPoint in m_tConnectPoints)
		{
			if(connectionPoint != m_tUsedConnection)
				return connectionPoint;
		}
		return null;
	}

	public GameObject GetObjectConnectedTo()
	{
		// The joint lives on the horse or tractor, so this returns the puller.
		return m_SJoint == null ? null : m_SJoint.gameObject;
	}

	public bool IsConnected()
	{
		return m_bConnected;
	}

	public DominantAxis GetDominantAxis()
	{
		return m_iDominantAxis;
	}

	public bool CanBeHorsePulled()
	{
		return m_bCanBeHorsePulled;
	}
}
