using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class GUISewingStation : GUIWindow, IItemReceiver, IControllerNavigationWindow
{
	[SerializeField] private GUIItemSlot m_DisassembleSlot;
	[SerializeField] private RectTransform m_rtRecipeListContent;				// Content object of the recipes list
	[SerializeField] private GameObject m_RecipeButtonPrefab;					// Prefab for a recipe button
	[SerializeField] private GameObject m_RecipeInfo;							// Info about a recipe when hoving over recipe button
	[SerializeField] private Image[] m_uiItemRepairPriceIcons;					// Item repair icons
	[SerializeField] private TextMeshProUGUI[] m_uiItemRepairPriceValues;		// Item repair prices
	private bool m_bWasPlayerWalkingEnabled = true;                              // Player walking before opening GUI

	private SewingStation m_SewingStation;
	private GUIInventory m_PlayerInventory;
	private GUIItemSlot m_HoveredSlot;											// slot that is hovered the longest
	private CraftingRecipe m_HoveredRecipe = null;								// recipe that is hovered the longest
	private bool m_bHoveredRecipeError;											// the currently hovered recipe has errors

	private List<CraftingRecipe> m_Recipes = new List<CraftingRecipe>();


	/// <summary>
	/// The order matters. Hover detection fills m_HoveredRecipe and m_HoveredSlot, the info refresh
	/// sets the error flag, and the click handler then reads both.
	/// </summary>
	void Update()
	{
		// Close the window if the ESC key or the EQ input action is pressed
		if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
		{
			Close();
		}
		// Highlight hovered recipe
		CheckForHoveredRecipe();
		// Highlight hovered slot
		CheckForHoveredGuiItemSlot();
		// Refresh item info			
		RefreshItemInfo();
		// Show the recipe info if the mouse cursor is over a recipe button
		if (m_HoveredRecipe)
		{
			SetRecipeInfo(true, m_HoveredRecipe);
		}
		else
		{
			SetRecipeInfo(false, null);
		}
		// Click LMB over a recipe to craft it
		if (Input.GetMouseButtonDown(0))
		{
			OnClickLMB();
		}
	}


	public override void Open()
	{
		// Opened
		base.Open();
		// Disable player walking when opening the window
		InputBasedMovementController playerWalking = Player.Instance.GetComponent<InputBasedMovementController>();
		// The earlier state is stored so Close restores it rather than forcing walking on.
		m_bWasPlayerWalkingEnabled = playerWalking.enabled;
		playerWalking.enabled = false;
		// Set receiver
		m_DisassembleSlot.Receiver = gameObject;
		// Refresh
		Refresh();
		// delayed refreshing
		Invoke("DelayedRefresh", 0.25f);
		// Prepare the list of recipes
		PrepareRecipeList();

		nl.OnActivated();
		GUIManager.Instance.Inventory.NavTarget = nl;
        // These subscriptions must stay paired with the unsubscribes in Close, or handlers pile up
        // across reopenings.
        ControllerSupport.Instance.OnConfirmActionEvent += OnClickLMB;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
	}


	public override void Close()
	{
		// Close the window
		base.Close();
		// Set inventory ref
		if (m_PlayerInventory != null)
		{
			m_PlayerInventory.ResetoreDefaultIconsAlpha();
			m_PlayerInventory.ShowEquippedSlot(true);
		}
		// Enable player walking again
		if (Player.Instance != null)
		{
			Player.Instance.GetComponent<InputBasedMovementController>().enabled = m_bWasPlayerWalkingEnabled;
		}
        if(GUIItemContextMenu.Instance.IsOpened)
        {
			GUIItemContextMenu.Instance.Close();
        }
        // The instance is checked because Close can run while objects are being destroyed.
        if(ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
            ControllerSupport.Instance.OnConfirmActionEvent -= OnClickLMB;
        }
	}

    public void OnActivated()
    {
    }

    public void OnDeactivated()
	{
	}

    public void OnReactivated()
	{
	}


	public void Init(SewingStation ss)
	{
		// Set sewing station
		m_SewingStation = ss;
		// Set inventory
		m_PlayerInventory = GUIManager.Instance.Inventory;
		// Set up inventory
		m_PlayerInventory.HideSleepButton();
		m_PlayerInventory.ShowEquippedSlot(false);
		// Open
		Open();
	}


	private void CheckForHoveredGuiItemSlot()
	{
		// This is reset every frame, so a slot stays hovered only while the pointer or gamepad
		// selection is on it.
		m_HoveredSlot = null;
		// Check for gamepad input
        if (ControllerSupport.Instance.IsActive())
        {
            if(EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                GUIItemSlot slot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();
                if(slot)
                {
                    m_HoveredSlot = slot;
                    return;
                }
            }
        }
		// Check for mouse input
        else
        {
            // Create the PointerEventData with null for the EventSystem
            var xPointerEventData = new PointerEventData(EventSystem.current) { pointerId = -1 };
            // Set required parameters, in this case, mouse position
            xPointerEventData.position = Input.mousePosition;

            // Create list to receive all results
            var xRaycastResultList = new List<RaycastResult>();
            // Raycast it
            EventSystem.current.RaycastAll(xPointerEventData, xRaycastResultList);

            GUIItemSlot slot = null;
            // The first hit carrying a GUIItemSlot wins. EventSystem.RaycastAll returns hits
            // sorted frontmost first.
            foreach (var go in xRaycastResultList)
            {
                slot = go.gameObject.GetComponent<GUIItemSlot>();
                if (slot)
                {
                    m_HoveredSlot = slot;
                    return;
                }
            }
        }
	}


	private void CheckForHoveredRecipe()
	{
		// This is cleared every frame, so the click handler and the info panel only see a recipe
		// that is under the cursor or selected now.
		m_HoveredRecipe = null;
		// Check if gamepad is used
        if (ControllerSupport.Instance.IsActive())
        {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                GUIRecipeSlot recipeSlot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIRecipeSlot>();
                if (recipeSlot)
                {
                    m_HoveredRecipe = recipeSlot.Recipe;
                    return;
                }
            }
        }
		// Mouse is used
        else
        {

            // Create the PointerEventData with null for the EventSystem
            var xPointerEventData = new PointerEventData(EventSystem.current) { pointerId = -1 };
            // Set required parameters, in this case, mouse position
            xPointerEventData.position = Input.mousePosition;

            // Create list to receive all results
            var xRaycastResultList = new List<RaycastResult>();
            // Raycast it
            EventSystem.current.RaycastAll(xPointerEventData, xRaycastResultList);

            GUIRecipeSlot recipeSlot = null;

            foreach (var go in xRaycastResultList)
            {
                recipeSlot = go.gameObject.GetComponent<GUIRecipeSlot>();
                if (recipeSlot)
                {
                    m_HoveredRecipe = recipeSlot.Recipe;
                    return;
                }
            }
        }
	}

	private void OnClickLMB()
	{
		if (m_HoveredRecipe != null)
		{
			// Crafting goes ahead only when every ingredient count was met at the last info
			// refresh.
			if (!m_bHoveredRecipeError)
            {
				CraftNow();
            }
			else
			{
				Player.Instance.GetComponent<SpeakAbility>().Speak("SewingNotPossible", 3f);
			}
		}
	}


	private void SetRecipeInfo(bool bShow, CraftingRecipe recipe)
	{
		if (bShow)
		{
			bool bRequirementNotMet = false;
			m_RecipeInfo.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(recipe.name);
			m_RecipeInfo.transform.Find("Description").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(recipe.name + "_desc");
			TextMeshProUGUI reqText = m_RecipeInfo.transform.Find("Requirements/StoveMustBurn").GetComponent<TextMeshProUGUI>();
			reqText.gameObject.SetActive(false);
			reqText = m_RecipeInfo.transform.Find("Requirements/WaterRequired").GetComponent<TextMeshProUGUI>();
			reqText.gameObject.SetActive(false);
			reqText = m_RecipeInfo.transform.Find("Requirements/Locked").GetComponent<TextMeshProUGUI>();
			reqText.gameObject.SetActive(false);

			// Disable all
			for (int i = 0; i < 10; i++)
			{
				Transform ingredientText = m_RecipeInfo.transform.Find("Requirements/Ingredient" + i);
				if (ingredientText != null)
				{
					ingredientText.gameObject.SetActive(false);
				}
			}

			// Show all necessary requirements
			for (int i = 0; i < recipe.Ingredients.Length; i++)
			{
				// Every index below Ingredients.Length must have a matching "IngredientN" child,
				// otherwise Find returns null and this throws.
				reqText = m_RecipeInfo.transform.Find("Requirements/Ingredient" + i).GetComponent<TextMeshProUGUI>();
				reqText.gameObject.SetActive(true);
				// The amount is truncated for display, so 2.7 shows "x2".
				reqText.text = LocalizedTexts.Get(recipe.Ingredients[i]._itemData.name) + " x" + (int)recipe.Ingredients[i]._fAmount;

				// Check if not enough ingredients, then show it in red
				if (m_PlayerInventory.ItemContainer.GetNumberOfItems(recipe.Ingredients[i]._itemData) < (int)recipe.Ingredients[i]._fAmount)
				{
					reqText.color = Color.red;
					bRequirementNotMet = true;
				}
				else
				{
					reqText.color = Color.white;
				}
			}

			// Check if there is no requirement met
			m_bHoveredRecipeError = bRequirementNotMet;
		}
		// Update
		m_RecipeInfo.SetActive(bShow);
	}


	private void CraftNow()
	{
		if (m_HoveredRecipe == null)
			return;

		// Play audio
		m_SewingStation.PlayRandomAudio();
		// Remove the ingredient items from inventory
		for (int i = 0; i < m_HoveredRecipe.Ingredients.Length; i++)
		{
			Ingredient ingredient = m_HoveredRecipe.Ingredients[i];
			// manually remove items from inventory
			Player.Instance.Inventory.RemoveItem(ingredient._itemData, (int)ingredient._fAmount);
		}

		// Add the resulting items into the inventory
		foreach (Ingredient resultingItem in m_HoveredRecipe.ResultingItems)
		{
			Player.Instance.Inventory.AddItemsToInventory(resultingItem._itemData, (int)resultingItem._fAmount);
			// quest related events
			QuestManager.Instance.OnPlayerBoughtItem(resultingItem._itemData, (int)resultingItem._fAmount);
			QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerProducedItem, resultingItem._itemData.name);
			// update number of items indicator near inventory ... icon ...
			InfoAmountItemsInventory.Instance.RefreshNumberOfItems(resultingItem._itemData.Icon, (int)resultingItem._fAmount, true);
		}
		// refresh inventory display
		m_PlayerInventory.Refresh();
	}


	private void RefreshItemInfo()
	{
		// Check with grabbed item if any
		Item grabbedItem = GUIItemGrabber.Instance.GetItem;
		// A grabbed item takes priority over the hovered slot for the disassembly preview.
		if (grabbedItem != null)
		{
			// Check if there is a disassembly recipe for this item
			CraftingRecipe re = FindDisassemblyRecipe(grabbedItem.ItemData);
			if (re)
			{
				SetDisassembleResults(true, re.Ingredients);
			}
			else
			{
				SetDisassembleResults(false, null);
			}
		}
		// Check with hovered slot item
		else 
		if (m_HoveredSlot == null || m_HoveredSlot.IsEmpty)
		{
			SetDisassembleResults(false, null);
		}
		else
		{
			CraftingRecipe re = FindDisassemblyRecipe(m_HoveredSlot.Item.ItemData);
			if (re)
			{
				SetDisassembleResults(true, re.Ingredients);
			}
			else
			{
				SetDisassembleResults(false, null);
			}
		}
	}

	private void SetDisassembleResults(bool bSet, Ingredient[] reqs)
	{
		// Disable all
		for (int i = 0; i < m_uiItemRepairPriceIcons.Length; i++)
		{
			// The repair-value array is indexed with the icon array's length, so both arrays must
			// be at least as long as each other pair-wise; a shorter value array throws here.
			m_uiItemRepairPriceIcons[i].enabled = m_uiItemRepairPriceValues[i].enabled = false;
		}

		if (bSet)
		{
			// Enable needed
			for (int i = 0; i < reqs.Length; i++)
			{
				// A disassembly recipe with more ingredients than there are icon slots throws an
				// index error, so slot count caps how many results a recipe may list.
				m_uiItemRepairPriceIcons[i].enabled = m_uiItemRepairPriceValues[i].enabled = true;
				// The display rounds up while disassembly adds the truncated amount, so an amount
				// of 1.5 shows "2" but adds 1 item.
				int amount = Mathf.CeilToInt(reqs[i]._fAmount);
				m_uiItemRepairPriceValues[i].text = amount.ToString();
				m_uiItemRepairPriceIcons[i].sprite = reqs[i]._itemData.Icon;
			}
		}
	}


	public bool CanAddItem(ItemContainer sourceContainer)
	{
		// True if the item does not come from the player inventory
		return sourceContainer != GUIManager.Instance.Inventory.ItemContainer;
	}


	private void PrepareRecipeList()
	{
		// If no recipes added to list yet .. add the recipes
		if (m_rtRecipeListContent.childCount == 0)
		{
			// Retrieve all recipes
			CraftingRecipe[] loadedRecipes = Resources.LoadAll<CraftingRecipe>("Recipes/Sewing");
			foreach (CraftingRecipe loadedRecipe in loadedRecipes)
			{
				m_Recipes.Add(loadedRecipe);
			}
			SortRecipes();

			ControllerNavigationElement prevRecipeBtn = null;
			ControllerNavigationElement firstRecipeBtn = null;

			// Add recipe buttons to list
			for (int i = 0; i < m_Recipes.Count; i++)
			{
				// create the button
				GameObject recipeButton = GameObject.Instantiate(m_RecipeButtonPrefab);
				recipeButton.name = "Recipe" + i;
				recipeButton.transform.SetParent(m_rtRecipeListContent, false);
				// set the button's text
				recipeButton.transform.Find("Highlighted/Text").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(m_Recipes[i].name);
				recipeButton.transform.Find("Normal/Text").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(m_Recipes[i].name);
				// set the button recipe
				recipeButton.transform.GetComponent<GUIRecipeSlot>().Recipe = m_Recipes[i];

				// Navigation setup
				ControllerNavigationElement rec = recipeButton.GetComponent<ControllerNavigationElement>();

				if(i == 0) 
				{
					rec.m_bFirst = true;
					firstRecipeBtn = rec;
				}
				
				if(prevRecipeBtn) // Not the first one
				{
					prevRecipeBtn.m_NextDown = rec;
					rec.m_NextUp = prevRecipeBtn;
				}

				prevRecipeBtn = rec;
			}

			// Link the ends together
			firstRecipeBtn.m_NextUp = prevRecipeBtn;
			prevRecipeBtn.m_NextDown = firstRecipeBtn;
		}
		// If recipes are in list ... just refresh them ... because they may have changed ... english <-> romanian language
		else
		{
			for (int i = 0; i < m_Recipes.Count; i++)
			{
				// Child i is assumed to be the button built for m_Recipes[i]. Extra or reordered
				// children under the content object break this mapping.
				GameObject recipeButton = m_rtRecipeListContent.GetChild(i).gameObject;
				recipeButton.transform.Find("Highlighted/Text").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(m_Recipes[i].name);
				recipeButton.transform.Find("Normal/Text").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(m_Recipes[i].name);
				recipeButton.transform.GetComponent<GUIRecipeSlot>().Recipe = m_Recipes[i];
			}
		}
	}


	private void SortRecipes()
	{
		bool bOrdered = false;
		// This is a bubble sort by localized name that repeats until a pass makes no swap. It
		// keeps equal names in their loaded order. string.CompareTo uses the current culture.
		while (!bOrdered)
		{
			bOrdered = true;
			for (int i = 0; i < m_Recipes.Count - 1; i++)
			{
				if (LocalizedTexts.Get(m_Recipes[i + 1].name).CompareTo(LocalizedTexts.Get(m_Recipes[i].name)) < 0)
				{
					CraftingRecipe aux = m_Recipes[i];
					m_Recipes[i] = m_Recipes[i + 1];
					m_Recipes[i + 1] = aux;
					bOrdered = false;
				}
			}
		}
	}

	/*------------------------------------------------------------------*\
		Item Receiver interface methods to be implemented
	\*------------------------------------------------------------------*/

	public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
	{
		// if item dropped on disassemble slot
		if (slotDroppedOn == m_DisassembleSlot)
		{
			// CanAddItem is true for anything not from the player inventory, so only items dragged
			// from the player inventory go past this check.
			if (CanAddItem(sourceContainer))
            {
				Debug.Log("THIS!");
                return false;
            }
			// check for disassemble recipe
			CraftingRecipe recipe = FindDisassemblyRecipe(item.ItemData);
			if (recipe == null)
			{
				return false;
			}
			// play audio
			m_SewingStation.PlayRandomAudio();
			// disassemble this item
			Player.Instance.Inventory.RemoveItem(item, 1, false);
			// add ingredients results
			foreach (Ingredient ingredient in recipe.Ingredients)
			{
				// Amounts are truncated to int, so a fractional ingredient amount such as 0.5 adds
				// nothing.
				Player.Instance.Inventory.AddItemsToInventory(ingredient._itemData, (int)ingredient._fAmount);
				QuestManager.Instance.OnPlayerBoughtItem(ingredient._itemData, (int)ingredient._fAmount);
				// update number of items indicator near inventory ... icon ...
				InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, (int)ingredient._fAmount, true);
			}
			// refresh
			m_PlayerInventory.Refresh();
			// accepted
			return true;
		}
		return false;
	}


	/// <summary>
	/// Finds the disassembly recipe for the given item.
	/// </summary>
	/// <returns>The disassemble recipe or null if none found.</returns>
	/// <param name="data">Item data to search disassemble for</param>
	private CraftingRecipe FindDisassemblyRecipe(ItemData data)
	{
		foreach (CraftingRecipe r in m_Recipes)
		{
			// Only the first resulting item is compared, so a recipe is found by its main product.
			// Every recipe needs at least one resulting item or this throws. When several recipes
			// make the same item, the first in the sorted list wins.
			if (r.ResultingItems[0]._itemData == data)
			{
				return r;
			}
		}
		return null;
	}

    /// <summary>
    /// The 0.25 s delay lets the inventory finish its own opening before its controller navigation
    /// is turned off.
    /// </summary>
    private void DelayedRefresh()
    {
        // disable controller navigation on the inventory
        GUIManager.Instance.Inventory.GetComponent<ControllerNavigation>().enabled = false;
    }

    private void OnGamepadCancel()
    {
        // Cancel is ignored while a context menu or amount slider is open, so it closes those
        // first instead of the window.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
            Close();
    }

    public bool OnBackAction()
    {
        return false;
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        Item item = sourceSlot.Item;
		// check recipe
		CraftingRecipe recipe = FindDisassemblyRecipe(item.ItemData);
		// Only items with a disassembly recipe get a transfer target. Others return null.
		if (recipe)
		{
			return m_DisassembleSlot;
		}
        return null;
    }
}
