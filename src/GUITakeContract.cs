/*
 * Drives the contract window: one button per seasonal contract is built once, and Refresh redraws
 * everything from the ContractManager state, showing the contract list, the signed contract, the
 * penalty panel or the no-more-contracts panel. Hovering or gamepad-selecting a button fills the
 * info panel. Clicking one opens a confirm menu that remembers its index, and confirming signs
 * that contract. Resigning, completing and paying each change manager state and then call Refresh,
 * so the state decides what is shown. Open subscribes gamepad handlers that Close removes; they
 * set the up and down order among the buttons by hand.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUITakeContract : GUIWindow
{
    [Header("Buttons")]
    [SerializeField] private Button _backButton;

    [Header("Info")]
    [SerializeField] private GameObject _info;
    [SerializeField] private Transform _icons;
    [SerializeField] private TextMeshProUGUI _date;
    [SerializeField] private TextMeshProUGUI _reward;
    [SerializeField] private TextMeshProUGUI _penalty;
    [Header("Current Contract")]
    [SerializeField] private GameObject _currentContract;
    [SerializeField] private Transform _currentIcons;
    [SerializeField] private TextMeshProUGUI _currentDate;
    [SerializeField] private TextMeshProUGUI _currentReward;
    [SerializeField] private TextMeshProUGUI _currentPenalty;
    [SerializeField] private Button _resignButton;
    [SerializeField] private Button _completeContractButton;

    [Header("Confirm Menu")]
    [SerializeField] private GameObject _confirmMenu;
    [SerializeField] private Button _noButton;
    [SerializeField] private Button _yesButton;

    [Header("Pay Penalty")]
    [SerializeField] private GameObject _penaltyMenu;
    [SerializeField] private TextMeshProUGUI _penaltyPrice;
    [SerializeField] private Button _payButton;

    [Header("No More Contracts")]
    [SerializeField] private GameObject _noMoreContractsMenu;

    [Header(" ")]
    [SerializeField] private GameObject _buttonPrefab;
    [SerializeField] private Transform _content;

    /// <summary>
    /// One button per contract slot, created once in StartInit and reused by every Refresh; a
    /// button's list position equals the contract index its callbacks receive.
    /// </summary>
    private List<Button> _buttons = new List<Button>();

    private ContractManager _contractManager;
    /// <summary>
    /// Index of the contract whose confirm menu is open; it stays -1 until a contract button is
    /// clicked, and OnConfirmContract indexes GetContracts with it, so confirming is only valid
    /// after OnShowConfirmMenu.
    /// </summary>
    private int _currentIndexToChoose = -1;

    /// <summary>
    /// Looked up by name the first time the player cannot afford the penalty, then reused.
    /// </summary>
    private AINPC _anthony;

    /// <summary>
    /// Navigation elements of the fixed buttons, fetched once in StartInit; the gamepad handlers
    /// test and select them to decide where up and down go.
    /// </summary>
    private ControllerNavigationElement m_cnBack;
    private ControllerNavigationElement m_cnResign;
    private ControllerNavigationElement m_cnPay;
    private ControllerNavigationElement m_cnComplete;

    public override void StartInit()
    {
        base.StartInit();
        _contractManager = ContractManager.Instance;

        _backButton.onClick.AddListener(Close);
        _yesButton.onClick.AddListener(OnConfirmContract);
        _noButton.onClick.AddListener(OnBackToChoosingContract);
        _resignButton.onClick.AddListener(OnResingFromContract);
        _completeContractButton.onClick.AddListener(OnCompleteContract);
        _payButton.onClick.AddListener(OnPayPenalty);

        // Builds exactly NumberOfContractsPerSeason buttons; Refresh only reconfigures them, so
        // the count is fixed after this loop.
        for (int i = 0; i < ContractManager.NumberOfContractsPerSeason; i++)
        {
            GameObject buttonOBJ = Instantiate(_buttonPrefab, _content);
            // Forces unit scale whatever scale the prefab stores.
            buttonOBJ.transform.localScale = Vector3.one;
            _buttons.Add(buttonOBJ.GetComponent<Button>());
            PanelButton pb = buttonOBJ.GetComponent<PanelButton>();
            SetupButton(pb, i);
        }
        // Info and confirm panels start hidden until a button is hovered or clicked.
        _info.SetActive(false);
        _confirmMenu.SetActive(false);

        m_cnBack = _backButton.GetComponent<ControllerNavigationElement>();
        m_cnResign = _resignButton.GetComponent<ControllerNavigationElement>();
        m_cnPay = _payButton.GetComponent<ControllerNavigationElement>();
        m_cnComplete = _completeContractButton.GetComponent<ControllerNavigationElement>();
    }

    public override void Open()
    {
        base.Open();
        // Redraws from the current contract state before navigation is activated and its selection
        // cleared.
        Refresh();

        nl.OnActivated();
        nl.ClearAllSelections();

        // Close removes these four subscriptions, so every Open must be matched by a Close or each
        // handler would run more than once per press.
        ControllerSupport.Instance.OnDownActionEvent += OnGamepadDown;
        ControllerSupport.Instance.OnUpActionEvent += OnGamepadUp;
        ControllerSupport.Instance.OnConfirmActionEvent += OnGamepadConfirm;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();

        // A destroyed Unity singleton compares as false, so unsubscribing is skipped when the
        // controller support is already gone.
        if (ControllerSupport.Instance) //closed after stop
        {
            ControllerSupport.Instance.OnDownActionEvent -= OnGamepadDown;
            ControllerSupport.Instance.OnUpActionEvent -= OnGamepadUp;
            ControllerSupport.Instance.OnConfirmActionEvent -= OnGamepadConfirm;
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    private void Update()
    {
        // While this component updates, pressing the EQ input closes the window.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        } 
    }

    private void SetupButton(PanelButton pb, int i)
    {

        // The index ties the button to GetContracts[i], and the pointer callbacks receive it back.
        pb.Index = i;
        pb.OnPointEnter = EnableInfo;
        pb.OnPointExit = DisableInfo;
        pb.OnPointClick = OnShowConfirmMenu;
        // Labels are 1-based: button 0 shows the localized word for Contract followed by 1.
        pb.SetText(LocalizedTexts.Get("Contract") + " " + (i + 1));

        // Refresh calls SetupButton on the same buttons each time, so the navigation element and
        // its OnSelectEvent handler are only added the first time.
        ControllerNavigationElement cne = pb.gameObject.GetComponent<ControllerNavigationElement>();
        if (cne == null)
        {
            cne = pb.gameObject.AddComponent<ControllerNavigationElement>();
            // The lambda keeps the i of the first call; this stays right because Refresh passes
            // each button its same list index.
            cne.OnSelectEvent += () => { this.EnableInfo(i); };
        }
        cne.m_bDeselectAllOnConfirm = false;
    }

    private void EnableInfo(int ind)
    {
        // Fills the info panel for contract ind: the deadline shows the localized month name from
        // Deadline.Item1 and then Item2 + 10, and reward and penalty are formatted with spaces.
        Contract c = _contractManager.GetContracts[ind];
        _date.text = $"{LocalizedTexts.Get(TimeController.Instance.GetNameOfMonthById(c.Deadline.Item1))}  - {c.Deadline.Item2 + 10}";
        _reward.text = Utils.IntToStringWithSpaces(c.GetReward());
        _penalty.text = Utils.IntToStringWithSpaces(c.Penalty);
        // Each child of _icons shows one required item, and children past the item count are
        // hidden. With 5 children and 2 items, children 0 and 1 are filled and 2 to 4 hidden;
        // items beyond the child count are not shown. Each child needs an Image and children named
        // Req and NameOfItem with text components.
        for (int i = 0; i < _icons.childCount; i++)
        {
            Transform t = _icons.GetChild(i);
            if (i > c.ItemAmount.Count - 1)
            {
                t.gameObject.SetActive(false);
            }
            else
            {
                t.gameObject.SetActive(true);
                t.GetComponent<Image>().sprite = c.ItemAmount[i].Item1.Icon;
                t.Find("Req").GetComponent<TextMeshProUGUI>().text = c.ItemAmount[i].Item2.ToString();
                t.Find("NameOfItem").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(c.ItemAmount[i].Item1.Name);
            }
        }

        _info.SetActive(true);
    }

    private void DisableInfo(int ind)
    {
        // The index is unused; the parameter only matches the PanelButton pointer callback.
        _info.SetActive(false);
    }

    private void DisableContractButtons()
    {
        foreach(Button b in _buttons)
        {
            b.gameObject.SetActive(false);
        }
    }

    private void LockContractsAndSetCurrentContract()
    {
     
        // Same rendering as EnableInfo but into the current-contract panel from the signed
        // contract, so it expects a current contract to be set.
        _info.SetActive(false);
        _currentContract.SetActive(true);

        Contract c = _contractManager.GetCurrentContract.Value;
        _currentDate.text = $"{LocalizedTexts.Get(TimeController.Instance.GetNameOfMonthById(c.Deadline.Item1))}  - {c.Deadline.Item2 + 10}";
        _currentReward.text = Utils.IntToStringWithSpaces(c.GetReward());
        _currentPenalty.text = Utils.IntToStringWithSpaces(c.Penalty);
        for (int i = 0; i < _currentIcons.childCount; i++)
        {
            Transform t = _currentIcons.GetChild(i);
            if (i > c.ItemAmount.Count - 1)
            {
                t.gameObject.SetActive(false);
            }
            else
            {
                t.gameObject.SetActive(true);
                t.GetComponent<Image>().sprite = c.ItemAmount[i].Item1.Icon;
                t.Find("Req").GetComponent<TextMeshProUGUI>().text = c.ItemAmount[i].Item2.ToString();
                t.Find("NameOfItem").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(c.ItemAmount[i].Item1.Name);
            }
        }
    }

    public override void Refresh()
    {
        // Every refresh first makes all contract buttons visible and reconfigured; the state
        // branches below hide them again unless contracts are Avaible.
        _info.SetActive(false);
        _confirmMenu.SetActive(false);

        for (int i = 0; i < _buttons.Count; i++)
        {
            PanelButton pb = _buttons[i].GetComponent<PanelButton>();
            pb.gameObject.SetActive(true);
            SetupButton(pb, i);
        }

        // Each of the four states has its own branch that sets which panels are visible; Penalty
        // hides the list and shows the amount owed.
        if(_contractManager.GetStateOfContracts == ContractManager.StateOfContracts.Penalty)
        {
            DisableContractButtons();
            _currentContract.SetActive(false);
            _penaltyMenu.SetActive(true);
            _noMoreContractsMenu.SetActive(false);
            _penaltyPrice.text = Utils.IntToStringWithSpaces(_contractManager.GetPenalty);
        }
        else if (_contractManager.GetStateOfContracts == ContractManager.StateOfContracts.NoMore)
        {
            DisableContractButtons();
            _currentContract.SetActive(false);
            _penaltyMenu.SetActive(false);
            _noMoreContractsMenu.SetActive(true);
        }
        else if (_contractManager.GetStateOfContracts == ContractManager.StateOfContracts.Signed)
        {
            DisableContractButtons();
            LockContractsAndSetCurrentContract();
            _noMoreContractsMenu.SetActive(false);
        }
        else if (_contractManager.GetStateOfContracts == ContractManager.StateOfContracts.Avaible)
        {
            // Avaible keeps the buttons shown by the loop above and hides the other panels.
            _currentContract.SetActive(false);
            _penaltyMenu.SetActive(false);
            _noMoreContractsMenu.SetActive(false);
        }
    }

    private void OnBackToChoosingContract()
    {
        _confirmMenu.SetActive(false);
    }

    private void OnShowConfirmMenu(int ind)
    {
        _confirmMenu.SetActive(true);
        // OnConfirmContract reads this index when Yes is pressed.
        _currentIndexToChoose = ind;

        ControllerSupport.Instance.Lock(0.2f); //prevent that you can open menu with gamepad
    }

    private void OnConfirmContract()
    {
        // Signs the contract chosen in OnShowConfirmMenu and reports its reward to analytics.
        _contractManager.SetCurrentContract = _contractManager.GetContracts[_currentIndexToChoose];

        string name = "ContractTaken";
        Dictionary<string, object> parameters = new()
        {
            { "PriceForContract", _contractManager.GetContracts[_currentIndexToChoose].GetReward()}
        };

        AnalyticsManager.PushCustomEvent(name, parameters);

        // OnPayPenalty reads this flag to choose NoMore or Avaible once a later penalty is paid.
        _contractManager.SetContractAlreadyTakenThisYear = true;
        _confirmMenu.SetActive(false);
        _contractManager.SetStateOfContracts = ContractManager.StateOfContracts.Signed;

        DisableContractButtons();
        LockContractsAndSetCurrentContract();

        Refresh();
    }

    private void OnResingFromContract()
    {
        // The manager handles resigning. The penalty text is updated at once, and Refresh then
        // draws whatever state Resign left.
        _contractManager.Resign();
        _penaltyPrice.text = Utils.IntToStringWithSpaces(_contractManager.GetPenalty);
        
        Refresh();
        // Moves gamepad focus to Back once the layout has changed.
        TryToSelectBackButton();
    }

    private void OnCompleteContract()
    {
        // Nothing is redrawn when the manager refuses completion.
        if (_contractManager.TryCompleteContract())
        {
            Refresh();
            TryToSelectBackButton();
        }
    }

    private void OnPayPenalty()
    {
        // Paying needs at least the full penalty: money 800 against penalty 800 pays, 799 does
        // not. After paying, contracts reopen only if none was taken this year; otherwise the
        // state becomes NoMore.
        if (Player.Instance.GetMoney >= _contractManager.GetPenalty)
        {
            if(_contractManager.GetContractAlreadyTakenThisYear)
            {
                _contractManager.SetStateOfContracts = ContractManager.StateOfContracts.NoMore;
            }
            else
            {
                _contractManager.SetStateOfContracts = ContractManager.StateOfContracts.Avaible;
            }

            // The state is set before the money is deducted, and Refresh then shows the new state.
            Player.Instance.ChangeMoneyViaGameMechanic(-_contractManager.GetPenalty);
            Refresh();
            TryToSelectBackButton();
        }
        else
        {
            // Random.Range with integers excludes the upper bound, so the NPC speaks one of the
            // phrases numbered 1 to 4.
            int randomForPhrase = UnityEngine.Random.Range(1, 5);

            if (_anthony == null) {
                _anthony = NPCDelayedBuffer.Instance.GetNPCByName("Anthony_PGR", true).GetComponent<AINPC>();
            }
            _anthony.SpeakAblity.Speak(LocalizedTexts.Get($"Shop_CannotAfford_{randomForPhrase}"));
        }
    }

    private void OnGamepadDown()
    {
        // Ignored while the confirm menu is open. Back moves down to Complete, else Pay, else the
        // first contract button; Complete moves to Resign when shown.
        if(_confirmMenu.activeSelf)
        {
            return;
        }

        if(m_cnBack.IsSelected())
        {
            if (m_cnComplete.gameObject.activeInHierarchy)
            {
                nl.Select(m_cnComplete);
            }
            else if (m_cnPay.gameObject.activeInHierarchy)
            {
                nl.Select(m_cnPay);
            }
            else
            {
                nl.Select(_buttons[0].GetComponent<ControllerNavigationElement>());
            }
        }
        else if (m_cnComplete.IsSelected())
        {
            if (m_cnResign.gameObject.activeInHierarchy)
            {
                nl.Select(m_cnResign);
            }
        }
        else
        {
            // The loop stops one short, so the last contract button has no next one and the
            // selection stays; if no contract button is selected, nothing changes.
            for (int i = 0; i < _buttons.Count - 1; i++)
            {
                if (_buttons[i].GetComponent<ControllerNavigationElement>().IsSelected())
                {
                    nl.Select(_buttons[i + 1].GetComponent<ControllerNavigationElement>());
                    break;
                }
            }
        }
    }

    private void OnGamepadUp()
    {
        if (_confirmMenu.activeSelf)
        {
            return;
        }

        // Mirror of OnGamepadDown: Resign goes to Complete; Complete, Pay and the first contract
        // button go to Back; other contract buttons go to the previous one.
        if (m_cnResign.IsSelected())
        {
            if (m_cnComplete.gameObject.activeInHierarchy)
            {
                nl.Select(m_cnComplete);
            }
        }
        else if (m_cnComplete.IsSelected())
        {
            nl.Select(m_cnBack);
        }
        else if (m_cnPay.IsSelected())
        {
            nl.Select(m_cnBack);
        }
        else if (_buttons[0].GetComponent<ControllerNavigationElement>().IsSelected())
        {
            nl.Select(m_cnBack);
        }
        else
        {
            for (int i = 1; i < _buttons.Count; i++)
            {
                if (_buttons[i].GetComponent<ControllerNavigationElement>().IsSelected())
                {
                    nl.Select(_buttons[i - 1].GetComponent<ControllerNavigationElement>());
                    break;
                }
            }
        }
    }

    private void OnGamepadConfirm()
    {
        // Acts only while the confirm menu is open: the Yes listener signs the contract, then
        // focus returns to Back.
        if (_confirmMenu.activeInHierarchy)
        {
            _yesButton.onClick.Invoke();
            _confirmMenu.SetActive(false);
            nl.Select(m_cnBack);
        }
    }

    private void OnGamepadCancel()
    {
        // Cancel answers No on the confirm menu; otherwise it closes the window through the Back
        // button's listener.
        if (_confirmMenu.activeInHierarchy)
        {
            _noButton.onClick.Invoke();
        }
        else
        {
            _backButton.onClick.Invoke();
        }
    }

    private void TryToSelectBackButton()
    {
        // Only with a controller active, and only when Back is not already selected.
        if (ControllerSupport.Instance.IsActive())
        {
            if (!m_cnBack.IsSelected())
            {
                nl.Select(m_cnBack);
            }
        }
    }
}
