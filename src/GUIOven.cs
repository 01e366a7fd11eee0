/*
 * Drives an oven's window: the stove fire controls, the firewood count, one status panel per
 * cooking slot, and a recipe picker that starts cooking on the chosen slot. Init must run before
 * Open or Update, because Refresh reads m_Oven and m_Stove on every frame. Each frame, Update
 * checks what the pointer or controller is over, then redraws. Clicks and controller confirm both
 * go through OnClickLMB, which acts on the hovered recipe. Cook records a 1-based slot ID and
 * opens the picker, and PrepareOnSelectedSlot consumes that ID. Open subscribes to the controller
 * events and Close unsubscribes them, so the two must stay paired.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.EventSystems;
using FLProject;

public class GUIOven : GUIWindow, IControllerNavigationWindow
{
	[SerializeField] Button m_StartFireButton;
	[SerializeField] Button m_AddFuelButton;
	[SerializeField] Button m_ShowEQ;
	[SerializeField] Button m_ShowStorage;
	[SerializeField] TextMeshProUGUI m_FireStats;
	[SerializeField] TextMeshProUGUI m_FirewoodLeft;
	[SerializeField] GUIItemSlot m_FirewoodSlot;

	[SerializeField] GameObject m_Main;
	[SerializeField] GameObject m_RecipeSelection;
	[SerializeField] RectTransform m_rtRecipeListContent;

	[SerializeField] GameObject m_RecipeButtonPrefab;

	[SerializeField] Color m_cDefaultColor;
	[SerializeField] Color m_cReadyColor;
	[SerializeField] Color m_cBurntColor;
	[SerializeField] Color m_cLockedColor;

	/// <summary>
	/// Parallel arrays indexed by 0-based slot number: entry i holds the Cook and TakeOff
	/// navigation elements of the same slot, and the gamepad handlers read both at the same index.
	/// </summary>
	[SerializeField] ControllerNavigationElement[] m_CookSlots;
	[SerializeField] ControllerNavigationElement[] m_TakeOffSlots;
	[SerializeField] ControllerNavigationElement m_RecipeBackButtonNav;

	/// <summary>
	/// Slot chosen by Cook, 1-based; -1 means no slot has been chosen yet, and
	/// PrepareOnSelectedSlot then does nothing.
	/// </summary>
	int m_iSlotID = -1;

	GameObject m_RecipeInfo;
	GameObject[] m_HotSlots;

	Oven m_Oven;
	Stove m_Stove;
	Item m_Storage;

	CookingRecipe m_HoveredRecipe;
	/// <summary>
	/// Set by SetRecipeInfo while the picker is shown. OnClickLMB refuses to start cooking while it
	/// is true.
	/// </summary>
	bool m_bHoveredRecipeError;

	/// <summary>
	/// Element that was selected when Cook opened the picker; it is reselected and cleared when the
	/// picker closes.
	/// </summary>
	ControllerNavigationElement m_ReturnToNavElem = null;

	void Awake()	{
		m_RecipeInfo = m_RecipeSelection.transform.Find("Info").gameObject;
	}

	void Update()
	{

		// The oven doors react to the pointer only while the main panel is shown; in the picker,
		// hovering updates the recipe instead.
		if (m_RecipeSelection.activeSelf)
			CheckForHoveredRecipe();
		else
			CheckForHoveredFields();
		if( Input.GetMouseButtonDown( 0 ) )
		{
			OnClickLMB();
		}

		// Redraws every frame, so slot timers and fire stats stay current without event wiring.
		Refresh();

		if (Input.GetKeyDown(KeyCode.Escape) ||SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
			Close();
	}

	public override void Open()
	{
		base.Open();
		Refresh();

		// Starts in inventory mode: ShowStorage is offered and ShowEQ is hidden.
		// RefreshStorageAndEQ relies on this pair of flags.
		m_ShowEQ.gameObject.SetActive(false);
		m_ShowStorage.gameObject.SetActive(true);

		// The recipe buttons are built only on the first open; later opens reuse them and only
		// refill their contents.
		if (m_rtRecipeListContent.childCount == 0)
			PrepareRecipeList();

		ShowRecipeSelection(false, false);

		GUIManager.Instance.Inventory.HideSleepButton();

		nl.OnActivated();
		ControllerSupport.Instance.OnDownActionEvent += OnGamepadDown;
		ControllerSupport.Instance.OnUpActionEvent += OnGamepadUp;
		ControllerSupport.Instance.OnConfirmActionEvent += OnClickLMB;
		ControllerSupport.Instance.OnCancelActionEvent += OnBack;

		GUIManager.Instance.Inventory.NavTarget = nl;
		GUIManager.Instance.Inventory.GetComponent<ControllerNavigation>().OnDeactivateDelayed();

	}

	public override void Close()
	{
		base.Close();

		// m_Oven is set only by Init, so the check covers a window closed before it was ever
		// initialised.
		if (m_Oven)
			m_Oven.OnUIClosed();

		if (nl)
			nl.OnDeactivated();

		// Handlers are removed only while the controller singleton still exists; otherwise there
		// is nothing to unsubscribe from.
		if (ControllerSupport.Instance)
		{
			ControllerSupport.Instance.OnDownActionEvent -= OnGamepadDown;
			ControllerSupport.Instance.OnUpActionEvent -= OnGamepadUp;
			ControllerSupport.Instance.OnConfirmActionEvent -= OnClickLMB;
			ControllerSupport.Instance.OnCancelActionEvent -= OnBack;
		}
	}

	public override void Refresh()
	{
		base.Refresh();

		m_StartFireButton.gameObject.SetActive(m_Stove.CanStart());
		m_AddFuelButton.gameObject.SetActive(m_Stove.CanAddFuel());
		m_FireStats.text = m_Stove.GetBurnStats();
		// Shown as a plain number, such as "3".
		m_FirewoodLeft.text = "" + m_Oven.GetFirewoodLeft();

		if (m_RecipeSelection.activeSelf)
		{
			if (m_HoveredRecipe)
				SetRecipeInfo(true, m_HoveredRecipe);
			else
				SetRecipeInfo(false, null);
		}

		// Hot slot panels are indexed by the same 0-based slot number that the oven uses.
		for (int i = 0; i < m_Oven.SlotCount; i++)
		{

			CraftingSlot cs = m_Oven.GetSlot(i);

			RefreshHotSlot(i, cs);
		}
	}

	/* PUBLIC */


	public void Init( Oven oven )
	{
		m_Oven = oven;
		m_Stove = oven.GetStove();
		// Items dropped into the firewood slot are delivered to the oven's object.
		m_FirewoodSlot.Receiver = oven.gameObject;
		m_Storage = oven.GetStorage();

		m_HotSlots = new GameObject[ oven.SlotCount ];
		// Fills the first four entries from the children Main/HotSlot1 to Main/HotSlot4.
		for( int i = 0; i < 4; i++ )
			m_HotSlots[ i ] = transform.Find( "Main/HotSlot" + ( i + 1 ) ).gameObject;
	}

	public void OnStartFire()
	{
		bool bSuccess = m_Stove.TryToStartFire();

		if (!bSuccess)
		{
			// Picks one of the numbered failure lines at random. Random.Range with int bounds
			// excludes the maximum, so with a count of 3 the key is StoveFail_1, StoveFail_2 or
			// StoveFail_3.
			int count = LocalizedTexts.GetCount("StoveFail_");
			Player player = Player.Instance;
			SpeakAbility speak = player.GetComponent<SpeakAbility>();
			speak.SpeakLocalized(LocalizedTexts.Get("StoveFail_" + UnityEngine.Random.Range(1, count+1)), 3);
		}
		else
		{
			if (ControllerSupport.Instance.IsActive())
			{
				// Refresh runs first so that the Add Fuel button is already active when the
				// controller selection moves onto it.
				Refresh();
				ControllerNavigationElement elem = m_AddFuelButton.GetComponent<ControllerNavigationElement>();
				nl.Select(elem);
			}
		}
	}

	public void OnAddFuel()
	{
		// Moves exactly one unit: the stove gains one unit of fuel and the oven's firewood count
		// drops by one. It does nothing when none is left.
		if (m_Oven.GetFirewoodLeft() > 0)
		{
			m_Stove.AddFuel( 1);
			m_Oven.RemoveFirewood( 1 );

			if (ControllerSupport.Instance.IsActive())
			{
				ControllerNavigationElement elem = m_AddFuelButton.GetComponent<ControllerNavigationElement>();
				nl.Select(elem);
			}
		}
	}

	public void OnBack()
	{
		// Back works in two levels: first it leaves the picker and restores the earlier selection,
		// then it closes both this window and the inventory.
		if (m_RecipeSelection.activeSelf)
		{
			ShowRecipeSelection(false, false);
			if (ControllerSupport.Instance.IsActive() && m_ReturnToNavElem)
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

	public void Cook( int iSlotID)
	{
		// Ignored during the short lock set by PrepareOnSelectedSlot.
		if (ControllerSupport.Instance.IsActive() && ControllerSupport.Instance.IsLocked())
			return;
        
		m_iSlotID = iSlotID;
		m_ReturnToNavElem = nl.GetSelectedElement();
		ShowRecipeSelection(true, true);
	}

	public void TakeOff( int iSlotID )
	{
		CraftingSlot slot = null;
		// Slot IDs from the buttons are 1-based and are shifted down to the oven's 0-based index.
		if (iSlotID > 0)
        {
			iSlotID--;
			slot = m_Oven.GetSlot( iSlotID );
		}


		if (slot.IsBusy())
		{
			CookingRecipe rec = (CookingRecipe)slot.GetRecipe();
			// The overcook limit is in hours, converted to seconds and divided by efficiency. For
			// example, 0.5 h at efficiency 2 gives 0.5 * 3600 / 2 = 900 s. Past that, the food is
			// burnt and the slot is cleared with nothing returned.
			if (slot.GetOverTime() > rec.TimeToOvercook * 3600 / slot.Efficiency)
			{
				m_Oven.ClearSlot(slot);
				RefreshStorageAndEQ();
			}
			else
			{
				// Positive overtime means cooking finished. Each result item goes to the player's
				// inventory, is reported to the quest system and shows an amount popup. Amounts
				// are truncated to int.
				if (slot.GetOverTime() > 0)
				{
					for (int i = 0; i < rec.ResultingItems.Length; i++)
					{
						Player.Instance.Inventory.AddItemsToInventory(rec.ResultingItems[ i ]._itemData, (int) rec.ResultingItems[ i ]._fAmount );

						QuestManager.Instance.OnPlayerCookedItem( rec.ResultingItems[ i ]._itemData, (int) rec.ResultingItems[ i ]._fAmount );

						InfoAmountItemsInventory.Instance.RefreshNumberOfItems(rec.ResultingItems[ i ]._itemData.Icon, (int)rec.ResultingItems[ i ]._fAmount, true); 
					}
					m_Oven.ClearSlot(slot);
					RefreshStorageAndEQ();
				}
				else
				{
					// Not finished yet: taking the slot off cancels the recipe and puts its
					// ingredients back into the oven's storage container, not the player's
					// inventory.
					for (int i = 0; i < rec.Ingredients.Length; i++)
					{
						m_Storage.ItemContainer.AddItemsFromData(rec.Ingredients[ i ]._itemData, (int) rec.Ingredients[ i ]._fAmount );
					}
					m_Oven.ClearSlot(slot);
					RefreshStorageAndEQ();
				}
			}
		}
		else
		{
			// should not happen
			Debug.LogError("That should not happen");
		}
	}

	// This is called AFTER a slot was selected, the recipe is confirmed
	public void PrepareOnSelectedSlot( CookingRecipe recipe )
	{
		if (m_iSlotID != -1)
		{
			Debug.Log("Start cooking " + recipe.name + " on " + m_iSlotID);
			// Converts the stored 1-based ID into the oven's 0-based slot index.
			m_Oven.StartBaking( m_iSlotID - 1, recipe );

			RefreshStorageAndEQ();

			ShowRecipeSelection(false, false);
			if (ControllerSupport.Instance.IsActive() && m_ReturnToNavElem)
			{
				nl.Select(m_ReturnToNavElem);
				m_ReturnToNavElem = null;
			}

			// Briefly locks controller input for 0.2 seconds; while locked, Cook ignores further
			// slot presses.
			ControllerSupport.Instance.Lock(0.2f);
		}
	}

	public void ShowStorage()
	{
		GUIManager.Instance.GUIContainerWindow.Open();
		GUIManager.Instance.GUIContainerWindow.SetContainerUIAlignment( GUIContainerWindow.Alignment.UpperLeft );
		// Swaps the inventory for the oven's storage container, placed upper left and titled with
		// the storage item's name.
		GUIManager.Instance.GUIContainerWindow.Initialize( m_Storage.ItemContainer, m_Storage.ItemData.name, "" );
		GUIManager.Instance.Inventory.Close();

		m_ShowEQ.gameObject.SetActive(true);
		m_ShowStorage.gameObject.SetActive(false);

		GUIManager.Instance.Inventory.HideSleepButton();
	}

	public void ShowEQ()
	{
		GUIManager.Instance.GUIContainerWindow.Close();
		GUIManager.Instance.Inventory.Open();
		m_ShowEQ.gameObject.SetActive(false);
		m_ShowStorage.gameObject.SetActive(true);

		GUIManager.Instance.Inventory.HideSleepButton();
	}

	void RefreshStorageAndEQ()
	{
		// An inactive ShowEQ button means the inventory is the panel on screen, so that one is
		// refreshed; otherwise the storage container window is refreshed.
		if (!m_ShowEQ.gameObject.activeSelf)
			GUIManager.Instance.Inventory.Refresh();
		else
			GUIManager.Instance.GUIContainerWindow.Refresh();
	}

	void OnClickLMB()
	{
		// Acts only while a recipe is hovered, which happens only in the picker because
		// ShowRecipeSelection clears it on hide. A click elsewhere does nothing.
		if( m_HoveredRecipe != null )
		{
			if (!m_bHoveredRecipeError)
			{
				PrepareOnSelectedSlot(m_HoveredRecipe);
				return;
			}
			else
			{
				Player player = Player.Instance;
				SpeakAbility speak = player.GetComponent<SpeakAbility>();
				speak.Speak("CookingNotPossible", 3);
			}
		}
	}
	
	/// <summary>
	/// Shows either the picker or the main panel, never both. Hiding clears the hovered recipe so
	/// that a stale value cannot start cooking later.
	/// </summary>
	void ShowRecipeSelection( bool s, bool bHotRecipes )
	{
		m_RecipeSelection.SetActive( s );
		m_Main.SetActive( !s );

		if( s )
		{
			RefreshRecipeSelection( bHotRecipes );
			if (ControllerSupport.Instance.IsActive())
			{
				nl.Select(m_RecipeBackButtonNav);
			}
		}
		else
			m_HoveredRecipe = null;
	}

	/// <summary>
	/// Creates one button per oven recipe, named Recipe0, Recipe1 and so on in list order.
	/// RefreshRecipeSelection and SetRecipeListSlot find buttons by these names.
	/// </summary>
	void PrepareRecipeList()
	{
		List<CookingRecipe> recipes = Kitchen.Instance.GetRecipes();

		int counter = 0;
		for( int i = 0; i < recipes.Count; i++ )
		{
			if( recipes[ i ].CraftingStationType == CraftingStation.Type.Oven )
			{
				GameObject o = GameObject.Instantiate( m_RecipeButtonPrefab );
				o.name = "Recipe" + counter;
				o.transform.SetParent(m_rtRecipeListContent, false);
				counter++;
			}
		}
	}

	void RefreshRecipeSelection( bool bHotRecipes )
	{
		int iRecipeListChildCount = m_rtRecipeListContent.childCount;
		for( int i = 0; i < iRecipeListChildCount; i++ )
			m_rtRecipeListContent.GetChild( i ).gameObject.SetActive( false );

		List<CookingRecipe> recipes = Kitchen.Instance.GetRecipes();

		int counter = 0;
		for( int i = 0; i < recipes.Count; i++ )
		{
			// Stops once every built button is filled, in case the recipe list has grown since the
			// buttons were made.
			if ( counter >= iRecipeListChildCount )
				break;

			if( recipes[ i ].CraftingStationType == CraftingStation.Type.Oven )
			{
				SetRecipeListSlot( counter, recipes[ i ], m_rtRecipeListContent );
				counter++;
			}
		}
	}

	void SetRecipeListSlot( int iID, CookingRecipe recipe, Transform tContent )
	{
		Transform t = tContent.Find( "Recipe" + iID );
		t.gameObject.SetActive( true );

		TextMeshProUGUI highlightedTMP = t.Find( "Highlighted/Text" ).GetComponent<TextMeshProUGUI>();
		highlightedTMP.text = LocalizedTexts.Get(recipe.name);
		
		TextMeshProUGUI normalTMP = t.Find( "Normal/Text" ).GetComponent<TextMeshProUGUI>();
		normalTMP.text = LocalizedTexts.Get(recipe.name);

		// Locked recipes are tinted only in their normal state; the highlighted text keeps its own
		// colour.
		normalTMP.color = (Kitchen.Instance.IsRecipeLocked(recipe)) ? m_cLockedColor : m_cDefaultColor;
		
		t.GetComponent<GUIRecipeSlot>().Recipe = recipe;
	}

	void CheckForHoveredFields()
	{
		bool bMainDoorOpen = false;
		bool bAshDoorOpen = false;

		// Raycasts the UI under the mouse every frame. A door stays open only while the pointer is
		// over the object named "Stove" or "RemoveAsh", and both doors are set closed again when
		// it leaves.
		PointerEventData data = new PointerEventData(EventSystem.current) { pointerId = -1, position = Input.mousePosition };

		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(data, results);

		for (int i = 0; i < results.Count; i++)
		{
			if (results[i].gameObject.name == "Stove")
			{
				bMainDoorOpen = true;
			}
			else if (results[i].gameObject.name == "RemoveAsh")
			{
				bAshDoorOpen = true;
			}
		}

		m_Stove.SetMainDoorOpen(bMainDoorOpen);
		m_Stove.SetAshDoorOpen(bAshDoorOpen);
	}

	void CheckForHoveredRecipe()
	{
		m_HoveredRecipe = null;

		// With a controller, the hovered recipe is whatever button the event system has selected;
		// with a mouse, it is the first raycast hit carrying a GUIRecipeSlot.
		if (ControllerSupport.Instance.IsActive())
		{
			if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
			{
				GUIRecipeSlot s = EventSystem.current.currentSelectedGameObject.GetComponent<GUIRecipeSlot>();
				if (s)
				{
					m_HoveredRecipe = (CookingRecipe)s.Recipe;
				}
			}
		}
		else
		{
			// Raycast UI
			PointerEventData data = new PointerEventData(EventSystem.current) { pointerId = -1, position = Input.mousePosition };

			List<RaycastResult> results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(data, results);

			GUIRecipeSlot s = null;
			for (int i = 0; i < results.Count; i++)
			{
				s = results[ i ].gameObject.GetComponent<GUIRecipeSlot>();
				if( s )
				{
					m_HoveredRecipe = (CookingRecipe)s.Recipe;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Fills the info panel for the hovered recipe and sets m_bHoveredRecipeError. Any unmet
	/// requirement marks the recipe as not cookable: a required fire that is not burning, a locked
	/// recipe, or a missing ingredient. With bShow false it only hides the panel.
	/// </summary>
	void SetRecipeInfo( bool bShow, CookingRecipe recipe )
	{
		if( bShow )
		{
			bool bAnyError = false;

			bool bLocked = Kitchen.Instance.IsRecipeLocked(recipe);

			TextMeshProUGUI name = m_RecipeInfo.transform.Find("Name").GetComponent<TextMeshProUGUI>();
			name.text = LocalizedTexts.Get(recipe.name);

			TextMeshProUGUI desc = m_RecipeInfo.transform.Find("Description").GetComponent<TextMeshProUGUI>();
			desc.text = LocalizedTexts.Get(recipe.name + "_desc");

			TextMeshProUGUI prepTime = m_RecipeInfo.transform.Find("PrepTimeVal").GetComponent<TextMeshProUGUI>();
			// Locked recipes hide their preparation time behind "?". Otherwise the hours are shown
			// as a time, so 1.5 h becomes 5400 s.
			if (bLocked)
				prepTime.text = "?";
			else
				prepTime.text = Utils.TimeToStringHM(recipe.FabricationTime * 3600);

			TextMeshProUGUI reqTMP = m_RecipeInfo.transform.Find("Requirements/StoveMustBurn").GetComponent<TextMeshProUGUI>();
			// Stove must burn
			if( recipe.RequiresBurningStove && ( !m_Stove.IsBurning() ) )
			{
				reqTMP.color = Color.red;
				bAnyError = true;
			}
			else
			{
				reqTMP.color = Color.white;
			}
			// The fire requirement still counts as an error for a locked recipe, but its line is
			// hidden.
			reqTMP.gameObject.SetActive(recipe.RequiresBurningStove && !bLocked);

			reqTMP = m_RecipeInfo.transform.Find( "Requirements/WaterRequired" ).GetComponent<TextMeshProUGUI>();
			reqTMP.gameObject.SetActive(false);
			reqTMP.gameObject.SetActive(false);

			// Locked?
			reqTMP = m_RecipeInfo.transform.Find("Requirements/Locked").GetComponent<TextMeshProUGUI>();
			if (Kitchen.Instance.IsRecipeLocked(recipe)) {
				reqTMP.color = Color.red;
				bAnyError = true;
				reqTMP.gameObject.SetActive(true);
			}
			else
			{
				reqTMP.color = Color.white;
				reqTMP.gameObject.SetActive(false);
			}

			// Hides up to ten ingredient lines, Ingredient0 to Ingredient9, so that lines left
			// over from a longer recipe do not stay visible.
			for( int i = 0; i < 10; i++ )
			{
				Transform t = m_RecipeInfo.transform.Find( $"Requirements/Ingredient{i}" );
				if( t != null )
					t.gameObject.SetActive( false );
			}

			if (!bLocked)
			{
				// Each ingredient line reads "name xN". It turns red, and blocks cooking, when the
				// oven lacks that ingredient.
				for (int i = 0; i < recipe.Ingredients.Length; i++)
				{
					Transform t = m_RecipeInfo.transform.Find($"Requirements/Ingredient{i}");
					reqTMP = t.GetComponent<TextMeshProUGUI>();
					reqTMP.gameObject.SetActive(true);
					reqTMP.text = LocalizedTexts.Get(recipe.Ingredients[i]._itemData.name) + " x" + (int)recipe.Ingredients[i]._fAmount;

					if (!m_Oven.HasIngredient(recipe.Ingredients[i]))
					{
						reqTMP.color = Color.red;
						bAnyError = true;
					}
					else
					{
						reqTMP.color = Color.white;
					}
				}
			}

			m_bHoveredRecipeError = bAnyError;
		}
		m_RecipeInfo.SetActive( bShow );
	}
	
	/// <summary>
	/// Draws one slot in one of four states. Cooking shows the time left and hides TakeOff. Ready
	/// shows the burn countdown if the fire burns, or a plain ready label if not. Burnt shows the
	/// burnt label. Free shows Cook and, if present, MoreLess.
	/// </summary>
	void RefreshHotSlot( int iSlotID, CraftingSlot slot )
	{
		GameObject goCook = m_HotSlots[ iSlotID ].transform.Find( "Cook" ).gameObject;
		GameObject goTakeOff = m_HotSlots[ iSlotID ].transform.Find("TakeOff").gameObject;
		TextMeshProUGUI tmpCooking = m_HotSlots[ iSlotID ].transform.Find( "CookingStats" ).GetComponent<TextMeshProUGUI>();
		
		// Optional More/Less Choice stuff
		GameObject goMoreLess = null;
		Transform tML = m_HotSlots[iSlotID].transform.Find("MoreLess");
		if (tML != null)
			goMoreLess = tML.gameObject;

		TextMeshProUGUI tmpSlotLabel = m_HotSlots[ iSlotID ].transform.Find( "TopBar/Label" ).GetComponent<TextMeshProUGUI>();

		tmpSlotLabel.text = LocalizedTexts.Get("OvenSlot");

		if( slot.IsBusy() )
		{
			goTakeOff.SetActive( true );
			CookingRecipe recipe = (CookingRecipe)slot.GetRecipe();
			if( slot.GetOverTime() > 0 )
			{
				// Same overcook limit in seconds as TakeOff uses. The countdown shown is the limit
				// minus the overtime so far.
				float fThresholdOverTime = recipe.TimeToOvercook * 3600 / slot.Efficiency;
				if( slot.GetOverTime() < fThresholdOverTime )
				{
					// Ready and could get overtime
					if( m_Stove.IsBurning() )
					{
						tmpCooking.text = LocalizedTexts.Get( recipe.name ) +
							"\n" + LocalizedTexts.Get( "CookingBurnIn" ) +
							"\n" + Utils.TimeToStringHM( fThresholdOverTime - slot.GetOverTime() );
					}
					else
					{
						// Ready and could get overtime, but stove is off
						tmpCooking.text = LocalizedTexts.Get( recipe.name ) + "\n" + LocalizedTexts.Get( "CookingReady" );
					}
					tmpCooking.color = m_cReadyColor;
				}
				else
				{
					// overtime happened, your item is burnt
					tmpCooking.text = LocalizedTexts.Get( recipe.name ) + "\n" + LocalizedTexts.Get( "CookingBurnt" );
					tmpCooking.color = m_cBurntColor;
				}
			}
			else
			{
				// Item is not ready
				tmpCooking.text = LocalizedTexts.Get( recipe.name ) + "\n" + LocalizedTexts.Get("CookingReadyIn") + "\n" + Utils.TimeToStringHM( slot.GetWorkTimeLeft() );
				tmpCooking.color = m_cDefaultColor;
				goTakeOff.SetActive(false);
			}
			goCook.SetActive( false );
			if (goMoreLess)
				goMoreLess.SetActive(false);
		}
		else
		if( slot.IsFree() )
		{
			tmpCooking.text = LocalizedTexts.Get("CookingSlotFree");
			tmpCooking.color = m_cDefaultColor;
			goCook.SetActive( true );
			goTakeOff.SetActive(false);
			if (goMoreLess)
				goMoreLess.SetActive(true);
		}
	}

	/// <summary>
	/// Used when the window is activated under controller input: Start Fire is preferred, then Add
	/// Fuel, and nothing is selected if neither is shown.
	/// </summary>
	void SelectProperStartButton()
	{
		if (m_StartFireButton.gameObject.activeSelf)
		{
			ControllerNavigationElement elem = m_StartFireButton.GetComponent<ControllerNavigationElement>();
			nl.Select(elem);
			return;
		}

		if (m_AddFuelButton.gameObject.activeSelf)
		{
			ControllerNavigationElement elem = m_AddFuelButton.GetComponent<ControllerNavigationElement>();
			nl.Select(elem);
			return;

		}
	}

	GameObject GetFirstActiveRecipeListButton()
	{
		int iRecipeListChildCount = m_rtRecipeListContent.childCount;
		for (int i = 0; i < iRecipeListChildCount; i++)
		{
			if(m_rtRecipeListContent.GetChild(i).gameObject.activeSelf)
				return m_rtRecipeListContent.GetChild(i).gameObject;
		}
		return null;
	}

	/// <summary>
	/// Despite the name, it finds the next slot after iStart whose Cook or TakeOff button is
	/// visible, that is, one the controller can land on. Passing -1 starts the search at slot 0.
	/// </summary>
	int GetNextFreeSlotID(int iStart)
	{
		for (int i = iStart + 1; i < m_CookSlots.Length; i++)
		{
			if (m_CookSlots[i].gameObject.activeSelf || m_TakeOffSlots[i].gameObject.activeSelf)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Mirror of GetNextFreeSlotID: searches downward from iStart - 1 and returns -1 if no slot
	/// below has a visible button.
	/// </summary>
	int GetPreviousFreeSlotID(int iStart)
	{
		for (int i = iStart-1; i >= 0; i--)
		{
			if (m_CookSlots[i].gameObject.activeSelf || m_TakeOffSlots[i].gameObject.activeSelf)
			{
				return i;
			}
		}
		return -1;
	}


	/// <summary>
	/// Finds the selected recipe button by index, then selects the child directly after it. It does
	/// nothing when no recipe button is selected or the selection is already the last child.
	/// </summary>
	void OnRecipeSelectionListDown()
	{
		int iSelected = -1;
		for (int i = 0; i < m_rtRecipeListContent.childCount; i++)
		{
			if (m_rtRecipeListContent.GetChild(i).GetComponent<ControllerNavigationElement>().IsSelected())
			{
				iSelected = i;
				break;
			}
		}
		if (iSelected == -1)
			return;

		for (int i = iSelected; i < m_rtRecipeListContent.childCount; i++)
		{
			if (m_rtRecipeListContent.GetChild(i).gameObject.activeSelf)
			{
				if (i + 1 < m_rtRecipeListContent.childCount)
				{
					ControllerNavigationElement elem = m_rtRecipeListContent.GetChild(i + 1).GetComponent<ControllerNavigationElement>();
					nl.Select(elem);
					return;
				}
			}
		}
	}
	/// <summary>
	/// Mirror of OnRecipeSelectionListDown: selects the child directly before the selected one, and
	/// stops at index 0.
	/// </summary>
	void OnRecipeSelectionListUp()
	{
		int iSelected = -1;
		for (int i = 0; i < m_rtRecipeListContent.childCount; i++)
		{
			if (m_rtRecipeListContent.GetChild(i).GetComponent<ControllerNavigationElement>().IsSelected())
			{
				iSelected = i;
				break;
			}
		}
		if (iSelected == -1)
			return;

		for (int i = iSelected; i >= 0; i--)
		{
			if (m_rtRecipeListContent.GetChild(i).gameObject.activeSelf)
			{
				if (i - 1 >= 0)
				{
					ControllerNavigationElement elem = m_rtRecipeListContent.GetChild(i - 1).GetComponent<ControllerNavigationElement>();
					nl.Select(elem);
					return;
				}
			}
		}
	}

	void OnGamepadDown()
	{
		ControllerNavigationElement selElem = nl.GetSelectedElement();
		if (selElem == null)
			return;

		GameObject selectedObject = selElem.gameObject;
		// From the fire buttons, down goes to the first slot with a visible button, preferring its
		// TakeOff over its Cook.
		if (selectedObject == m_AddFuelButton.gameObject || selectedObject == m_StartFireButton.gameObject)
		{
			int iNextID = GetNextFreeSlotID(-1);
			if (iNextID != -1)
			{
				if (m_TakeOffSlots[iNextID].CanBeSelected())
				{
					nl.Select(m_TakeOffSlots[iNextID]);
					return;
				}
				if (m_CookSlots[iNextID].CanBeSelected())
				{
					nl.Select(m_CookSlots[iNextID]);
					return;
				}
			}
		}
		else
		if (selectedObject == m_RecipeBackButtonNav.gameObject)
		{
			// From the picker's Back button, down goes to the first visible recipe button.
			GameObject firstRecipeButton = GetFirstActiveRecipeListButton();
			// Assumes at least one recipe button is active, otherwise firstRecipeButton is null.
			nl.Select(firstRecipeButton.GetComponent<ControllerNavigationElement>());
			return;
		}
		else
		if (m_RecipeSelection.activeSelf)
		{
			OnRecipeSelectionListDown();
			return;
		}
		else
		{
			// From a slot, down goes to the next slot with a visible button, again preferring
			// TakeOff.
			for (int i = 0; i < m_CookSlots.Length; i++)
			{
				if (selectedObject == m_TakeOffSlots[i].gameObject || selectedObject == m_CookSlots[i].gameObject)
				{
					int iNextID = GetNextFreeSlotID(i);
					if (iNextID != -1)
					{
						if (m_TakeOffSlots[iNextID].CanBeSelected())
						{
							nl.Select(m_TakeOffSlots[iNextID]);
						}
						else if (m_CookSlots[iNextID].CanBeSelected())
						{
							nl.Select(m_CookSlots[iNextID]);
						}
					}
				}
			}
		}
	}

	void OnGamepadUp()
	{
		ControllerNavigationElement selElem = nl.GetSelectedElement();
		if (selElem == null)
			return;

		GameObject selectedObject = selElem.gameObject;

		// From slot 0's Cook button, up goes to the fire controls: Start Fire if shown, else Add
		// Fuel.
		if (selectedObject == m_CookSlots[0].gameObject)
		{
			if (m_StartFireButton.gameObject.activeSelf)
			{
				nl.Select(m_StartFireButton.GetComponent<ControllerNavigationElement>());
				return;
			}

			if (m_AddFuelButton.gameObject.activeSelf)
			{
				nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
				return;
			}

		}
		else
		if (selectedObject == m_TakeOffSlots[0].gameObject || selectedObject == m_CookSlots[0].gameObject)
		{
			nl.Select(m_CookSlots[0]);
			return;
		}
		else
		if (selectedObject == GetFirstActiveRecipeListButton())
		{
			nl.Select(m_RecipeBackButtonNav);
			return;
		}
		else
		if (m_RecipeSelection.activeSelf)
		{
			OnRecipeSelectionListUp();
			return;
		}
		else
		{
			// Slot 0 is handled above, so the search for the previous slot starts at slot 1.
			for (int i = 1; i < m_CookSlots.Length; i++)
			{
				if (selectedObject == m_TakeOffSlots[i].gameObject || selectedObject == m_CookSlots[i].gameObject)
				{
					int iNextID = GetPreviousFreeSlotID(i);
					if (iNextID != -1)
					{
						if (m_TakeOffSlots[iNextID].CanBeSelected())
						{
							nl.Select(m_TakeOffSlots[iNextID]);
						}
						else if (m_CookSlots[iNextID].CanBeSelected())
						{
							nl.Select(m_CookSlots[iNextID]);
						}
					}
				}
			}
		}
	}


	/// <summary>
	/// Returns false in every case; cancel input reaches OnBack through the event subscribed in
	/// Open.
	/// </summary>
	public bool OnBackAction()
	{
		return false;
	}

	public void OnActivated()
	{
		if (ControllerSupport.Instance.IsActive())
		{
			SelectProperStartButton();
		}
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


	public GUIItemSlot OnItemTransferAttempt( GUIItemSlot sourceSlot )
	{
		// Only items with a positive burn value are routed to the firewood slot; any other item
		// gets null.
		if (sourceSlot.Item.ItemData.BurnValue > 0)
		{
			return m_FirewoodSlot;
		}
		return null;
	}
}
