/*
 * Runs a timed harvest of either a HarvestAble or a SmallTreeCutDown target. StartActivity stops
 * the player, sets a Cancel prompt and checks backpack space. Update advances the target's timer
 * and fills the progress bar. When the timer goes negative, OnFinished applies morality or
 * achievement rewards before EndActivity releases movement and destroys the component.
 */
using System;
using UnityEngine;

public class HarvestActivity : Activity
{
	private GUIInteractions _guiInteractions;

	private GUIProgressBar _guiProgressBar;

	private HarvestAble _harvestAble;

	private SmallTreeCutDown _smallTreeCutdown;

	private Transform _harvestTransform;

	public override void StartActivity(Interaction interaction)
	{
		_guiProgressBar = GUIProgressBar.Instance;
		base.StartActivity(interaction);
		GetComponents(interaction);
		Animator.SetFloat("Speed", 0f);
		InputBasedMovementController.ForceStopMovement = true;
		Rigidbody.velocity = Vector3.zero;
		Rigidbody.angularVelocity = Vector3.zero;
		if (_harvestAble)
		{
			_guiInteractions.SetInteraction(new Interaction("Cancel", GetType(), _harvestAble.gameObject, EndActivity));
		}
		else
		{
			_guiInteractions.SetInteraction(new Interaction("Cancel", GetType(), _smallTreeCutdown.gameObject, EndActivity));
		}
		// Required space is item size times count, so size 0.5 with 4 items needs 2; a tree
		// assumes 50 fruits, so fruit size 0.2 needs 10.
		float freeSpace = Inventory.Backpack.ItemContainer.DeltaSpace();
		if (_harvestAble != null)
		{
			_harvestAble.ResetTimer();
			int itemsCount = _harvestAble.GetHowManyItemsToGet;
			float requiredSpace = _harvestAble.ItemData.Size * itemsCount;
			if (freeSpace < requiredSpace)
			{
				EndActivity();
				SpeakAbility.SpeakNoMoreSpace();
			}
		}
		else
		{
			int fruitsCount = 50;
			float requiredSpace = _smallTreeCutdown.GetFruitItemData.Size * fruitsCount;
			if (freeSpace < requiredSpace)
			{
				EndActivity();
				SpeakAbility.SpeakNoMoreSpace();
				return;
			}
			_smallTreeCutdown.ResetTimer();
		}
	}

	public override void EndActivity()
	{
		base.EndActivity();
		InputBasedMovementController.ForceStopMovement = false;
		Player.Instance.Inventory.PlayRandomSound();
		UnityEngine.Object.Destroy(this);
	}

	private void Update()
	{
		float timeLeft = 0f;
		// The result is treated as the remaining fraction: the bar shows 1 minus it, and a
		// negative value finishes the harvest.
		timeLeft = (_harvestAble ? _harvestAble.MeasureTimeUpdate() : _smallTreeCutdown.MeasureTimeUpdate());
		_guiProgressBar.SetAmount(1f - timeLeft);
		if (timeLeft < 0f)
		{
			OnFinished();
			EndActivity();
		}
	}

	private void GetComponents(Interaction interaction)
	{
		_harvestTransform = GetComponent<Transform>();
		GameObject interactionTarget = interaction.InteractionTarget;
		_harvestAble = interactionTarget.GetComponent<HarvestAble>();
		// SmallTreeCutDown is looked up only when no HarvestAble exists, so Update uses whichever
		// one was found.
		if (!_harvestAble)
		{
			_smallTreeCutdown = interactionTarget.GetComponent<SmallTreeCutDown>();
		}
		_guiInteractions = GUIInteractions.Instance;
	}

	private void OnFinished()
	{
		if (_harvestAble)
		{
			// Junk items count as cleaning the environment; only apple trees unlock FirstHarvest.
			if (_harvestAble.ItemData.name.Contains("Junk"))
			{
				MoralitySystem.Instance.OnAction(MoralityActionType.CleaningEnvironment);
			}
		}
		else if (_smallTreeCutdown && _smallTreeCutdown.GetFruitItemData.name.Contains("Apple"))
		{
			AchievementsManager.Instance.UnlockAchievement(AchievementNames.FirstHarvest);
		}
	}
}
