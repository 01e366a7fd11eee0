/*
 * Lets an object be picked up into a grabber's left-hand item transform and put back down.
 * Grabbing and releasing toggle its physics, collider, animation and Character component between
 * the two states. GetInteractions offers the one option that fits the current state.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grabbable : MonoBehaviour
{
	public Vector3 m_vGrabOffset = Vector3.zero;

	private bool m_bGrabbed;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void GetInteractions(List<string> options)
	{
		if (m_bGrabbed)
		{
			options.Add("Release");
		}
		else
		{
			options.Add("Grab");
		}
	}

	public void Grab(GameObject grabber)
	{
		Debug.Log("Grabbable.Grab(" + grabber.name + ")");
		m_bGrabbed = true;
		Rigidbody body = GetComponent<Rigidbody>();
		// Physics is switched off and the collider disabled so the held object follows its parent
		// without simulating or colliding.
		body.isKinematic = true;
		body.useGravity = false;
		GetComponent<Collider>().enabled = false;
		CharacterAnimation characterAnimation = GetComponent<CharacterAnimation>();
		if (characterAnimation != null)
		{
			characterAnimation.SetTrigger("Grabbed");
			// Automatic idle calls are paused while the object is held and turned back on at
			// release.
			characterAnimation.m_bAutoIdleCalls = false;
		}
		Character character = GetComponent<Character>();
		if (character != null)
		{
			character.enabled = false;
		}
		// The grabber needs a descendant named "LeftHandItem"; the object is snapped there with
		// zero local rotation at the grab offset.
		Transform parent = Utils.FindTransform(grabber.transform, "LeftHandItem");
		base.transform.parent = parent;
		base.transform.localEulerAngles = Vector3.zero;
		base.transform.localPosition = m_vGrabOffset;
	}

	public void Release()
	{
		m_bGrabbed = false;
		Rigidbody body = GetComponent<Rigidbody>();
		body.isKinematic = false;
		body.useGravity = true;
		GetComponent<Collider>().enabled = enabled;
		CharacterAnimation characterAnimation = GetComponent<CharacterAnimation>();
		if (characterAnimation != null)
		{
			characterAnimation.SetTrigger("Idle");
			characterAnimation.m_bAutoIdleCalls = true;
		}
		Character character = GetComponent<Character>();
		if (character != null)
		{
			character.enabled = true;
		}
		Vector3 position = base.transform.position;
		base.transform.parent = null;
		// On release the rotation is reset to world zero. The object keeps the world position
		// it had at the hand.
		base.transform.eulerAngles = Vector3.zero;
		base.transform.position = position;
	}
}
