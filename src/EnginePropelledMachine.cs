/*
 * Lets a machine be driven by a portable engine. TryToConnectEngine takes a given EnginePortable
 * or finds a free one nearby, snaps it to the nearest placement point and calls its SetTarget. The
 * public OnConnectedTo and OnDisconnected callbacks record the engine and switch the rigidbody's
 * kinematic flag. In UseMyBelt mode the machine shows and animates its own belt under the chosen
 * point; in UseEngineBelt mode only the wheel direction depends on the side. Update spins the prop
 * wheel while the engine is on, and OnEngineTurnedOn/Off swap two object lists.
 */
using System;
using UnityEngine;

public class EnginePropelledMachine : MonoBehaviour
{
	/// <summary>
	/// UseEngineBelt is the only mode that passes true as SetTarget's third argument; UseMyBelt
	/// instead activates belt objects held under this machine's placement points.
	/// </summary>
	public enum BeltMode
	{
		UseEngineBelt,
		UseMyBelt,
		_MAX
	}

	[SerializeField]
	private BeltMode m_iBeltMode;

	[SerializeField]
	private Transform[] m_tEnginePlacementPoints;

	/// <summary>
	/// Indexed by the placement point index in UseMyBelt mode, so it needs an entry for every
	/// placement point.
	/// </summary>
	[SerializeField]
	private float[] m_fRotationDirMuls;

	[SerializeField]
	private ItemData m_EngineItemData;

	[SerializeField]
	private Transform m_tBeltConnectionPoint;

	[SerializeField]
	private Transform m_tPropWheel;

	[SerializeField]
	private float m_fPropWheelSpeed;

	[SerializeField]
	private GameObject[] m_ObjectsToShowWhenPropelled;

	[SerializeField]
	private GameObject[] m_ObjectsToShowWhenNotPropelled;

	/// <summary>
	/// Sign for the wheel rotation: set from m_fRotationDirMuls in own-belt mode, or to 1 or -1 by
	/// side in engine-belt mode.
	/// </summary>
	private float m_fPropWheelDir = 1f;

	private EnginePortable m_CurrentEngine;

	private Rigidbody m_RB;

	private Transform m_tBeltMiddle;

	private AnimatedUV m_AnimUV;

	/// <summary>
	/// Rest local position of the belt middle, captured on connect so the per-frame jitter is
	/// applied around it and never drifts.
	/// </summary>
	private Vector3 m_vBeltMiddlePos = Vector3.zero;

	private void Awake()
	{
		m_RB = GetComponent<Rigidbody>();
		// Hides every belt child so none shows before an engine is connected.
		if (m_iBeltMode == BeltMode.UseMyBelt)
		{
			ClearMyBelts();
		}
	}

	private void Update()
	{
		if (IsPropelledNow())
		{
			if (m_iBeltMode == BeltMode.UseMyBelt)
			{
				// In own-belt mode the wheel turns only once TryToConnectEngine has set up a belt.
				if (m_tBeltMiddle != null)
				{
					m_tBeltMiddle.localPosition = m_vBeltMiddlePos + Vector3.up * UnityEngine.Random.Range(-0.02f, 0.02f);
					m_tPropWheel.Rotate(Vector3.left * Time.deltaTime * m_fPropWheelDir * m_fPropWheelSpeed);
				}
			}
			else
			{
				m_tPropWheel.Rotate(Vector3.left * Time.deltaTime * m_fPropWheelDir * m_fPropWheelSpeed);
			}
		}
	}

	public bool IsConnected()
	{
		return m_CurrentEngine != null;
	}

	/// <summary>
	/// Linear scan for the nearest point to vPos; ties keep the earlier index. Distances of 10000
	/// or more are never chosen, so an empty array or only far points give null with id 0.
	/// </summary>
	public Transform GetClosestPlacementPoint(Vector3 vPos, out int id)
	{
		Transform result = null;
		float closestDistance = 10000f;
		int closestIndex = 0;
		for (int i = 0; i < m_tEnginePlacementPoints.Length; i++)
		{
			Transform placementPoint = m_tEnginePlacementPoints[i];
			float distance = Vector3.Distance(placementPoint.position, vPos);
			if (distance < closestDistance)
			{
				closestDistance = distance;
				result = placementPoint;
				closestIndex = i;
			}
		}
		id = closestIndex;
		return result;
	}

	public void OnConnectedTo(EnginePortable engine)
	{
		m_CurrentEngine = engine;
		// Kinematic while an engine is attached, so physics no longer moves the machine.
		m_RB.isKinematic = true;
	}

	public void OnDisconnected()
	{
		m_CurrentEngine = null;
		m_RB.isKinematic = false;
	}

	public void OnEngineTurnedOn()
	{
		if (m_iBeltMode == BeltMode.UseMyBelt && m_AnimUV != null)
		{
			m_AnimUV.enabled = true;
		}
		foreach (GameObject propelledObject in m_ObjectsToShowWhenPropelled)
		{
			propelledObject.SetActive(true);
		}
		foreach (GameObject notPropelledObject in m_ObjectsToShowWhenNotPropelled)
		{
			notPropelledObject.SetActive(false);
		}
	}

