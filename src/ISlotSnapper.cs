/*
 * Snapping target offering free slot transforms, reporting placed or removed objects.
 */
using UnityEngine;

public interface ISlotSnapper
{
	Transform GetFreeSlot();

	Transform GetTransportParent();

	void OnItemPlaced(Item item);

	void OnObjectRemoved(GameObject go);
}
