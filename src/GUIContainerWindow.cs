/*
 * Shows the contents of an ItemContainer as a grid of item slots, padded with empty slots up to a
 * minimum, with a capacity readout, a take-all action and controller navigation. Initialize stores
 * the container and calls HandleContainer, which rebuilds every slot, fills in the capacity line
 * and wires the navigation links. Refresh repeats that rebuild while a container is set. Open and
 * Close pair up to add and remove the gamepad handlers, and Start and OnDestroy do the same for
 * the binding-label refresh. The navigation links and ScrollToSelected both compute rows from
 * m_iSlotsPerRow.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIContainerWindow : GUIWindow
{
	[SerializeField]
	private TextMeshProUGUI _topBarLabel;

	[SerializeField]
	private GUIItemSlot _gUIItemSlotPrefab;

	[SerializeField]
	private RectTransform _rtBackpack;

	[SerializeField]
	private Transform _content;

	[SerializeField]
	private GameObject m_uiTakeAllButton;

	[SerializeField]
	protected GUIItemInfo _guiItemInfo;

	[SerializeField]
	private TextMeshProUGUI[] m_TakeAllKeys;

	[SerializeField]
	private TextMeshProUGUI[] m_TakeAllButtons;

	[SerializeField]
	private GameObject m_ControllerHint;

	[SerializeField]
	[Header("Capacity")]
	private Transform _capacityParent;

	[SerializeField]
	private TextMeshProUGUI _capacityText;

	[SerializeField]
	private Image _capacityIcon;

	[SerializeField]
	[Min(0)]
	private int _minimumSlots = 20;

	[SerializeField]
	protected ScrollRect m_ItemListScrollRect;

	/// <summary>
	/// Slots per grid row; it must match the layout, since up/down links and scroll rows are
	/// computed from it.
	/// </summary>
	[SerializeField]
	private int m_iSlotsPerRow = 4; 

    public TextMeshProUGUI TopBarLabel { get => _topBarLabel; protected set => _topBarLabel = value; }
	public GUIItemSlot GUIItemSlotPrefab { get => _gUIItemSlotPrefab; protected set => _gUIItemSlotPrefab = value; }
	public Transform Content { get => _content; protected set => _content = value; }
    public int MinimumSlots { get => _minimumSlots; protected set => _minimumSlots = value; }


    public List<GUIItemSlot> GUIItemSlots { get; protected set; }
	public ItemContainer ItemContainer { get; protected set; }

    /// <summary>
    /// The filter HandleContainer applies; items that fail CheckFilter get no slot.
    /// </summary>
    protected ItemFilter GetItemFilter { get; set; }

    public enum Alignment { UpperLeft, UpperRight }
	public enum ItemFilter { All, Tools, Consumables, Clothes, Other, _MAX }
	
	

	private void Start()
	{
        RefreshBindings();

		// The take-all labels are rebuilt whenever a controller is activated or deactivated;
		// OnDestroy removes these handlers.
		ControllerSupport.Instance.OnActivatedEvent += RefreshBindings;
		ControllerSupport.Instance.OnDeactivatedEvent += RefreshBindings;
	}

    private void OnDestroy()
    {
        ControllerSupport.Instance.OnActivatedEvent -= RefreshBindings;
        ControllerSupport.Instance.OnDeactivatedEvent -= RefreshBindings;
    }

    

    public virtual void Initialize(ItemContainer itemContainer, string containerName, string level = "")
    {
        ItemContainer = itemContainer;

		// Strips "Built" from the name before the localized lookup and appends level, so
		// "BuiltChest" with level " 2" looks up "Chest" and then adds " 2".
		TopBarLabel.text = LocalizedTexts.Get(containerName.Replace("Built", "")) + level;

        HandleContainer();
    }

	private void Update()
	{
		// Escape or the inventory key closes the window; the InteractMore action takes everything
		// at once.
		if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
		{
			Close();
		}

		if(SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.InteractMore))
		{
			OnTakeAll();
		}
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.ItemContainer != null)
		{
			HandleContainer();
		}
	}

	public override void Open()
	{
		base.Open();

		// Open and Close must alternate: Close removes these handlers, and a second Open before it
		// would add them again.
		ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
		ControllerSupport.Instance.OnUpActionEvent += OnGamepadUp;
		ControllerSupport.Instance.OnDownActionEvent += OnGamepadDown;
	}

	public override void Close()
	{
		base.Close();

		_guiItemInfo.Close();

		// Checked for null, unlike in Open, so Close still works when no ControllerSupport
		// instance exists.
		if (ControllerSupport.Instance != null)
		{
			ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
			ControllerSupport.Instance.OnUpActionEvent -= OnGamepadUp;
			ControllerSupport.Instance.OnDownActionEvent -= OnGamepadDown;
		}
	}

	protected void HandleContainer()
	{
		// Rebuilds from scratch: a new list, and every existing child destroyed from last to
		// first.
		GUIItemSlots = new List<GUIItemSlot>();

		for (int i = Content.childCount - 1; i >= 0; i--)
		{
			Destroy(Content.GetChild(i).gameObject);
		}

        SetupCapacityWithItemContainer();

		// Processes max(MinimumSlots, item count) indices. With 3 items and a minimum of 20 that
		// gives 3 item slots and 17 empty ones; with 25 items it gives 25 slots and no padding.
		int slotAmountToProcess = MinimumSlots;

		if (this.ItemContainer.ContainedItems.Count > slotAmountToProcess)
		{
			slotAmountToProcess = this.ItemContainer.ContainedItems.Count;
		}

		for (int i = 0; i < slotAmountToProcess; i++)
		{

			// Initialize for existing slots
			if(this.ItemContainer.ContainedItems.Count > i)
			{
				KeyValuePair<Item, int> itemPair = this.ItemContainer.ContainedItems.ElementAt(i);
				// Items that fail the filter get no slot, and the padding still starts at the item
				// count. So with 3 items of which 1 passes, the grid has 1 + 17 = 18 slots.
				if (CheckFilter(itemPair.Key.ItemData))
				{
					GUIItemSlot itemSlot = Instantiate(GUIItemSlotPrefab, Content);

					itemSlot.Initialize(itemPair.Key, itemPair.Value);

					GUIItemSlots.Add(itemSlot);
				}
			}
			else // Initialize for empty slot, to preset the minimum slack amount
			{
				GUIItemSlot itemSlot = Instantiate(GUIItemSlotPrefab, Content);

				// An empty slot is initialized with no item and an amount of 1.
				itemSlot.Initialize(null, 1);

				GUIItemSlots.Add(itemSlot);
			}
		}

		// Coroutines can't start on an inactive object, so the scroll reset only runs while the
		// window is active.
		if (gameObject.activeSelf)
		{
			StartCoroutine(CR_ScrollToTop(Content.GetComponentInParent<ScrollRect>()));
		}

		MakeListControllerFriendly();
	}

	public void MakeListControllerFriendly()
	{
        // Initialize all slots for controller navigation
        for (int i = 0; i < GUIItemSlots.Count; i++)
		{
			// Adds a navigation component to each slot in the list.
			GUIItemSlots[i].gameObject.AddComponent<ControllerNavigationElement>();

		}

		// Connect slots with navigation elements based on item slot layout row
		ControllerNavigationElement ne = null;
		// Links each slot to its index neighbours: with 4 per row, slot 5 gets left 4, right 6, up
		// 1 and down 9. Left and right follow the index, so they cross row ends. A neighbour that
		// is an empty slot is never linked.
		int slotsPerRow = m_iSlotsPerRow; // Horizontal slot count in row...
		int iterator;

		for (int i = 0; i < GUIItemSlots.Count; i++)
		{
			ne = GUIItemSlots[i].GetComponent<ControllerNavigationElement>();
			if (i == 0)
			{
				// Only the first slot is flagged as first.
				ne.m_bFirst = true;
			}
			else
			{
				ne.m_bFirst = false;
			}
			ne.m_bDeselectAllOnConfirm = false;

			iterator = i - 1; // Left
			if (iterator >= 0 && iterator < GUIItemSlots.Count)
			{
				if (!GUIItemSlots[iterator].IsEmpty)
					ne.m_NextLeft = GUIItemSlots[iterator].GetComponent<ControllerNavigationElement>();
			}

			iterator = i + 1; // Right
			if (iterator >= 0 && iterator < GUIItemSlots.Count)
			{
				if (!GUIItemSlots[iterator].IsEmpty)
					ne.m_NextRight = GUIItemSlots[iterator].GetComponent<ControllerNavigationElement>();
			}

			iterator = i + slotsPerRow; // Down, means next row
			if (iterator >= 0 && iterator < GUIItemSlots.Count)
			{
				if (!GUIItemSlots[iterator].IsEmpty)
					ne.m_NextDown = GUIItemSlots[iterator].GetComponent<ControllerNavigationElement>();
			}

			iterator = i - slotsPerRow; // Up
			if (iterator >= 0 && iterator < GUIItemSlots.Count)
			{
				if (!GUIItemSlots[iterator].IsEmpty)
					ne.m_NextUp = GUIItemSlots[iterator].GetComponent<ControllerNavigationElement>();
			}
		}
	}

	/// <summary>
	/// Coroutine for resetting scroll view to top at the end of the frame
	/// </summary>
	/// <param name="sr"></param>
	/// <returns></returns>
	private IEnumerator CR_ScrollToTop(ScrollRect sr)
	{
		// Waits until the end of the frame, after this frame's layout, before jumping to the top
		// (normalized 1).
		yield return new WaitForEndOfFrame();
		if (sr)
		{
			sr.verticalNormalizedPosition = 1;
		}
	}

	public void SetContainerUIAlignment(Alignment a)
	{
		// Upper right pins the panel's top-right corner to the parent's top-right with no offset;
		// upper left pins the top-left corner and moves the panel 65 units down.
		if (a == Alignment.UpperRight)
		{
			_rtBackpack.anchorMin = new Vector2(1,1);
			_rtBackpack.anchorMax = new Vector2(1,1);
			_rtBackpack.pivot = new Vector2(1, 1);
			_rtBackpack.anchoredPosition = Vector2.zero;
		}
		else //Upper Left
		{
			_rtBackpack.anchorMin = new Vector2(0,1);
			_rtBackpack.anchorMax = new Vector2(0,1);
			_rtBackpack.pivot = new Vector2(0, 1);
			_rtBackpack.anchoredPosition = Vector2.down * 65;
		}
	}

    public void OnTakeAll()
    {
        // Does nothing when there is no container, when the container has no transform, or while
        // the amount slider is open.
        if (ItemContainer == null) return;
        if (ItemContainer.GetTransform() == null) return;

        if (GUIManager.Instance.GUIAmountSlider.IsOpened) return;


        Inventory playerInventory = Player.Instance.Inventory;


        // Walks from the last entry back, so entries removed during the loop do not shift the ones
        // still to visit. Each stack is clamped to what the backpack can still receive: 10 items
        // with room for 4 moves 4 and leaves 6. With no room, the no-space line is spoken for that
        // entry.
        for (int i = ItemContainer.ContainedItems.Count - 1; i >= 0; i--)
        {
            KeyValuePair<Item, int> containContent = ItemContainer.ContainedItems.ElementAt(i);

            int amountToGive = Mathf.Clamp(containContent.Value, 0, playerInventory.Backpack.ItemContainer.GetMaxItemCountToReceive(containContent.Key.ItemData));
            if (amountToGive > 0)
            {
                playerInventory.AddItemsToInventory(containContent.Key.ItemData, amountToGive);
                ItemContainer.RemoveItemsByData(containContent.Key.ItemData, amountToGive);
                // The taken amount is reported to the quest manager as bought.
                QuestManager.Instance.OnPlayerBoughtItem(containContent.Key.ItemData, amountToGive);
            } else
            {
                SpeakAbility.SpeakNoMoreSpace();
            }

        }


        // Both this window and the inventory window are refreshed before every window is closed.
        Refresh();
        GUIManager.Instance.Inventory.Refresh();

        GUIManager.Instance.CloseAllWindows();
       
        playerInventory.PlayRandomSound();
    }

	public void SetTakeAllVisible(bool b)
	{
		m_uiTakeAllButton.SetActive(b);
	}
	public bool IsOwnedByPlayer()
	{
		// Counts as player-owned unless the container's transform carries a RandomLoot component;
		// no container, or a container with no transform, also counts as owned.
		if (this.ItemContainer == null) return true;
		if (this.ItemContainer.GetTransform() == null) return true;

		if (this.ItemContainer.GetTransform().GetComponent<RandomLoot>() != null) return false;
		return true;
	}

    private void SetupCapacityWithItemContainer()
    {
		// Sums count times item size over all stacks. For the player's own container the equipped
		// item's size is added, so 3 items of size 2 plus an equipped size-5 tool give 11.
		float fCapacityCurrent = 0f;

        foreach (var itemPair in ItemContainer.ContainedItems)
        {
            fCapacityCurrent += itemPair.Value * itemPair.Key.ItemData.Size;
        }

        // Add size of equipped tool when the container belongs to the player's inventory.
        Inventory playerInventory = Player.Instance.Inventory;

        if (playerInventory.IsMyItemContainer(ItemContainer))
        {
            Item equippedItem = playerInventory.EquippedItem;
            if (equippedItem != null)
            {
                fCapacityCurrent += equippedItem.ItemData.Size;
            }
        }

		SetCapacity(true, fCapacityCurrent, ItemContainer.GetMaxCapacity);
    }

    private void SetCapacity(bool set, float current = -1, float max = -1)
	{
		if (_capacityParent == null) return;

        _capacityParent.gameObject.SetActive(set);

		// The current value is rounded to a whole number for display, while the red check compares
		// the unrounded value. So 12.6 of a max of 20 shows "13/20" in white, and 20.4 shows
		// "20/20" in red.
		string s = current.ToString("0").Replace(",",".");

        _capacityText.text = string.Format("{0}/{1}", s, max);

		if(current > max)
		{
            _capacityText.color = Color.red;
            _capacityIcon.color = Color.red;
        }
		else
		{
            _capacityText.color = Color.white;
            _capacityIcon.color = Color.white;
        }
    }
	public virtual void RefreshBindings()
	{
		for (int i = 0; i < m_TakeAllButtons.Length; i++)
		{
			// A gamepad binding shows as a sprite tag for the platform's button name, otherwise
			// "??"; the key label shows the primary binding in parentheses. m_TakeAllKeys is
			// indexed up to m_TakeAllButtons' length, so it needs at least as many entries.
			if (SettingsControls.Instance.GetBinding(SettingsControls.InputAction.InteractMore).m_sGamepadInput != "")
			{
				// Has gamepad binding instead.
				m_TakeAllButtons[i].text = "<sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.InteractMore).m_sGamepadInput) + ">";
			}
			else
			{
				m_TakeAllButtons[i].text = "??";
			}

			m_TakeAllKeys[i].text = "(" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.InteractMore).m_iPrimary + ")";
		}
	}
	void OnGamepadCancel()
	{
		// Cancel closes the window only when neither the item context menu nor the amount slider
		// is open.
		if (!GUIManager.Instance.GUIItemContextMenu.IsOpened 
		 && !GUIManager.Instance.GUIAmountSlider.IsOpened)
		{
			Close();
		}
	}

	void OnGamepadUp()
	{
		// Runs ScrollToSelected by name after 0.2 seconds, so the scroll reads whichever slot is
		// selected at that point.
		Invoke("ScrollToSelected", 0.2f);
	}

	void OnGamepadDown()
	{
		Invoke("ScrollToSelected", 0.2f);
	}

	protected virtual void ScrollToSelected()
	{
		ControllerNavigationElement e = nl.GetSelectedElement();

		if (e == null)
			return;
		
		int columnCount = m_iSlotsPerRow;
		int threshold = m_iSlotsPerRow + 1;


		int currentRow = 0;
		int currentColumn = 0;

		// Search row and column of currently selected element
		int elementIndex;
		// Finds the selected slot's row and column by counting indices in rows of m_iSlotsPerRow;
		// if the selection is not a slot, the count runs past the last one.
		for (elementIndex = 0; elementIndex < GUIItemSlots.Count; elementIndex++)
		{
			if (GUIItemSlots[elementIndex].gameObject == e.gameObject)
			{
				break;
			}
			currentColumn += 1;
			if (currentColumn >= columnCount)
			{
				currentColumn = 0;
				currentRow += 1;
			}
		}

		// Stay at the top while the selected row is below the threshold
		if (currentRow <= threshold - 1)
		{
			m_ItemListScrollRect.normalizedPosition = Vector2.up;
		}
		else
		{
			// Scroll down when selected element is at or past the threshold row
			float valueMultiplier = (columnCount / (float)GUIItemSlots.Count) * 1.7f;
			float downValue = (currentRow - threshold) * valueMultiplier;
			m_ItemListScrollRect.normalizedPosition = new Vector2(0, 1 - (downValue));
		}
	}

	private bool CheckFilter(ItemData data)
	{
		// Other is whatever none of the three categories match; _MAX and any other value admit
		// nothing.
		switch (GetItemFilter)
		{
			case ItemFilter.All:
				return true;
			case ItemFilter.Tools:
				return data.IsEquipable;
			case ItemFilter.Consumables:
				return data.IsConsumable;
			case ItemFilter.Clothes:
				return data.ItemType == ItemType.Clothing;
			case ItemFilter.Other:
				return !(data.IsEquipable || data.IsConsumable || data.ItemType == ItemType.Clothing);
			default:
				return false;
		}
	}

	public void ShowControllerHint(bool b)
	{
		m_ControllerHint.SetActive(b);
	}
}
