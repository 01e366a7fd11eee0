/*
 * Window that shows and edits one plot's IdleFarm. Setup fills the product dropdown from the
 * serialized list that matches the farm type, then shows the current product with its market trend
 * arrows, efficiency bar and predicted payout, the player's market influence, and average earnings
 * against last year's average. Each option's callback sets the product on the farm and refreshes
 * the prediction and influence bars. Of the IControllerNavigationWindow members, only deactivation
 * does anything: it closes the drop panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IdleFarmGUI : MonoBehaviour, IControllerNavigationWindow
{
    [SerializeField]
    private MyDropdown _dropDown;
    [SerializeField]
    private TextMeshProUGUI _earnings;
    [SerializeField]
    private TextMeshProUGUI _earningsFromLastYear;
    [Header("Prediction")]
    [SerializeField]
    private Image _efficiencyBar;
    [SerializeField]
    private TextMeshProUGUI _predictionTextMoney;
    [Header("Influence")]
    [SerializeField]
    private Image _influBar;

    private PlotArea _plotArea;

    [Header("Options")]
    [SerializeField]
    private ItemData[] _idleProductTree;
    [SerializeField]
    private ItemData[] _idleProductField;
    [SerializeField]
    private ItemData[] _idleProductFarm;
    [SerializeField]
    private ItemData[] _idleProductFish;

    public void Setup(PlotArea pa)
    {
        _plotArea = pa;

        IdleFarm iF = pa.GetIdleFarmLogic;

        // Removes options from an earlier Setup before refilling.
        _dropDown.ClearOptions();

        switch (pa.GetIdleFarmLogic.GetFarmType)
        {
            case PlotArea.IdleFarmType.Tree:
                FillDropDown(_idleProductTree, pa.GetIdleFarmLogic);
                break;
            case PlotArea.IdleFarmType.Field:
                FillDropDown(_idleProductField, pa.GetIdleFarmLogic);
                break;
            case PlotArea.IdleFarmType.Farm:
                FillDropDown(_idleProductFarm, pa.GetIdleFarmLogic);
                break;
            case PlotArea.IdleFarmType.Fish:
                FillDropDown(_idleProductFish, pa.GetIdleFarmLogic);
                break;
            // Any farm type not listed leaves the dropdown empty.
            default:
                break;
        }

        _dropDown.ActivateDropPanel(false);
        PanelButton panelButton = _dropDown.GetDropButton.GetComponent<PanelButton>();
        ItemData itemData = iF.GetCurrentProduct;

        MarketManager marketManager = MarketManager.Instance;

        if (itemData != null)
        {
            panelButton.SetCodeLabel(itemData.Name);
            panelButton.RefreshCodeLabel();
            panelButton.SetSprite(itemData.Icon);
            RefreshEfficiencyPrediction(iF);
            RefreshInflue(iF);

            // Arrow value: 0 when the player hasn't checked the board or the item isn't in the
            // market, +2 or +1 for a green price that is or isn't doubled up, -2 for doubled down,
            // -1 otherwise.
            int number = 0;

            if (!marketManager.GetPlayerCheckedBoard || !marketManager.IsItemInMarketBase(itemData))
            {
                number = 0;
            }
            else if (marketManager.GetIsPriceGreen(itemData))
            {
                if (marketManager.GetIsPriceDoubleUp(itemData))
                {
                    number = 2;
                }
                else
                {
                    number = 1;
                }
            }
            else if (marketManager.GetIsPriceDoubleDown(itemData))
            {
                number = -2;
            }
            else
            {
                number = -1;
            }

            panelButton.SetupArrows(number);
        }
        else
        {
            panelButton.SetText(System.String.Empty);
            panelButton.SetSprite(null);
            panelButton.SetupArrows(0);

            _efficiencyBar.fillAmount = 0f;
            _predictionTextMoney.text = "0";
            _influBar.fillAmount = 0f;
        }

        // The influence shown on the button is reset to 0 in both branches.
        panelButton.SetupInflu(0f);

        int avgEarn = iF.GetAvarageEarnings();
        int lastAvgEarn = iF.GetAvarageEarningAtEndOfLastYear;

        _earnings.text = avgEarn.ToString();

        // Green when above last year's average, red when below, white when equal.
        if(avgEarn > lastAvgEarn)
        {
            _earnings.color = new Color(0.14f, 0.82f, 0.28f);
        }
        else if(avgEarn < lastAvgEarn)
        {
            _earnings.color = new Color(0.82f, 0.15f, 0.14f);
        }
        else
        {
            _earnings.color = Color.white;
        }

        _earningsFromLastYear.text = lastAvgEarn.ToString();

        GetComponent<ControllerNavigation>().ClearAllSelections();
    }

    public void RefreshEfficiencyPrediction(IdleFarm idleFarm)
    {
        _efficiencyBar.fillAmount = idleFarm.GetEfficiency;

        // The prediction uses the current efficiency, so the figure grows as efficiency rises. It
        // is only called once a product is set.
        _predictionTextMoney.text = idleFarm.CalculateMoneyToGet(out float a).ToString();
    }

    public void RefreshInflue(IdleFarm idleFarm)
    {
        float f = MarketManager.Instance.GetPlayerImpactRatioForItemData(idleFarm.GetCurrentProduct);
        _influBar.fillAmount = f;

        // Above 0.75 the bar turns red and above 0.5 yellow; for example, 0.6 is yellow and 0.5 is
        // white.
        if (f > 0.75f)
        {
            _influBar.color = new Color(0.8f, 0f, 0f, 1f);
        }
        else if (f > 0.5f)
        {
            _influBar.color = new Color(0.8f, 0.8f, 0f, 1f);
        }
        else
        {
            _influBar.color = Color.white;
        }
    }

    public void FillDropDown(ItemData[] itemDatas, IdleFarm idleFarm)
    {
        foreach (var id in itemDatas)
        {
            // Each lambda captures its own iteration's id, so every option selects its own
            // product; the int argument is ignored.
            System.Action<int> action = new System.Action<int>((int number) => {
                idleFarm.SetupProduct(id);
                RefreshEfficiencyPrediction(idleFarm);
                RefreshInflue(idleFarm);
            });

            _dropDown.AddOption(id, action);
        }

        _dropDown.SetupControllerNavigation();
    }

    public bool OnBackAction()
    {
        return false;
    }

    public void OnActivated()
    {
    }

    public void OnDeactivated()
    {
        _dropDown.ActivateDropPanel(false);
    }

    public void OnReactivated()
    {
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        return null;
    }
}
