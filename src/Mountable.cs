/*
 * Marks a rideable animal with entrance and saddle markers and a FinalIK interaction object. It
 * offers a drunk-ride interaction only under set conditions. While a rider is set, it forwards its
 * own collisions to that rider.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class Mountable : MonoBehaviour, IInteractive
{
	[SerializeField] private Transform _mountEntrancePositionMarker;
	[SerializeField] private Transform _mountSaddlePositionMarker;
	[SerializeField] private InteractionObject _finalIKinteractionObject;

	public Vector3 MountEntrancePosition => _mountEntrancePositionMarker.position;
	public Vector3 MountSaddlePosition => _mountSaddlePositionMarker.position;
	public Transform Saddle => _mountSaddlePositionMarker;
	public InteractionObject FinalIKInteractionObject => _finalIKinteractionObject;

	private GameObject m_Rider;
	private Rigidbody m_RB;
	private AIAnimal2_0 _aiAnimal {get; set;}
	private AIHealth _aiHealth {get; set;}
	public Interaction DrunkRideInteraction { get; protected set; }

	private void Awake()
	{
		m_RB = GetComponent<Rigidbody>();
		_aiAnimal = GetComponent<AIAnimal2_0>();
		_aiHealth = GetComponent<AIHealth>();

		DrunkRideInteraction = new Interaction("DrunkAnimalRide", typeof(AnimalDrunkRidingActivity), gameObject);
	}

	public void GetInteractions(System.Collections.Generic.List<Interaction> list)
	{
		// The ride is offered only when the player is drunk, the animal is not in ShowPlaceState
		// and its health is Healthy; otherwise the list is left unchanged.
		if (Player.Instance.IsDrunk && _aiAnimal.CurrentStateType != typeof(ShowPlaceState) && _aiHealth.StateHealth == AIHealth.HealthState.Healthy)
		{
			list.Add(DrunkRideInteraction);
		}
	}

	/// <summary>
	/// Stores only the rider; Clear resets it, which stops collisions being forwarded.
	/// </summary>
	public void Initialize(GameObject rider, ActivityPreset preset)
	{
		m_Rider = rider;
	}

	public void Clear()
	{
		m_Rider = null;
	}

	public Vector3 GetCurrentVelocity()
	{
		return m_RB.velocity;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (m_Rider != null)
		{
			// DontRequireReceiver means a rider without an OnCollisionMount handler raises no
			// error.
			m_Rider.SendMessage("OnCollisionMount", collision, SendMessageOptions.DontRequireReceiver);
		}
	}
}
