/*
 * Harvests a growing plant over a short timed progress bar. StartActivity freezes movement,
 * switches to the GUI camera and offers Cancel. It ends at once when the backpack cannot hold the
 * harvest. Update fills the bar each frame and harvests at full. EndActivity restores camera and
 * movement.
 */
using System;
using UnityEngine;

public class PickUpPlantActivity : Activity
{
	private GUIProgressBar _guiProgressBar;

	private GUIInteractions _guiInteractions;

	private GrowingPlantObject _growingPlantObject;

	private float _progress;

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		_guiProgressBar = GUIProgressBar.Instance;
		_guiInteractions = GUIInteractions.Instance;
		_growingPlantObject = interaction.InteractionTarget.GetComponent<GrowingPlantObject>();
		Animator.SetFloat("Speed", 0f);
		// Motion is zeroed as well, so the player stops at once instead of sliding.
		InputBasedMovementController.ForceStopMovement = true;
		Rigidbody.velocity = Vector3.zero;
		Rigidbody.angularVelocity = Vector3.zero;
		CameraController.Instance.OverrideProfile(SaveFileManager.Instance.LoadAssetsFromResource.SearchCameraProfileByName("DefaultGui", "Activities"));
		_guiInteractions.SetInteraction(new Interaction("Cancel", GetType(), interaction.InteractionTarget, EndActivity));
		// Compares the backpack's free space with the total size the harvest would add.
		if (Inventory.Backpack.ItemContainer.DeltaSpace() < _growingPlantObject.GetSizeOfHarvestedItems())
		{
			SpeakAbility.SpeakNoMoreSpace();
			EndActivity();
		}
	}

	private void Update()
	{
		// Fills at 1.6 per second, so the bar reaches 1 after about 0.625 s.
		_progress += Time.deltaTime * 1.6f;
		_guiProgressBar.SetAmount(_progress);
		if (_progress >= 1f)
		{
			AchievementsManager.Instance.UnlockAchievement(AchievementNames.FirstHarvest);
			_growingPlantObject.OnHarvest(null);
			EndActivity();
		}
	}

	public override void EndActivity()
	{
		base.EndActivity();
		CameraController.Instance.OverrideProfile(null);
		InputBasedMovementController.ForceStopMovement = false;
		UnityEngine.Object.Destroy(this);
	}
}
