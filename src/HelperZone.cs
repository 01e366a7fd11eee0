/*
 * Relays trigger enter and exit events to each object in m_Targets through its IZoneTarget
 * component, passing this zone and the object that crossed it. Targets are notified in array
 * order.
 */
using UnityEngine;

//#####################################################################
public class HelperZone : MonoBehaviour
//#####################################################################
{
	[SerializeField]
	GameObject[]						m_Targets					= null;

	//===========================================================================
	void OnTriggerEnter(Collider other)
	//===========================================================================
	{
		foreach (GameObject go in m_Targets)
		{
			// Each target needs an IZoneTarget component, because the result is used without a
			// null check.
			IZoneTarget			zoneTarget = go.GetComponent<IZoneTarget>();
			zoneTarget.OnZoneEntered(gameObject, other.gameObject);
		}
	}

	//===========================================================================
	void OnTriggerExit(Collider other)
	//===========================================================================
	{
		foreach (GameObject go in m_Targets)
		{
			IZoneTarget			zoneTarget = go.GetComponent<IZoneTarget>();
			zoneTarget.OnZoneLeft(gameObject, other.gameObject);
		}
	}
}
