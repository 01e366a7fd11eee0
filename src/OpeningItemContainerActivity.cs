/*
 * Opens the container window for an Item or ItemStack under the target, with a name and level
 * suffix. It first grants achievements from a RandomLoot and tells an NPC owner it was looted. It
 * then hands controller navigation to the window and stays alive until the GUI reports its last
 * window closed. That event ends and destroys the activity.
 */
using System;
using UnityEngine;

public class OpeningItemContainerActivity : Activity
{
	private OpeningItemContainerActivityPreset _openingContainerActivityPreset;

	private ItemContainer _itemContainer;

	private Item m_Item;

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		// Null when the preset is another type; EndActivity checks for that.
		_openingContainerActivityPreset = ActivityPreset as OpeningItemContainerActivityPreset;
		RandomLoot randomLoot = interaction.InteractionTarget.GetComponent<RandomLoot>();
		if (randomLoot)
		{
			// Both achievements depend on the loot's flags and the state of its linked bear at the
			// moment it is opened.
			if (!randomLoot.GetCheckedRingOnce && randomLoot.GetChestWithRing)
			{
				AchievementsManager.Instance.UnlockAchievement(AchievementNames.ChurchRaider);
			}
			AIBear connectedBear = randomLoot.GetBearConnected;
			if (connectedBear && connectedBear.gameObject.activeSelf && connectedBear.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Healthy)
			{
				AchievementsManager.Instance.UnlockAchievement(AchievementNames.BearsBestFriend);
			}
		}
		// Both strings stay empty if the target has neither an Item nor an ItemStack.
		string containerName = "";
		m_Item = interaction.InteractionTarget.GetComponent<Item>();
		string containerLevelRepresentation = "";
		if (m_Item)
		{
			m_Item.PlayAudioOnOpen();
			_itemContainer = m_Item.ItemContainer;
			if (m_Item.UseCustomContainerName)
			{
				containerName = m_Item.CustomContainerName;
			}
			else
			{
				containerName = m_Item.ItemData.Name;
			}
			// Levels 1 to 5 map to Roman numerals with a leading space; any other level leaves the
			// suffix empty.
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
			AINPC npc = m_Item.GetComponent<AINPC>();
			if (npc != null)
			{
				npc.OnRelationsEvent(AINPC.RelationsEvent.PlayerLootedMe);
			}
		}
		else
		{
			// Fallback for a stack pile, which has a name but no level.
			ItemStack itemStack = interaction.InteractionTarget.GetComponent<ItemStack>();
			if (itemStack)
			{
				_itemContainer = itemStack.ItemContainer;
				containerName = itemStack.ItemStackName;
			}
		}
		GUIManager guiManager = GUIManager.Instance;
		guiManager.Inventory.Open();
		guiManager.GUIContainerWindow.Open();
		guiManager.GUIContainerWindow.SetContainerUIAlignment(GUIContainerWindow.Alignment.UpperRight);
		guiManager.GUIContainerWindow.Initialize(_itemContainer, containerName, containerLevelRepresentation);
		// Moves controller focus from the inventory to the container window, which the inventory
		// then uses as its navigation target.
		ControllerNavigation containerNavigation = guiManager.GUIContainerWindow.GetComponent<ControllerNavigation>();
		guiManager.Inventory.NavTarget = containerNavigation;
		guiManager.Inventory.GetComponent<ControllerNavigation>().OnDeactivateDelayed();
		containerNavigation.OnActivated();
		guiManager.OnLastWindowCloseEvent += OnInventoryGuiClose;
	}

	public override void EndActivity()
	{
		base.EndActivity();
		// Resets the camera only if the preset set a custom profile and the current profile's name
		// does not contain "Gun".
		if (_openingContainerActivityPreset && _openingContainerActivityPreset.CustomCameraProfile && !CameraController.Instance.CurrentCameraProfile.name.Contains("Gun"))
		{
			CameraController.Instance.ResetToDefault();
		}
		// Removal has to match the += in StartActivity, or the handler would call EndActivity
		// on a destroyed component.
		GUIManager.Instance.OnLastWindowCloseEvent -= OnInventoryGuiClose;
		UnityEngine.Object.Destroy(this);
	}

	private void OnInventoryGuiClose()
	{
		EndActivity();
	}
}
