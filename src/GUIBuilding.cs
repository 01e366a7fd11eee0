/*
 * A build menu window that lists every building recipe loaded from Resources as a button, filters
 * the buttons by the active category tab, and shows a card of required items coloured by whether
 * the player holds them. StartInit creates the buttons and a recipe-to-button map used by
 * RefreshCategory, then selects the first tab. Clicking a recipe button starts the building
 * activity with the current recipe and closes the window. Controller bumpers step through the
 * tabs, with the destroy and electricity buttons as extra stops, and rebuild an up/down chain
 * through the visible buttons.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIBuilding : GUIWindow
{
    /// <summary>
    /// Filled once in StartInit; its order sets the order of the buttons under _content.
    /// </summary>
    private List<BuildingRecipie> _recipies { get; set; } = new List<BuildingRecipie>();

    [SerializeField]
    private GameObject _destroyCross;
    [SerializeField]
    private GameObject _electricityIcon;

    [Header("Buttons")]
    [SerializeField]
    private GameObject _buttonPrefab;
    [SerializeField]
    private Transform _content;
    [SerializeField]
    private Button _backButton;
    [SerializeField]
    private Button _destroyButton;
    [SerializeField]
    private Button _electricityButton;

    [Header("Categories")]
    [SerializeField]
    private List<ToggleCategory> _categories;

    [Header("Info")]
    [SerializeField]
    private GameObject _info;
    [SerializeField]
    private TextCodeToLabel _nameOfBuilding;
    [SerializeField]
    private Image _previewOfBuilding;
    [SerializeField]
    private List<Image> _reqIcons;
    [SerializeField]
    private List<Image> _reqScaff;

    private List<GameObject> _buttons = new List<GameObject>();
    /// <summary>
    /// Built alongside _recipies in StartInit, so every recipe has an entry when RefreshCategory
    /// looks one up.
    /// </summary>
    private Dictionary<BuildingRecipie, GameObject> _recButtons = new Dictionary<BuildingRecipie, GameObject>();
    private Player _player { get; set; }

    public ToggleCategory SetCategory { set => _currentActiveCategory = value; }
    /// <summary>
    /// The tab whose buttons are shown; set to the first tab on init and moved by the bumper
    /// handlers or the SetCategory setter.
    /// </summary>
    private ToggleCategory _currentActiveCategory { get; set; }

    public BuildingRecipie SetCurrentBuildingRecipie { set => _currentBuildingRecipe = value; }
    private BuildingRecipie _currentBuildingRecipe { get; set; }
    public bool GetLocked { get => _isLocked; }
    public bool SetLocked { set => _isLocked = value; }
    private bool _isLocked { get; set; }
    public override void StartInit()
    {
        base.StartInit();

        _player = Player.Instance;

        _destroyCross.SetActive(false);
        _electricityIcon.SetActive(false);

        _backButton.onClick.AddListener(Close);
        _destroyButton.onClick.AddListener(OnClickDestroy);
        _electricityButton.onClick.AddListener(OnClickElectricity);

        // Loads every BuildingRecipie asset under a Resources path named BuildingRecipie; other
        // asset types there are filtered out by the type argument.
        _recipies = Resources.LoadAll("BuildingRecipie", typeof(BuildingRecipie)).Cast<BuildingRecipie>().ToList();

        _info.SetActive(false);
        foreach (var rec in _recipies)
        {
            var buttonObject = Instantiate(_buttonPrefab, _content);
            // Both state children of the button prefab carry a label, and each gets the recipe
            // asset's name as its text code.
            var lowLabel = buttonObject.transform.Find("Normal").Find("Text").GetComponent<TextCodeToLabel>();
            var highLabel = buttonObject.transform.Find("Highlighted").Find("Text").GetComponent<TextCodeToLabel>();

            lowLabel.SetTextCode = rec.name;
            highLabel.SetTextCode = rec.name;

            _buttons.Add(buttonObject);
            _recButtons.Add(rec, buttonObject);


            var button = buttonObject.GetComponent<BuildingButton>();
            button.GUIBuildings = this;
            button.Recipie = rec;
            button.Init();



            // The shared handler takes the recipe from _currentBuildingRecipe rather than from
            // this button.
            buttonObject.GetComponent<Button>().onClick.AddListener(OnClickRecipie);
        }

        // ChangeToDefaultCategory must run before RefreshCategory, which reads the name of
        // _currentActiveCategory.
        AddEventToAllCategory();
        ChangeToDefaultCategory();
        RefreshCategory();

        SetupControllerNavigation();
    }

    private void Update()
    {
        // Checked every frame while enabled: the equipment, journal or map actions or Escape close
        // the window.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ)
            || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Journal)
            || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Map)
            || Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    public override void Open()
    {
        base.Open();
        GUIKnowledgeBase.Instance.TryToShowTopic(nameof(TopicType.Building));

        nl.OnActivated();

        // Subscribed on each open and removed in Close, so paired Open and Close calls leave no
        // handler behind.
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnPreviousCategory;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnNextCategory;

        // Only with an active controller are the buttons refiltered and the navigation chain
        // rebuilt on open.
        if (ControllerSupport.Instance.IsActive())
        {
            RefreshCategory();
            SetupControllerNavigation();
        }

        Player.Instance.InputBasedMovementController.SetSneakingBlocked = true;
        var activity = Player.Instance.CurrentActivity;
        // Tells the player's current activity, if any, that another activity is being forced.
        if (activity != null)
            activity.OnOtherActivityForced();
    }

    public override void Close()
    {
        base.Close();

        // Close tests nl, ControllerSupport.Instance and Player.Instance before use, so it still
        // runs when any of them is missing or destroyed.
        if (nl)
        {
            nl.OnDeactivated();
            nl.ClearAllSelections();
        }

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnLeftBumperActionEvent -= OnPreviousCategory;
            ControllerSupport.Instance.OnRightBumperActionEvent -= OnNextCategory;
        }

        if (Player.Instance)
        {
            Player.Instance.InputBasedMovementController.SetSneakingBlocked = false;
        }
    }

    public void RefreshCategory()
    {
        foreach (var recipie in _recipies)
        {
            // The recipe category's text is compared to the lowercased tab name: a category
            // printing as "house" matches a tab named "House", but one printing as "House" never
            // matches.
            if (recipie.Category.ToString() == _currentActiveCategory.name.ToLower())
            {
                _recButtons[recipie].SetActive(true);
            }
            else
            {
                _recButtons[recipie].SetActive(false);
            }

            // Checked after the category test, so placeholder recipes stay hidden in every tab.
            if (recipie.name.Contains("Placeholder"))
            {
                _recButtons[recipie].SetActive(false);
            }
        }
    }

    public void RefreshRecipieCard(BuildingRecipie recipie)
    {
        _info.SetActive(true);
        _currentBuildingRecipe = recipie;

        _nameOfBuilding.SetTextCode = recipie.name;
        _nameOfBuilding.ReloadLanguage();

        Sprite spr = recipie.Icon;

        _previewOfBuilding.sprite = spr;

        List<BuildingRecipie.Recipe> req_items = recipie.ReqItems;
        List<BuildingRecipie.Recipe> req_scaff = recipie.ReqScaffolding;

        // _reqIcons and _reqScaff share one index, so _reqScaff needs at least as many slots as
        // _reqIcons; slots past a recipe's list are hidden by SetupInfo.
        for (int i = 0; i < _reqIcons.Count; i++)
        {
            Image icon = _reqIcons[i];
            SetupInfo(icon, req_items, i);

            icon = _reqScaff[i];
            SetupInfo(icon, req_scaff, i);
        }
    }

    private void SetupInfo(Image icon, List<BuildingRecipie.Recipe> req, int ite)
    {
        // Expects the quantity label as the icon's first child and the name label as its second.
        var quantityLabel = icon.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        var nameLabel = icon.transform.GetChild(1).GetComponent<TextMeshProUGUI>();

        if (ite < req.Count)
        {
            icon.gameObject.SetActive(true);
            icon.sprite = req[ite].ItemData.Icon;
            // A requirement of 3 shows as x3.
            quantityLabel.text = "x" + req[ite].number;
            nameLabel.text = LocalizedTexts.Get(req[ite].ItemData.name);

            // Red marks a requirement the inventory cannot cover in full; each row is checked on
            // its own, even when two rows name the same item.
            if (_player.Inventory.Contains(req[ite].ItemData, req[ite].number))
            {
                quantityLabel.color = Color.white;
                nameLabel.color = Color.white;
            }
            else
            {
                quantityLabel.color = Color.red;
                nameLabel.color = Color.red;
            }
        }
        else
        {
            icon.gameObject.SetActive(false);
        }
    }

    public void CloseRecipieCard()
    {
        _info.SetActive(false);
    }

    private void OnClickRecipie()
    {
        Player player = Player.Instance;
        // Switches the player into building, then hands the BuildingActivity component the current
        // recipe; before any recipe is chosen, this passes null.
        player.ForceSetActivity(typeof(BuildingActivity), null);
        player.GetComponent<BuildingActivity>().SetRecipie = _currentBuildingRecipe;
        Close();
    }
    private void ChangeToDefaultCategory()
    {
        // Turns on the first tab and turns off the rest; an empty list leaves
        // _currentActiveCategory null.
        for (int i = 0; i < _categories.Count; ++i)
        {
            if (i == 0)
            {
                _categories[i].SetOn(true);
                _currentActiveCategory = _categories[i];
            }
            else
            {
                _categories[i].SetOn(false);
            }
        }
    }
    private void AddEventToAllCategory()
    {
        foreach (var cat in _categories)
        {
            // Assigning replaces any handler the tab held, so repeated calls do not stack.
            cat.OnClickEvent = OnClickCategoryEvent;
            cat.SetGUIBuilding = this;
        }
    }
    private void OnClickCategoryEvent()
    {
        foreach (var cat in _categories)
            cat.SetOn(false);
    }
    private void OnClickDestroy()
    {
        Player.Instance.ForceSetActivity(typeof(DestroyBuildingActivity), null);
        Close();
    }
    private void OnClickElectricity()
    {
        Player.Instance.ForceSetActivity(typeof(SetupElectricityActivity), null);
        Close();
    }

    private void OnPreviousCategory()
    {
        ControllerNavigationElement electricityButtonNavigation = _electricityButton.GetComponent<ControllerNavigationElement>();
        ControllerNavigationElement destroyButtonNavigation = _destroyButton.GetComponent<ControllerNavigationElement>();

        // The left bumper walks the ring destroy, electricity, first tab … last tab backwards:
        // destroy goes to the last tab, electricity to destroy, the first tab to electricity,
        // otherwise one tab back.
        if (destroyButtonNavigation.IsSelected())
        {
            _categories[_categories.Count - 1].SetOn(true);
            _currentActiveCategory = _categories[_categories.Count - 1];
            // The tab must be current before RefreshCategory filters by it and
            // SetupControllerNavigation chains the newly visible buttons.
            _currentActiveCategory.OnPointerDown(null);
            RefreshCategory();
            SetupControllerNavigation();
        }
        else if (electricityButtonNavigation.IsSelected())
        {
            nl.Select(destroyButtonNavigation, true);
        }
        else if (_currentActiveCategory == _categories[0])
        {
            nl.Select(electricityButtonNavigation, true);
        }
        else
        {
            for (int i = 0; i < _categories.Count; ++i)
            {
                if (_categories[i] == _currentActiveCategory)
                {
                    // With tabs 0 to 3 and tab 2 active, tab 1 becomes the only one turned on.
                    int activeCategoryNumber = i - 1;
                    if (activeCategoryNumber < 0)
                    {
                        activeCategoryNumber = _categories.Count - 1;
                    }

                    for (int j = 0; j < _categories.Count; ++j)
                    {
                        if (j == activeCategoryNumber)
                        {
                            _categories[j].SetOn(true);
                            _currentActiveCategory = _categories[j];
                        }
                        else
                        {
                            _categories[j].SetOn(false);
                        }
                    }
                    _currentActiveCategory.OnPointerDown(null);
                    RefreshCategory();
                    SetupControllerNavigation();
                    // Returns once the active tab is found; if it is not in the list, nothing
                    // changes.
                    return;
                }
            }
        }
    }

    private void OnNextCategory()
    {
        ControllerNavigationElement electricityButtonNavigation = _electricityButton.GetComponent<ControllerNavigationElement>();
        ControllerNavigationElement destroyButtonNavigation = _destroyButton.GetComponent<ControllerNavigationElement>();

        // The right bumper walks the same ring forwards: destroy goes to electricity, electricity
        // to the first tab, the last tab to destroy, otherwise one tab on.
        if (destroyButtonNavigation.IsSelected())
        {
            nl.Select(electricityButtonNavigation, true);
        }
        else if (electricityButtonNavigation.IsSelected())
        {
            _categories[0].SetOn(true);
            _currentActiveCategory = _categories[0];
            _currentActiveCategory.OnPointerDown(null);
            RefreshCategory();
            SetupControllerNavigation();
        }
        else if (_currentActiveCategory == _categories[_categories.Count - 1])
        {
            nl.Select(destroyButtonNavigation, true);
        }
        else
        {
            for (int i = 0; i < _categories.Count; ++i)
            {
                if (_categories[i] == _currentActiveCategory)
                {
                    // With tabs 0 to 3 and tab 1 active, tab 2 is turned on and made current.
                    int activeCategoryNumber = i + 1;
                    if (activeCategoryNumber >= _categories.Count)
                    {
                        activeCategoryNumber = 0;
                    }

                    for (int j = 0; j < _categories.Count; ++j)
                    {
                        if (j == activeCategoryNumber)
                        {
                            _categories[j].SetOn(true);
                            _currentActiveCategory = _categories[j];
                        }
                        else
                        {
                            _categories[j].SetOn(false);
                        }
                    }
                    _currentActiveCategory.OnPointerDown(null);
                    RefreshCategory();
                    SetupControllerNavigation();
                    return;
                }
            }
        }
    }

    private void SetupControllerNavigation()
    {
        List<ControllerNavigationElement> elements = new List<ControllerNavigationElement>();

        // Uses the buttons left active by RefreshCategory, in child order, as the navigation list.
        for (int i = 0; i < _content.childCount; ++i)
        {
            Transform child = _content.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                elements.Add(child.GetComponent<ControllerNavigationElement>());
            }
        }

        // With no visible buttons, the previous chain and selection stay as they were.
        if (elements.Count == 0)
        {
            return;
        }

        if (nl)
        {
            nl.RefreshElements();
        }

        ControllerNavigationElement buttonBack = _backButton.GetComponent<ControllerNavigationElement>();

        // Builds a loop through the back button: with visible A, B, C, down runs A, B, C, back, A
        // and up runs back, C, B, A, back.
        for (int i = 0; i < elements.Count; ++i)
        {
            if (i == 0)
            {
                elements[i].m_NextUp = buttonBack;
            }
            else
            {
                elements[i].m_NextUp = elements[i - 1];
            }

            if (i + 1 < elements.Count)
            {
                elements[i].m_NextDown = elements[i + 1];
            }
            else
            {
                elements[i].m_NextDown = buttonBack;
            }
        }
        buttonBack.m_NextDown = elements[0];
        buttonBack.m_NextUp = elements[elements.Count - 1];

        nl.Select(elements[0], true);
    }
}
