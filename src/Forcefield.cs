/*
 * Pushes rigidbodies inside its trigger along this object's forward axis, with a constant force
 * applied at this object's position, until they leave. OnTriggerEnter chooses which bodies join
 * the list: any body when m_bApplyToEverything is set, otherwise only bodies with a WoodworkItem
 * component, and none when both flags are off. FixedUpdate applies the force each physics step to
 * listed bodies that use gravity, and Update drops destroyed bodies from the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//#####################################################################
public class Forcefield : MonoBehaviour
//#####################################################################
{
	[SerializeField]
	float							m_fForceValue							= 10f;
	[SerializeField]
	bool							m_bApplyToWoodworkItems					= true;
	[SerializeField]
	bool							m_bApplyToEverything					= false;

	List<Rigidbody>					m_RBs									= new List<Rigidbody>();

	//===========================================================================
	void Update()
	//===========================================================================
	{
		// The loop runs backwards so that RemoveAt does not shift entries that are still waiting
		// to be checked.
		for (int i = m_RBs.Count - 1; i >= 0; i--)
		{
			if ((m_RBs[i] == null))
			{
				m_RBs.RemoveAt(i);
			}
		}
	}

	//===========================================================================
	void FixedUpdate()
	//===========================================================================
	{
		for (int i = 0; i < m_RBs.Count; i++)
		{
			if ((m_RBs[i] != null) && (m_RBs[i].useGravity == true))
			{
				// The force is applied at this object's position rather than the body's centre, so
				// it can also spin the body.
				m_RBs[i].AddForceAtPosition(transform.forward * m_fForceValue, transform.position);
			}
		}
	}

	//===========================================================================
	void OnTriggerEnter(Collider other)
	//===========================================================================
	{
		Rigidbody			rb = other.GetComponent<Rigidbody>();
		if (rb == null)
			return;

		if (m_bApplyToEverything == true)
		{
			// The Contains check stops a body from being added twice when several of its colliders
			// enter.
			if (m_RBs.Contains(rb) == false)
			{
				m_RBs.Add(rb);
			}
		}
		else if (m_bApplyToWoodworkItems == true)
		{
			if ((rb.GetComponent<WoodworkItem>() != null) && (m_RBs.Contains(rb) == false))
			{
				m_RBs.Add(rb);
			}
		}
	}

	//===========================================================================
	void OnTriggerExit(Collider other)
	//===========================================================================
	{
		Rigidbody			rb = other.GetComponent<Rigidbody>();
		if (rb != null)
		{
			// The body is removed when any one of its colliders leaves, even if another of its
			// colliders is still inside.
			m_RBs.Remove(rb);
		}
	}
}
