/*
 * Notified when an object enters or leaves a zone, with both.
 */
using UnityEngine;

public interface IZoneTarget
{
	void OnZoneEntered(GameObject zone, GameObject who);

	void OnZoneLeft(GameObject zone, GameObject who);
}
