/*
 * Handles a held water bucket: Initialize labels the left-click prompt for splashing, Update calls
 * the bucket's Use on a press of use unless the item is hidden, a window is open or the player is
 * dead, and disabling hides the prompt.
 */
using UnityEngine;

public class BucketWaterHoldingBehaviour : ItemHoldingBehaviour
{
	private BucketWater _bucketWater;

	public BucketWater BucketWater => _bucketWater;

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		_bucketWater = item.GetComponent<BucketWater>();
		GUIInteractions.Instance.SetupLMBAction("UseItem_SplashWater");
	}

	private void OnDisable()
	{
		GUIInteractions.Instance.ShowLMBAction(false);
	}

	public override void Update()
	{
		if (Inventory.IsEquippedItemHidden)
		{
			GUIInteractions.Instance.ShowLMBAction(!Inventory.IsEquippedItemHidden);
		}
		else
		{
			if (GUIManager.Instance && GUIManager.Instance.IsAnyWindowOpened)
			{
				return;
			}
			if (Item.IsReadyToUse() && SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem) && !Player.Instance.IsDead())
			{
				OnItemUsed();
			}
		}
	}

	protected override void OnItemUsed()
	{
		_bucketWater.Use();
	}
}
