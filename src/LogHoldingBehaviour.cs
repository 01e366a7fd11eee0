/*
 * Exposes the held log's GameObject; pressing use does nothing.
 */
using UnityEngine;

public class LogHoldingBehaviour : ItemHoldingBehaviour
{
	public GameObject Log;

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		Log = item.gameObject;
	}

	protected override void OnItemUsed()
	{
	}
}
