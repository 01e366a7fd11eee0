/*
 * Builds a market list with one price label per product, grouped two per row, and keeps each
 * label's price, trend code and player impact in step with MarketManager. Start creates the rows,
 * filters them to the active category and subscribes price refreshes to the manager's events. Open
 * refreshes impact and hooks controller bumper and up/down actions, and Close unhooks them.
 * Category toggles change through clicks or bumpers. The active toggle's sibling index selects
 * which rows stay visible, so toggle order must follow the item type values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIMarket : GUIWindow
{
    [Header ("Buttons")]
    [SerializeField] private GameObject                 _dataRepresentPrefab;
    [SerializeField] private Transform                  _content;
    [SerializeField] private Button                     _backButton;

    [Header ("Categories")]
    [SerializeField] private List<ToggleCategoryMarket> _categories;
    
    [Header("List")]
    [SerializeField] private ScrollRect                 m_ListRect = null;

    /// <summary>
    /// Every created label in creation order; both refresh loops walk it by index.
    /// </summary>
    private EfficientDatabase<MarketLabel>              _marketLabels;

    private MarketManager                               _marketManager;
    
    /// <summary>
    /// Toggle whose sibling index decides which rows RefreshCategory shows. ChangeToDefaultCategory
    /// sets it to the first toggle, SetCategory sets it from outside, and the bumper handlers move
    /// it.
    /// </summary>
    private ToggleCategoryMarket                        _currentActiveCategory { get; set; }
    public ToggleCategoryMarket                         SetCategory { set => _currentActiveCategory = value; }

    private void                                        Awake()
    {
        _marketLabels = new EfficientDatabase<MarketLabel>(500, "");
    }

    private void                                        Start()
    {
        // SetupAllItems also assigns _marketManager, so it has to run before the event
        // subscriptions below.
        SetupAllItems();
        RefreshCategory();

        // Events
        _marketManager.OnGenerateNewPrice += RefreshPrices;
        _marketManager.OnRefreshPlayerImpact += RefreshPrices;

        // Labels have no price or impact data until these first refreshes run.
        RefreshPrices();
        RefreshPlayerImpact();
    }

    /// <summary>
    /// Recomputes every label's price and trend code, then logs the pass time in milliseconds. It
    /// uses real time since startup, so time scale changes do not skew the measurement.
    /// </summary>
    public void                                         RefreshPrices()
    {
        float tmpTime = Time.realtimeSinceStartup;
        for (int i = 0; i < _marketLabels.GetNumberOfObjects; i++)
        {
            MarketLabel label = _marketLabels[i];
            ItemData itemData = label.GetItemData;
            int trend = 0;

            // Trend code is 2 when the price is green and doubly up, 1 when only green, -2 when
            // not green and doubly down, and -1 otherwise. The double-up check runs only for green
            // prices, so a non-green price never gets 2.
            if (_marketManager.GetIsPriceGreen(itemData))
            {
                if (_marketManager.GetIsPriceDoubleUp(itemData))
                    trend = 2;
                else
                    trend = 1;
            }
            else if (_marketManager.GetIsPriceDoubleDown(itemData))
                trend = -2;
            else
                trend = -1;
            label.SetupPrice(_marketManager.GetCurrentPriceForItemData(itemData), trend);
        }
        tmpTime = Time.realtimeSinceStartup - tmpTime;
        tmpTime *= 1000;
        Debug.Log(string.Format("GUI Market, Refresh price took: {0} ms", tmpTime));
    }

    /// <summary>
    /// Pushes each item's player impact ratio into its label; Start and every Open call it.
    /// </summary>
    public void                                         RefreshPlayerImpact()
    {
        for (int i = 0; i < _marketLabels.GetNumberOfObjects; i++)
        {
            MarketLabel label = _marketLabels[i];
            ItemData itemData = label.GetItemData;

            float ratio = _marketManager.GetPlayerImpactRatioForItemData(itemData);
            label.SetImpact(ratio);
        }
    }

    /// <summary>
    /// Wires the back button and category toggles, then turns on the first toggle so a category is
    /// active before the list is filtered.
    /// </summary>
    public override void                                StartInit()
    {
        base.StartInit();
        _backButton.onClick.AddListener(Close);
        
        AddEventToAllCategory();
        ChangeToDefaultCategory();
    }

    public override void                                Open()
    {
        base.Open();
        RefreshPlayerImpact();

        nl.OnActivated();
        
        // These handlers are removed in Close, so opening twice without a Close in between adds
        // them twice.
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnPreviousCategory;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnNextCategory;
        ControllerSupport.Instance.OnDownActionEvent += OnScrollDown;
        ControllerSupport.Instance.OnUpActionEvent += OnScrollUp;

        // Sneaking stays blocked while the market is open and is unblocked again in Close.
        Player.Instance.InputBasedMovementController.SetSneakingBlocked = true;
    }

    public override void                                Close()
    {
        base.Close();
        // With no player, the rest of the teardown is skipped, including unhooking controller
        // events and closing the info window.
        if (Player.Instance == null)
        {
            return;
        }

        WatchMarketBoardActivity markerActivity = Player.Instance.GetComponent<WatchMarketBoardActivity>();
        if (markerActivity)
        {
            markerActivity.EndActivity ();
        }

        if (nl)
        {
            nl.OnDeactivated();
            nl.ClearAllSelections();
        }

        // A destroyed Unity object tests as false, so this check keeps unsubscribing away from a
        // destroyed controller singleton.
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnLeftBumperActionEvent -= OnPreviousCategory;
            ControllerSupport.Instance.OnRightBumperActionEvent -= OnNextCategory;
            ControllerSupport.Instance.OnDownActionEvent -= OnScrollDown;
            ControllerSupport.Instance.OnUpActionEvent -= OnScrollUp;
        }

        if (Player.Instance)
        {
            Player.Instance.InputBasedMovementController.SetSneakingBlocked = false;
        }

        // The info window closes together with the market; GUIMarketInfoEQ.Open is what opens the
        // market once the board was checked.
        GUIManager.Instance.GUIMarketInfoEQ.Close();
    }

    private void                                        Update()
    {
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || Input.GetKeyDown(KeyCode.Escape))
            Close();
    }

    /// <summary>
    /// Shows only rows whose item type number equals the active toggle's sibling index. For
    /// example, if the active toggle is the second child (index 1), only rows with ItemTy cast to 1
    /// stay active. Every child of _content needs a MarketGUIHolder, and _currentActiveCategory
    /// must already be set.
    /// </summary>
    public void                                         RefreshCategory()
    {
        foreach (Transform child in _content)
        {
            if ((int)child.GetComponent<MarketGUIHolder>().ItemTy == _currentActiveCategory.transform.GetSiblingIndex())
                child.gameObject.SetActive(true);
            else
                child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Creates one label per product, with one open-row slot per item type. The first product of a
    /// type creates a row and leaves it in the slot; the second joins it and empties the slot. For
    /// example, three type-0 products give row A with two labels and row B with one.
    /// </summary>
    private void                                        SetupAllItems()
    {
        _marketManager = MarketManager.Instance;
        GameObject holder = null;
        // Indexed by the item type cast to int, so only type values 0 to 2 fit.
        GameObject[] holdersForThree = new GameObject[3];

        foreach (ProductData item in _marketManager.GetProducts)
        {
            GameObject instanceGo = null;
            ItemType itemType = item.GetItemData.ItemType;
            holder = holdersForThree[(int)itemType];
            if (holder == null)
            {
                // Make new holder
                holder = new GameObject("Holder");
                holdersForThree[(int)itemType] = holder;
                MarketGUIHolder guiHolder = holder.AddComponent<MarketGUIHolder>();
                HorizontalLayoutGroup layoutGroup = holder.AddComponent<HorizontalLayoutGroup>();
                guiHolder.ItemTy = item.GetItemData.ItemType;
                // Children keep their own size and are laid out left to right, 15 units apart,
                // from the middle left.
                layoutGroup.spacing = 15;
                layoutGroup.childAlignment = TextAnchor.MiddleLeft;
                layoutGroup.childControlWidth = false;
                layoutGroup.childControlHeight = false;
                layoutGroup.childScaleHeight = true;
                layoutGroup.childScaleWidth = true;
                layoutGroup.childForceExpandHeight = false;
                layoutGroup.childForceExpandWidth = false;
                holder.transform.SetParent(_content);
                // SetParent keeps world scale by default, which would leave a non-unit local scale
                // under a scaled canvas, so the scale is reset here.
                holder.transform.localScale = Vector3.one;

                instanceGo = Instantiate(_dataRepresentPrefab, holder.transform);
            }
            else
            {
                instanceGo = Instantiate(_dataRepresentPrefab, holder.transform);
                holdersForThree[(int)itemType] = null;
            }

            MarketLabel label = instanceGo.GetComponent<MarketLabel>();
            ItemData itemData = item.GetItemData;
            label.SetWithItemData(itemData);
            // Labels are registered in product order, which is the order both refresh loops visit.
            _marketLabels.AddToDatabase(label);
        }
    }

    private void                                        AddEventToAllCategory()
    {
        foreach (ToggleCategoryMarket cat in _categories)
        {
            // Assignment replaces any earlier click handler on the toggle.
            cat.OnClickEvent = OnClickCategoryEvent;
            cat.SetGUIMarket = this;
        }
    }

    /// <summary>
    /// Turns every toggle off, including the one that was clicked.
    /// </summary>
    private void                                        OnClickCategoryEvent()
    {
        foreach (ToggleCategoryMarket cat in _categories)
        {
            cat.SetOn(false);
        }
    }

    private void                                        ChangeToDefaultCategory()
    {
        for (int i = 0; i < _categories.Count; i++)
        {
            if (i == 0)
            {
                _categories[i].SetOn(true);
                _currentActiveCategory = _categories[i];
            }
            else
                _categories[i].SetOn(false);
        }
    }
    /// <summary>
    /// Steps to the previous toggle with wraparound: with three toggles and the first active,
    /// nextID becomes -1 and wraps to 2. Nothing happens if the active toggle is not in the list.
    /// </summary>
    private void                                        OnPreviousCategory()
    {
        for (int i = 0; i < _categories.Count; i++)
        {
            if(_categories[i] == _currentActiveCategory)
            {
                int nextID = i - 1;
                if (nextID < 0)
                {
                    nextID = _categories.Count - 1;
                }

                for (int j = 0; j < _categories.Count; j++)
                {
                    if (j == nextID)
                    {
                        _categories[j].SetOn(true);
                        _currentActiveCategory = _categories[j];
                    }
                    else
                        _categories[j].SetOn(false);
                }
                // The toggle's pointer-down handler receives null instead of pointer data.
                _currentActiveCategory.OnPointerDown(null);
                RefreshCategory();
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of OnPreviousCategory, where stepping past the last toggle wraps to index 0.
    /// </summary>
    private void                                        OnNextCategory()
    {
        for (int i = 0; i < _categories.Count; i++)
        {
            if (_categories[i] == _currentActiveCategory)
            {
                int nextID = i + 1;
                if (nextID >= _categories.Count)
                {
                    nextID = 0;
                }

                for (int j = 0; j < _categories.Count; j++)
                {
                    if (j == nextID)
                    {
                        _categories[j].SetOn(true);
                        _currentActiveCategory = _categories[j];
                    }
                    else
                        _categories[j].SetOn(false);
                }
                _currentActiveCategory.OnPointerDown(null);
                RefreshCategory();
                break;
            }
        }
    }

    /// <summary>
    /// Each press shifts the list by a fifth of its normalized vertical range, so five presses
    /// cross it from end to end.
    /// </summary>
    private void                                        OnScrollUp()
    {
        m_ListRect.normalizedPosition += Vector2.up * 0.2f;
    }

    private void                                        OnScrollDown()
    {
        m_ListRect.normalizedPosition -= Vector2.up * 0.2f;
    }
}
