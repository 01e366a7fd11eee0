/*
 * Runs the kitchen window: it shows and drives a stove and its hot and cold cooking slots through
 * an IKitchen, with recipe picking and gamepad navigation. Init must run before Open, because
 * Refresh, which Open and every Update call, reads the stove and kitchen it stores. The Cook and
 * PrepareCold buttons store a slot ID and switch to the recipe list. Hovering or selecting a
 * recipe fills the info panel and an error flag, and a click or confirm then calls
 * PrepareOnSelectedSlot. TakeOff empties a slot into the inventory or storage, and Open and Close
 * add and remove the controller event handlers as a pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using FLProject;

public class GUIKitchen : GUIWindow, IControllerNavigationWindow
{
	/// <summary>
	/// These three buttons are shown or hidden on every Refresh from the stove's state, so setting
	/// them active anywhere else lasts only one frame.
	/// </summary>
	[SerializeField] Button m_StartFireButton = null;
	[SerializeField] Button m_AddFuelButton = null;
	[SerializeField] Button m_RemoveAshButton = null;

	/// <summary>
	/// At most one of these two is visible: ShowEQ is active only while the storage window is open,
	/// and RefreshStorageAndEQ uses that to choose which window to refresh.
	/// </summary>
	[SerializeField] Button m_ShowEQ = null;
	[SerializeField] Button m_ShowStorage = null;

	[SerializeField] TextMeshProUGUI m_FireStats = null;
	[SerializeField] TextMeshProUGUI m_FirewoodLeft = null;
	[SerializeField] TextMeshProUGUI m_WaterLeft = null;
	/// <summary>
	/// OnItemTransferAttempt returns one of these two as the drop target, and Init makes the
	/// kitchen object their Receiver.
	/// </summary>
	[SerializeField] GUIItemSlot m_FirewoodSlot = null;
	[SerializeField] GUIItemSlot m_WaterSlot = null;

	/// <summary>
	/// Main and RecipeSelection are switched as a pair by ShowRecipeSelection, so exactly one of
	/// them is active.
	/// </summary>
	[SerializeField] GameObject m_Main = null;
	[SerializeField] GameObject m_RecipeSelection = null;
	[SerializeField] ScrollRect m_ScrollRect = null;
	[SerializeField] RectTransform m_rtRecipeListContent = null;
	/// <summary>
	/// PrepareRecipeList creates one instance per kitchen recipe, named "Recipe0", "Recipe1" and so
	/// on, and SetRecipeListSlot looks them up by that name.
	/// </summary>
	[SerializeField] GameObject m_RecipeButtonPrefab = null;

	/// <summary>
	/// Text colours for the slot stats and recipe names: default covers idle or counting-down
	/// slots, ready covers food inside its burn window, burnt covers overcooked food, and locked
	/// covers recipes the kitchen reports as locked.
	/// </summary>
	[SerializeField] Color m_cDefaultColor;
	[SerializeField] Color m_cReadyColor;
	[SerializeField] Color m_cBurntColor;
	[SerializeField] Color m_cLockedColor;

	[SerializeField] ControllerNavigationElement m_PrepareColdNav = null;
	/// <summary>
	/// Both arrays are indexed by hot slot, from 0. The gamepad handlers treat index i in both as
	/// the same slot, so they must hold the same number of entries.
	/// </summary>
	[SerializeField] ControllerNavigationElement[] m_CookSlots = null;
	[SerializeField] ControllerNavigationElement[] m_TakeOffSlots = null;
	[SerializeField] ControllerNavigationElement m_RecipeBackButtonNav = null;

	/// <summary>
	/// Found by name under the recipe selection panel in Awake; SetRecipeInfo fills it and shows or
	/// hides it.
	/// </summary>
	GameObject m_RecipeInfo = null;
	/// <summary>
	/// Allocated with the kitchen's SlotCount in Init and indexed from 0 by RefreshHotSlot.
	/// </summary>
	GameObject[] m_HotSlots = null;
	GameObject m_ColdSlot = null;

	IKitchen m_Kitchen = null;
	Stove m_Stove = null;
	/// <summary>
	/// Null for an external kitchen. When it is null, ingredients given back by TakeOff go to the
	/// player inventory, and the storage button stays hidden.
	/// </summary>
	Item m_Storage = null;

	/// <summary>
	/// Reset and found again every frame by CheckForHoveredRecipe while the recipe list is open,
	/// and cleared when the list closes.
	/// </summary>
	CookingRecipe m_HoveredRecipe = null;
	/// <summary>
	/// Written by SetRecipeInfo during Refresh; OnClickLMB refuses to cook while it is true.
	/// </summary>
	bool m_bHoveredRecipeError = false;

	/// <summary>
	/// The element to return to after the recipe list closes: the pressed Cook element, or the
	/// Prepare Cold element.
	/// </summary>
	ControllerNavigationElement m_ReturnToNavElem = null;
	/// <summary>
	/// Scratch fields, reused by UpdateScrollToSelected on every controller frame.
	/// </summary>
	GameObject m_SelectedOnList = null;
	Transform m_tTempChild = null;

	///////////////////////////////////////////////////////////////////////

	void Awake()
	{
		// The "Info" child must exist under the recipe selection object, or this throws before the
		// window can work.
		m_RecipeInfo = m_RecipeSelection.transform.Find("Info").gameObject;
	}

	// Update is called once per frame
	void Update()
	{
		// Only one kind of hover check runs per frame: recipe hover while the list is open,
		// otherwise the stove door hover.
		if(m_RecipeSelection.activeSelf)
			CheckForHoveredRecipe();
		else
			CheckForHoveredFields();

		if(Input.GetMouseButtonDown(0))
		{
			// This runs after the hover check of this frame, but m_bHoveredRecipeError still holds
			// the value from the previous frame's Refresh, which runs below.
			OnClickLMB();
		}

		Refresh();

		if(ControllerSupport.Instance.IsActive())
		{
			UpdateInput_Controller();
		}

		// Escape or the inventory action closes only this window, while OnBack also closes the
		// inventory.
		if( Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) )
		{
			Close();
		}
	}

	///////////////////////////////////////////////////////////////////////

	public override void Open()
	{
		base.Open();
		Refresh();

		// The window always opens in inventory mode, with the storage button offered only when the
		// kitchen has storage.
		m_ShowEQ.gameObject.SetActive(false);
		m_ShowStorage.gameObject.SetActive(m_Storage!=null);

		// The recipe buttons are created only once, on the first Open; later opens reuse them, and
		// RefreshRecipeSelection relabels them.
		if(m_rtRecipeListContent.childCount==0)
		{
			PrepareRecipeList();
		}
		// The window always starts on the main panel, with no recipe hovered.
		ShowRecipeSelection(false, false);

		GUIManager.Instance.Inventory.HideSleepButton();

		nl.OnActivated();
		// Each handler added here is removed in Close. The confirm action goes to the same handler
		// as a mouse click, so a gamepad confirm on a hovered recipe cooks it.
		ControllerSupport.Instance.OnDownActionEvent += OnGamepadDown;
		ControllerSupport.Instance.OnUpActionEvent += OnGamepadUp;
		ControllerSupport.Instance.OnLeftActionEvent += OnGamepadLeft;
		ControllerSupport.Instance.OnRightActionEvent += OnGamepadRight;
		ControllerSupport.Instance.OnConfirmActionEvent += OnClickLMB;
		ControllerSupport.Instance.OnCancelActionEvent += OnBack;
		GUIManager.Instance.Inventory.NavTarget = nl;

		GUIManager.Instance.Inventory.GetComponent<ControllerNavigation>().OnDeactivateDelayed();
	}

	///////////////////////////////////////////////////////////////////////

	public override void Close()
	{
		base.Close();

		if (m_Kitchen != null)
			m_Kitchen.OnUIClosed();

		if(nl)
			nl.OnDeactivated();
		// The handlers are removed only when a ControllerSupport instance still exists.
		if(ControllerSupport.Instance)
		{
			ControllerSupport.Instance.OnDownActionEvent -= OnGamepadDown;
			ControllerSupport.Instance.OnUpActionEvent -= OnGamepadUp;
			ControllerSupport.Instance.OnLeftActionEvent -= OnGamepadLeft;
			ControllerSupport.Instance.OnRightActionEvent -= OnGamepadRight;
			ControllerSupport.Instance.OnConfirmActionEvent -= OnClickLMB;
			ControllerSupport.Instance.OnCancelActionEvent -= OnBack;
		}
	}

	///////////////////////////////////////////////////////////////////////

	public override void Refresh()
	{
		base.Refresh();

		// The stove's state controls which stove buttons appear: ash removal is offered only when
		// the fire is out and the ash is full.
		m_StartFireButton.gameObject.SetActive(m_Stove.CanStart());
		m_RemoveAshButton.gameObject.SetActive(!m_Stove.IsBurning() && m_Stove.IsFullOfAsh());
		m_AddFuelButton.gameObject.SetActive(m_Stove.CanAddFuel());

		m_FireStats.text = m_Stove.GetBurnStats();
		m_FirewoodLeft.text = "" + m_Kitchen.GetFirewoodLeft();
		m_WaterLeft.text = "" + m_Kitchen.GetWaterLeft();

		// The recipe info panel follows the hover each frame: it fills while a recipe is hovered
		// and hides when none is.
		if(m_RecipeSelection.activeSelf)
		{
			if(m_HoveredRecipe)
				SetRecipeInfo(true, m_HoveredRecipe);
			else
				SetRecipeInfo(false, null);
		}

		// One hot slot widget is refreshed per kitchen slot by index, so m_HotSlots needs at least
		// GetSlotCount entries.
		for(int i=0; i < m_Kitchen.GetSlotCount(); i++)
		{
			CraftingSlot slot = m_Kitchen.GetSlot(i);
			RefreshHotSlot(i, slot);
		}
		RefreshColdSlot(m_Kitchen.GetColdSlot());
	}

	///////////////////////////////////////////////////////////////////////

	public void Init(Kitchen kitchen)
	{
		// The kitchen's slots and fuel are reached through the IKitchen component on the same
		// object, and the stove and storage are stored directly.
		m_Kitchen = kitchen.GetComponent<IKitchen>();
		m_Stove = kitchen.GetStove();
		m_FirewoodSlot.Receiver = m_WaterSlot.Receiver = kitchen.gameObject;
		m_Storage = kitchen.GetStorage();

		m_HotSlots = new GameObject[kitchen.SlotCount];
		// Wires the widgets "Main/HotSlot1" and on by their 1-based names into the 0-based array,
		// and turns each one on.
		for(int i=0; i<4; ++i)
		{
			m_HotSlots[i] = transform.Find("Main/HotSlot" + (i+1)).gameObject;
			m_HotSlots[i].SetActive(true);
		}
		m_ColdSlot = transform.Find("Main/ColdSlot").gameObject;
	}

	/// <summary>
	/// Like the other Init, but this one has no storage. Hot slot widgets past the external
	/// kitchen's SlotCount are hidden; with SlotCount 2, HotSlot3 and HotSlot4 are hidden.
	/// </summary>
	public void Init(KitchenExternal kitchenEx)
	{
		m_Kitchen = kitchenEx.GetComponent<IKitchen>();
		m_Stove = kitchenEx.GetStove();
		m_FirewoodSlot.Receiver = m_WaterSlot.Receiver = kitchenEx.gameObject;
		m_Storage = null;

		m_HotSlots = new GameObject[kitchenEx.SlotCount];
		for(int i=0; i < 4; ++i)
		{
			if(i<kitchenEx.SlotCount)
			{
				m_HotSlots[i] = transform.Find("Main/HotSlot" + (i+1)).gameObject;
				m_HotSlots[i].SetActive(true);
			}
			else
			{
				transform.Find("Main/HotSlot" + (i+1)).gameObject.SetActive(false);
			}
		}
		m_ColdSlot = transform.Find("Main/ColdSlot").gameObject;
	}

	///////////////////////////////////////////////////////////////////////

	public void OnStartFire()
	{
		// On success with a controller, Refresh runs first so the Add Fuel button is active before
		// it is selected.
		if(m_Stove.TryToStartFire())
		{
			if(ControllerSupport.Instance.IsActive())
			{
				Refresh();
				nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
			}
		}
		else
		{
			// Picks one of the numbered failure lines at random: with c = 3, Random.Range(1, 4)
			// returns 1, 2 or 3, so the key is "StoveFail_1" to "StoveFail_3".
			int c = LocalizedTexts.GetCount("StoveFail_");
			Player.Instance.GetComponent<SpeakAbility>().SpeakLocalized(LocalizedTexts.Get("StoveFail_" + UnityEngine.Random.Range(1,c+1)), 3);
		}
	}

	///////////////////////////////////////////////////////////////////////

	public void OnAddFuel()
	{
		// Moves one firewood from the kitchen into the stove, and only when at least one is left.
		if(m_Kitchen.GetFirewoodLeft()>0)
		{
			m_Stove.AddFuel(1);
			m_Kitchen.RemoveFirewood(1);

			if(ControllerSupport.Instance.IsActive())
				nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
		}
	}

	///////////////////////////////////////////////////////////////////////

	public void OnRemoveAsh()
	{
		m_Stove.RemoveAsh();
		// With a bucket, the bucket is filled with ash and one ash item is also added. Without
		// one, only the item is added and the player says a hint.
		if(Player.Instance.GetComponent<BucketHoldingBehaviour>())
		{
			Player.Instance.GetComponent<BucketHoldingBehaviour>().GetBucket().FillWith(Fluid.Type.Ash);
			Player.Instance.Inventory.AddItemsToInventory(m_Stove.AshItemData, 1);
		}
		else
		{
			Player.Instance.Inventory.AddItemsToInventory(m_Stove.AshItemData, 1);
			Player.Instance.SpeakAbility.Speak("CouldUseABucket_Ash");
		}
	}

	/// <summary>
	/// In the recipe list, back returns to the main panel and to the element that opened the list.
	/// On the main panel, it closes both this window and the inventory.
	/// </summary>
	public void OnBack()
	{
		if(m_RecipeSelection.activeSelf)
		{
			ShowRecipeSelection(false, false);
			if(ControllerSupport.Instance.IsActive() && m_ReturnToNavElem)
			{
				nl.Select(m_ReturnToNavElem);
				m_ReturnToNavElem = null;
			}
		}
		else
		{
			Close();
			GUIManager.Instance.Inventory.Close();
		}
	}

	/// <summary>
	/// -1 marks the cold slot. PrepareOnSelectedSlot and GetSelectedSlotEfficiency check for it,
	/// and m_iSlotID is not changed on close, so later code that reads it sees -1 until Cook runs
	/// again.
	/// </summary>
	public void PrepareCold()
	{
		ShowRecipeSelection(true, false);
		m_iSlotID = -1;
		m_ReturnToNavElem = m_PrepareColdNav;
	}

	///////////////////////////////////////////////////////////////////////

	public void Cook(int iSlotID)
	{
		// This makes no change while the controller is locked; PrepareOnSelectedSlot sets a 0.2
		// lock, so a confirm held over from choosing a recipe does not open the list again.
		if(ControllerSupport.Instance.IsActive() && ControllerSupport.Instance.IsLocked())
			return;

		// Hot slot IDs arrive 1-based from the Cook buttons; users of m_iSlotID subtract one
		// before calling the kitchen.
		m_iSlotID = iSlotID;
		m_ReturnToNavElem = nl.GetSelectedElement();
		ShowRecipeSelection(true, true);
	}

	///////////////////////////////////////////////////////////////////////

	public void TakeOff(int iSlotID)
	{
		// Any ID of 0 or below means the cold slot; a positive ID is 1-based, so TakeOff(2) takes
		// from kitchen slot 1.
		CraftingSlot toff_slot = m_Kitchen.GetColdSlot();
		if(iSlotID>0)
		{
			iSlotID--;
			toff_slot = m_Kitchen.GetSlot(iSlotID);
		}
		Debug.Log(toff_slot.name + " busy? " + toff_slot.IsBusy());
		if(toff_slot.IsBusy())
		{
			// The result depends on over-time: past the burn limit the food is lost, any positive
			// value gives the results, and zero or less (not yet done) gives the ingredients back.
			CookingRecipe recipe = (CookingRecipe)toff_slot.GetRecipe();
			StoveFireplate firePlate = toff_slot.GetComponent<StoveFireplate>();
			if (firePlate != null)
            {
				// The burn limit is TimeToOvercook × 3600 ÷ Efficiency: with TimeToOvercook 0.5
				// and Efficiency 2, that is 900, so over-time above 900 clears the slot and
				// returns nothing.
				if (toff_slot.GetOverTime() > (recipe.TimeToOvercook * 3600.0f) / toff_slot.Efficiency)
				{
					m_Kitchen.ClearSlot(toff_slot);
					RefreshStorageAndEQ();
				}
				else if (toff_slot.GetOverTime() > 0)
				{
					for (int o = 0; o < recipe.ResultingItems.Length; o++)
					{
						// Perfect results replace the normal ones when the fireplate is on the
						// recipe's perfect setting and the recipe has perfect items. They are read
						// at index o, the same index that walks ResultingItems.
						if (recipe.IsPerfectFireplateSetting(firePlate.CurrentSetting) && (recipe.ResultingPerfectItems.Length > 0))
						{
							Player.Instance.Inventory.AddItemsToInventory(recipe.ResultingPerfectItems[o]._itemData, (int)recipe.ResultingPerfectItems[o]._fAmount);
							QuestManager.Instance.OnPlayerCookedItem(recipe.ResultingPerfectItems[o]._itemData, (int)recipe.ResultingPerfectItems[o]._fAmount);
							InfoAmountItemsInventory.Instance.RefreshNumberOfItems(recipe.ResultingPerfectItems[o]._itemData.Icon, (int)recipe.ResultingPerfectItems[o]._fAmount);
							// The achievement is tied to the item asset name containing
							// "Broth_Perfect".
							if (recipe.ResultingPerfectItems[o]._itemData.name.Contains("Broth_Perfect"))
							{
								AchievementsManager.Instance.UnlockAchievement(AchievementNames.ItsPerfect);
							}
						}
						else
						{
							Player.Instance.Inventory.AddItemsToInventory(recipe.ResultingItems[o]._itemData, (int)recipe.ResultingItems[o]._fAmount);
							QuestManager.Instance.OnPlayerCookedItem(recipe.ResultingItems[o]._itemData, (int)recipe.ResultingItems[o]._fAmount);
							InfoAmountItemsInventory.Instance.RefreshNumberOfItems(recipe.ResultingItems[o]._itemData.Icon, (int)recipe.ResultingItems[o]._fAmount);
						}
					}
					m_Kitchen.ClearSlot(toff_slot);
					RefreshStorageAndEQ();
				}
				else
				{
					// The ingredients go back to kitchen storage when there is one, otherwise to
					// the player inventory.
					for (int q = 0; q < recipe.Ingredients.Length; q++)
					{
						if (m_Storage != null)
						{
							m_Storage.ItemContainer.AddItemsFromData(recipe.Ingredients[q]._itemData, (int)recipe.Ingredients[q]._fAmount);
						}
						else
						{
							Player.Instance.Inventory.AddItemsToInventory(recipe.Ingredients[q]._itemData, (int)recipe.Ingredients[q]._fAmount);
						}
					}
					m_Kitchen.ClearSlot(toff_slot);
					RefreshStorageAndEQ();
				}
            }
			else
            {
				// A slot without a StoveFireplate has no burn limit here: any positive over-time
				// gives the normal results, however long the food has waited.
				if (toff_slot.GetOverTime() > 0)
				{
					for (int r = 0; r < recipe.ResultingItems.Length; r++)
					{
						Player.Instance.Inventory.AddItemsToInventory(recipe.ResultingItems[r]._itemData, (int)recipe.ResultingItems[r]._fAmount);
						QuestManager.Instance.OnPlayerCookedItem(recipe.ResultingItems[r]._itemData, (int)recipe.ResultingItems[r]._fAmount);
						InfoAmountItemsInventory.Instance.RefreshNumberOfItems(recipe.ResultingItems[r]._itemData.Icon, (int)recipe.ResultingItems[r]._fAmount);
					}
					m_Kitchen.ClearSlot(toff_slot);
					RefreshStorageAndEQ();
				}
				else
				{
					for (int s = 0; s < recipe.Ingredients.Length; s++)
					{
						if (m_Storage != null)
						{
							m_Storage.ItemContainer.AddItemsFromData(recipe.Ingredients[s]._itemData, (int)recipe.Ingredients[s]._fAmount);
						}
						else
						{
							Player.Instance.Inventory.AddItemsToInventory(recipe.Ingredients[s]._itemData, (int)recipe.Ingredients[s]._fAmount);
						}

					}
					m_Kitchen.ClearSlot(toff_slot);
					RefreshStorageAndEQ();
				}
			}
		}
		else
		{
			Debug.LogError("That should not happen");
		}
	}

	///////////////////////////////////////////////////////////////////////

	public void PrepareOnSelectedSlot(CookingRecipe recipe)
	{
		// A hot slot cooks over time and the list closes. The cold slot (-1) makes the recipe at
		// once and collects it through TakeOff(-1), and the list stays open.
		if(m_iSlotID != -1)
		{
			Debug.Log("Start cooking " + recipe.name + " on " + m_iSlotID);
			m_Kitchen.StartCooking(m_iSlotID-1, recipe);
			RefreshStorageAndEQ();
			ShowRecipeSelection(false, false);

			if(ControllerSupport.Instance.IsActive() && m_ReturnToNavElem)
			{
				nl.Select(m_ReturnToNavElem);
				m_ReturnToNavElem = null;
			}

			// Pairs with the IsLocked check in Cook.
			ControllerSupport.Instance.Lock(0.2f);
		}
		else
		{
			Debug.Log("Make now " + recipe.name);
			m_Kitchen.MakeInstantly(recipe);
			TakeOff(-1);
			RefreshStorageAndEQ();
		}
	}

	///////////////////////////////////////////////////////////////////////

	public void ShowStorage()
	{
		// Swaps the inventory for the container window showing the kitchen storage. It requires
		// m_Storage, which the storage button's visibility guarantees.
		GUIManager.Instance.GUIContainerWindow.Open();
		GUIManager.Instance.GUIContainerWindow.SetContainerUIAlignment(GUIContainerWindow.Alignment.UpperLeft);
		GUIManager.Instance.GUIContainerWindow.Initialize(m_Storage.ItemContainer, m_Storage.ItemData.name, "");
		GUIManager.Instance.Inventory.Close();

		m_ShowEQ.gameObject.SetActive(true);
		m_ShowStorage.gameObject.SetActive(false);

		GUIManager.Instance.Inventory.HideSleepButton();
	}

	/// <summary>
	/// Reverses ShowStorage, showing the storage button again only if storage exists.
	/// </summary>
	public void ShowEQ()
	{
		GUIManager.Instance.GUIContainerWindow.Close();
		GUIManager.Instance.Inventory.Open();

		m_ShowEQ.gameObject.SetActive(false);
		m_ShowStorage.gameObject.SetActive(m_Storage!=null);

		GUIManager.Instance.Inventory.HideSleepButton();
	}

	///////////////////////////////////////////////////////////////////////

	public void IncreaseFireplateRadius(int iSlotID)
	{
		// The slot ID is passed through to the kitchen unchanged; the gamepad handlers pass index
		// + 1.
		m_Kitchen.ChangeFireplateRadius(iSlotID, 1);
	}

	///////////////////////////////////////////////////////////////////////

	public void DecreaseFireplateRadius(int iSlotID)
	{
		m_Kitchen.ChangeFireplateRadius(iSlotID, -1);
	}

	///////////////////////////////////////////////////////////////////////
	// Private Methods
	///////////////////////////////////////////////////////////////////////
	private int m_iSlotID = -1;

	///////////////////////////////////////////////////////////////////////

	void RefreshStorageAndEQ()
    {
	    // ShowEQ being hidden means the inventory is the open side window, so that is the one
	    // refreshed.
	    if(!m_ShowEQ.gameObject.activeSelf)
	        GUIManager.Instance.Inventory.Refresh();
	    else
	        GUIManager.Instance.GUIContainerWindow.Refresh();
    }

	///////////////////////////////////////////////////////////////////////

	void OnClickLMB()
	{
		// Acts only on a hovered recipe, so clicks elsewhere in the window fall through to the
		// normal button handling.
		if(m_HoveredRecipe!=null)
		{
			if(!m_bHoveredRecipeError)
			{
				PrepareOnSelectedSlot(m_HoveredRecipe);
			}
			else
			{
				Player.Instance.GetComponent<SpeakAbility>().Speak("CookingNotPossible", 3);
			}
		}
	}

	///////////////////////////////////////////////////////////////////////

	void ShowRecipeSelection(bool s, bool bHotRecipes)
	{
		m_RecipeSelection.SetActive(s);
		m_Main.SetActive(!s);

		if(s)
		{
			// The list is refilled each time it opens, because hot and cold openings show
			// different recipe subsets.
			RefreshRecipeSelection(bHotRecipes);

			if(ControllerSupport.Instance.IsActive())
				nl.Select(m_RecipeBackButtonNav);
		}
		else
		{
			// Clearing the hover stops a stale recipe from being cooked by the next click after
			// the list closes.
			m_HoveredRecipe = null;
		}
	}

	///////////////////////////////////////////////////////////////////////

	void PrepareRecipeList()
	{
		// Counts every kitchen recipe, hot and cold, so there are enough buttons for either
		// subset.
		List<CookingRecipe> recipes = Kitchen.Instance.GetRecipes();
		int iChildID = 0;
		for(int i=0; i<recipes.Count; ++i)
		{
			if((recipes[i].CraftingStationType == CraftingStation.Type.Kitchen))
			{
				GameObject recipeButton = Instantiate(m_RecipeButtonPrefab);
				recipeButton.name = "Recipe" + iChildID;
				recipeButton.transform.SetParent(m_rtRecipeListContent, false);
				iChildID++;
			}
		}
	}

	///////////////////////////////////////////////////////////////////////

	void RefreshRecipeSelection(bool bHotRecipes)
	{
		// All buttons are hidden first, then matching recipes fill them from "Recipe0" upward. The
		// active buttons therefore always form an unbroken prefix, and the gamepad list navigation
		// relies on that.
		int slotCount = m_rtRecipeListContent.childCount;
		for(int i=0; i<slotCount; ++i)
		{
			m_rtRecipeListContent.GetChild(i).gameObject.SetActive(false);
		}

		List<CookingRecipe> recipes = Kitchen.Instance.GetRecipes();
		int iShowInSlot = 0;
		for(int i=0; i<recipes.Count; ++i)
		{
			if(iShowInSlot<slotCount)
			{
				// Recipes are kept in list order when they match the stove requirement asked for:
				// with bHotRecipes false, only recipes that do not need a burning stove are
				// listed.
				if((recipes[i].RequiresBurningStove == bHotRecipes) && recipes[i].CraftingStationType == CraftingStation.Type.Kitchen)
				{
					SetRecipeListSlot(iShowInSlot, recipes[i], m_rtRecipeListContent);
					iShowInSlot++;
				}
			}
		}
	}

	///////////////////////////////////////////////////////////////////////

	void SetRecipeListSlot(int iID, CookingRecipe recipe, Transform tContent)
	{
		// The button is found by its created name, so the ID must be below the number of buttons.
		Transform t = tContent.Find("Recipe" + iID);
		t.gameObject.SetActive(true);
		t.Find("Highlighted/Text").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(recipe.name);

		TextMeshProUGUI txt = t.Find("Normal/Text").GetComponent<TextMeshProUGUI>();
		txt.text = LocalizedTexts.Get(recipe.name);
		// The recipe name is coloured as locked only in the Normal state; the Highlighted text
		// keeps its own colour.
		txt.color = Kitchen.Instance.IsRecipeLocked(recipe) ? m_cLockedColor : m_cDefaultColor;
		t.GetComponent<GUIRecipeSlot>().Recipe = recipe;
	}

	///////////////////////////////////////////////////////////////////////
	
	void CheckForHoveredFields()
	{
		bool bStove = false;
		bool bAshRemoval = false;

		// Raycasts the UI at the mouse position every frame and matches hits by object name. Each
		// door stays open only while its area is under the cursor.
		PointerEventData ped = new PointerEventData(EventSystem.current);
		ped.pointerId = -1;
		ped.position = Input.mousePosition;
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(ped, results);
		for (int i = 0; i < results.Count; i++)
		{
			if (results[i].gameObject.name == "Stove")
				bStove = true;
			else if (results[i].gameObject.name == "RemoveAsh")
				bAshRemoval = true;
		}

		m_Stove.SetMainDoorOpen(bStove);
		m_Stove.SetAshDoorOpen(bAshRemoval);
	}

	///////////////////////////////////////////////////////////////////////

	void CheckForHoveredRecipe()
	{
		// Reset first, so the hover is null whenever nothing matches.
		m_HoveredRecipe = null;
		if(ControllerSupport.Instance.IsActive())
		{
			// With a controller, the hovered recipe is the one on the EventSystem's selected
			// object rather than the one under the mouse.
			if(EventSystem.current && EventSystem.current.currentSelectedGameObject)
			{
				GUIRecipeSlot grs = EventSystem.current.currentSelectedGameObject.GetComponent<GUIRecipeSlot>();
				if(grs)
				{
					m_HoveredRecipe = (CookingRecipe)grs.Recipe;
					return;
				}
			}
		}
		else
		{
			PointerEventData ped = new PointerEventData(EventSystem.current);
			ped.pointerId = -1;
			ped.position = Input.mousePosition;
			List<RaycastResult> results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(ped, results);
			GUIRecipeSlot recipeSlot = null;
			// The first hit that carries a GUIRecipeSlot wins.
			for (int i = 0; i < results.Count; i++)
			{
				recipeSlot = results[i].gameObject.GetComponent<GUIRecipeSlot>();
				if(recipeSlot)
				{
					m_HoveredRecipe = (CookingRecipe)recipeSlot.Recipe;
					return;
				}
			}
		}
	}

	///////////////////////////////////////////////////////////////////////

	void SetRecipeInfo(bool bShow, CookingRecipe recipe)
	{
		if(bShow)
		{
			// Each unmet requirement turns its label red and sets the error flag. The flag is
			// stored at the end, so it covers every check in one pass.
			bool bRecipeInError = false;
			bool bTooDifficult = Kitchen.Instance.IsRecipeLocked(recipe);

			m_RecipeInfo.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(recipe.name);
			m_RecipeInfo.transform.Find("Description").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(recipe.name + "_desc");

			// A locked recipe shows "?" for prep time, and its stove, water and ingredient lines
			// are hidden.
			if(bTooDifficult)
			{
				m_RecipeInfo.transform.Find("PrepTimeVal").GetComponent<TextMeshProUGUI>().text = "?";
			}
			else
			{
				// Prep time is FabricationTime × 3600 ÷ the chosen slot's efficiency: with
				// FabricationTime 1 and efficiency 2, the value passed to TimeToStringHM is 1800.
				// The cold slot uses 1.
				m_RecipeInfo.transform.Find("PrepTimeVal").GetComponent<TextMeshProUGUI>().text = Utils.TimeToStringHM(recipe.FabricationTime * 3600.0f / GetSelectedSlotEfficiency());
			}

			TextMeshProUGUI stt = m_RecipeInfo.transform.Find("Requirements/StoveMustBurn").GetComponent<TextMeshProUGUI>();
			if(recipe.RequiresBurningStove && !m_Stove.IsBurning())
			{
				stt.color = Color.red;
				bRecipeInError = true;
			}
			else
			{
				stt.color = Color.white;
			}
			stt.gameObject.SetActive(recipe.RequiresBurningStove && !bTooDifficult);

			stt = m_RecipeInfo.transform.Find("Requirements/WaterRequired").GetComponent<TextMeshProUGUI>();
			if(recipe.WaterUsage > 0)
			{
				stt.gameObject.SetActive(!bTooDifficult);
				stt.text = LocalizedTexts.Get("CookingWater") + " x" + (int)recipe.WaterUsage;
				if(!m_Kitchen.HasWater(recipe.WaterUsage))
				{
					stt.color = Color.red;
					bRecipeInError = true;
				}
				else
				{
					stt.color = Color.white;
				}
			}
			else
			{
				stt.gameObject.SetActive(false);
			}

			stt = m_RecipeInfo.transform.Find("Requirements/Locked").GetComponent<TextMeshProUGUI>();
			if(Kitchen.Instance.IsRecipeLocked(recipe))
			{
				stt.color = Color.red;
				bRecipeInError = true;

				stt.gameObject.SetActive(true);
			}
			else
			{
				stt.color = Color.white;
				stt.gameObject.SetActive(false);
			}

			// Clears up to ten ingredient labels ("Ingredient0" to "Ingredient9"), skipping any
			// that are missing, before the current recipe's labels are turned back on.
			for(int i=0; i<10; ++i)
			{
				Transform t = m_RecipeInfo.transform.Find("Requirements/Ingredient" + i);
				if(t!=null)
					t.gameObject.SetActive(false);
			}
			if (!bTooDifficult)
            {
				// These labels are looked up without a null check, so there must be one per
				// ingredient.
				for (int i = 0; i < recipe.Ingredients.Length; ++i)
				{
					stt = m_RecipeInfo.transform.Find("Requirements/Ingredient" + i).GetComponent<TextMeshProUGUI>();
					stt.gameObject.SetActive(true);
					stt.text = LocalizedTexts.Get(recipe.Ingredients[i]._itemData.name) + " x" + (int)recipe.Ingredients[i]._fAmount;
					if (!m_Kitchen.HasIngredient(recipe.Ingredients[i]))
					{
						stt.color = Color.red;
						bRecipeInError = true;
					}
					else
					{
						stt.color = Color.white;
					}
				}
				if (recipe.MultiIngredients != null)
				{
					// Multi-ingredient labels continue after the plain ones: with 3 ingredients,
					// the first multi-ingredient uses "Ingredient3". The amount shown is that of
					// its first choice.
					int ingredCount = recipe.Ingredients.Length;
					for (int i = 0; i < recipe.MultiIngredients.Length; ++i)
					{
						stt = m_RecipeInfo.transform.Find("Requirements/Ingredient" + (i + ingredCount)).GetComponent<TextMeshProUGUI>();
						stt.gameObject.SetActive(true);
						stt.text = LocalizedTexts.Get(recipe.MultiIngredients[i]._id) + " x" + (int)recipe.MultiIngredients[i]._ings[0]._fAmount;
						if (!m_Kitchen.HasMultiIngredient(recipe.MultiIngredients[i]))
						{
							stt.color = Color.red;
							bRecipeInError = true;
						}
						else
						{
							stt.color = Color.white;
						}
					}
				}
			}

			m_bHoveredRecipeError = bRecipeInError;
		}

		m_RecipeInfo.SetActive(bShow);
	}

	///////////////////////////////////////////////////////////////////////

	void RefreshHotSlot(int iSlotID, CraftingSlot slot)
	{
		// Cook, TakeOff, CookingStats and TopBar/Label must exist under each hot slot widget,
		// while MoreLess is optional.
		GameObject cookBtn = m_HotSlots[iSlotID].transform.Find("Cook").gameObject;
		GameObject takeOffBtn = m_HotSlots[iSlotID].transform.Find("TakeOff").gameObject;
		TextMeshProUGUI stt = m_HotSlots[iSlotID].transform.Find("CookingStats").GetComponent<TextMeshProUGUI>();

		GameObject moreLessBtn = null;
        Transform transMoreLessBtn = m_HotSlots[iSlotID].transform.Find("MoreLess");
		if (transMoreLessBtn != null)
		{
			moreLessBtn = transMoreLessBtn.gameObject;
		}

		TextMeshProUGUI stt2 = m_HotSlots[iSlotID].transform.Find("TopBar/Label").GetComponent<TextMeshProUGUI>();
		stt2.text = LocalizedTexts.Get("StoveSlot");
		// The label gets the fireplate radius only when it is above 0: radius 2 gives the
		// "StoveSlot" text followed by " (2)".
		int firePlateRadius = m_Kitchen.GetFireplateRadius(iSlotID);
		if (firePlateRadius > 0)
		{
			stt2.text += " (" + firePlateRadius + ")";
		}

		if(slot.IsBusy())
		{
			takeOffBtn.SetActive(true);
			// Positive over-time means the food is done. Below the burn limit it counts down to
			// burning while the stove burns, or shows as ready when the stove is out. At or past
			// the limit it shows as burnt.
			if(slot.GetOverTime() > 0)
			{
				float fBurnInTime = ((CookingRecipe)slot.GetRecipe()).TimeToOvercook * 3600.0f / slot.Efficiency;
				if(slot.GetOverTime() < fBurnInTime)
				{
					if(m_Stove.IsBurning())
						stt.text = LocalizedTexts.Get(slot.GetRecipe().name) + "\n" + LocalizedTexts.Get("CookingBurnIn") + "\n" +
								   Utils.TimeToStringHM(fBurnInTime - slot.GetOverTime());
					else
						stt.text = LocalizedTexts.Get(slot.GetRecipe().name) + "\n" + LocalizedTexts.Get("CookingReady");

					stt.color = m_cReadyColor;
				}
				else
				{
					stt.text = LocalizedTexts.Get(slot.GetRecipe().name) + "\n" + LocalizedTexts.Get("CookingBurnt");
					stt.color = m_cBurntColor;
				}
			}
			else
			{
				stt.text = LocalizedTexts.Get(slot.GetRecipe().name) + "\n" + LocalizedTexts.Get("CookingReadyIn") + "\n" +
						   Utils.TimeToStringHM(slot.GetWorkTimeLeft());
				stt.color = m_cDefaultColor;
				// Take Off is hidden until the food is done, so an unfinished hot slot cannot be
				// emptied from this widget.
				takeOffBtn.SetActive(false);
			}
			cookBtn.SetActive(false);
			if (moreLessBtn)
				moreLessBtn.SetActive(false);
		}
		else if(slot.IsFree())
		{
			stt.text = LocalizedTexts.Get("CookingSlotFree");
			stt.color = m_cDefaultColor;
			cookBtn.SetActive(true);
			takeOffBtn.SetActive(false);
			if (moreLessBtn)
				moreLessBtn.SetActive(true);
		}
	}

	///////////////////////////////////////////////////////////////////////

	void RefreshColdSlot(CraftingSlot slot)
	{
		GameObject preparePanel = m_ColdSlot.transform.Find("PrepareCold").gameObject;
		GameObject takeOutPanel = m_ColdSlot.transform.Find("TakeOff").gameObject;
		TextMeshProUGUI stt = m_ColdSlot.transform.Find("CookingStats").GetComponent<TextMeshProUGUI>();

		// Cold slots have no burn state: any positive over-time shows as ready.
		if(slot.IsBusy())
		{
			if(slot.GetOverTime() > 0)
			{
				stt.text = LocalizedTexts.Get(slot.GetRecipe().name) + "\n" + LocalizedTexts.Get("CookingReady");
				stt.color = m_cReadyColor;
			}
			else
			{
				stt.text = LocalizedTexts.Get(slot.GetRecipe().name) + "\n" + LocalizedTexts.Get("CookingReadyIn") + "\n" +
						   Utils.TimeToStringHM(slot.GetWorkTimeLeft());
				stt.color = m_cDefaultColor;
			}
			preparePanel.SetActive(false);
			takeOutPanel.SetActive(true);
		}
		else if(slot.IsFree())
		{
			stt.text = LocalizedTexts.Get("CookingSlotFree");
			stt.color = m_cDefaultColor;
			preparePanel.SetActive(true);
			takeOutPanel.SetActive(false);
		}
	}

	///////////////////////////////////////////////////////////////////////

	float GetSelectedSlotEfficiency()
	{
		// Returns 1 for the cold slot. Otherwise it asks the kitchen with the 0-based index, so
		// m_iSlotID 3 reads hot slot 2.
		if(m_iSlotID == -1)
			return 1.0f;

		return m_Kitchen.GetHotSlotEfficiency(m_iSlotID-1);
	}

	///////////////////////////////////////////////////////////////////////

	private void SelectProperStartButton()
	{
		// Start Fire takes priority; if neither button is active, nothing is selected.
		if(m_StartFireButton.gameObject.activeSelf)
			nl.Select(m_StartFireButton.GetComponent<ControllerNavigationElement>());
		else if(m_AddFuelButton.gameObject.activeSelf)
			nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
	}

	///////////////////////////////////////////////////////////////////////

	private GameObject GetFirstActiveRecipeListButton()
    {
		// Because the active recipe buttons form a prefix, this is child 0 whenever any recipe is
		// listed, and null when none is.
		for(int i=0; i < m_rtRecipeListContent.childCount; ++i)
		{
			if(m_rtRecipeListContent.GetChild(i).gameObject.activeSelf)
				return m_rtRecipeListContent.GetChild(i).gameObject;
		}
		return null;
    }

	///////////////////////////////////////////////////////////////////////

	private int GetNextFreeSlotID(int iStart)
	{
		// Finds the nearest slot after iStart whose Cook or TakeOff element is active, or -1 if
		// none; GetNextFreeSlotID(-1) starts at slot 0.
		for(int i=iStart+1; i<m_CookSlots.Length; ++i)
		{
			if(m_CookSlots[i].gameObject.activeSelf || m_TakeOffSlots[i].gameObject.activeSelf)
				return i;
		}
		return -1;
	}

	///////////////////////////////////////////////////////////////////////

	private int GetPreviousFreeSlotID(int iStart)
	{
		// The mirror of GetNextFreeSlotID, searching toward slot 0.
		for(int i=iStart-1; i>=0; i--)
		{
			if(m_CookSlots[i].gameObject.activeSelf || m_TakeOffSlots[i].gameObject.activeSelf)
				return i;
		}
		return -1;
	}

	///////////////////////////////////////////////////////////////////////

	private void OnRecipeSelectionListDown()
	{
		int iSelected = -1;
		for(int i=0; i < m_rtRecipeListContent.childCount; i++)
		{
			if(m_rtRecipeListContent.GetChild(i).GetComponent<ControllerNavigationElement>().IsSelected())
			{
				iSelected = i;
				break;
			}
		}

		// Does nothing when no recipe button reports being selected.
		if(iSelected == -1)
			return;

		for(int i=iSelected; i < m_rtRecipeListContent.childCount; ++i)
		{
			if(m_rtRecipeListContent.GetChild(i).gameObject.activeSelf)
			{
				int iNext = i+1;
				// Moves to the next sibling only if it is active, so Down on the last listed
				// recipe stays put.
				if(iNext<m_rtRecipeListContent.childCount && m_rtRecipeListContent.GetChild(iNext).gameObject.activeSelf)
				{
					nl.Select(m_rtRecipeListContent.GetChild(iNext).GetComponent<ControllerNavigationElement>());
					return;
				}
			}
		}
	}

	private void OnRecipeSelectionListUp()
	{
		int iSelected = -1;
		for(int i=0; i<m_rtRecipeListContent.childCount; i++)
		{
			if(m_rtRecipeListContent.GetChild(i).GetComponent<ControllerNavigationElement>().IsSelected())
			{
				iSelected = i;
				break;
			}
		}

		if(iSelected == -1)
			return;

		for(int i=iSelected; i >= 0 ; --i)
		{
			if(m_rtRecipeListContent.GetChild(i).gameObject.activeSelf)
			{
				int iNext = i-1;
				// Steps to the previous sibling without checking it, which works because active
				// buttons come before any hidden ones; Up on child 0 stays put.
				if(iNext>=0)
				{
					nl.Select(m_rtRecipeListContent.GetChild(iNext).GetComponent<ControllerNavigationElement>());
					return;
				}
			}
		}
	}

	///////////////////////////////////////////////////////////////////////

	private void OnGamepadDown()
    {
		ControllerNavigationElement ne = nl.GetSelectedElement();
		if(ne == null)
			return;
		GameObject selected = ne.gameObject;

		// The main panel runs top to bottom: stove buttons, then Prepare Cold, then the hot slots
		// in index order. Each slot prefers its Take Off element over Cook.
		if(selected == m_AddFuelButton.gameObject || selected == m_StartFireButton.gameObject)
		{
			nl.Select(m_PrepareColdNav);
		}
    	else if(selected == m_PrepareColdNav.gameObject)
		{
			int i = GetNextFreeSlotID(-1);
			if(i!=-1)
			{
				if(m_TakeOffSlots[i].CanBeSelected())
					nl.Select(m_TakeOffSlots[i]);
				else if(m_CookSlots[i].CanBeSelected())
					nl.Select(m_CookSlots[i]);
			}
		}
    	else if(selected == m_RecipeBackButtonNav.gameObject)
		{
			// From the back button, Down goes into the list. The call is on the button this finds,
			// so at least one recipe must be listed.
			GameObject btn = GetFirstActiveRecipeListButton();
			nl.Select(btn.GetComponent<ControllerNavigationElement>());
		}
    	else if(m_RecipeSelection.activeSelf)
		{
			OnRecipeSelectionListDown();
		}
		else
		{
			for(int i=0; i<m_CookSlots.Length; ++i)
			{
				if(selected == m_TakeOffSlots[i].gameObject || selected == m_CookSlots[i].gameObject)
				{
					int j = GetNextFreeSlotID(i);
					if(j!=-1)
					{
						if(m_TakeOffSlots[j].CanBeSelected())
							nl.Select(m_TakeOffSlots[j]);
						else if(m_CookSlots[j].CanBeSelected())
							nl.Select(m_CookSlots[j]);
					}
				}
			}
		}
    }

	///////////////////////////////////////////////////////////////////////

	private void OnGamepadUp()
    {
		ControllerNavigationElement ne = nl.GetSelectedElement();
		if(ne == null)
			return;
		GameObject selected = ne.gameObject;

		// Up from Prepare Cold goes to Start Fire or Add Fuel, whichever is shown, and slot 0
		// leads back to Prepare Cold.
		if(selected == m_PrepareColdNav.gameObject)
		{
			if(m_StartFireButton.gameObject.activeSelf)
				nl.Select(m_StartFireButton.GetComponent<ControllerNavigationElement>());
			else if(m_AddFuelButton.gameObject.activeSelf)
				nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
		}
    	else if(selected == m_TakeOffSlots[0].gameObject || selected == m_CookSlots[0].gameObject)
		{
			nl.Select(m_PrepareColdNav);
		}
    	else if(selected == GetFirstActiveRecipeListButton())
		{
			nl.Select(m_RecipeBackButtonNav);
		}
    	else if(m_RecipeSelection.activeSelf)
		{
			OnRecipeSelectionListUp();
		}
		else
		{
			// Starts at 1 because slot 0 was handled above; if no earlier slot is usable, Up falls
			// back to Prepare Cold.
			for(int i=1; i<m_CookSlots.Length; ++i)
			{
				if(selected == m_TakeOffSlots[i].gameObject || selected == m_CookSlots[i].gameObject)
				{
					int j = GetPreviousFreeSlotID(i);
					if(j!=-1)
					{
						if(m_TakeOffSlots[j].CanBeSelected())
							nl.Select(m_TakeOffSlots[j]);
						else if(m_CookSlots[j].CanBeSelected())
							nl.Select(m_CookSlots[j]);
					}
					else
					{
						nl.Select(m_PrepareColdNav);
					}
				}
			}
		}
    }

	///////////////////////////////////////////////////////////////////////

	private void OnGamepadLeft()
    {
		ControllerNavigationElement ne = nl.GetSelectedElement();
		if(ne == null)
			return;
		GameObject selected = ne.gameObject;

		// Left and right change the fireplate radius only on the Cook element of an idle slot,
		// passing the 1-based ID i + 1.
		for(int i=0; i<m_CookSlots.Length; ++i)
		{
			if(selected == m_CookSlots[i].gameObject)
			{
				if(!m_Kitchen.GetSlot(i).IsBusy())
					DecreaseFireplateRadius(i+1);
			}
		}
    }

	///////////////////////////////////////////////////////////////////////

	private void OnGamepadRight()
    {
		ControllerNavigationElement ne = nl.GetSelectedElement();
		if(ne == null)
			return;
		GameObject selected = ne.gameObject;

		for(int i=0; i<m_CookSlots.Length; ++i)
		{
			if(selected == m_CookSlots[i].gameObject)
			{
				if(!m_Kitchen.GetSlot(i).IsBusy())
					IncreaseFireplateRadius(i+1);
			}
		}
    }

	///////////////////////////////////////////////////////////////////////

	void UpdateInput_Controller()
    {
		UpdateScrollToSelected(m_ScrollRect);
    }

	///////////////////////////////////////////////////////////////////////

	void UpdateScrollToSelected(ScrollRect scrollRect)
    {
		// Scrolls the recipe list to the selected button, or to the button whose child is
		// selected, by its index.
		m_SelectedOnList = EventSystem.current.currentSelectedGameObject;
		if(m_SelectedOnList == null)
			return;

        int iSelected = 0;
        for(int i=0; i<m_rtRecipeListContent.childCount; i++)
        {
            m_tTempChild = m_rtRecipeListContent.GetChild(i);
			if(m_tTempChild == m_SelectedOnList.transform || m_tTempChild == m_SelectedOnList.transform.parent)
            {
				iSelected = i;
				break;
			}
        }

        // With 10 buttons and index 3 selected, the value is 1 − 0.3 = 0.7, so the list scrolls
        // 70% of the way up. If nothing matches, the index stays 0 and the list scrolls to the
        // top.
        float fValue = 1.0f - Mathf.Clamp01(iSelected/(float)m_rtRecipeListContent.childCount);
		scrollRect.normalizedPosition = Vector2.up * fValue;
	}

	///////////////////////////////////////////////////////////////////////

	public bool OnBackAction()
    {
		// Always returns false; the cancel action is handled by OnBack, which Open attaches.
		return false;
    }

	///////////////////////////////////////////////////////////////////////

	public void OnActivated()
	{
		// Gamepad focus starts on the stove's start or fuel button.
		if(ControllerSupport.Instance.IsActive())
			SelectProperStartButton();
	}

	public void OnDeactivated()
	{
		if(nl)
			nl.ClearAllSelections();
	}

	public void OnReactivated()
	{
		OnActivated();
	}

	/// <summary>
	/// A water-filled bucket goes to the water slot and anything with a positive BurnValue goes to
	/// the firewood slot, checked in that order. Anything else gets null, meaning it has no target
	/// here.
	/// </summary>
	public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
		Item item = sourceSlot.Item;
		
		Bucket b = item.GetComponent<Bucket>();
		if(b!=null && b.IsFilledWith(Fluid.Type.Water))
			return m_WaterSlot;

		if(item.ItemData.BurnValue > 0)
			return m_FirewoodSlot;

		return null;
    }

	///////////////////////////////////////////////////////////////////////
}
