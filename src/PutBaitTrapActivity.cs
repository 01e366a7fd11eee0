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
		ControllerSupport controllerSupport = ControllerSupport.Instance;
		// The gamepad cancel button, Escape or the EQ action closes the trap UI.
		controllerSupport.OnCancelActionEvent = (Action)System.Delegate.Combine(controllerSupport.OnCancelActionEvent, new Action(EndActivity));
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
		// The null guard lets EndActivity run during teardown, when the ControllerSupport
		// singleton may already be gone.
		if ((bool)ControllerSupport.Instance)
		{
			ControllerSupport controllerSupport = ControllerSupport.Instance;
			controllerSupport.OnCancelActionEvent = (Action)System.Delegate.Remove(controllerSupport.OnCancelActionEvent, new Action(EndActivity));
		}
		UnityEngine.Object.Destroy(this);
	}
}
