/*
 * Offers portable crafting choices as a list of buttons, one for each recipe entry. Each entry
 * holds an activity type, the ingredients it uses and the item it yields. StartInit fills
 * _activityTypes through the three setup methods and then creates the buttons from it, so the
 * setup order fixes the button order. Hovering or selecting a button shows its ingredients through
 * RefreshInfoWithIngredient. Clicking runs ValidateActivityType and CheckIngsInEQ before replacing
 * the running portable crafting activity with the chosen one. Open must run before any click,
 * because it fetches the CraftingProtableActivity that the click handler ends and whose target it
 * passes on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;



public class GUIChooseCraftPortable : GUIWindow
{
	[SerializeField]
	[Header("Buttons")]
	private Button _closeButton;

	[SerializeField]
	private GameObject _buttonPrefab;

	[SerializeField]
	private Transform _content;



	[SerializeField]
	[Header("Info")]
	private GameObject _info;

	[SerializeField]
	private Transform _iconsParent;

	/// <summary>
	/// Each entry pairs an activity type with the ingredients it uses and the item whose icon the
	/// button shows; the list is filled once, in StartInit.
	/// </summary>
	private List<(System.Type activityType, Ingredient[] ingredients, Ingredient returnItem)> _activityTypes = new ();

	/// <summary>
	/// Fetched from the player on every Open; Update and the close button end it when it is
	/// present.
	/// </summary>
	private CraftingProtableActivity _craftingProtableActivity { get; set; }

	public override void StartInit()
	{
		base.StartInit();

		SetupRollingCigarettes();
		SetupBuildingBomb();
        SetupMassMakingCigarettes();

        // Setup controller support
        ControllerNavigationElement lastButton = null;
		foreach ((System.Type act, Ingredient[] ings, Ingredient returnItem) in _activityTypes)
		{
			// Each entry produces one button under _content; the lambdas capture this iteration's
			// act and ings, so each button shows and crafts its own recipe.
			GameObject button = Instantiate(_buttonPrefab, _content);

            CraftingStationButtonsEventHandler eventHandler = button.AddComponent<CraftingStationButtonsEventHandler>();
			eventHandler.OnEnter = () => { RefreshInfoWithIngredient(ings); };

            // Mouse hover and controller selection both open the same ingredient panel, so either
            // input shows the recipe.
            button.GetComponent<ControllerNavigationElement>().OnSelectEvent = () => { RefreshInfoWithIngredient(ings); };

            eventHandler.OnExit = () => CloseInfo(); 

            TextCodeToLabel normalLabel = button.transform.Find("Normal").Find("Text").GetComponent<TextCodeToLabel>();
            TextCodeToLabel higlightedLabel = button.transform.Find("Highlighted").Find("Text").GetComponent<TextCodeToLabel>();

            // The activity type's full name serves as the text code for both the normal and the
            // highlighted label.
            normalLabel.SetTextCode = act.FullName;
            higlightedLabel.SetTextCode = act.FullName;

            button.transform.Find("Icon").GetComponent<Image>().sprite = returnItem._itemData.Icon;

			button.GetComponent<Button>().onClick.AddListener(() =>
			{
				string sReason = "";
                // A click first checks the activity's own gate and then the materials; only if
                // both pass does the portable activity end and the chosen one start on the same
                // target. Otherwise the player speaks either the gate's reason code or the
                // missing-material line.
                if (ValidateActivityType(act,out sReason))
				{
                    if (CheckIngsInEQ(ings))
                    {
                        _craftingProtableActivity.EndActivity();
                        Player.Instance.ForceSetActivity(act, _craftingProtableActivity.ActivityTarget);

                        // Controller input is locked for 0.2 seconds after the switch.
                        ControllerSupport.Instance.Lock(0.2f);
                    }
                    else
                    {
                        Player.Instance.SpeakAbility.Speak("Build_MissingMaterial");
                    }
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak(sReason);
                }
               
                
			});
		}

		lastButton = null;
		// Links every child of _content into a vertical chain in sibling order. With buttons A, B,
		// C: B.up is A, A.down is B, C.up is B and B.down is C, while A.up stays null until the
		// loop step below.
		for (int i = 0; i < _content.childCount; i++)
		{
			ControllerNavigationElement element = _content.GetChild(i).gameObject.GetComponent<ControllerNavigationElement>();
			element.m_NextUp = lastButton;
			if (lastButton != null)
			{
				lastButton.m_NextDown = element;
			}
			lastButton = element;
		}

		// Connect loop
		_content.GetChild(0).GetComponent<ControllerNavigationElement>().m_NextUp = _closeButton.GetComponent<ControllerNavigationElement>();
		_closeButton.GetComponent<ControllerNavigationElement>().m_NextDown = _content.GetChild(0).GetComponent<ControllerNavigationElement>();
	}

    private void Update()
	{
		// The inventory key both ends the portable activity and closes the window.
		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
		{
			if (_craftingProtableActivity)
			{
				_craftingProtableActivity.EndActivity();
			}
			Close();
		}
	}

    private void SetupRollingCigarettes()
    {
        // One unit of the "Tabacco" item yields one "Cigarette". The mass-making recipe uses the
        // same ingredient and result, and only the activity type differs.
        Type rollingCigActivityType = typeof(RollCigaretteActivity);
        ItemData ingItemData = SaveFileManager.Instance.GetItemDataByString("Tabacco");
        ItemData returnItemData = SaveFileManager.Instance.GetItemDataByString("Cigarette");
        float fIngAmount = 1f;
        Ingredient[] ingredient = new Ingredient[1] { new Ingredient(ingItemData, fIngAmount) };
        Ingredient returnItem = new Ingredient(returnItemData, 1f); 
        _activityTypes.Add((rollingCigActivityType, ingredient, returnItem));
    }

    private void SetupMassMakingCigarettes()
    {
        Type makeCigActivityType = typeof(MassMakeCigaretteActivity);
        ItemData ingItemData = SaveFileManager.Instance.GetItemDataByString("Tabacco");
        ItemData returnItemData = SaveFileManager.Instance.GetItemDataByString("Cigarette");
        float fIngAmount = 1f;
        Ingredient[] ingredient = new Ingredient[1] { new Ingredient(ingItemData, fIngAmount) };
        Ingredient returnItem = new Ingredient(returnItemData, 1f);
        _activityTypes.Add((makeCigActivityType, ingredient, returnItem));
    }

    private void SetupBuildingBomb()
    {
        // Needs 3 "LandMine", 1 "Junk" and one of each grenade item to make 1 "Bomb". With four
        // ingredients, the info panel needs at least four icon children to show them all.
        Type BuildBombActivityType = typeof(BuildBombActivity);

        ItemData ingItemData = SaveFileManager.Instance.GetItemDataByString("LandMine");
        ItemData russianGrenadeData = SaveFileManager.Instance.GetItemDataByString("RussianGrenade");
        ItemData germanGrenadeData = SaveFileManager.Instance.GetItemDataByString("GermanGrenade");
        ItemData junk = SaveFileManager.Instance.GetItemDataByString("Junk");
        ItemData returnItemData = SaveFileManager.Instance.GetItemDataByString("Bomb");

        Ingredient[] ingredient = new Ingredient[4] {
            new Ingredient(ingItemData, 3f), new Ingredient(junk, 1f),
            new Ingredient(russianGrenadeData, 1f), new Ingredient(germanGrenadeData, 1f) };

        Ingredient returnItem = new Ingredient(returnItemData, 1f);
        _activityTypes.Add((BuildBombActivityType, ingredient, returnItem));
    }

    /// <summary>
    /// Checks the ingredients in order and returns false at the first one the player's inventory
    /// doesn't hold in the required amount; an empty array returns true.
    /// </summary>
    bool CheckIngsInEQ(Ingredient[] ings)
    {
        Inventory inv = Player.Instance.Inventory;
        foreach (var item in ings)
        {
            if (!Player.Instance.Inventory.Contains(item._itemData, item._fAmount))
            {
                //enough material is not available
                return false;
            }
        }
        return true;
    }

    public override void Open()
	{
		base.Open();

		_craftingProtableActivity = Player.Instance.GetComponent<CraftingProtableActivity>();

		// Listeners are cleared before one is added, so repeated Opens leave a single close
		// handler, which ends the activity fetched in this Open.
		_closeButton.onClick.RemoveAllListeners();
        _closeButton.onClick.AddListener(() =>
        {
            if (_craftingProtableActivity)
			{
				_craftingProtableActivity.EndActivity();
			}
        });

        // The info panel starts hidden until a button is hovered or selected.
        CloseInfo();

		nl.OnActivated();
	}

	public override void Close()
	{
		base.Close();
        // nl is null-checked here, unlike in Open.
        if (nl)
            nl.OnDeactivated();
    }

	/// <summary>
	/// Shows the first N icon children for N ingredients and hides the rest. For the bomb with six
	/// children, children 0-3 show and 4-5 hide. Ingredients beyond the child count are not shown.
	/// </summary>
	public void RefreshInfoWithIngredient(Ingredient[] ings)
	{
		_info.SetActive(true);

		int displayValue = ings.Length;

        Inventory playerInventory = Player.Instance.Inventory;

        for (int i = 0; i < _iconsParent.childCount; i++)
		{

            Image icons = _iconsParent.GetChild(i).GetComponent<Image>();

            if (i > displayValue - 1) //Child object is > than Ingredient Count
			{
				icons.gameObject.SetActive(false);
			}
			else
			{
				Ingredient ingredient = ings[i];

				icons.gameObject.SetActive(true);

				icons.sprite = ingredient._itemData.Icon;

				// Each icon expects an amount label as child 0 and a name label as child 1; an
				// amount of 3 shows as "x3".
				TMPro.TextMeshProUGUI amountLabel = icons.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
				TMPro.TextMeshProUGUI nameLabel = icons.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>();
				amountLabel.text = "x" + ingredient._fAmount.ToString();
                nameLabel.text = LocalizedTexts.Get(ingredient._itemData.name);


				// Red marks an ingredient the player lacks in the required amount. White marks the
				// rest, which also resets colours left over from a previous recipe.
				if (!playerInventory.Contains(ingredient._itemData, ingredient._fAmount))
				{

                    amountLabel.color = Color.red;
                    nameLabel.color = Color.red;
                }
				else
				{
                    amountLabel.color = Color.white;
                    nameLabel.color = Color.white;
                }
			}
		}

	}

    public void CloseInfo()
	{
		_info.SetActive(false);
	}
    /// <summary>
    /// Only the mass-making activity is gated, by the completion of a named quest. sReason holds a
    /// text code for the failure line; it is empty for all other activities, which always pass.
    /// </summary>
    private bool ValidateActivityType(Type t, out string sReason)
    {
        if (t == typeof(MassMakeCigaretteActivity))
        {
            Quest quest = QuestManager.Instance.GetQuestByName("Helen_4_Smokers");
            sReason = "CraftingUnknown_Helen";
            if (quest.IsCompleted())
                return true;
            return false;
        }

        sReason = "";
        return true;
    }

}
