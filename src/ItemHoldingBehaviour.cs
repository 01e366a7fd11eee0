/*
 * Base for equipped-item behaviours: Initialize stores the item and forces third-person view for a
 * running activity when the camera is first-person. Update calls OnItemUsed once per press of use
 * unless the item is hidden, a window is open, the item isn't ready or the player is dead or
 * asleep.
 */
using UnityEngine;

public class ItemHoldingBehaviour : MonoBehaviour
{
	public Animator Animator { get; private set; }

	public Inventory Inventory { get; private set; }

	public Item Item { get; private set; }

	public virtual void Awake()
	{
		Animator = GetComponent<Animator>();
		Inventory = GetComponent<Inventory>();
	}

	public virtual void Initialize(Item item)
	{
		Item = item;
		if (CameraController.Instance.GetCameraMode() == CameraController.CameraMode.FPP && Player.Instance.CurrentActivity)
		{
			Player.Instance.CurrentActivity.ForceView(CameraController.CameraMode.TPP);
		}
	}

	public virtual void Update()
	{
		if (!Inventory.IsEquippedItemHidden && (!GUIManager.Instance || !GUIManager.Instance.IsAnyWindowOpened) && Item.IsReadyToUse() && SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem) && !Player.Instance.IsDead() && !Player.Instance.Physiology.IsSleeping)
		{
			OnItemUsed();
		}
	}

	protected virtual void OnItemUsed()
	{
		Item.Use();
	}
}
