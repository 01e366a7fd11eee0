/*
 * Puts out the target's fire at once, turns the player toward it and disables movement for 0.7 s.
 * After that a coroutine ends the activity and turns movement back on.
 */
using UnityEngine;

public class PutOutFireActivity : Activity
{
	private Flameable _flameable;

	private BucketWaterHoldingBehaviour _bucketHoldingBehaviour;

	public override void StartActivity(Interaction interaction)
	{
		_flameable = interaction.InteractionTarget.GetComponent<Flameable>();
		_bucketHoldingBehaviour = GetComponent<BucketWaterHoldingBehaviour>();
		StartCoroutine(PutFireOut());
		_flameable.ExtinguishTheFire();
		InputBasedMovementController.enabled = false;
		Vector3 position = interaction.InteractionTarget.transform.position;
		// Uses the player's own height, so the turn is only around the vertical axis.
		position[1] = base.transform.position.y;
		base.transform.LookAt(position);
	}

	private System.Collections.IEnumerator PutFireOut()
	{
		yield return new WaitForSeconds(0.7f);
		EndActivity();
	}

	public override void EndActivity()
	{
		base.EndActivity();
		InputBasedMovementController.enabled = true;
		UnityEngine.Object.Destroy(this);
	}
}
