/*
 * Runs the distillery window. Every frame it redraws buttons, counts and icons from a Distillery
 * and its Stove, and it closes on Escape or the EQ action. Init must be called before the window
 * updates, because Refresh reads both objects without null checks. Init also makes this object the
 * receiver for the mash, firewood and water slots, so drops on them come back through OnItemAdded.
 * Open subscribes the gamepad down, up and cancel handlers and Close removes them; these handlers
 * move the selection between the fire buttons and the take-moonshine button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TMPro;

public class GUIDistillery : GUIWindow, IItemReceiver, IControllerNavigationWindow
{
	[SerializeField] private Button m_StartFireButton;
	[SerializeField] private Button m_AddFuelButton;
	[SerializeField] private Button m_RemoveAshButton;
	[SerializeField] private TextMeshProUGUI m_FireStats;
	[SerializeField] private TextMeshProUGUI m_FirewoodLeft;
	[SerializeField] private TextMeshProUGUI m_WaterLeft;
	[SerializeField] private TextMeshProUGUI m_ProductionStatus;
	[SerializeField] private GUIItemSlot m_MashSlot;
	[SerializeField] private GUIItemSlot m_FirewoodSlot;
	[SerializeField] private GUIItemSlot m_WaterSlot;
	[SerializeField] private Image m_MashIcon;
	[SerializeField] private Image m_ProductIcon;
	[SerializeField] private TextMeshProUGUI m_BottleCount;
	[SerializeField] private GameObject m_TakeMoonshineButton;
	[SerializeField] private TextMeshProUGUI m_BottleToProduceCount;
	
	private Distillery m_Distillery;
	private Stove m_Stove;

	// ------------------------------
	private void Update()
	{
		Refresh();
		// Runs every frame, so the stove door opens while the pointer is over the stove and shuts
		// as soon as the pointer leaves.
		CheckForHoveredFields();

		if (Input.GetKeyDown(KeyCode.Escape) ||
			SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
		{
			Close();
		}
	}

	// ------------------------------
	public void Init(Distillery distillery)
	{
		m_Distillery = distillery;
		m_Stove = distillery.GetStove();

		// OnItemAdded tells the three slots apart by its slotDroppedOn argument, since all three
		// share this receiver.
		m_MashSlot.Receiver = m_FirewoodSlot.Receiver = m_WaterSlot.Receiver = this.gameObject;
	}

	// --------------------------
	public override void Open()
	{
		base.Open();

		GUIManager.Instance.Inventory.HideSleepButton();

		nl.OnActivated();

		// Each Open adds the handlers again, so Open must be paired with Close, or every gamepad
		// press would run each handler twice.
		ControllerSupport.Instance.OnDownActionEvent += OnGamepadDown;
		ControllerSupport.Instance.OnUpActionEvent += OnGamepadUp;
		ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
		
		GUIManager.Instance.Inventory.NavTarget = nl;
		GUIManager.Instance.Inventory.GetComponent<ControllerNavigation>().OnDeactivateDelayed();
	}

	// ------------------------------
	public override void Close()
	{
		base.Close();
		
		if (m_Distillery != null)
			m_Distillery.OnUIClosed();

		if (nl)
			nl.OnDeactivated();

		// Tested with Unity's implicit bool, so unsubscribing is skipped when the instance is null
		// or destroyed.
		if (ControllerSupport.Instance)
		{
			ControllerSupport.Instance.OnDownActionEvent -= OnGamepadDown;
			ControllerSupport.Instance.OnUpActionEvent -= OnGamepadUp;
			ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
		}
	}

	// ------------------------------
	public override void Refresh()
	{
		base.Refresh();

		m_StartFireButton.gameObject.SetActive(m_Stove.CanStart());
		m_RemoveAshButton.gameObject.SetActive(!m_Stove.IsBurning() && m_Stove.IsFullOfAsh());
		m_AddFuelButton.gameObject.SetActive(m_Stove.CanAddFuel());

		m_FireStats.text = m_Stove.GetBurnStats();
		m_FirewoodLeft.text = "" + m_Distillery.GetFirewoodLeft();
		m_WaterLeft.text = "" + m_Distillery.GetWaterLeft();
		m_BottleCount.text = "" + m_Distillery.GetMoonshineBottleCount();

		m_ProductionStatus.text = m_Distillery.GetMoonshineProductionStatus();

		m_TakeMoonshineButton.SetActive(m_Distillery.GetMoonshineBottleCount() > 0);
		m_BottleToProduceCount.text = "" + m_Distillery.GetBottleToProduceCount();

		if (m_Distillery.HasMash())
		{
			m_MashIcon.enabled = true;
			m_MashIcon.sprite = m_Distillery.GetCurrentMashIcon();
		}
		else
			m_MashIcon.enabled = false;

		// The product icon shows while bottles are waiting or mash is loaded; its sprite is
		// updated even while it is hidden.
		m_ProductIcon.enabled = m_Distillery.GetMoonshineBottleCount() > 0 || m_Distillery.HasMash();
		m_ProductIcon.sprite = m_Distillery.GetProductIcon();

		m_BottleCount.enabled = m_Distillery.GetMoonshineBottleCount() > 0;
	}

	// ------------------------------
	public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
	{
		if (slotDroppedOn == m_WaterSlot)
		{
			Bucket bucket = item.GetComponent<Bucket>();

			if (bucket != null && bucket.IsFilledWith(Fluid.Type.Water))
			{
				if (m_Distillery.CanAddWater())
				{
					// Five units per full bucket, rounded up: Fill 0.5 gives 3 and Fill 0.1 gives
					// 1; the bucket is then emptied.
					m_Distillery.AddWater(Mathf.CeilToInt(5 * bucket.Fill), true);
					bucket.OnEmptied();
					return true;
				}
				else
					Player.Instance.SpeakAbility.Speak("Kitchen_WaterFull");
			}
		}
		else if (slotDroppedOn == m_FirewoodSlot)
		{
			if (item.ItemData.BurnValue > 0)
			{
				// The fuel added is BurnValue times the dropped amount, while the removal count is
				// truncated to int: BurnValue 3 and amount 2 add 6 and remove 2 items.
				m_Distillery.AddFirewood(item.ItemData.BurnValue * fAmount, true);
				sourceContainer.RemoveItem(item, (int)fAmount, false);
				return true;
			}
		}
		else if (slotDroppedOn == m_MashSlot)
		{
			if (!m_Distillery.HasMash())
			{
				// New mash is refused while finished bottles remain in the distillery.
				if (m_Distillery.GetMoonshineBottleCount() > 0)
					Player.Instance.SpeakAbility.Speak("Distillery_TakeBottlesFirst");
				else
				{
					if (m_Distillery.IsGoodForMash(item.ItemData))
					{
						// Only one mash item is taken per drop, and the source container gets one
						// empty jar back for it.
						if (fAmount > 1)
							fAmount = 1;

						m_Distillery.SetMash(item.ItemData);
						sourceContainer.RemoveItem(item, (int)fAmount, false);
						sourceContainer.AddItemFromData(m_Distillery.EmptyJarData);

						InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_Distillery.EmptyJarData.Icon, 1, true);

						return true;
					}
					else
						Player.Instance.SpeakAbility.Speak("Distillery_NoGoodForMash");
				}
			}
			else
				Player.Instance.SpeakAbility.Speak("Distillery_HasMashAlready");
		}

		// False for every refused drop, including buckets that hold no water and items with no
		// burn value.
		return false;
	}

	// ------------------------------
	public bool CanAddItem(ItemContainer sourceContainer)
	{
		// Any container may offer items; all filtering happens in OnItemAdded.
		return true;
	}

	// ------------------------------
	public void OnTakeMoonshine()
	{
		m_Distillery.TransferMoonshineToPlayer();

		m_TakeMoonshineButton.SetActive(m_Distillery.GetMoonshineBottleCount() > 0);

		Refresh();

		GUIManager.Instance.Inventory.Refresh();
	}

	// ------------------------------
	public void OnStartFire()
	{
		if (!m_Stove.TryToStartFire())
		{
			int numberOfStoveFailPhrases = LocalizedTexts.GetCount("StoveFail_");
			// Random.Range with ints excludes the upper bound, so with three StoveFail_ phrases it
			// picks 1, 2 or 3.
			Player.Instance.GetComponent<SpeakAbility>().SpeakLocalized(LocalizedTexts.Get("StoveFail_" + Random.Range(1, numberOfStoveFailPhrases + 1)), 3f);
		}
		else
		{
			if (ControllerSupport.Instance.IsActive())
			{
				// Refreshed first so the add-fuel button is already active before it is selected.
				Refresh();
				nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>(), true);
			}
		}
	}

	// ------------------------------
	public void OnAddFuel()
	{
		// Moves one unit from the distillery's firewood stock into the stove per click, and only
		// while that stock is above zero.
		if (m_Distillery.GetFirewoodLeft() > 0)
		{
			m_Stove.AddFuel(1.0f);
			m_Distillery.RemoveFirewood(1.0f);
		}
	}

	// ------------------------------
	void CheckForHoveredFields()
	{
		bool bIsMouseOverStove = false;

		// A pointer at the mouse position; raycasting it against all UI returns every object under
		// the cursor.
		PointerEventData pointerData = new PointerEventData(EventSystem.current)
		{
			pointerId = -1,
		};

		pointerData.position = Input.mousePosition;

		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(pointerData, results);

		for (int i = 0; i < results.Count; ++i)
		{
			// Matched by object name, so the stove target must stay named Stove.
			if (results[i].gameObject.name == "Stove")
				bIsMouseOverStove = true;
		}

		m_Stove.SetMainDoorOpen(bIsMouseOverStove);
	}

	// ------------------------------
	void SelectProperStartButton()
	{
		// Prefers the start button and falls back to add fuel; selects nothing when both are
		// hidden.
		if (m_StartFireButton.gameObject.activeSelf)
			nl.Select(m_StartFireButton.GetComponent<ControllerNavigationElement>(), true);
		else if (m_AddFuelButton.gameObject.activeSelf)
			nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>(), true);
	}

	// ---------------------
	private void OnGamepadDown()
	{
		ControllerNavigationElement selected = nl.GetSelectedElement();

		if (selected == null)
			return;

		GameObject go = selected.gameObject;

		// Down only moves from a fire button to the take-moonshine button, and only while that
		// button is shown.
		if (go == m_AddFuelButton.gameObject || go == m_StartFireButton.gameObject)
		{
			if (m_TakeMoonshineButton.activeSelf)
				nl.Select(m_TakeMoonshineButton.GetComponent<ControllerNavigationElement>(), true);
		}
	}

	// ---------------------
	private void OnGamepadUp()
	{
		ControllerNavigationElement selected = nl.GetSelectedElement();

		if (selected == null)
			return;

		// Up from the take-moonshine button goes back to whichever fire button is shown, start
		// first.
		if (selected.gameObject == m_TakeMoonshineButton.gameObject)
		{
			if (m_StartFireButton.gameObject.activeSelf)
				nl.Select(m_StartFireButton.GetComponent<ControllerNavigationElement>(), true);
			else if (m_AddFuelButton.gameObject.activeSelf)
				nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>(), true);
		}
	}

	// ---------------------
	private void OnGamepadCancel()
	{
		// Cancel leaves the window open while the item context menu or the amount slider is open.
		if (!GUIManager.Instance.GUIItemContextMenu.IsOpened &&
			!GUIManager.Instance.GUIAmountSlider.IsOpened)
			Close();
	}

	public bool OnBackAction()
	{
		// Returns false on every call; this window closes through Escape, EQ or the cancel
		// handler.
		return false;
	}

	public void OnActivated()
	{
		if (ControllerSupport.Instance.IsActive())
			SelectProperStartButton();
	}

	public void OnDeactivated()
	{
		if (nl)
			nl.ClearAllSelections();
	}

	public void OnReactivated()
	{
		OnActivated();
	}

	public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
	{
		// Tests in this order: a water-filled bucket goes to water, any burnable item to firewood,
		// then mash candidates, else null. So a burnable item that is also good for mash lands in
		// the firewood slot.
		Item item = sourceSlot.Item;
		Bucket bucket = item.GetComponent<Bucket>();

		if (bucket != null && bucket.IsFilledWith(Fluid.Type.Water))
			return m_WaterSlot;

		if (item.ItemData.BurnValue > 0)
			return m_FirewoodSlot;
		if (m_Distillery.IsGoodForMash(item.ItemData))
			return m_MashSlot;

		return null;
	}
}
