using System;
using UnityEngine;

public class ProductData
{
    #region Getter

    public ItemData GetItemData => _itemData;
    // returns value rounded to higher number
    public int GetPriceWithPlayerModAsInt => Mathf.CeilToInt(_priceWithPlayerMod);
    public float SetCurrPrice { set => _currentPrice = value; }
    public float GetCurrPrice => _currentPrice;
    public float SetImpactFromLastSeason { set => _impactFromLastSeason = value; }
    public float GetImpactFromLastSeason => _impactFromLastSeason;
    public float SetCurrImpact { set => _impactCurr = value; }
    public float GetCurrImpact => _impactCurr;
    /// <summary>
    /// Floor at 15% of the base price; CalcPrice never returns less.
    /// </summary>
    float _minPrice => _itemData.Price * 0.15f;
    public byte SetPriceMask { set => _priceMask = value; }
    public byte SetPriceMod { set => _priceMod = value; }

    #endregion

    private ItemData _itemData;
    // price calculated by upcoming impact and overprice induced by player
    private float _priceWithPlayerMod;
    // price calculated by imapact after last season ended
    private float _currentPrice;
    // influence from last season, after the season ended, this value is
    // transfered to current season
    private float _impactFromLastSeason;
    // influence from the player and stock change in current season
    private float _impactCurr = 0;
    // member for max impact value
    public const float MaxImpact = 50000;

    // bit masks to determine positive or negative randomness
    private byte _priceMask;
    private byte _priceMod;

    #region Price calculation helping members

    #region Noise Multiplier and Additions

    private const float _noiseMulti = 0.5f;
    private const float _noiseAdd = 0.4f;
    
    #endregion

    #endregion

    // Public methods
    #region Public Methods
    public ProductData(ItemData itemData)
    {
        _itemData = itemData;
    }

    /// <summary>
    /// Save record: name|current impact|last impact|mask|mod ending with '&amp;'.
    /// </summary>
    public override string ToString()
    {
        return string.Format(
            "{0}|{1}|{2}|{3}|{4}&",
            _itemData.Name,
            _impactCurr,
            _impactFromLastSeason,
            _priceMask.ToString(),
            _priceMod.ToString()
        );
    }

    /// <summary>
    /// Updates current impact value.
    /// If amount is positive then item will be "bought" from a store
    /// and will raise in value, otherwise item will be sold to a store
    /// </summary>
    /// <param name="amount">Amount in bought or "sold"</param>
    /// <param name="price">Item price at the moment of transfer</param>
    public void AddToCurrentImpact(int price, float amount)
    {
        _impactCurr += price * amount;
        // Impact stays in 0..MaxImpact; reaching the cap unlocks the achievement once.
        _impactCurr = Mathf.Clamp(_impactCurr, 0, MaxImpact);

        // Achievement
        if(_impactCurr == MaxImpact && AchievementsManager.Instance &&
            !AchievementsManager.Instance.CheckAchievementLocal(AchievementNames.BlackThursday))
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.BlackThursday);
        }
    }

    /// <summary>
    /// Method that should be called at the end of season,
    /// as a game manager functionality.
    /// Transfers data from current season to a next one.
    /// </summary>
    public void ReducePlayerImpact()
    {
        UpdateLastImpactInfo();
        // Last season's value is stored before the 10000 reduction, so next season starts from the
        // unreduced impact.
        _impactCurr -= 10000;
        _impactCurr = Mathf.Clamp(_impactCurr, 0, MaxImpact);
    }

    /// <summary>
    /// Updates impact from last season according to current one
    /// </summary>
    public void UpdateLastImpactInfo()
    {
        _impactFromLastSeason = _impactCurr;
    }

    /// <summary>
    /// Calculates price with player mod as a function of current impacts
    /// </summary>
    public void CalculateCurrImpactPlayerPrice()
    {
        _priceWithPlayerMod = CalcPrice(_impactCurr);
    }

    /// <summary>
    /// Calculates price with player mod as a function of last season impact
    /// </summary>
    public void CalculateLastSeasonPrice()
    {
        _priceWithPlayerMod = CalcPrice(_impactFromLastSeason);
    }

    private float CalcPrice(float impact)
    {
        float linear = impact / MaxImpact;
        float negAdd = _itemData.Price * _noiseAdd;
        // Full impact lowers the price by 40% of the base; for example base 100, current 70,
        // impact 25000 gives 70 - 40*0.5 = 50.
        return Mathf.Clamp(_currentPrice - negAdd * linear, _minPrice, 999999);
    }

    /// <summary>
    /// Public interface to refresh current price
    /// </summary>
    public void RefreshPrice()
    {
        // if there is no mod whatsoever, generate new price
        // this case should be considered only in case of 
        // fresh game without save data loaded.
        if(_priceMod == 0)
        {
            GenerateNewPrice();
            return;
        }
        SetupPriceWith(_priceMod);
    }

    /// <summary>
    /// Public interface to generate new price mod
    /// </summary>
    public void GenerateNewPrice()
    {
        GetNewPriceModFromMask();
        SetupPriceWith(_priceMod);
    }

    /// <summary>
    /// calculates price based on given price mod value
    /// </summary>
    /// <param name="priceMod">Mod to be applyed to later price calculation</param>
    public void SetupPriceWith(byte priceMod)
    {
        float rand = 0f;
        // Uses the lowest set bit: bit i gives rand i/8, so the price is base*(0.4 + 0.0625*i),
        // from 0.4 to about 0.84 of base.
        for(int i = 0; i < 8; i++)
        {
            if((priceMod & (1 << i)) > 0)
            {
                rand = i * 0.125f;
                break;
            }
        }
        rand = Mathf.Clamp01(rand);

        float converted = rand * _noiseMulti + _noiseAdd;
        _currentPrice = _itemData.Price * converted;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Logic to get a new price mod
    /// </summary>
    private void GetNewPriceModFromMask()
    {
        // Each mod is one bit drawn from the mask and removed, so the eight price levels are used
        // without repeats until the mask empties and refills.
        byte[] activeBits = new byte[8];
        int activeBitsCount = 0;

        // if there is no mask, means its fresh new game
        if (_priceMask == 0)
            FillNewMask();

        // collects positive bits in activeBits array
        for (byte b = 0;b < 8;b++)
        {
            byte tmpByte = (byte)(_priceMask & (1 << b));
            if (tmpByte > 0)
            {
                activeBits[activeBitsCount] = tmpByte;
                activeBitsCount++;
            }
        }
        // picks random position from activeBits array
        int randomizedArrayIndex = UnityEngine.Random.Range(0, activeBitsCount);
        // sets price mod with selected value
        _priceMod = activeBits[randomizedArrayIndex];

        //reduces mask with picked value
        _priceMask -= _priceMod;
    }

    private void FillNewMask()
    {
        // set 11111111
        _priceMask = 255;
    }
    #endregion
}
