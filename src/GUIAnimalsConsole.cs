/*
 * Builds a debug cheat console at startup. Start fills a fixed list of cheat categories. Only when
 * an AnimalsManager instance exists does it create, for each category, a header, a content panel
 * and one button per returned action wired to invoke that action. The backquote key hides the
 * window while it is active.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIAnimalsConsole : GUIWindow
{
    [SerializeField] private Transform _buttonListContent;
    [SerializeField] GameObject _buttonPrefab;
    [SerializeField] private GameObject _categoryPrefab;
    [SerializeField] private GameObject _contentPrefab;

    /// <summary>
    /// Categories appear in the list in the order they are added here, since each spawned object
    /// goes under the same parent.
    /// </summary>
    private List<CheatCategory> _cheatCategorys = new List<CheatCategory>();
    private AnimalsManager _animalsManager { get; set; } = null;

    private void Start()
    {
        _animalsManager = AnimalsManager.Instance;

        _cheatCategorys.Add(new PlayerCheats());
        _cheatCategorys.Add(new ItemCheats());       
        _cheatCategorys.Add(new TimeCheats());
        _cheatCategorys.Add(new CraftingStationCheats());
        _cheatCategorys.Add(new MarketCheats());
        _cheatCategorys.Add(new BuildingCheats());
        _cheatCategorys.Add(new FarmAnimalsCheats());
        _cheatCategorys.Add(new CatsAndDogsCheats());
        _cheatCategorys.Add(new ForestAnimalCheats());
        _cheatCategorys.Add(new SystemCheats());
        _cheatCategorys.Add(new TractorCheats());
        _cheatCategorys.Add(new BarCheats());
        _cheatCategorys.Add(new AppletreeCheats());
        _cheatCategorys.Add(new RifleCheats());
        _cheatCategorys.Add(new TwitterCheats());
        _cheatCategorys.Add(new WifeCheats());
        _cheatCategorys.Add(new FieldCheats());
        _cheatCategorys.Add(new FoodWipeCheats());
        _cheatCategorys.Add(new CameraShakeCheats());
        _cheatCategorys.Add(new CheatsTester());
        _cheatCategorys.Add(new AutoSaveCheats());

        // Without the manager the category objects are still constructed, but no UI is created.
        if (_animalsManager)
        {
            foreach (var category in _cheatCategorys)
            {
                Transform categoryContent = SpawnCategory(category.GetNameOfCategory);
                // Item1 of each pair is the button label and Item2 the callback; the foreach
                // variable is fresh per iteration, so each lambda calls its own action.
                foreach(var action in category.ReturnActions())
                CreateButton(action.Item1, categoryContent).onClick.AddListener(() => action.Item2.Invoke());
            }
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            gameObject.SetActive(false);
        }
    }

    private Transform SpawnCategory(string name)
    {
        // Header and content panel are separate siblings under the list, linked through
        // SetDropDownField on the SimpleDropDown of the header's first child.
        GameObject go = Instantiate(_categoryPrefab, _buttonListContent);
        // The label must sit on the first child of the header's first child, or this lookup fails.
        go.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = name;
        go.transform.localScale = Vector3.one;
        SimpleDropDown s = go.transform.GetChild(0).GetComponent<SimpleDropDown>();

        GameObject contentObject = Instantiate(_contentPrefab, _buttonListContent);
        contentObject.transform.localScale = Vector3.one;
        s.SetDropDownField = contentObject;
        contentObject.transform.parent = _buttonListContent;
        return contentObject.transform;
    }

    private Button CreateButton(string name, Transform parent)
    {
        GameObject go = Instantiate(_buttonPrefab, parent);
        go.name = name;
        // The button label is a legacy UI Text on the first child, unlike the TextMeshPro category
        // label.
        go.transform.GetChild(0).GetComponent<Text>().text = name;
        return go.GetComponent<Button>();
    }
}
