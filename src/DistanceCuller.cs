/*
 * Switches this object's own renderers off when the main camera is farther than the cull distance,
 * and shows the far models instead. It checks on a repeating timer rather than every frame. The
 * first check comes after a random delay of 0.1 to 1 second, which spreads many cullers across
 * different frames.
 */
using System;
using UnityEngine;

public class DistanceCuller : MonoBehaviour
{
	#region Members
	[SerializeField]
	float					m_fCullDistance					= 100f;
	[SerializeField]
	float					m_fUpdateInterval				= 1f;
	[SerializeField]
	bool					m_bRefreshRenderersEverytime	= false;

	[SerializeField]
	ReflectionProbe			m_RefProbe						= null;

	[Tooltip("Those will be shown when base object is culled")]
	[SerializeField]
	GameObject[]			m_FarModels						= null; 

	Camera					m_Camera						= null;
	Renderer[]				m_Renderers						= null;
	float					m_fDistanceToCamera				= 100f;
#endregion

	#region Behaviour
	void Awake()
	{
		// Inactive children are included, so renderers on disabled objects are toggled as well.
		m_Renderers			= GetComponentsInChildren<Renderer>(true);
	}
	void Start()
	{
		m_Camera			 = CameraController.Instance.GetComponent<Camera>();

		InvokeRepeating("Refresh", UnityEngine.Random.Range(0.1f, 1f), m_fUpdateInterval);
	}

	void Refresh()
	{
		bool					bOn = Vector3.Distance(transform.position, m_Camera.transform.position) <= m_fCullDistance;
		if (bOn == true && bOn != gameObject.activeSelf && m_RefProbe != null)
		{
			Debug.Log ("Distance culler '" + name + "' refreshing RP");
			m_RefProbe.RenderProbe();
		}

		if (m_bRefreshRenderersEverytime == true)
		{
			// Rescanning on each check picks up renderers added after Awake, at the cost of a
			// hierarchy search per check.
			m_Renderers		= GetComponentsInChildren<Renderer>(true);
		}
		SetVisible(bOn);
	}

	void SetVisible (bool on)
	{
		for (int i = 0; i < m_Renderers.Length; i++)
		{
			// Renderers whose names contain "_Far" are left alone. A renderer is toggled only when
			// the nearest DistanceCuller above it is this one, so nested cullers control their own
			// parts.
			if (m_Renderers [i] && m_Renderers[i].name.Contains("_Far") == false)
			{
				DistanceCuller		dC = m_Renderers[i].GetComponentInParent<DistanceCuller>();
				if (dC != null && dC == this)
				{
					m_Renderers[i].enabled = on;
				}
			}
		}

		// Far models are shown exactly when the near renderers are hidden.
		foreach (GameObject go in m_FarModels)
		{
			go.SetActive( !on);
		}
	}
	#endregion
}