	public void OnEngineTurnedOff()
	{
		if (m_iBeltMode == BeltMode.UseMyBelt && m_AnimUV != null)
		{
			m_AnimUV.enabled = false;
		}
		foreach (GameObject propelledObject in m_ObjectsToShowWhenPropelled)
		{
			propelledObject.SetActive(false);
		}
		foreach (GameObject notPropelledObject in m_ObjectsToShowWhenNotPropelled)
		{
			notPropelledObject.SetActive(true);
		}
	}

	/// <summary>
	/// Neither branch assigns m_CurrentEngine; that happens only through OnConnectedTo. The engine
	/// is placed at the point nearest to its own position, not to the machine.
	/// </summary>
	public void TryToConnectEngine(EnginePortable engineOverride = null)
	{
		EnginePortable enginePortable = null;
		if (engineOverride != null)
		{
			enginePortable = engineOverride;
		}
		else
		{
			// Search radius is 4 around the machine; the first unconnected engine parented
			// directly to DynamicsHolder, in collider order, wins.
			Collider[] colliders = Physics.OverlapSphere(base.transform.position, 4f);
			foreach (Collider collider in colliders)
			{
				enginePortable = collider.gameObject.GetComponentInParent<EnginePortable>();
				if (enginePortable != null && !enginePortable.IsConnected() && enginePortable.transform.parent == DynamicsHolder.Instance.transform)
				{
					Debug.Log("Found engine: '" + enginePortable.name + "'");
					break;
				}
				// Cleared so a rejected candidate is not used once the loop ends.
				enginePortable = null;
			}
		}
		if (enginePortable != null)
		{
			int id;
			Transform closestPlacementPoint = GetClosestPlacementPoint(enginePortable.transform.position, out id);
			if (closestPlacementPoint != null)
			{
				enginePortable.transform.position = closestPlacementPoint.transform.position;
				enginePortable.transform.rotation = closestPlacementPoint.transform.rotation;
				// A point counts as right side when its name contains "ight"; in engine-belt mode
				// right gives direction -1 and any other name gives 1.
				bool isRightSide = closestPlacementPoint.name.Contains("ight");
				enginePortable.SetTarget(this, isRightSide, m_iBeltMode == BeltMode.UseEngineBelt);
				if (m_iBeltMode == BeltMode.UseMyBelt)
				{
					ClearMyBelts();
					// Requires the point's first child to hold the belt, with a "Belt" descendant
					// and an AnimatedUV; ClearMyBelts has just hidden all other belts.
					Transform child = closestPlacementPoint.GetChild(0);
					child.gameObject.SetActive(true);
					m_tBeltMiddle = Utils.FindTransform(child, "Belt");
					m_vBeltMiddlePos = m_tBeltMiddle.localPosition;
					m_AnimUV = child.GetComponentInChildren<AnimatedUV>();
					// Matches the animation to the current engine state.
					m_AnimUV.enabled = IsPropelledNow();
					m_fPropWheelDir = m_fRotationDirMuls[id];
				}
				else
				{
					m_fPropWheelDir = ((!isRightSide) ? 1 : (-1));
				}
			}
		}
		// Null here only when no engine was given or found; a found engine with no placement point
		// gives no spoken line.
		if (enginePortable == null)
		{
			Player.Instance.SpeakAbility.Speak("NoFreeEngineInRange");
			return;
		}
	}

	public void DisconnectEngine()
	{
		if (m_CurrentEngine != null)
		{
			m_CurrentEngine.SetTarget(null, false, false);
			m_CurrentEngine = null;
			if (m_iBeltMode == BeltMode.UseMyBelt)
			{
				ClearMyBelts();
			}
		}
	}

	public bool IsPropelledNow()
	{
		return m_CurrentEngine != null && m_CurrentEngine.IsOn();
	}

	public int GetSaveID()
	{
		if (m_CurrentEngine != null)
		{
			return m_CurrentEngine.SaveID;
		}
		return -1;
	}

	public Transform BeltConnectionPoint
	{
		get
		{
			return m_tBeltConnectionPoint;
		}
	}

	public BeltMode GetBeltMode
	{
		get
		{
			return m_iBeltMode;
		}
	}

	/// <summary>
	/// Hides the first child of every placement point. m_AnimUV is only touched when m_tBeltMiddle
	/// is set, because TryToConnectEngine assigns both together.
	/// </summary>
	private void ClearMyBelts()
	{
		foreach (Transform placementPoint in m_tEnginePlacementPoints)
		{
			Transform child = placementPoint.GetChild(0);
			if (child != null)
			{
				child.gameObject.SetActive(false);
			}
		}
		if (m_tBeltMiddle != null)
		{
			m_AnimUV.enabled = false;
			m_AnimUV = null;
			m_tBeltMiddle = null;
		}
	}
}
