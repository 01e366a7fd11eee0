/*
 * Models a plot that earns money passively from a chosen product. The constructor subscribes to
 * TimeController for continuous time updates and for new time-period events. TimeHasChanged raises
 * efficiency toward 1 over one in-game day while a product is set. OnNewTimePeriod pays the player
 * the result of CalculateMoneyToGet, adds it to the running earnings and reports the produced
 * amount to MarketManager. Choosing a different product resets efficiency to 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IdleFarm : ITimeHasChangedListener
{
    private PlotArea.IdleFarmType _farmType;
    private PlotArea.SizeOfFarm _farmSize;
    private ItemData _currentProduct;
    private MarketManager _marketManager;
    private bool _isActive;
    /// <summary>
    /// Base value per period for each farm size; CalculateMoneyToGet divides it by the product
    /// price to get a quantity.
    /// </summary>
    private Dictionary<PlotArea.SizeOfFarm, float> _sizeAndMulti = new Dictionary<PlotArea.SizeOfFarm, float>();
    private const float _resetEfficiency = 0f;
    private float _efficiency;
    private int _earnings;
    /// <summary>
    /// Average computed when a new year starts and kept for comparison in the GUI.
    /// </summary>
    private int _avarageEarningsAtEndOfLastYear;

    public PlotArea.IdleFarmType GetFarmType => _farmType;
    public PlotArea.SizeOfFarm GetFarmSize => _farmSize;
    public ItemData GetCurrentProduct => _currentProduct;
    public bool GetIsActive => _isActive;
    public float GetEfficiency => _efficiency;
    public float SetEfficiency { set => _efficiency = value; }
    public int GetEarnings => _earnings;
    public int SetEarnings { set => _earnings = value; }
    public int GetAvarageEarningAtEndOfLastYear => _avarageEarningsAtEndOfLastYear;
    public int SetAvarageEarningAtEndOfLastYear { set => _avarageEarningsAtEndOfLastYear = value; }

    private const bool _logMode = false;

    public IdleFarm(PlotArea.IdleFarmType farmType, PlotArea.SizeOfFarm farmSize)
    {
        _sizeAndMulti.Add(PlotArea.SizeOfFarm.Small, 900f);
        _sizeAndMulti.Add(PlotArea.SizeOfFarm.Medium, 1350f);
        _sizeAndMulti.Add(PlotArea.SizeOfFarm.Big, 1800f);

        _farmType = farmType;
        _farmSize = farmSize;

        _marketManager = MarketManager.Instance;

        TimeController timeController = TimeController.Instance;
        timeController.SubscribeTimeHasChangedListener(this);
        timeController.OnNewTimePeriod += OnNewTimePeriod;
    }

    public void SetupProduct(ItemData product)
    {
        // Picking the same product again keeps the efficiency; a different product or null resets
        // it to 0.
        if (_currentProduct != product)
        {
            _efficiency = _resetEfficiency;
        }

        _currentProduct = product;
        // A null product deactivates the farm, which stops efficiency growth in TimeHasChanged.
        _isActive = _currentProduct != null;
    }

    public void Tick()
    {
        bool isActive = _isActive;
    }

    /// <summary>
    /// Calculates how much money should you get when OnNewTimePeriod
    /// </summary>
    /// <param name="amount">amount of raw resources that you have got</param>
    public int CalculateMoneyToGet(out float amount)
    {
        // Example: a Medium farm (1350) with product Price 45 gives amount 30; at market price 50
        // and efficiency 0.5 the payout is ceil(50*0.5*30)=750. The clamp makes even zero
        // efficiency pay 1. This needs a non-null product.
        amount = _sizeAndMulti[_farmSize];
        amount /= _currentProduct.Price;
        return Mathf.Clamp(Mathf.CeilToInt(MarketManager.Instance.GetCurrentPriceForItemData(_currentProduct) * _efficiency * amount), 1, int.MaxValue);
    }

    private void OnNewTimePeriod()
    {
        //no selected product
        if (_currentProduct == null)
            return;

        //no timecontroller instace
        if (TimeController.Instance == null)
            return;

        //if save file is still loading
        if (SaveFileManager.IsLoading)
            return;

        //if there is no multi instance
        if (MultiSceneManager.Instance == null)
            return;

        //if we are changing scenes
        if (MultiSceneManager.Instance.m_iMode != MultiSceneManager.Mode.Done)
            return;

        // When the current period ID is 0, the year's total is averaged over 12 periods and
        // stored, and earnings reset before this period's payment is added.
        int i = TimeController.Instance.CurrentTimePeriodID;
        ++i;

        if (i == 1)
        {
            _avarageEarningsAtEndOfLastYear = GetAvarageEarnings(12);
            _earnings = 0;
        }

        // amount is the raw quantity, which also drives the player's impact on the market.
        int result = CalculateMoneyToGet(out float amount);
        Player.Instance.ChangeMoneyViaGameMechanic(result);

        _earnings += result;
        _marketManager.UpdateImpactPlayer(_currentProduct, amount);
    }

    public void TimeHasChanged(DateTime currentDateTime)
    {
        if (!_isActive)
            return;

        TimeSpan dt = TimeController.Instance.DeltaTimeSpan;
        // 86400 is the number of seconds in a day, so one in-game day takes efficiency from 0 to
        // 1; for example, 6 hours adds 0.25. Clamp01 caps it at 1.
        float fPercOfProgressInDay = (float)dt.TotalSeconds / 86400f;
        _efficiency += fPercOfProgressInDay;
        _efficiency = Mathf.Clamp01(_efficiency);
    }

    /// <summary>
    /// Calculates sum of all earnings and dividets it by passed days.
    /// </summary>
    /// <returns>Avarage earnings per day</returns>
    public int GetAvarageEarnings(int overridePeriodID = -1)
    {
        // Divides total earnings by a period count and rounds up. Example: earnings 1000 at period
        // ID 3 gives 4 periods and a result of 250.
        int daysPassed = -1;

        // An override is clamped to 1..12; zero or a negative value uses the current period ID
        // plus one.
        if (overridePeriodID > 0) //override
        {
            daysPassed = overridePeriodID;
            daysPassed = Mathf.Clamp(daysPassed, 1, 12);
        }
        else //get current time period id
        {
            daysPassed = TimeController.Instance.CurrentTimePeriodID + 1;
        }

        return Mathf.CeilToInt((float)(_earnings) / (float)daysPassed);
    }

    public string GetDebug()
    {
        string s = System.String.Empty;
        s += System.String.Format("Efficiency: {0}\n", _efficiency);
        s += System.String.Format("Avarage Earnings: {0}\n", GetAvarageEarnings());
        s += System.String.Format("Avarage Earnigns from last year: {0}", _avarageEarningsAtEndOfLastYear);

        return s;
    }
}
