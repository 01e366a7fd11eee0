/*
 * Shows one clickable item cell with the item's icon, stack count and a broken or worn marker. A
 * right click or gamepad confirm opens the shared context menu from GUIManager. It points the
 * menu's callbacks at this slot's action methods, so the menu acts on the slot that opened it
 * last. Those actions move items between the player's inventory, the enclosing container window,
 * clothing and single-slot holders, then refresh the affected windows. Controller navigation in
 * the parent is deactivated while the menu is open and reactivated when an action finishes or the
 * menu is cancelled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;


[RequireComponent(typeof(Selectable))]
public class GUIItemSlot : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	/// <summary>
	/// Within this class only ContentChecklist is checked, where it blocks the right-click menu.
	/// </summary>
	public enum Mode
	{
		EquippedOrExistingItem,
		ContainerOrVirtualItem,
		GeneralStorageReceiver,
		OneSlotItem,
		ClothingItem,
		ContentChecklist,
		_MAX
	}

	[SerializeField]
	private Image _itemIcon;

	[SerializeField]
	private Image m_DamageIcon;

	[SerializeField]
	private TextMeshProUGUI _duplicatesLabel;

	[SerializeField]
	private bool m_bSingularDropOnly = false;

	[SerializeField]
	private GUIAnimalsFoodContainer _guiAnimalFoodContainer;

	public Mode m_iMode = Mode.ContainerOrVirtualItem;

	[SerializeField]
	private Color m_cBrokenColor = Color.red;

	[SerializeField]
	private Color m_cWornColor = Color.yellow;

	protected Selectable _selectable;

	protected Item _item;

	/// <summary>
	/// Stack size shown on the label, and the count used when the whole-stack modifier is held.
	/// </summary>
	protected int _duplicates;

	private GUIItemContextMenu _gUIItemContextMenu;

	public GUIAnimalsFoodContainer GetGUIAnimalFoodContainer => _guiAnimalFoodContainer;

	public SingleSlotItem SingleSlotItem { get; set; }

	public Item Item => _item;

	public int Duplicates => _duplicates;

	public bool IsEmpty => Item == null;

	public GameObject Receiver { get; set; }

	public int ID { get; set; }

	private void OnDestroy()
	{
		// Delegates built from the same method and target compare equal, so the cancel callback is
		// cleared only if it still points at this slot. A menu later opened from another slot
		// keeps its callback.
		if (_gUIItemContextMenu && _gUIItemContextMenu.OnCancelledEvent == new System.Action(OnContextMenuClosed))
		{
			_gUIItemContextMenu.OnCancelledEvent = null;
		}
	}

	public virtual void Initialize(Item item, int duplicates, Mode mode)
	{
		Initialize(item, duplicates);
		m_iMode = mode;
	}

	public virtual void Initialize(Item item, int duplicates = 1)
	{
		_selectable = GetComponent<Selectable>();
		if (item == null)
		{
			_item = null;
			_selectable.interactable = false;
			_itemIcon.enabled = false;
			m_DamageIcon.enabled = false;
			_duplicatesLabel.text = "";
			return;
		}
		_item = item;
		_duplicates = duplicates;
		_selectable.interactable = true;
		_itemIcon.enabled = true;
		_itemIcon.sprite = _item.ItemData.Icon;
		_duplicatesLabel.text = _duplicates.ToString();
		// The shared context menu is fetched only on this non-empty path, so a slot must have been
		// given an item before OpenContextMenu can use it.
		_gUIItemContextMenu = GUIManager.Instance.GUIItemContextMenu;
		base.name = item.ItemData.name;
		m_DamageIcon.enabled = false;
		// Items that can break but are discarded on breaking get no marker; the broken state wins
		// over worn.
		if (item.ItemData.CanBeBroken && !item.ItemData.DiscardAfterBreak)
		{
			if (item.IsBroken())
			{
				m_DamageIcon.enabled = true;
				m_DamageIcon.color = m_cBrokenColor;
			}
			else if (item.IsWorn())
			{
				m_DamageIcon.enabled = true;
				m_DamageIcon.color = m_cWornColor;
			}
		}
	}

	public virtual void OnPointerClick(PointerEventData eventData)
	{
		if (Item != null && m_iMode != Mode.ContentChecklist && eventData.button == PointerEventData.InputButton.Right)
		{
			OpenContextMenu();
		}
	}

	public void OnGamepadConfirm()
	{
		if (Item != null)
		{
			OpenContextMenu();
		}
	}

	private void OpenContextMenu()
	{
		// Callbacks are reassigned on every open because one menu instance serves all slots.
		_gUIItemContextMenu.Open();
		_gUIItemContextMenu.OnEquipEvent = Equip;
		_gUIItemContextMenu.OnConsumeEvent = Consume;
		_gUIItemContextMenu.OnPutOnEvent = PutOn;
		_gUIItemContextMenu.OnTakeOffEvent = TakeOff;
		_gUIItemContextMenu.OnDropEvent = Drop;
		_gUIItemContextMenu.OnDiscardEvent = Discard;
		_gUIItemContextMenu.OnReadEvent = Read;
		_gUIItemContextMenu.OnHolsterEvent = Holster;
		_gUIItemContextMenu.OnCancelledEvent = OnContextMenuClosed;
		_gUIItemContextMenu.RefreshFromItem(_item, this);
		// Navigation is handed over only if the menu is still open after RefreshFromItem.
		if (_gUIItemContextMenu.IsOpened)
		{
			ControllerNavigation navigation = GetComponentInParent<ControllerNavigation>();
			if (navigation != null)
			{
				navigation.OnDeactivated();
			}
		}
	}

	private void OnContextMenuClosed()
	{
		ControllerNavigation navigation = GetComponentInParent<ControllerNavigation>();
		if (navigation != null)
		{
			navigation.OnReactivated();
		}
	}

	public void Clear()
	{
		Initialize(null);
	}

	public virtual void Equip()
	{
		// With exactly one copy in the backpack this instance is equipped. With more, a new
		// instance from the prefab is equipped, so the stacked item stays put and only one copy is
		// removed. Removal goes through the enclosing container window when there is one,
		// otherwise through the player's inventory.
		if (_item.ItemData.IsStackable)
		{
			int numberOfItemsInBackpack = Player.Instance.Inventory.GetNumberOfItemsInBackpack(_item.ItemData);
			if (numberOfItemsInBackpack == 1)
			{
				Player.Instance.Inventory.Equip(_item);
				GUIContainerWindow containerWindow = GetComponentInParent<GUIContainerWindow>();
				if (containerWindow)
				{
					containerWindow.ItemContainer.RemoveItem(_item, 1, true);
				}
				else
				{
					Player.Instance.Inventory.RemoveItem(_item, 1, true);
				}
				if (containerWindow)
				{
					containerWindow.Refresh();
				}
			}
			else if (numberOfItemsInBackpack > 1)
			{
				Item item = Object.Instantiate(_item.ItemData.ItemPrefab);
				Player.Instance.Inventory.Equip(item);
				GUIContainerWindow containerWindow = GetComponentInParent<GUIContainerWindow>();
				if (containerWindow)
				{
					containerWindow.ItemContainer.RemoveItem(_item, 1, true);
				}
				else
				{
					Player.Instance.Inventory.RemoveItem(_item, 1, true);
				}
				if (containerWindow)
				{
					containerWindow.Refresh();
				}
			}
			else
			{
				Debug.Log("Exception: GUIItemslot equipping zero items");
			}
		}
		else
		{
			Player.Instance.Inventory.Equip(_item);
			GUIContainerWindow containerWindow = GetComponentInParent<GUIContainerWindow>();
			if (containerWindow)
			{
				containerWindow.ItemContainer.RemoveItem(_item, 1, true);
			}
			else
			{
				Player.Instance.Inventory.RemoveItem(_item, 1, true);
			}
			if (containerWindow)
			{
				containerWindow.Refresh();
			}
		}
		if (_gUIItemContextMenu.IsOpened)
		{
			OnContextMenuClosed();
		}
	}

	public virtual void Holster()
	{
		Player.Instance.Inventory.HolsterEquippedItem();
		GetComponentInParent<GUIContainerWindow>().Refresh();
		if (_gUIItemContextMenu.IsOpened)
		{
			OnContextMenuClosed();
		}
	}

	/// <summary>
	/// Returns iStartCount unless the whole-stack modifier is held: the left trigger when a
	/// controller is active, otherwise either Shift key. With Shift down on a stack of 5, Consume
	/// and Discard act on 5 items instead of 1.
	/// </summary>
	private int GetCountMultiplied(int iStartCount = 1)
	{
		int result = iStartCount;
		if (ControllerSupport.Instance.IsActive())
		{
			if (ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_LT))
			{
				result = Duplicates;
			}
		}
		else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			result = Duplicates;
		}
		return result;
	}

	public virtual void Consume()
	{
		int countMultiplied = GetCountMultiplied();
		_ = Player.Instance.Inventory;
		GUIContainerWindow containerWindow = GetComponentInParent<GUIContainerWindow>();
		// Inside a container window the inventory consumes the count. Removal goes through the
		// inventory for the player's own containers and through the container itself otherwise. A
		// single-slot holder consumes its item and is emptied.
		if (containerWindow)
		{
			Player.Instance.Inventory.Consume(_item, countMultiplied);
			if (Player.Instance.Inventory.IsMyItemContainer(containerWindow.ItemContainer))
			{
				Player.Instance.Inventory.RemoveItem(_item, countMultiplied, false);
			}
			else if (containerWindow.ItemContainer != null)
			{
				containerWindow.ItemContainer.RemoveItem(_item, countMultiplied);
			}
			containerWindow.Refresh();
			QuestManager.Instance.OnPlayerGotRidOfItem(_item.ItemData);
		}
		else if (SingleSlotItem != null)
		{
			Player.Instance.Physiology.Consume(_item);
			QuestManager.Instance.OnPlayerGotRidOfItem(_item.ItemData);
			SingleSlotItem.SetItem(null, null, false);
		}
		if (_gUIItemContextMenu.IsOpened)
		{
			OnContextMenuClosed();
		}
	}

	public virtual void PutOn()
	{
		// The item leaves the inventory only when putting it on succeeds.
		if (Player.Instance.Clothing.TryToPutOn(_item, null, GUIManager.Instance.Inventory.ItemContainer))
		{
			GUIManager.Instance.Inventory.ItemContainer.RemoveItem(_item);
			GUIManager.Instance.GUIClothing.Refresh();
			GUIManager.Instance.Inventory.Refresh();
		}
	}

	public virtual void TakeOff()
	{
		GUIManager.Instance.Inventory.ItemContainer.AddItem(_item, 1);
		Player.Instance.Clothing.TakeOffItem(_item);
		GUIManager.Instance.GUIClothing.Refresh();
		GUIManager.Instance.Inventory.Refresh();
	}

	public virtual void Drop()
	{
		// Dropping is ignored while the player has a current activity. Otherwise navigation and
		// D-pad blocking are released before the grabber takes the item from this slot.
		if (!(Player.Instance.CurrentActivity != null))
		{
			ControllerNavigation navigation = GetComponentInParent<ControllerNavigation>();
			if (navigation != null)
			{
				navigation.OnDeactivated();
			}
			ControllerSupport.Instance.SetDPadBlockedForFocus(false);
			GUIItemGrabber.Instance.ForceDropItemFromEQ(this);
		}
	}

	public virtual void Discard()
	{
		if (SingleSlotItem != null)
		{
			SingleSlotItem.SetItem(null, null, false);
		}
		else
		{
			Inventory inventory = Player.Instance.Inventory;
			GUIContainerWindow containerWindow = GetComponentInParent<GUIContainerWindow>();
			// Equipped items are deleted through the inventory. ItemData is read first, so the
			// quest notification can still use it after deletion.
			if (inventory.IsItemEquipped(_item))
			{
				ItemData itemData = _item.ItemData;
				inventory.DeleteEquippedItem();
				if (containerWindow != null)
				{
					containerWindow.Refresh();
				}
				QuestManager.Instance.OnPlayerGotRidOfItem(itemData);
			}
			else
			{
				int countMultiplied = GetCountMultiplied();
				ItemData itemData = Item.ItemData;
				// The count is removed from the inventory, and also from the window's container
				// when that container does not belong to the player.
				inventory.RemoveItem(Item, countMultiplied, false);
				if (containerWindow != null && containerWindow.ItemContainer != null && !Player.Instance.Inventory.IsMyItemContainer(containerWindow.ItemContainer))
				{
					containerWindow.ItemContainer.RemoveItem(_item, countMultiplied);
				}
				if (containerWindow != null)
				{
					containerWindow.Refresh();
				}
				QuestManager.Instance.OnPlayerGotRidOfItem(itemData);
			}
		}
		if (_gUIItemContextMenu.IsOpened)
		{
			OnContextMenuClosed();
		}
	}

	/// <summary>
	/// Only MainQuestLetter items can be read; any other item logs an error.
	/// </summary>
	public virtual void Read()
	{
		if (_item is MainQuestLetter)
		{
			(_item as MainQuestLetter).ReadViaEq();
		}
		else
		{
			Debug.LogError("We can only read main quest letter");
		}
		if (_gUIItemContextMenu.IsOpened)
		{
			OnContextMenuClosed();
		}
	}

	/// <summary>
	/// Only alpha changes; the icon's RGB tint is kept.
	/// </summary>
	public void SetIconAlpha(float fAlpha)
	{
		Color color = _itemIcon.color;
		color.a = fAlpha;
		_itemIcon.color = color;
	}

	public bool IsSingularDropOnly()
	{
		return m_bSingularDropOnly;
	}
}
