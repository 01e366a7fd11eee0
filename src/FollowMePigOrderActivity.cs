/*
 * Looks up the target's AIPig into a field, then ends straight away and destroys the component
 * within the same start call.
 */
using UnityEngine;

public class FollowMePigOrderActivity : Activity
{
	private AIPig aIPig;

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		aIPig = interaction.InteractionTarget.GetComponent<AIPig>();
		EndActivity();
	}

	public override void EndActivity()
	{
		base.EndActivity();
		UnityEngine.Object.Destroy(this);
	}
}
