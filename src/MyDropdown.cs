/*
 * Shows a custom dropdown of items, each drawn as a button with market price arrows and an
 * influence value. Callers fill it with ClearOptions followed by one AddOption per item. They can
 * then call SetupControllerNavigation to link the buttons into a wrap-around vertical list.
 * Picking an option runs the caller's action and then copies that option's label, icon and arrows
 * onto the drop button and closes the panel. _isMouseInDropdown is only changed through
 * SetIsMouseInDropdown; while it is false, a held left mouse button closes the panel on every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class MyDropdown : MonoBehaviour
{
    [SerializeField] private Button _dropButton;
    [SerializeField] private GameObject _dropPanel;
    [SerializeField] private GameObject _buttonPrefab;
    [SerializeField] private GameObject _listContent;
    private bool _isMouseInDropdown = false;
    /// <summary>
    /// Option buttons in the order they were added; index 0 is the one that gets controller focus
    /// when the panel opens.
    /// </summary>
    List<PanelButton> m_OptionButtons = new List<PanelButton>();

    public Button GetDropButton => _dropButton;
    public bool SetIsMouseInDropdown { set { _isMouseInDropdown = value; } }
    public bool GetIsMouseInDropdown { get { return _isMouseInDropdown; } }

    void Awake()
    {
        _dropPanel.SetActive(false);
        // Each click on the drop button opens the panel if it is hidden and hides it if it is
        // shown.
        _dropButton.onClick.AddListener(() =>
        {
            ActivateDropPanel(!_dropPanel.activeSelf);
        });
    }

    void Update()
    {
        // GetMouseButton is true for every frame the button is held, not only the frame it is
        // pressed.
        if(Input.GetMouseButton(0) && !_isMouseInDropdown)
        {
            ActivateDropPanel(false);
        }
    }

    public void ClearOptions()
    {
        // Destroy takes effect at the end of the frame, so the children still count until then;
        // the list of buttons is cleared at once.
        for(int i = _listContent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(_listContent.transform.GetChild(i).gameObject);
        }
        m_OptionButtons.Clear();
    }

    public void AddOption(ItemData itemData, Action<int> eve)
    {
        GameObject go = Instantiate(_buttonPrefab);
        PanelButton panelButton = go.GetComponent<PanelButton>();
        panelButton.SetCodeLabel(itemData.Name);
        panelButton.SetSprite(itemData.Icon);
        m_OptionButtons.Add(panelButton);
        // Setting transform.parent keeps the world transform, so the local scale is reset to one
        // afterwards.
        go.transform.parent = _listContent.transform;
        go.transform.localScale = Vector3.one;
        MarketManager marketManager = MarketManager.Instance;

        // Arrow code: 2 means double up, 1 up, -1 down and -2 double down. It stays 0 when the
        // player has not checked the board or the item is not in the market.
        int arrowIndex = 0;
        if (marketManager.GetPlayerCheckedBoard && marketManager.IsItemInMarketBase(itemData))
        {
            if (marketManager.GetIsPriceGreen(itemData))
            {
                if(marketManager.GetIsPriceDoubleUp(itemData))
                {
                    arrowIndex = 2;
                }
                else
                {
                    arrowIndex = 1;
                }
                
            }
            else
            {
                if(marketManager.GetIsPriceDoubleDown(itemData))
                {
                    arrowIndex = -2;
                }
                else
                {
                    arrowIndex = -1;
                }
                
            }
        }
        else
        {
            arrowIndex = 0;
        }

        panelButton.SetupArrows(arrowIndex);
        panelButton.SetupInflu(MarketManager.Instance.GetPlayerImpactRatioForItemData(itemData));

        // The += builds a new combined delegate, leaving the caller's delegate as it was. On
        // click, the caller's action runs first, then the drop-button update; the int argument is
        // ignored by the lambda.
        eve += new Action<int>((number) =>
        {
            PanelButton dropButtonPanelButton = _dropButton.GetComponent<PanelButton>();
            dropButtonPanelButton.SetCodeLabel(itemData.Name);
            dropButtonPanelButton.SetSprite(itemData.Icon);
            dropButtonPanelButton.RefreshCodeLabel();
            dropButtonPanelButton.SetupArrows(arrowIndex);
            GUIManager.Instance.Map.RefreshPlotAreasIcons();
            ActivateDropPanel(false);
        });
        panelButton.OnPointClick += eve;
    }

    public void ActivateDropPanel(bool b)
    {
        _dropPanel.SetActive(b);

        // Focus only moves when controller support is active and options exist. Opening the panel
        // selects the first option, and closing it returns focus to the drop button.
        if(ControllerSupport.Instance.IsActive() && m_OptionButtons.Count > 0)
        {
            ControllerNavigation conNav = GetComponentInParent<ControllerNavigation>();

            if(conNav != null)
            {
                if(b)
                {
                    conNav.Select(m_OptionButtons[0].GetComponent<ControllerNavigationElement>());
                }
                else
                {
                    conNav.Select(_dropButton.GetComponent<ControllerNavigationElement>());
                }
            }
        }
    }

    public void SetupControllerNavigation()
    {
        // Links wrap around. With three options, option 0 goes up to option 2, and option 2 goes
        // down to option 0.
        for(int i = 0; i < m_OptionButtons.Count; ++i)
        {
            ControllerNavigationElement x = m_OptionButtons[i].GetComponent<ControllerNavigationElement>();
            x.m_bDeselectAllOnConfirm = false;

            int nextIndex = i + 1;
            if(nextIndex >= m_OptionButtons.Count)
            {
                nextIndex = 0;
            }

            int prevIndex = i - 1;
            if (prevIndex < 0)
            {
                prevIndex = m_OptionButtons.Count - 1;
            }

            ControllerNavigationElement xDown = m_OptionButtons[nextIndex].GetComponent<ControllerNavigationElement>();
            ControllerNavigationElement xUp = m_OptionButtons[prevIndex].GetComponent<ControllerNavigationElement>();

            x.m_NextDown = xDown;
            x.m_NextUp = xUp;

            // Only the first option is flagged with m_bFirst.
            if(i == 0)
            {
                x.m_bFirst = true;
            }
        }
    }
}
