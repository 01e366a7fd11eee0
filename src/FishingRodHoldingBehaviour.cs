/*
 * Exposes the held rod's GameObject as FishingRod after Initialize; use calls Use.
 */
using UnityEngine;

public class FishingRodHoldingBehaviour : ItemHoldingBehaviour
{
	public GameObject FishingRod;

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		FishingRod = item.gameObject;
	}
}
