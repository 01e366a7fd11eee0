/*
 * Keeps one ProductData per distinct item sold by the configured shops and runs the market's price
 * cycle: new prices each new year, impact refreshes each time period, and save/load of impact and
 * price data. Other code looks up prices and threshold checks by item name and reports sales
 * through UpdateImpactPlayer. A new game generates prices in Start. A loaded game gets fresh
 * prices in the post-load callback unless LoadInformation applied saved data. Listeners learn of
 * changes through OnGenerateNewPrice and OnRefreshPlayerImpact.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class MarketManager : MonoBehaviour, ISaveManager
{
	[SerializeField]
	private List<Shop> _shopItemsIncject = new List<Shop>();

	private List<ProductData> _products = new List<ProductData>();

	public Action OnGenerateNewPrice;

	public Action OnRefreshPlayerImpact;

	[SerializeField]
	private MarketManagerDebug _marketDebug;

	public static MarketManager Instance;

	[SerializeField]
	private bool _debugMode;

	/// <summary>
	/// Guards CreateBaseOfItemsToSellFromShops, which both Start and LoadInformation call, so
	/// whichever runs first builds the product list exactly once.
	/// </summary>
	private bool _shopsAlreadyLoaded;

	/// <summary>
	/// Set by LoadInformation once it gets past its empty-input check; the post-load callback then
	/// leaves prices as loaded.
	/// </summary>
	private bool _loadedBySave;

	private bool _playerCheckedBoard;

	private const float _perlintMulti = 0.5f;

	private const float _perlinAdd = 0.4f;

	/// <summary>
	/// Time period ID and year of the loaded save; the first period refresh matching both is
	/// skipped and the value is reset to (-1, -1).
	/// </summary>
	public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

	public List<ProductData> GetProducts => _products;

	public bool GetPlayerCheckedBoard => _playerCheckedBoard;

	public bool SetPlayerCheckedBoard
	{
		set
		{
			_playerCheckedBoard = value;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		CreateBaseOfItemsToSellFromShops();
		if (_debugMode)
		{
			_marketDebug.IncjectData(_products);
		}
		else
		{
			_marketDebug.gameObject.SetActive(false);
		}
		if (!SaveFileManager.StartGameFromLoad)
		{
			Utils.DebugGreen("Generating market bcs of new game");
			RandomizeSeed();
			GeneratePricesForNewYear();
		}
		if (_debugMode)
		{
			_marketDebug.RefreshData();
		}
		TimeController.Instance.OnNewYear += GeneratePricesForNewYear;
		TimeController.Instance.OnNewTimePeriod += RefreshPriceImpactForAllProducts;
		// Runs after a load; unless LoadInformation set _loadedBySave, a loaded game gets freshly
		// seeded prices here.
		SaveFileManager.Instance.OnPostLoad += delegate
		{
			if (SaveFileManager.StartGameFromLoad && !_loadedBySave)
			{
				RandomizeSeed();
				GeneratePricesForNewYear();
				Utils.DebugGreen("Generating market bcs of old Save");
			}
		};
	}

	private void Update()
	{
		_ = _debugMode;
	}

	public float GetPlayerImpactRatioForItemData(ItemData itemData)
	{
		foreach (ProductData product in _products)
		{
			if (product.GetItemData.Name == itemData.Name)
			{
				return product.GetCurrImpact / ProductData.MaxImpact;
			}
		}
		return 0f;
	}

	public bool IsShopOnTheList(Shop shop)
	{
		return _shopItemsIncject.Contains(shop);
	}

	public int GetCurrentPriceForItemData(ItemData itemData)
	{
		foreach (ProductData product in _products)
		{
			if (product.GetItemData.Name == itemData.Name)
			{
				return product.GetPriceWithPlayerModAsInt;
			}
		}
		// Items that no configured shop sells fall back to their base ItemData price.
		return itemData.Price;
	}

	public bool IsItemInMarketBase(ItemData itemData)
	{
		for (int i = 0; i < _products.Count; i++)
		{
			if (itemData.Name == _products[i].GetItemData.Name)
			{
				return true;
			}
		}
		return false;
	}

	public bool GetIsPriceGreen(ItemData itemData)
	{
		float greenThreshold = 0.65f;
		if (GetCurrentPriceForItemData(itemData) >= itemData.Price * greenThreshold)
		{
			return true;
		}
		return false;
	}

	public bool GetIsPriceDoubleDown(ItemData itemData)
	{
		float doubleDownThreshold = 0.525f;
		if (GetCurrentPriceForItemData(itemData) <= itemData.Price * doubleDownThreshold)
		{
			return true;
		}
		return false;
	}

	public bool GetIsPriceDoubleUp(ItemData itemData)
	{
		float doubleUpThreshold = 0.775f;
		// With a base price of 100, a current price of 78 or more passes, since 77 is below 77.5.
		if (GetCurrentPriceForItemData(itemData) >= itemData.Price * doubleUpThreshold)
		{
			return true;
		}
		return false;
	}

	public void UpdateImpactPlayer(ItemData itemData, float amount)
	{
		// Matches by item name; an item outside the market base only logs an error.
		int i = _products.FindIndex((ProductData x) => x.GetItemData.Name == itemData.Name);
		if (i == -1)
		{
			Debug.LogError("On sold: no itemData in database products: " + itemData.Name);
		}
		else
		{
			_products[i].AddToCurrentImpact(itemData.Price, amount);
		}
	}

	private void RandomizeSeed()
	{
		// Seeds Unity's shared random generator with the current millisecond, a value from 0 to
		// 999; this state is shared with every other UnityEngine.Random user.
		UnityEngine.Random.InitState(DateTime.Now.Millisecond);
	}

	private void CreateBaseOfItemsToSellFromShops()
	{
		if (!_shopsAlreadyLoaded)
		{
			foreach (Shop shopItemsInject in _shopItemsIncject)
			{
				// Each shop contributes all three stock tiers; items that repeat across tiers and
				// shops collapse into one product per item name.
				CheckIngredientsAndAddToBase(shopItemsInject.GetDefaultStock);
				CheckIngredientsAndAddToBase(shopItemsInject.GetImprovedStock);
				CheckIngredientsAndAddToBase(shopItemsInject.GetBestStock);
			}
			_shopsAlreadyLoaded = true;
		}
	}

	private void CheckIngredientsAndAddToBase(Ingredient[] ings)
	{
		foreach (Ingredient ingredient in ings)
		{
			if (!_products.Exists((ProductData x) => x.GetItemData.Name == ingredient._itemData.Name))
			{
				_products.Add(new ProductData(ingredient._itemData));
			}
		}
	}

	public void GeneratePricesForNewYear()
	{
		GenerateNewPricesForProducts();
		OnGenerateNewPrice?.Invoke();
		if (_debugMode)
		{
			_marketDebug.RefreshData();
			Utils.DebugGreen("Market Manager: generating price for new year");
		}
	}

	private void GenerateNewPricesForProducts()
	{
		for (int i = 0; i < _products.Count; i++)
		{
			ProductData productData = _products[i];
			productData.GenerateNewPrice();
			productData.ReducePlayerImpact();
			// The impact-adjusted price is calculated only after the new price and the impact
			// reduction.
			productData.CalculateCurrImpactPlayerPrice();
		}
	}

	public void RefreshPriceImpactForAllProducts()
	{
		TimeController timeController = TimeController.Instance;
		// If the current period and year match the loaded save, this call only clears the marker
		// and leaves the loaded impact values untouched; later calls update normally.
		if (LoadedSeasonID.Item1 == timeController.CurrentTimePeriodID && LoadedSeasonID.Item2 == timeController.CurrentDate.Year)
		{
			LoadedSeasonID = (-1, -1);
			return;
		}
		for (int i = 0; i < _products.Count; i++)
		{
			ProductData productData = _products[i];
			productData.UpdateLastImpactInfo();
			productData.CalculateCurrImpactPlayerPrice();
		}
		OnRefreshPlayerImpact?.Invoke();
	}

	public string SaveInformation()
	{
		if (!gameObject.activeSelf)
		{
			return null;
		}
		StringBuilder stringBuilder = new StringBuilder();
		// LoadInformation splits the result on '&', reading the flag from the first part and each
		// later part as name|currImpact|lastSeasonImpact|priceMask|priceMod.
		stringBuilder.Append(_playerCheckedBoard + "&");
		foreach (ProductData product in _products)
		{
			stringBuilder.Append(product.ToString());
		}
		return stringBuilder.ToString();
	}

	public void LoadInformation(string info)
	{
		CreateBaseOfItemsToSellFromShops();
		// With no saved market data, prices are generated here and _loadedBySave stays false, so
		// the post-load callback generates them once more.
		if (string.IsNullOrEmpty(info))
		{
			GeneratePricesForNewYear();
			return;
		}
		string[] sections = info.Split('&');
		try
		{
			_playerCheckedBoard = bool.Parse(sections[0]);
			for (int i = 1; i < sections.Length; i++)
			{
				string[] productFields = sections[i].Split('|');
				string itemDataName = productFields[0];
				ProductData productData = _products.Find((ProductData x) => x.GetItemData.Name == itemDataName);
				if (productData != null)
				{
					productData.SetCurrImpact = Utils.GetFloat(productFields[1]);
					productData.SetImpactFromLastSeason = Utils.GetFloat(productFields[2]);
					productData.SetPriceMask = byte.Parse(productFields[3]);
					productData.SetPriceMod = byte.Parse(productFields[4]);
					productData.RefreshPrice();
					productData.CalculateLastSeasonPrice();
				}
			}
		}
		catch (Exception ex)
		{
			Utils.DebugRed("Market manager loading error:");
			Utils.DebugRed("Message: " + ex.Message);
			Utils.DebugRed("Stack trace" + ex.StackTrace);
			Utils.DebugRed("Generating new prices");
			// A parse failure anywhere, e.g. a missing field, regenerates prices for every
			// product, including those already loaded.
			GenerateNewPricesForProducts();
		}
		foreach (ProductData product in _products)
		{
			// Any product still priced at 0 after loading gets a fresh price, impact reduction and
			// player price, the same steps as a new year.
			if (product.GetCurrPrice == 0f)
			{
				product.GenerateNewPrice();
				product.ReducePlayerImpact();
				product.CalculateCurrImpactPlayerPrice();
			}
		}
		_loadedBySave = true;
		if (_debugMode)
		{
			_marketDebug.RefreshData();
		}
	}

	public void PostLoad()
	{
	}
}
