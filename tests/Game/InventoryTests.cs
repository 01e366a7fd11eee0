using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Items picked up from the world into the backpack, moved to a chest and dropped.
public class InventoryTests
{
	static void Pick(Item item)
	{
		GameScene.Player.OnInteraction(new Interaction("Pick", typeof(PickingUpActivity), item.gameObject));
		GameScene.Frames(1);
	}

	[Fact]
	public void PickStackMoveAndDrop()
	{
		GameScene.Open();
		var apple = GameScene.Kind("Apple", d => SceneData.Set(d, "_isConsumable", true));
		var axe = GameScene.Kind("Axe", d => SceneData.Set(d, "_isStackable", false));
		var bale = GameScene.Kind("HayBale", d => SceneData.Set(d, "_size", 198f));
		var chest = GameScene.NewItem(GameScene.Kind("Chest", d => SceneData.Set(d, "_isContainter", true)));
		Item[] world = { GameScene.NewItem(apple), GameScene.NewItem(apple), GameScene.NewItem(axe), GameScene.NewItem(bale) };
		GameScene.Frames(1);

		foreach (var item in world[..3])
			Pick(item);
		ItemContainer backpack = GameScene.Backpack;
		Assert.Equal(2, backpack.ContainedItems.Count);
		Assert.Equal(2, backpack.GetNumberOfItems(apple));
		Assert.Equal(1, backpack.GetNumberOfItems(axe));
		Assert.Equal(3f, backpack.GetTotalSpace());

		// Full: the bale stays in the world and the player says why.
		Pick(world[3]);
		Assert.Equal(0, backpack.GetNumberOfItems(bale));
		Assert.Equal(Item.ItemState.STATIC, world[3].CurrentItemState);
		Assert.StartsWith("?Inventory_NoSpaceLeft_", GameScene.Said);

		// One apple into the chest, as a drag between the windows moves it; the axe dropped.
		Item stored = backpack.GetItemByData(apple);
		backpack.RemoveItem(stored, 1);
		chest.ItemContainer.AddItem(Object.Instantiate(apple.ItemPrefab), 1, true);
		Item dropped = GameScene.Inventory.DropItem(backpack.GetItemByData(axe), 1, true);
		Assert.Equal(1, backpack.GetNumberOfItems(apple));
		Assert.Equal(1, chest.ItemContainer.GetNumberOfItems(apple));
		Assert.Equal(0, backpack.GetNumberOfItems(axe));
		Assert.Equal(1f, backpack.GetTotalSpace());
		Assert.Equal(Item.ItemState.DROPPED, dropped.CurrentItemState);
		Assert.Equal(DynamicsHolder.Instance.transform, dropped.transform.parent);
	}

	// Putting down several nails at once from the backpack window, with no stack to hold them,
	// puts down one and keeps the rest.
	[Fact]
	public void ForcedPutDownWithoutAStackPutsDownOne()
	{
		GameScene.Open();
		HuntingTests.Hud();
		GameScene.Inactive<MoralitySystem>("MoralitySystem");
		var nail = GameScene.Kind("Nail");
		GameScene.Inventory.AddItemsToInventory(nail, 3);
		var window = GUIManager.Instance.Inventory;
		window.Initialize();
		var helper = GUIItemGrabber.Instance.GetPutDownHelper;

		helper.ForcePuttingDownActivity(GameScene.Backpack.GetItemByData(nail), 3, window, GameScene.Asleep<GUIItemSlot>());
		helper.PutDown(new GameObject("Spot").transform, null, 1, Vector3.zero, Vector3.zero);
		Assert.Equal(2, GameScene.Backpack.GetNumberOfItems(nail));
	}

	// Taking a second tool in hand tells the new tool's users once, and the first goes back to the
	// backpack.
	[Fact]
	public void EquippingOverAnotherToolTellsItsUsersOnce()
	{
		GameScene.Open();
		var axe = GameScene.Kind("Axe", d => SceneData.Set(d, "_isStackable", false));
		GameScene.Inventory.Equip(axe);
		var saw = GameScene.NewItem(GameScene.Kind("Saw", d => SceneData.Set(d, "_isStackable", false)));
		var user = new ItemUser();
		saw.AddPotentialUser(user);

		GameScene.Inventory.Equip(saw);
		Assert.Equal(1, user.Equipped);
		Assert.Equal(saw, GameScene.Inventory.EquippedItem);
		Assert.Equal(1, GameScene.Backpack.GetNumberOfItems(axe));
	}

	class ItemUser : IItemUser
	{
		public int Equipped;
		public void OnItemStored(Item item) { }
		public void OnItemEquipped(Item item) { Equipped++; }
		public void OnItemDestroyed(Item item) { }
	}
}
