/*
 * Side panel opened alongside the market. On open it either opens the market list or shows a
 * check-the-board prompt, and it shows the current contract, the penalty, or neither, depending on
 * ContractManager's state. StartInit caches the manager singletons that Open reads, so StartInit
 * must run first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIMarketInfoEQ : GUIWindow
{
    [Header("Current Contract")]
    [SerializeField] private GameObject         _currentContractGUI;
    [SerializeField] private TextMeshProUGUI    _textDate;
    [SerializeField] private Transform          _iconsParent;
    [SerializeField] private TextMeshProUGUI    _textReward;
    [SerializeField] private TextMeshProUGUI    _textPenalty;

    [Header("Penalty")]
    [SerializeField] private GameObject         _penaltyGUI;
    [SerializeField] private TextMeshProUGUI    _textPenaltyMenu;

    [Header("Check Board")]
    [SerializeField] private GameObject         _checkBoardGUI;
    [SerializeField] private Button             _backButton;

    private GUIManager                          _guiManager;
    private ContractManager                     _contractManager;
    private MarketManager                       _marketManager;

    private bool m_bLocked;

    public void SetLocked(bool b)
    {
        m_bLocked = b;
    }

    public bool IsLocked()
    {
        return m_bLocked;
    }

    public override void                         StartInit()
    {
        base.StartInit();
        _guiManager = GUIManager.Instance;
        _contractManager = ContractManager.Instance;
        _marketManager = MarketManager.Instance;
        _backButton.onClick.AddListener(Close);
    }

    public override void                          Open()
    {
        base.Open();
        
        // Once the board has been checked, the market list opens alongside and the check-board
        // prompt is hidden.
        if (_marketManager.GetPlayerCheckedBoard)
        {
            _guiManager.GUIMarket.Open();
            _checkBoardGUI.SetActive(false);
        }
        else
            _checkBoardGUI.SetActive(true);

        if (_contractManager.GetStateOfContracts == ContractManager.StateOfContracts.Penalty)
        {
            _penaltyGUI.SetActive(true);
            _currentContractGUI.SetActive(false);
            // In the penalty state, only the penalty amount is shown and the contract panel is
            // hidden.
            _textPenaltyMenu.text = Utils.IntToStringWithSpaces(_contractManager.GetPenalty);
        }
        else if (_contractManager.GetStateOfContracts == ContractManager.StateOfContracts.Signed)
        {
            _penaltyGUI.SetActive(false);
            _currentContractGUI.SetActive(true);
            // The Signed state assumes a current contract exists; reading Value on an empty
            // nullable throws.
            Contract contract = _contractManager.GetCurrentContract.Value;
            // The first deadline value is a month id, turned into a localized month name.
            _textDate.text = string.Format("{0}  - {1}", LocalizedTexts.Get(TimeController.Instance.GetNameOfMonthById(contract.Deadline.Item1)), contract.Deadline.Item2 + 10);
            _textReward.text = Utils.IntToStringWithSpaces(contract.GetReward()) ?? "";
            _textPenalty.text = Utils.IntToStringWithSpaces(contract.Penalty) ?? "";
            // One icon slot per required item, with slots past the item count hidden. For example,
            // four slots and two items show slots 0 and 1 and hide slots 2 and 3. Items beyond the
            // slot count are not shown. Each slot needs an Image and children named Req and
            // NameOfItem.
            for (int i = 0; i < _iconsParent.childCount; i++)
            {
                Transform child = _iconsParent.GetChild(i);
                if (i > contract.ItemAmount.Count - 1)
                {
                    child.gameObject.SetActive(false);
                    continue;
                }
                child.gameObject.SetActive(true);
                child.GetComponent<Image> ().sprite = contract.ItemAmount[i].Item1.Icon;
                child.Find ("Req").GetComponent<TextMeshProUGUI>().text = contract.ItemAmount[i].Item2.ToString();
                child.Find ("NameOfItem").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(contract.ItemAmount[i].Item1.Name);
            }
        } else
        {
            _penaltyGUI.SetActive(false);
            _currentContractGUI.SetActive(false);
        } 
        nl.OnActivated();
    }

    private void                                  Update()
    {
        // Either the EQ action or Escape closes the panel.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || Input.GetKeyDown(KeyCode.Escape)) 
            Close();
    }
}
