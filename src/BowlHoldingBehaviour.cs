/*
 * Replaces OnItemUsed with an empty body, so the base use handling never runs.
 */
using UnityEngine;

public class BowlHoldingBehaviour : ItemHoldingBehaviour
{
	protected override void OnItemUsed()
	{
	}
}
