/*
 * Hands the held log to the target's PlaceWood, drops the equipped item and destroys the log
 * object, then ends at once.
 */
using UnityEngine;

public class PutLogOnStockActivity : Activity
{
	private GameObject woodPlace;

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		woodPlace = interaction.InteractionTarget;
		// The log comes from the holding behaviour on the same object.
		GameObject log = GetComponent<LogHoldingBehaviour>().Log;
		woodPlace.GetComponent<PlaceWood>().AddWood(log);
		Inventory.DropEquippedItem();
		UnityEngine.Object.Destroy(log);
		EndActivity();
	}

	public override void EndActivity()
	{
		base.EndActivity();
		UnityEngine.Object.Destroy(this);
	}
}
