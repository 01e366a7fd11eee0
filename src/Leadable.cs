/*
 * Makes this character follow a leader on the horizontal plane each frame, stopping within two
 * units. It offers "Lead" while it has no leader and "Leave" once one is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class Leadable : MonoBehaviour
{
	private Character m_Character;
	private GameObject m_Leader;

	private void Awake()
	{
		m_Character = GetComponent<Character>();
	}

	private void Update()
	{
		if (m_Leader != null)
		{
			Vector3 dir = m_Leader.transform.position - transform.position;
			dir.y = 0.0f;
			// Steering stops inside 2 units, so a leader 1.5 away gives a zero wanted direction.
			if (dir.magnitude > 2.0f)
			{
				m_Character.SetWantedDir(dir.normalized);
			}
			else
			{
				m_Character.SetWantedDir(Vector3.zero);
			}
		}
	}

	public void GetInteractions(List<string> options)
	{
		if (m_Leader == null)
		{
			options.Add("Lead");
		}
		else
		{
			options.Add("Leave");
		}
	}

	public void Lead(GameObject leader)
	{
		Debug.Log("Leadable.Lead(" + leader.name + ")");
		m_Leader = leader;
	}

	public void Leave(GameObject leader)
	{
		Debug.Log("Leadable.Leave(" + leader.name + ")");
		m_Leader = null;
	}
}
