using System;
using UnityEngine;

/// <summary>
/// Opens the loot window for an Item or ItemStack. The activity ends when the last GUI window
/// closes.
/// </summary>
public class OpeningItemContainerActivity : Activity
{
	private OpeningItemContainerActivityPreset _openingContainerActivityPreset;

	private ItemContainer _itemContainer;

	private Item m_Item;

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		_openingContainerActivityPreset = ActivityPreset as OpeningItemContainerActivityPreset;
		RandomLoot component = interaction.InteractionTarget.GetComponent<RandomLoot>();
		if ((bool)component)
		{
			// Both achievements are checked before the window opens, so they unlock on the first
			// look, whether or not anything is taken.
			if (!component.GetCheckedRingOnce && component.GetChestWithRing)
			{
				AchievementsManager.Instance.UnlockAchievement(AchievementNames.ChurchRaider);
			}
			AIBear getBearConnected = component.GetBearConnected;
			if ((bool)getBearConnected && getBearConnected.gameObject.activeSelf && getBearConnected.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Healthy)
			{
				AchievementsManager.Instance.UnlockAchievement(AchievementNames.BearsBestFriend);
			}
		}
		string text = "";
		m_Item = interaction.InteractionTarget.GetComponent<Item>();
		string containerLevelRepresentation = "";
		if ((bool)m_Item)
		{
			m_Item.PlayAudioOnOpen();
			_itemContainer = m_Item.ItemContainer;
			if (m_Item.UseCustomContainerName)
			{
				text = m_Item.CustomContainerName;
			}
			else
			{
				text = m_Item.ItemData.Name;
			}
			// Container levels 1-5 are shown as Roman numerals after the name. Any other level
			// shows no suffix.
			switch (m_Item.GetCurrentContainerLvl)
			{
			case 1:
				containerLevelRepresentation = " I";
				break;
			case 2:
				containerLevelRepresentation = " II";
				break;
			case 3:
				containerLevelRepresentation = " III";
				break;
			case 4:
				containerLevelRepresentation = " IV";
				break;
			case 5:
				containerLevelRepresentation = " V";
				break;
			}
			AINPC component2 = m_Item.GetComponent<AINPC>();
			if (component2 != null)
			{
				component2.OnRelationsEvent(AINPC.RelationsEvent.PlayerLootedMe);
			}
		}
		else
		{
			ItemStack component3 = interaction.InteractionTarget.GetComponent<ItemStack>();
			if ((bool)component3)
			{
				_itemContainer = component3.ItemContainer;
				text = component3.ItemStackName;
			}
		}
		GUIManager instance = GUIManager.Instance;
		instance.Inventory.Open();
		instance.GUIContainerWindow.Open();
		instance.GUIContainerWindow.SetContainerUIAlignment(GUIContainerWindow.Alignment.UpperRight);
		instance.GUIContainerWindow.Initialize(_itemContainer, text, containerLevelRepresentation);
		ControllerNavigation component4 = instance.GUIContainerWindow.GetComponent<ControllerNavigation>();
		// Controller focus moves from the inventory to the container window so the gamepad
		// navigates the loot first.
		instance.Inventory.NavTarget = component4;
		instance.Inventory.GetComponent<ControllerNavigation>().OnDeactivateDelayed();
		component4.OnActivated();
		instance.OnLastWindowCloseEvent = (Action)System.Delegate.Combine(instance.OnLastWindowCloseEvent, new Action(OnInventoryGuiClose));
	}

	public override void EndActivity()
	{
		base.EndActivity();
		// The camera is left alone if a gun profile is active, so aiming is not reset by closing a
		// container.
		if ((bool)_openingContainerActivityPreset && (bool)_openingContainerActivityPreset.CustomCameraProfile && !CameraController.Instance.CurrentCameraProfile.name.Contains("Gun"))
		{
			CameraController.Instance.ResetToDefault();
		}
		GUIManager instance = GUIManager.Instance;
		// Removal has to match the Combine in StartActivity, or the handler would call EndActivity
		// on a destroyed component.
		instance.OnLastWindowCloseEvent = (Action)System.Delegate.Remove(instance.OnLastWindowCloseEvent, new Action(OnInventoryGuiClose));
		UnityEngine.Object.Destroy(this);
	}

	private void OnInventoryGuiClose()
	{
		EndActivity();
	}
}
