/*
 * Building-choice window. StartInit loads every PlaceBuildingScriptableObject from a Resources
 * folder named PlaceBuilding, creates one button per asset labelled with the asset's name, and
 * chains the buttons for controller navigation. Open fetches the player's ChooseBuildingActivity
 * and hooks the close button to end it, so Open must run before a recipe click. RefreshRecipieCard
 * stores a current recipe and shows its card, and any recipe button click builds whichever recipe
 * is stored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GUIPlaceBuilding : GUIWindow
{
    [Header("Buttons")]
    [SerializeField]
    private Button _closeButton;
    [SerializeField]
    private GameObject _buttonPrefab;
    [SerializeField]
    private Transform _content;

    [Header("Info")]
    [SerializeField]
    private GameObject _info;
    [SerializeField]
    private TextCodeToLabel _nameOfBuilding;

    private List<PlaceBuildingScriptableObject> _recipies;

    private ChooseBuildingActivity _chooseBuildingActivity { get; set; }
    private PlaceBuildingScriptableObject _currentRec { get; set; }



    public override void StartInit()
    {
        base.StartInit();

        // Button order follows the order in which LoadAll returns the assets.
        _recipies = Resources.LoadAll("PlaceBuilding", typeof(PlaceBuildingScriptableObject)).Cast<PlaceBuildingScriptableObject>().ToList();



        _info.SetActive(false);

        List<ControllerNavigationElement> elements = new List<ControllerNavigationElement>();

        foreach (PlaceBuildingScriptableObject recipie in _recipies)
        {
            GameObject button = Instantiate(_buttonPrefab, _content);
            // The prefab needs Normal/Text and Highlighted/Text children that carry
            // TextCodeToLabel; if either path is missing, Find returns null and the next Find
            // throws.
            TextCodeToLabel normalButtonText = button.transform.Find("Normal").Find("Text").GetComponent<TextCodeToLabel>();
            TextCodeToLabel highlightedButtonText = button.transform.Find("Highlighted").Find("Text").GetComponent<TextCodeToLabel>();
            // The asset's name serves as the localization text code for both button states.
            normalButtonText.SetTextCode = recipie.name;
            highlightedButtonText.SetTextCode = recipie.name;

            PlaceBuildingButton placeBuildingButton = button.GetComponent<PlaceBuildingButton>();
            placeBuildingButton.Init(this);
            placeBuildingButton.Recipie = recipie;
            // Every button shares one handler that builds _currentRec. The clicked recipe is built
            // only if it was stored first through RefreshRecipieCard.
            button.GetComponent<Button>().onClick.AddListener(OnClickRecipie);
            elements.Add(button.GetComponent<ControllerNavigationElement>());

        }

        ControllerNavigationElement lastStaticElement = _closeButton.GetComponent<ControllerNavigationElement>();
        // Builds a linear chain: the close button, then the recipes, then back to the close
        // button. A single recipe links down to the close button, and with no recipes the close
        // button keeps its own down link.
        for (int i = 0; i < elements.Count; i++)
        {
            if (i == 0)
            {
                elements[i].m_NextUp = lastStaticElement;
                elements[i].m_NextDown = elements.Count > 1 ? elements[i + 1] : lastStaticElement;
            }
            else if (i == elements.Count - 1)
            {
                elements[i].m_NextDown = lastStaticElement;
                elements[i].m_NextUp = elements[i - 1];
            }
            else
            {
                elements[i].m_NextDown = elements[i + 1];
                elements[i].m_NextUp = elements[i - 1];
            }
        }
        // The close button's up link is not changed here.
        if (elements.Count > 0)
            lastStaticElement.m_NextDown = elements[0];
    }

    public override void Open()
    {
        base.Open();

        _chooseBuildingActivity = Player.Instance.GetComponent<ChooseBuildingActivity>();

        // A new listener is added on every Open and never removed, so after three Opens one close
        // click calls EndActivity three times.
        _closeButton.onClick.AddListener(delegate 
        {
            if (_chooseBuildingActivity)
            {
                _chooseBuildingActivity.EndActivity();
            }
        });

        nl.OnActivated();

    }

    public void RefreshRecipieCard(PlaceBuildingScriptableObject recipie)
    {
        _info.SetActive(true);
        _currentRec = recipie;
        _nameOfBuilding.SetTextCode = recipie.name;
        _nameOfBuilding.ReloadLanguage();
    }

    /// <summary>
    /// This hides the card but keeps _currentRec, so a later click still builds that recipe.
    /// </summary>
    public void CloseRecipieCard()
    {
        _info.SetActive(false);
    }

    private void OnClickRecipie()
    {
        // Uses the activity fetched in Open and the recipe last stored by RefreshRecipieCard.
        _chooseBuildingActivity.BuildObject(_currentRec);
    }
}
