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
		// While held, the object is kinematic, has no collider and has its Character disabled, so
		// it follows the hand only.
		Debug.Log("Grabbable.Grab(" + grabber.name + ")");
		m_bGrabbed = true;
		Rigidbody component = GetComponent<Rigidbody>();
		component.isKinematic = true;
		component.useGravity = false;
		GetComponent<Collider>().enabled = false;
		CharacterAnimation component2 = GetComponent<CharacterAnimation>();
		if (component2 != null)
		{
			component2.SetTrigger("Grabbed");
			component2.m_bAutoIdleCalls = false;
		}
		Character component3 = GetComponent<Character>();
		if (component3 != null)
		{
			component3.enabled = false;
		}
		Transform parent = Utils.FindTransform(grabber.transform, "LeftHandItem");
		// When no hand part is found, the parent is set to null instead.
		base.transform.parent = parent;
		base.transform.localEulerAngles = Vector3.zero;
		base.transform.localPosition = m_vGrabOffset;
	}

	public void Release()
	{
		m_bGrabbed = false;
		Rigidbody component = GetComponent<Rigidbody>();
		component.isKinematic = false;
		component.useGravity = true;
		GetComponent<Collider>().enabled = enabled;
		CharacterAnimation component2 = GetComponent<CharacterAnimation>();
		if (component2 != null)
		{
			component2.SetTrigger("Idle");
			component2.m_bAutoIdleCalls = true;
		}
		Character component3 = GetComponent<Character>();
		if (component3 != null)
		{
			component3.enabled = true;
		}
		base.transform.parent = null;
		// On release the rotation is reset to world zero. Because the object now has no parent,
		// the offset is applied as a world position.
		base.transform.eulerAngles = Vector3.zero;
		base.transform.localPosition = m_vGrabOffset;
	}
}
