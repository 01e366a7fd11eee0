/*
 * Builds each year's delivery offers from market prices, tracks the one contract the player signs,
 * and settles it by collecting goods or setting a penalty. Start creates offers for a new game and
 * subscribes to TimeController's new-year and new-period events. GenerateNewContracts ranks
 * acceptable products by current-to-base price, and NewContract turns that ranking into offers
 * with rising money targets. The deadline checks, Resign and TryCompleteContract move a shared
 * state through Avaible, Signed, Penalty and NoMore. SaveInformation and LoadInformation
 * round-trip everything as one marker-delimited string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ContractManager : MonoBehaviour, ISaveManager
{
	/// <summary>
	/// Avaible until signed or the window closes, Signed while a contract runs, Penalty after
	/// resigning or missing a deadline, NoMore once completed or closed; a new batch resets only
	/// NoMore.
	/// </summary>
	public enum StateOfContracts
	{
		Avaible,
		Signed,
		Penalty,
		NoMore
	}

	private StateOfContracts _stateOfContracts;

	public static ContractManager Instance;

	private AINPC _anthony;

	private MarketManager _marketManager;

	private SendInfoAnalytics _sendInfoAnalytics;

	/// <summary>
	/// Null when nothing is signed; TryCompleteContract reads .Value, so it needs a contract set.
	/// </summary>
	private Contract? _currentContract;

	private List<Contract> _contracts = new List<Contract>();

	private int _penalty;

	public const int NumberOfContractsPerSeason = 5;

	private const int _maxNumberOfItemsPerContract = 3;

	/// <summary>
	/// Acceptable items paired with current price over base price, sorted ascending; NewContract
	/// examines the first 20 entries.
	/// </summary>
	private List<(ItemData, float)> _vaiableProducts = new List<(ItemData, float)>();

	[SerializeField]
	private ItemData[] _acceptableItems;

	[SerializeField]
	private AnimationCurve _priceMulti;

	[Header("Debug")]
	[TextArea(3, 100)]
	[SerializeField]
	private string _debug;

	[SerializeField]
	private bool _updateDebug;

	private const float _maxMoneyDemand = 4000f;

	private const float _minMoneyDemand = 300f;

	/// <summary>
	/// Set in Awake to 4000 - 300 = 3700.
	/// </summary>
	private float _diffBetweenMoneyDemand;

	/// <summary>
	/// Set by LoadInformation so the OnPostLoad handler in Start keeps loaded offers.
	/// </summary>
	private bool _loadedBySave;

	public (int, int) LoadedSeasonID { get; set; } = (-1, -1);


	private bool _contractAlreadyTakenThisYear;

	private const float _timeDelay = 20f;

	[SerializeField]
	private OverlapHelperZone _overlapHelper;

	private const string _contractSplit = "<Contract>";

	private const string _currentContractSplit = "<CurrentContract>";

	private const string _itemAmountSplit = "<ItemAmount>";

	private const string _deadlineSplit = "<Deadline>";

	private const string _rewardSplit = "<Reward>";

	private const string _stateOfContractsSplit = "<State>";

	private const string _penaltySplit = "<Penalty>";

	private const string _alreadyTakenSplit = "<AlreadyTaken>";

	public StateOfContracts SetStateOfContracts
	{
		set
		{
			_stateOfContracts = value;
		}
	}

	public StateOfContracts GetStateOfContracts => _stateOfContracts;

	public Contract? SetCurrentContract
	{
		set
		{
			_currentContract = value;
		}
	}

	public Contract? GetCurrentContract => _currentContract;

	public int SetPenalty
	{
		set
		{
			_penalty = value;
		}
	}

	public int GetPenalty => _penalty;

	public List<Contract> GetContracts => _contracts;

	public bool SetContractAlreadyTakenThisYear
	{
		set
		{
			_contractAlreadyTakenThisYear = value;
		}
	}

	public bool GetContractAlreadyTakenThisYear => _contractAlreadyTakenThisYear;

	/// <summary>
	/// MarketManager and SendInfoAnalytics must sit on this GameObject; GenerateNewContracts uses
	/// both.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		_marketManager = GetComponent<MarketManager>();
		_sendInfoAnalytics = GetComponent<SendInfoAnalytics>();
		_diffBetweenMoneyDemand = _maxMoneyDemand - _minMoneyDemand;
	}

	private void Start()
	{
		// A loaded game instead gets offers from LoadInformation or the OnPostLoad fallback below.
		if (!SaveFileManager.StartGameFromLoad)
		{
			Utils.DebugGreen("Generating contracts bcs of new game");
			GenerateNewContracts();
		}
		TimeController.Instance.OnNewYear += delegate
		{
			GUIManager.Instance.GUITwitter.ShowLocalizedMessageWithDelay("New_Contracts", "NewContracts", _timeDelay);
			GenerateNewContracts();
			MarketManager.Instance.SetPlayerCheckedBoard = false;
		};
		// Every period first expires a late signed contract, then closes the signing window if
		// due.
		TimeController.Instance.OnNewTimePeriod += CheckDeadlineOfCurrentContract;
		TimeController.Instance.OnNewTimePeriod += CheckDeadlineForTakingContract;
		// Fallback for saves where LoadInformation never ran, leaving _loadedBySave false.
		SaveFileManager.Instance.OnPostLoad += delegate
		{
			if (SaveFileManager.StartGameFromLoad && !_loadedBySave)
			{
				GenerateNewContracts();
				Utils.DebugGreen("Generating contracts bcs of old Save");
			}
		};
	}

	private void Update()
	{
		// Inspector debug aid: rebuilds _debug each frame and regenerates offers on Space.
		if (_updateDebug)
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{
				GenerateNewContracts();
			}
			_debug = "Contracts:\n\n";
			foreach (Contract contract in _contracts)
			{
				_debug += "Demands:\n";
				foreach (var demand in contract.ItemAmount)
				{
					_debug += $"item: {demand.Item1}     {demand.Item2} \n";
				}
				_debug += $"Deadline: {contract.Deadline}\n";
				_debug += $"Reward: {contract.GetReward()} \n\n";
			}
		}
	}

	private void GenerateNewContracts()
	{
		_contractAlreadyTakenThisYear = false;
		_vaiableProducts.Clear();
		for (int i = 0; i < _marketManager.GetProducts.Count; i++)
		{
			ProductData productData = _marketManager.GetProducts[i];
			if (CheckAcceptableItem(productData.GetItemData))
			{
				float priceRatio = productData.GetCurrPrice / productData.GetItemData.Price;
				_vaiableProducts.Add((productData.GetItemData, priceRatio));
			}
		}
		_contracts.Clear();
		// Products cheapest relative to their base price come first.
		_vaiableProducts.Sort(((ItemData, float) x, (ItemData, float) y) => x.Item2.CompareTo(y.Item2));
		for (int i = 0; i < NumberOfContractsPerSeason; i++)
		{
			_contracts.Add(NewContract(i));
		}
		// Signed and Penalty carry over into the new year unchanged.
		if (_stateOfContracts == StateOfContracts.NoMore)
		{
			_stateOfContracts = StateOfContracts.Avaible;
		}
		// Yearly analytics are sent only in MultiSceneManager mode Done.
		if (MultiSceneManager.Instance.m_iMode == MultiSceneManager.Mode.Done)
		{
			string eventName = "NewYear";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("YearNumber", TimeController.Instance.CurrentDate.Year);
			eventData.Add("AvarageIncome", _sendInfoAnalytics.GetAvarageIncomeMoneyPerSeason);
			eventData.Add("AvarageSleep", _sendInfoAnalytics.GetAvarageSleepPerSeason);
			eventData.Add("AvarageAlcohol", _sendInfoAnalytics.GetAvarageAlcoholPerSeason);
			eventData.Add("AvarageLogsProcessed", _sendInfoAnalytics.GetLogsProcessed);
			eventData.Add("OldAge", Physiology.ms_bOldAgeEnabled);
			eventData.Add("AvarageRacePerYear", _sendInfoAnalytics.GetAvarageRacePerYear);
			eventData.Add("Beta", GameManager.Instance.GetBeta);
			eventData.Add("HasWife", WifeManager.Instance.GetCurrentWife != null);
			eventData.Add("NumberOfIdleFarms", PlotAreaManager.Instance.GetNumberOfIdleFarms());
			AnalyticsManager.PushCustomEvent(eventName, eventData);
			string eventName2 = "NewYear2";
			eventData = new Dictionary<string, object>();
			eventData.Add("CustomMode", CustomModeManager.CustomModeActivated);
			eventData.Add("GraphicsQuality", QualitySettings.GetQualityLevel());
			AnalyticsManager.PushCustomEvent(eventName2, eventData);
		}
	}

	/// <summary>
	/// Rejects DLC-locked items, then matches by Name against the serialized list.
	/// </summary>
	private bool CheckAcceptableItem(ItemData itemData)
	{
		if (itemData.IsDLCLocked())
		{
			return false;
		}
		foreach (ItemData acceptableItem in _acceptableItems)
		{
			if (itemData.Name == acceptableItem.Name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Picks 2 or 3 distinct products, spreads a money target over them, then derives deadline and
	/// reward from the value actually demanded.
	/// </summary>
	private Contract NewContract(int ite)
	{
		Contract result = default(Contract);
		result.ItemAmount = new List<(ItemData, int)>();
		List<int> chosenIndices = new List<int>();
		// The int overload excludes the maximum, so this yields 2 or 3.
		int itemCount = UnityEngine.Random.Range(2, 4);
		// Positions 0..4 give progress 0.2..1.0; a curve value of 0.5 gives 300 + 3700 * 0.5 =
		// 2150, or 716.67 per item for 3 items.
		float progress = (float)(ite + 1) / NumberOfContractsPerSeason;
		float multiplier = _priceMulti.Evaluate(progress);
		float moneyDemand = _minMoneyDemand + _diffBetweenMoneyDemand * multiplier;
		float demandPerItem = moneyDemand / itemCount;
		float totalValue = 0f;
		List<int> candidates = new List<int>();
		// A product qualifies when its base price lies strictly between 1% of the per-item demand
		// and the demand itself, e.g. 7.17 to 716.67 above.
		for (int i = 0; i < 20; i++)
		{
			int price = _vaiableProducts[i].Item1.Price;
			if (price < demandPerItem && price > demandPerItem / 100f)
			{
				candidates.Add(i);
			}
		}
		// Drawing without replacement keeps the chosen products distinct.
		for (int j = 0; j < itemCount; j++)
		{
			int index = UnityEngine.Random.Range(0, candidates.Count);
			int candidate = candidates[index];
			candidates.Remove(candidate);
			chosenIndices.Add(candidate);
		}
		for (int k = 0; k < itemCount; k++)
		{
			// Each item gets an even share of what is still unmet; e.g. target 2150 with 3 items:
			// price 50 gives a ceiling of 15, a random 10 uses 500, the next share is 825.
			float remainingPerItem = (moneyDemand - totalValue) / (itemCount - k);
			ItemData itemData = _vaiableProducts[chosenIndices[k]].Item1;
			int maxAmount = Mathf.CeilToInt(remainingPerItem / itemData.Price);
			int amount = 0;
			// Non-last items take a random amount from a quarter of the ceiling up to it (hence +
			// 1, as the max is exclusive); the last takes the full rest.
			amount = ((k != itemCount - 1) ? UnityEngine.Random.Range(Mathf.CeilToInt(maxAmount / 4f), maxAmount + 1) : maxAmount);
			amount = Mathf.Clamp(amount, 1, 99999);
			totalValue += (float)amount * (float)itemData.Price;
			result.ItemAmount.Add((itemData, amount));
		}
		// Each 925 (3700 / 4) of value above 300 adds a period to base 8; a total of 2150 gives 8
		// + 2 = 10, then clamped to 7..11.
		int deadlinePeriod = 8 + Mathf.CeilToInt((totalValue - _minMoneyDemand) / (_diffBetweenMoneyDemand / 4f));
		deadlinePeriod = Mathf.Clamp(deadlinePeriod, 7, 11);
		result.Deadline = (deadlinePeriod, TimeController.Instance.CurrentDate.Year);
		// Reward is 10% to 30% above the demanded value, rounded up.
		result.SetReward = Mathf.CeilToInt(totalValue * UnityEngine.Random.Range(1.1f, 1.3f));
		return result;
	}

	/// <summary>
	/// Signs a contract directly, bypassing the offer list, and closes the year's window.
	/// </summary>
	public void TakeContractArtificial(Contract contr)
	{
		_currentContract = contr;
		_contractAlreadyTakenThisYear = true;
		_stateOfContracts = StateOfContracts.Signed;
	}

	/// <summary>
	/// Resigns once the deadline year has passed, or within that year the period is past the
	/// deadline; deadline (9, Y) expires at period 10 of Y.
	/// </summary>
	private void CheckDeadlineOfCurrentContract()
	{
		if (!_currentContract.HasValue || _stateOfContracts == StateOfContracts.Penalty || SaveFileManager.IsLoading)
		{
			return;
		}
		Contract contract = _currentContract.Value;
		if (contract.Deadline.Item2 < TimeController.Instance.CurrentDate.Year)
		{
			Resign();
		}
		else if (contract.Deadline.Item2 == TimeController.Instance.CurrentDate.Year && contract.Deadline.Item1 < TimeController.Instance.CurrentTimePeriodID)
		{
			Resign();
		}
	}

	private void CheckDeadlineForTakingContract()
	{
		// After period 2 with nothing signed, this year's offers close for good.
		if (TimeController.Instance.CurrentTimePeriodID > 2 && !_contractAlreadyTakenThisYear && !SaveFileManager.IsLoading)
		{
			_contractAlreadyTakenThisYear = true;
			_stateOfContracts = StateOfContracts.NoMore;
		}
	}

	/// <summary>
	/// Acts only while Signed with a contract present; base reward 1000 gives a penalty of 700, and
	/// clearing the contract stops further deadline checks.
	/// </summary>
	public void Resign()
	{
		if (_stateOfContracts == StateOfContracts.Signed && _currentContract.HasValue)
		{
			_stateOfContracts = StateOfContracts.Penalty;
			Contract contract = _currentContract.Value;
			string eventName = "ContractResign";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("PriceForContract", contract.GetReward());
			AnalyticsManager.PushCustomEvent(eventName, eventData);
			_penalty = contract.Penalty;
			_currentContract = null;
		}
	}

	/// <summary>
	/// Plans every removal from the overlap zone and inventory first; only when all demands are
	/// covered does it remove goods, pay and mark the year done, otherwise it returns false with
	/// nothing touched.
	/// </summary>
	public bool TryCompleteContract()
	{
		Collider[] colliders = _overlapHelper.GetColliders();
		List<AIAnimal2_0> animals = new List<AIAnimal2_0>();
		List<Item> looseItems = new List<Item>();
		List<ItemStack> itemStacks = new List<ItemStack>();
		List<DynamicItemStack> dynamicStacks = new List<DynamicItemStack>();
		// Each object goes into one list only, by the first component found: animal, loose item,
		// stack, dynamic stack.
		foreach (Collider collider in colliders)
		{
			GameObject colliderObject = collider.gameObject;
			AIAnimal2_0 animal = colliderObject.GetComponent<AIAnimal2_0>();
			Item looseItem = colliderObject.GetComponent<Item>();
			ItemStack itemStack = colliderObject.GetComponent<ItemStack>();
			DynamicItemStack dynamicStack = colliderObject.GetComponent<DynamicItemStack>();
			if (animal)
			{
				animals.Add(animal);
			}
			else if (looseItem)
			{
				looseItems.Add(looseItem);
			}
			else if (itemStack)
			{
				itemStacks.Add(itemStack);
			}
			else if (dynamicStack)
			{
				dynamicStacks.Add(dynamicStack);
			}
		}
		List<(ItemData, int)> inventoryToRemove = new List<(ItemData, int)>();
		List<(ItemData, int, ItemStack)> stacksToRemove = new List<(ItemData, int, ItemStack)>();
		List<GameObject> objectsToDestroy = new List<GameObject>();
		List<AIAnimal2_0> animalsToRemove = new List<AIAnimal2_0>();
		List<(ItemData, int, DynamicItemStack)> dynamicStacksToRemove = new List<(ItemData, int, DynamicItemStack)>();
		Contract contract = _currentContract.Value;
		bool notEnough = false;
		foreach (var demand in contract.ItemAmount)
		{
			// Livestock demands are met by adult animals matching the spawn prefab's runtime type
			// and sex.
			LivestockTradeItem livestockItem = demand.Item1.ItemPrefab.GetComponent<LivestockTradeItem>();
			AIAnimal2_0 requiredAnimal = null;
			if (livestockItem)
			{
				requiredAnimal = livestockItem.AnimalSpawnPrefab.GetComponent<AIAnimal2_0>();
			}
			int foundAnimals = 0;
			if (requiredAnimal)
			{
				foreach (AIAnimal2_0 animal in animals)
				{
					if (animal.GetType() == requiredAnimal.GetType() && !animal.IsChild && animal.GetSex == requiredAnimal.GetSex)
					{
						animalsToRemove.Add(animal);
						foundAnimals++;
						if (foundAnimals >= demand.Item2)
						{
							break;
						}
					}
				}
				if (foundAnimals < demand.Item2)
				{
					notEnough = true;
					break;
				}
				continue;
			}
			// Sources in order: inventory, loose items one unit each, item stacks, dynamic stacks;
			// 10 needed with 4 held, 2 loose and a stack of 5 plans 4, 2, then 4.
			int remaining = demand.Item2;
			int inInventory = Player.Instance.Inventory.GetNumberOfItems(demand.Item1);
			if (inInventory >= remaining)
			{
				inventoryToRemove.Add((demand.Item1, demand.Item2));
				remaining = 0;
			}
			else if (inInventory > 0)
			{
				inventoryToRemove.Add((demand.Item1, inInventory));
				remaining -= inInventory;
			}
			if (remaining > 0)
			{
				foreach (Item looseItem in looseItems)
				{
					if (remaining <= 0)
					{
						break;
					}
					if (looseItem.ItemData.Name == demand.Item1.Name)
					{
						remaining--;
						objectsToDestroy.Add(looseItem.gameObject);
					}
				}
			}
			if (remaining > 0)
			{
				foreach (ItemStack itemStack in itemStacks)
				{
					if (remaining <= 0)
					{
						break;
					}
					int stackCount = itemStack.GetNumberOfItems(demand.Item1);
					if (stackCount >= remaining)
					{
						stacksToRemove.Add((demand.Item1, remaining, itemStack));
						remaining = 0;
						break;
					}
					if (stackCount > 0)
					{
						stacksToRemove.Add((demand.Item1, stackCount, itemStack));
						remaining -= stackCount;
					}
				}
			}
			if (remaining > 0)
			{
				foreach (DynamicItemStack dynamicStack in dynamicStacks)
				{
					if (remaining <= 0)
					{
						break;
					}
					int itemsCount = dynamicStack.GetNumberOfItems(demand.Item1);
					if (itemsCount >= remaining)
					{
						dynamicStacksToRemove.Add((demand.Item1, remaining, dynamicStack));
						remaining = 0;
						break;
					}
					if (itemsCount > 0)
					{
						dynamicStacksToRemove.Add((demand.Item1, itemsCount, dynamicStack));
						remaining -= itemsCount;
					}
				}
			}
			// One short demand aborts the whole plan.
			if (remaining > 0)
			{
				notEnough = true;
				break;
			}
		}
		if (notEnough)
		{
			if (_anthony == null)
			{
				_anthony = NPCDelayedBuffer.Instance.GetNPCByName("Anthony_PGR", true).GetComponent<AINPC>();
			}
			_anthony.SpeakAblity.Speak(LocalizedTexts.Get("Dont_Have_Enough_Contract"));
			return false;
		}
		// Goods are taken only here, after every demand was satisfied.
		foreach (var entry in inventoryToRemove)
		{
			Player.Instance.Inventory.RemoveItem(entry.Item1, entry.Item2);
		}
		foreach (var entry in stacksToRemove)
		{
			entry.Item3.RemoveItems(entry.Item1, entry.Item2);
		}
		foreach (var entry in dynamicStacksToRemove)
		{
			entry.Item3.RemoveItems(entry.Item1, entry.Item2);
			entry.Item3.RefreshCombinedMesh();
		}
		for (int i = animalsToRemove.Count - 1; i >= 0; i--)
		{
			animalsToRemove[i].UntieAnimal(true);
			UnityEngine.Object.Destroy(animalsToRemove[i].gameObject);
		}
		for (int i = objectsToDestroy.Count - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(objectsToDestroy[i]);
		}
		string eventName = "ContractReturn";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("PriceForContract", contract.GetReward());
		AnalyticsManager.PushCustomEvent(eventName, eventData);
		Player.Instance.ChangeMoneyViaGameMechanic(contract.GetReward());
		// Completion closes the year; new offers come at the next OnNewYear.
		_stateOfContracts = StateOfContracts.NoMore;
		Player.Instance.Inventory.Refresh();
		QuestManager.Instance.OnQuestEvent(Quest.Event.ContractCompleted);
		return true;
	}

	/// <summary>
	/// Each offer is written as
	/// &lt;Contract&gt;&lt;ItemAmount&gt;name|count&amp;...&lt;ItemAmount&gt;&lt;Deadline&gt;period|year&lt;Deadline&gt;&lt;Reward&gt;value&lt;Reward&gt;;
	/// the current contract uses that body between two &lt;CurrentContract&gt; markers, or ? if
	/// none, followed by state as int, penalty and the taken flag.
	/// </summary>
	public string SaveInformation()
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (Contract contract in _contracts)
		{
			stringBuilder.Append("<Contract>");
			stringBuilder.Append("<ItemAmount>");
			foreach (var entry in contract.ItemAmount)
			{
				stringBuilder.Append($"{entry.Item1.Name}|{entry.Item2}&");
			}
			stringBuilder.Append("<ItemAmount>");
			stringBuilder.Append("<Deadline>");
			stringBuilder.Append($"{contract.Deadline.Item1}|{contract.Deadline.Item2}");
			stringBuilder.Append("<Deadline>");
			stringBuilder.Append("<Reward>");
			stringBuilder.Append(contract.GetReward().ToString());
			stringBuilder.Append("<Reward>");
		}
		stringBuilder.Append("<CurrentContract>");
		if (!_currentContract.HasValue)
		{
			stringBuilder.Append("?");
		}
		else
		{
			Contract current = _currentContract.Value;
			stringBuilder.Append("<ItemAmount>");
			foreach (var entry in current.ItemAmount)
			{
				stringBuilder.Append($"{entry.Item1.Name}|{entry.Item2}&");
			}
			stringBuilder.Append("<ItemAmount>");
			stringBuilder.Append("<Deadline>");
			stringBuilder.Append($"{current.Deadline.Item1}|{current.Deadline.Item2}");
			stringBuilder.Append("<Deadline>");
			stringBuilder.Append("<Reward>");
			stringBuilder.Append(current.GetReward().ToString());
			stringBuilder.Append("<Reward>");
		}
		stringBuilder.Append("<CurrentContract>");
		stringBuilder.Append("<State>");
		stringBuilder.Append((int)_stateOfContracts);
		stringBuilder.Append("<State>");
		stringBuilder.Append("<Penalty>");
		stringBuilder.Append(_penalty);
		stringBuilder.Append("<Penalty>");
		stringBuilder.Append("<AlreadyTaken>");
		stringBuilder.Append(_contractAlreadyTakenThisYear);
		stringBuilder.Append("<AlreadyTaken>");
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Parses the SaveInformation layout by splitting on markers and reading the piece after the
	/// first one; offers are appended to _contracts.
	/// </summary>
	public void LoadInformation(string info)
	{
		_loadedBySave = true;
		string[] contractParts = info.Split(new string[1] { "<Contract>" }, StringSplitOptions.None);
		// Piece 0 precedes the first marker; the last piece also holds the trailing sections, but
		// index [1] still picks this contract's own fields.
		for (int i = 1; i < contractParts.Length; i++)
		{
			List<(ItemData, int)> itemAmount = new List<(ItemData, int)>();
			string[] itemEntries = contractParts[i].Split(new string[1] { "<ItemAmount>" }, StringSplitOptions.None)[1].Split('&');
			// Each entry ends with &, so the empty final piece is skipped.
			for (int j = 0; j < itemEntries.Length - 1; j++)
			{
				string[] itemParts = itemEntries[j].Split('|');
				itemAmount.Add((SaveFileManager.Instance.GetItemDataByString(itemParts[0]), Utils.GetInt(itemParts[1])));
			}
			string[] deadlineParts = contractParts[i].Split(new string[1] { "<Deadline>" }, StringSplitOptions.None)[1].Split('|');
			(int, int) deadline = (Utils.GetInt(deadlineParts[0]), Utils.GetInt(deadlineParts[1]));
			int reward = Utils.GetInt(contractParts[i].Split(new string[1] { "<Reward>" }, StringSplitOptions.None)[1]);
			_contracts.Add(new Contract
			{
				ItemAmount = itemAmount,
				Deadline = deadline,
				SetReward = reward
			});
		}
		string[] currentParts = info.Split(new string[1] { "<CurrentContract>" }, StringSplitOptions.None);
		// Text between the two <CurrentContract> markers; ? means nothing was signed.
		if (currentParts[1] != "?")
		{
			List<(ItemData, int)> currentItemAmount = new List<(ItemData, int)>();
			string[] currentItemEntries = currentParts[1].Split(new string[1] { "<ItemAmount>" }, StringSplitOptions.None)[1].Split('&');
			for (int k = 0; k < currentItemEntries.Length - 1; k++)
			{
				string[] itemParts = currentItemEntries[k].Split('|');
				currentItemAmount.Add((SaveFileManager.Instance.GetItemDataByString(itemParts[0]), Utils.GetInt(itemParts[1])));
			}
			string[] currentDeadlineParts = currentParts[1].Split(new string[1] { "<Deadline>" }, StringSplitOptions.None)[1].Split('|');
			(int, int) currentDeadline = (Utils.GetInt(currentDeadlineParts[0]), Utils.GetInt(currentDeadlineParts[1]));
			int currentReward = Utils.GetInt(currentParts[1].Split(new string[1] { "<Reward>" }, StringSplitOptions.None)[1]);
			_currentContract = new Contract
			{
				ItemAmount = currentItemAmount,
				Deadline = currentDeadline,
				SetReward = currentReward
			};
		}
		string[] stateParts = info.Split(new string[1] { "<State>" }, StringSplitOptions.None);
		_stateOfContracts = (StateOfContracts)Utils.GetInt(stateParts[1]);
		string[] penaltyParts = info.Split(new string[1] { "<Penalty>" }, StringSplitOptions.None);
		_penalty = Utils.GetInt(penaltyParts[1]);
		string[] alreadyTakenParts = info.Split(new string[1] { "<AlreadyTaken>" }, StringSplitOptions.None);
		// Append wrote True or False, which bool.Parse accepts.
		_contractAlreadyTakenThisYear = bool.Parse(alreadyTakenParts[1]);
	}

	public void PostLoad()
	{
	}
}
