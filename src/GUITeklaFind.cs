/*
 * Shows a window that lists the player's tame livestock types and the vehicle types present in the
 * scene as buttons, split into two categories. Clicking a button charges 100 money, switches the
 * map markers to that animal or vehicle, closes every window, opens the map and has the Tekla_Old
 * NPC speak. StartInit must run before Open: it fills the type-to-key tables, wires the category
 * toggles and initialises the markers. Each category switch hides the buttons of other categories,
 * creates or reactivates this category's buttons, then rebuilds the controller navigation chain.
 * Buttons are created once per key and only toggled active on later visits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using System.Collections.Generic;

public class GUITeklaFind : GUIWindow
{
    [Header("Buttons")]
    [SerializeField] private Button _backButton;
    /// <summary>
    /// Must carry a PanelButton component, because each instance is read through
    /// GetComponent&lt;PanelButton&gt;.
    /// </summary>
    [SerializeField] private GameObject _buttonPrefab;

    [Header("Categories")]
    [SerializeField] private List<ToggleCategoryDefault> _categories;
    /// <summary>
    /// Set by OnClickCategoryEvent and the bumper handlers. RefreshCategoryContent reads it, so a
    /// category must be chosen before that method runs.
    /// </summary>
    private ToggleCategoryDefault _currentActiveCategory;
    private AnimalsManager _animalsManager;

    [Header("")]
    [SerializeField] private Transform _content;
    private TeklaMarkers _teklaMarkers;
    private AINPC _tekla;
    /// <summary>
    /// Maps each animal component type to one key, which serves as the localization key and as the
    /// key into the button cache below. The public getter returns this same dictionary.
    /// </summary>
    private Dictionary<Type, string> _typeAndNameAnimal = new();
    public Dictionary<Type, string> GetTypeAndNameAnimal => _typeAndNameAnimal;
    /// <summary>
    /// One cached button per animal key, reused every time the window is opened.
    /// </summary>
    private readonly Dictionary<string , PanelButton> _bindNameAndHisPanelButton = new ();

    private Dictionary<Type, string> _typeAndNameVehicles = new();
    public Dictionary<Type, string> GetTypeAndNameVehicles => _typeAndNameVehicles;

    /// <summary>
    /// Same cache for vehicle buttons, keyed by the vehicle names from _typeAndNameVehicles.
    /// </summary>
    private Dictionary<string , PanelButton> _bindNameVehiclesAndPanelButton = new ();

    private Player _player;
    
    public override void StartInit()
    {
        base.StartInit();

        _animalsManager = AnimalsManager.Instance;
        _teklaMarkers = GUIManager.Instance.Map.TeklaMarkers;
        _player = Player.Instance;

        _backButton.onClick.AddListener(Close);

        SetEventsToCategories();

        // Dictionary.Add throws on a duplicate key, so StartInit can only run once per instance.
        _typeAndNameAnimal.Add(typeof(AIPig), "Pig");
        _typeAndNameAnimal.Add(typeof(AICowV2_0), "Cow");
        _typeAndNameAnimal.Add(typeof(AIGoat), "Goat");
        _typeAndNameAnimal.Add(typeof(AISheep), "Sheep");
        _typeAndNameAnimal.Add(typeof(AIHorseV2_0), "Horse");
        _typeAndNameAnimal.Add(typeof(AIChickenV2), "Chicken");
        _typeAndNameAnimal.Add(typeof(AIDog), "Dog");
        _typeAndNameAnimal.Add(typeof(AICat), "Cat");

        _typeAndNameVehicles.Add(typeof(Bike), "VehicleBike");
        _typeAndNameVehicles.Add(typeof(SmallCart), "VehicleSmallCart");
        _typeAndNameVehicles.Add(typeof(Cart), "VehicleCart");
        _typeAndNameVehicles.Add(typeof(Tractor), "Tractor");
        _typeAndNameVehicles.Add(typeof(Plow), "VehiclePlow");
        _typeAndNameVehicles.Add(typeof(Mower), "VehicleMower");
        _typeAndNameVehicles.Add(typeof(PlowBig), "VehiclePlowBig");
        _typeAndNameVehicles.Add(typeof(Seeder), "VehicleSeeder");
        _typeAndNameVehicles.Add(typeof(Digger), "VehicleDigger");
        _typeAndNameVehicles.Add(typeof(ManureSpreader), "VehicleManureSpreader");        
        _typeAndNameVehicles.Add(typeof(EnginePortableFueled), "Engine_S60");
        _typeAndNameVehicles.Add(typeof(Thresher), "VehicleThresher");
        _typeAndNameVehicles.Add(typeof(Motorcycle), "Motorcycle");
        _typeAndNameVehicles.Add(typeof(Boat), "Boat");
        // Harvester is registered only if the quest reports it available at the moment StartInit
        // runs.
        if (QuestManager.Instance.IsHarvesterAvailable()) _typeAndNameVehicles.Add(typeof(Harvester), "Harvester");
        _typeAndNameVehicles.Add(typeof(Cultivator), "VehicleCultivator");
        _typeAndNameVehicles.Add(typeof(Pathmaker), "VehiclePathmaker");
        _typeAndNameVehicles.Add(typeof(Barrowlike), "VehicleWheelBarrow");

        _teklaMarkers.Init();
    }

    public override void Open()
    {
        base.Open();
        // Each opening starts on the first category, the animal list.
        ChangeToDefaultCategory();

        nl.OnActivated();
        // Bumper subscriptions are removed again in Close, so repeated open and close cycles do
        // not stack handlers.
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnPreviousCategory;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnNextCategory;

        Player.Instance.InputBasedMovementController.SetSneakingBlocked = true;
    }

    public override void Close()
    {
        base.Close();

        // Without a player the rest of the teardown is skipped.
        if (Player.Instance == null)
        {
            return;
        }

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

    private void Update()
    {
        // The EQ action or the Escape key closes the window on any frame this component updates.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || (Input.GetKeyDown(KeyCode.Escape)))
        {
            Close();
        }
    }

    /// <summary>
    /// Goes through the manager's per-type lists of active animals. For a non-empty list, only the
    /// first animal's IsWild flag is checked, and that flag decides for the whole type. AIFluffy is
    /// excluded. An empty list hides any button already made for that type. index tags new buttons
    /// with their category.
    /// </summary>
    private void SetupAnimals(int index)
    {
        foreach (KeyValuePair<Type, List<GameObject>> animalByTypeActiveList in _animalsManager.GetAnimalActiveLists)
        {
            if(animalByTypeActiveList.Value.Count > 0)
            {
                if (!animalByTypeActiveList.Value[0].GetComponent<AIAnimal2_0>().IsWild && animalByTypeActiveList.Key != typeof(AIFluffy))
                {
                    // Any tame, non-AIFluffy type with animals must have an entry in
                    // _typeAndNameAnimal, otherwise this indexer throws KeyNotFoundException.
                    string nameBind = _typeAndNameAnimal[animalByTypeActiveList.Key];

                    if (!_bindNameAndHisPanelButton.ContainsKey(nameBind))
                    {
                        PanelButton instance = Instantiate(_buttonPrefab, _content).GetComponent<PanelButton>();

                        _bindNameAndHisPanelButton.Add(nameBind, instance);
                        instance.Index = index;
                        instance.SetText(LocalizedTexts.Get(nameBind));
                        instance.gameObject.AddComponent<ControllerNavigationElement>().m_bDeselectAllOnConfirm = false;
                        // The lambda captures nameBind. When CheckMoney fails, the marker mode
                        // stays as it is and the window stays open.
                        instance.OnPointClick += _ =>
                                                 {
                                                     if (!CheckMoney())
                                                     {
                                                         return;
                                                     }

                                                     _teklaMarkers.ChangeToAnimalMode(nameBind);
                                                     GeneralPanelButtonEvent();
                                                 };
                    }
                    else
                    {
                        _bindNameAndHisPanelButton[nameBind].gameObject.SetActive(true);
                    }
                }
                else
                {
                    continue;
                }
            }
            else
            {
                // Empty lists may belong to types with no entry in the table, hence the
                // ContainsKey guard here that the branch above does not use.
                if (_typeAndNameAnimal.ContainsKey(animalByTypeActiveList.Key))
                {
                    string nameBind = _typeAndNameAnimal[animalByTypeActiveList.Key];
                    
                    if (_bindNameAndHisPanelButton.ContainsKey(nameBind))
                    {
                        _bindNameAndHisPanelButton[nameBind].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls FindObjectsOfType once per registered vehicle type on every visit to the category. A
    /// type with at least one scene object gets its button shown or created, and a type with none
    /// has its cached button hidden.
    /// </summary>
    private void SetupVehicles(int index)
    {
        foreach (KeyValuePair<Type, string> bindTypeVehiclesAndNameVehicles in _typeAndNameVehicles)
        {
            if (Object.FindObjectsOfType(bindTypeVehiclesAndNameVehicles.Key).Length != 0)
            {
                CheckListVehicleTypes(index, bindTypeVehiclesAndNameVehicles.Value);
            }
            else
            {
                if (_bindNameVehiclesAndPanelButton.ContainsKey(bindTypeVehiclesAndNameVehicles.Value))
                {
                    _bindNameVehiclesAndPanelButton[bindTypeVehiclesAndNameVehicles.Value].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Reactivates the cached button for this vehicle key, or creates one the first time. The click
    /// handler follows the same money-then-marker path as the animal buttons.
    /// </summary>
    private void CheckListVehicleTypes(int index, string nameOfVehicle)
    {
        if (_bindNameVehiclesAndPanelButton.ContainsKey(nameOfVehicle))
        {
            _bindNameVehiclesAndPanelButton[nameOfVehicle].gameObject.SetActive(true);
        }
        else
        {
            PanelButton instance = Instantiate(_buttonPrefab, _content).GetComponent<PanelButton>();

            instance.Index = index;
            instance.SetText(LocalizedTexts.Get(nameOfVehicle));
            _bindNameVehiclesAndPanelButton.Add(nameOfVehicle, instance);
            instance.gameObject.AddComponent<ControllerNavigationElement>().m_bDeselectAllOnConfirm = false;
            instance.OnPointClick += _ =>
                                     {
                                         if (!CheckMoney())
                                         {
                                             return;
                                         }

                                         _teklaMarkers.ChangeToVehiclesMode(nameOfVehicle);
                                         GeneralPanelButtonEvent();
                                     };
        }
    }

    /// <summary>
    /// Looks the NPC up by name on first use and keeps the component for later speech.
    /// </summary>
    private void CheckTeklaAI()
    {
        if (_tekla == null)
        {
            _tekla = NPCDelayedBuffer.Instance.GetNPCByName("Tekla_Old", true).GetComponent<AINPC>();
        }
    }

    #region other

    /// <summary>
    /// Shared click outcome. All windows close first, including this one, and then the map opens,
    /// so the player ends up on the map. Tekla then speaks and the service time is refreshed.
    /// </summary>
    private void GeneralPanelButtonEvent()
    {
        GUIManager.Instance.CloseAllWindows();
        GUIManager.Instance.Map.Open();

        CheckTeklaAI();
        _tekla.SpeakAblity.Speak(LocalizedTexts.Get("Tekla_Markers_24"));

        TeklaMarkers.Instance.RefreshTimeLastService();
    }

    private void ChangeToDefaultCategory()
    {
        // OnClickCategoryEvent switches every toggle off, so the first toggle is switched back on
        // afterwards.
        OnClickCategoryEvent(0);

        _categories[0].SetOn(true);
    }

    private void SetEventsToCategories()
    {
        for (int i = 0; i < _categories.Count; i++)
        {
            var category = _categories[i];
            category.OnClickEvent += OnClickCategoryEvent;
            // Index is the list position, and OnClickEvent passes it back to OnClickCategoryEvent.
            category.Index = i;
        }
    }

    /// <summary>
    /// Clears every toggle, stores the chosen category and hides buttons that belong to other
    /// categories. It then fills the category: 0 builds animals and 1 builds vehicles, while any
    /// other index only filters. Navigation is rebuilt last so it sees the final set of active
    /// buttons.
    /// </summary>
    private void OnClickCategoryEvent(int index)
    {
        foreach (var category in _categories)
        {
            category.SetOn(false);
        }

        _currentActiveCategory = _categories[index];

        RefreshCategoryContent();

        if (index == 0)
        {
            SetupAnimals(0);
        }
        else if (index == 1)
        {
            SetupVehicles(1);
        }

        SetupControllerNavigation();
    }

    /// <summary>
    /// Shows a button only when its Index equals the active category's sibling index under its
    /// parent. For example, with the vehicle toggle at sibling index 1, buttons tagged 0 are
    /// hidden. This works only while sibling order matches list order.
    /// </summary>
    public void RefreshCategoryContent()
    {
        foreach (Transform panelButton in _content)
        {
            if (panelButton.GetComponent<PanelButton>().Index == _currentActiveCategory.transform.GetSiblingIndex())
            {
                panelButton.gameObject.SetActive(true);
            }
            else
            {
                panelButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Charges a flat 100. With 150 money the player keeps 50 and the call returns true. With 99
    /// nothing is charged and Tekla says one of four messages, because Random.Range with ints
    /// excludes the upper bound and so yields 1 to 4.
    /// </summary>
    private bool CheckMoney()
    {
        if (_player.GetMoney >= 100)
        {
            _player.ChangeMoneyViaGameMechanic(-100);
            return true;
        }
        
        int messageNumber = Random.Range(1, 5);
        CheckTeklaAI();
        _tekla.SpeakAblity.Speak(LocalizedTexts.Get($"Shop_CannotAfford_{messageNumber}"));
        
        return false;
    }

    #endregion

    #region controller

    /// <summary>
    /// Moves one category back and wraps around. With two categories, index 0 goes to 1. Invoking
    /// OnClickEvent runs the subscribed OnClickCategoryEvent, which rebuilds the content for the
    /// new category.
    /// </summary>
    private void OnPreviousCategory()
    {
        for (int i = 0; i < _categories.Count; i++)
        {
            if (_categories[i] == _currentActiveCategory)
            {
                int index = i - 1;

                if (index < 0)
                {
                    index = _categories.Count - 1;
                }

                for (int j = 0; j < _categories.Count; j++)
                {
                    if (j == index)
                    {
                        _categories[j].SetOn(true);
                        _currentActiveCategory = _categories[j];
                    }
                    else
                    {
                        _categories[j].SetOn(false);
                    }
                }
                
                _currentActiveCategory.OnClickEvent?.Invoke(_currentActiveCategory.Index);
                _currentActiveCategory.OnPointerDown(null);
                
                RefreshCategoryContent();
                SetupControllerNavigation();
                
                return;
            }
        }
    }

    /// <summary>
    /// Moves one category forward and wraps from the last back to 0. The rest matches
    /// OnPreviousCategory.
    /// </summary>
    private void OnNextCategory()
    {
        for (int i = 0; i < _categories.Count; i++)
        {
            if (_categories[i] == _currentActiveCategory)
            {
                int index = i + 1;

                if (index >= _categories.Count)
                {
                    index = 0;
                }

                for (int j = 0; j < _categories.Count; j++)
                {
                    if (j == index)
                    {
                        _categories[j].SetOn(true);
                        _currentActiveCategory = _categories[j];
                    }
                    else
                    {
                        _categories[j].SetOn(false);
                    }
                }
                
                _currentActiveCategory.OnClickEvent?.Invoke(_currentActiveCategory.Index);
                _currentActiveCategory.OnPointerDown(null);
                
                RefreshCategoryContent();
                SetupControllerNavigation();
                
                return;
            }
        }
    }

    /// <summary>
    /// Chains the active buttons vertically in sibling order, with the back button closing both
    /// ends. Example with buttons A, B and C: Back goes down to A; A goes up to Back and down to B;
    /// B goes up to A and down to C; C goes up to B and down to Back. A single button points up and
    /// down to Back. Every button needs a ControllerNavigationElement, which is added when the
    /// button is created.
    /// </summary>
    private void SetupControllerNavigation()
    {
        // find all active block buttons
        List<ControllerNavigationElement> panelButtons = new List<ControllerNavigationElement>();

        for (int i = 0; i < _content.childCount; i++)
        {
            Transform child = _content.GetChild(i);

            if (child.gameObject.activeSelf)
            {
                panelButtons.Add(child.GetComponent<ControllerNavigationElement>());
            }
        }

        // early out in case there are no blocks
        if (panelButtons.Count == 0)
        {
            // With no buttons, the back button keeps its previous down link and nothing is
            // selected.
            return;
        }

        ControllerNavigationElement backButton = _backButton.GetComponent<ControllerNavigationElement>();

        // use back button as either top or bottom nav
        for (int i = 0; i < panelButtons.Count; i++)
        {
            if (i == 0)
            {
                panelButtons[i].m_NextUp = backButton;
                panelButtons[i].m_NextDown = panelButtons.Count > 1 ? panelButtons[i + 1] : backButton;
            }
            else if (i == panelButtons.Count - 1)
            {
                panelButtons[i].m_NextDown = backButton;
                panelButtons[i].m_NextUp = panelButtons[i - 1];
            }
            else
            {
                panelButtons[i].m_NextDown = panelButtons[i + 1];
                panelButtons[i].m_NextUp = panelButtons[i - 1];
            }
        }

        // back button leads down to the first element
        backButton.m_NextDown = panelButtons[0];

        // Selection starts on the back button after each rebuild.
        nl.Select(backButton, true);
    }

    #endregion
}
