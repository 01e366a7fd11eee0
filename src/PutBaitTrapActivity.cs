/*
 * Opens the trap's bait UI and blocks movement until Escape, the EQ action or the controller
 * cancel event ends the activity.
 */
using System;
using UnityEngine;

public class PutBaitTrapActivity : Activity
{
	private Trap _trap;

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		_trap = interaction.InteractionTarget.GetComponent<Trap>();
		InputBasedMovementController.ForceStopMovement = true;
		_trap.OpenUI();
		// Removed again in EndActivity so the event does not call a destroyed component.
		ControllerSupport.Instance.OnCancelActionEvent += EndActivity;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
		{
			EndActivity();
		}
	}

	public override void EndActivity()
	{
		base.EndActivity();
		InputBasedMovementController.ForceStopMovement = false;
		// The controller singleton is checked first, since it may already be gone when this ends.
		if (ControllerSupport.Instance)
		{
			ControllerSupport.Instance.OnCancelActionEvent -= EndActivity;
		}
		UnityEngine.Object.Destroy(this);
	}
}
