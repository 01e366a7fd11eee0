/*
 * Fills a tooltip-style panel describing the item in a hovered slot: name, description, weight,
 * capacity, damage, nutrition or insulation bars, and a lore picture or sample texture. StartInit
 * caches the RectTransform. SetWithItemData places that transform with the caller's anchors and
 * pivot, then fills the fields from the item's ItemData. The sell, buy, transfer and relations
 * helpers switch extra sections on or off on their own. Sections that do not apply are hidden, so
 * each call overwrites what the previous item left visible.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIItemInfo : GUIWindow
{
	[SerializeField]
	private TextMeshProUGUI _itemName;

	[SerializeField]
	private TextMeshProUGUI _description;

	[SerializeField]
	private TextMeshProUGUI _infoWeight;

	[SerializeField]
	private TextMeshProUGUI _infoDamage;

	[SerializeField]
	private TextMeshProUGUI _infoCapacity;

	[SerializeField]
	private GameObject _damageParent;

	[Header("Sell info")]
	[SerializeField]
	private GameObject _sellInfo;

	[SerializeField]
	private TextMeshProUGUI _sellValue;

	[SerializeField]
	private TextMeshProUGUI _sellBuyLabel;

	[SerializeField]
	private Image _coinIcon;

	[Header("Transfer info")]
	[SerializeField]
	private GameObject _transferInfo;

	[Header("Relations")]
	[SerializeField]
	private GameObject _relationsTip;

	[Header("Season Wipe")]
	[SerializeField]
	private GameObject _seasonWip;

	[Header("Nutrition")]
	[SerializeField]
	private GameObject _nutritionParent;

	[SerializeField]
	private GuiBar _hunger;

	[SerializeField]
	private GuiBar _thirst;

	[SerializeField]
	private GuiBar _energy;

	[Header("Clothing")]
	[SerializeField]
	private GuiBar _isolation;

	[Header("Lore Info")]
	[SerializeField]
	private GameObject _loreWindow;

	[SerializeField]
	private GameObject _loreInfoTextWindow;

	[SerializeField]
	private TextMeshProUGUI _loreText;

	[SerializeField]
	private Image _loreImage;

	[Header("Sample Info")]
	[SerializeField]
	private RawImage m_SampleTex;

	/// <summary>
	/// Cached in StartInit and used by SetWithItemData without a null check, so StartInit must run
	/// first.
	/// </summary>
	private RectTransform _rectTransform;

	private ClothingItem m_CI;

	public override void StartInit()
	{
		base.StartInit();
		_rectTransform = GetComponent<RectTransform>();
	}

	public void SetWithItemData(GUIItemSlot hoveredSlot, ItemContainer itemContainer, bool damageIconEnabled, Vector2 pos, Vector2 pivot, Vector2 anchorsMin, Vector2 anchorsMax, bool bSingleItemInfo = false, int iNumOverride = 0)
	{
		// Without a container the count cannot be looked up, so a non-zero override is required;
		// otherwise the panel is closed.
		if (hoveredSlot == null || (itemContainer == null && iNumOverride == 0) || hoveredSlot.Item == null)
		{
			Close();
			return;
		}
		Open();
		_rectTransform.anchoredPosition = pos;
		_rectTransform.pivot = pivot;
		_rectTransform.anchorMin = anchorsMin;
		_rectTransform.anchorMax = anchorsMax;
		ItemData itemData = hoveredSlot.Item.ItemData;
		// The count shown starts from the override; without one, the container's item count is
		// used.
		int itemCount = iNumOverride;
		if (itemContainer != null && itemCount == 0)
		{
			itemCount = itemContainer.GetNumberOfItems(hoveredSlot.Item);
		}
		// A zero result (item not found, or no count available) still shows one item's weight and
		// capacity. For example, with override 0 and a container count of 3 the count is 3, or 1
		// when bSingleItemInfo is true.
		if (itemCount == 0 || bSingleItemInfo)
		{
			itemCount = 1;
		}
		_itemName.text = itemData.NameLocalized + hoveredSlot.Item.StatsForUI;
		_description.text = itemData.GetDescription();
		if (_description.text.StartsWith("?"))
		{
			_description.text = "";
		}
		if (itemData.IsDLCLocked())
		{
			TextMeshProUGUI description = _description;
			description.text = description.text + "<br><br>" + LocalizedTexts.Get("DLC_Info");
		}
		if (itemData.IsQuestWalled())
		{
			_description.text = _description.text + "<br><br>" + LocalizedTexts.Get("ItemQuestWalled_Info");
		}
		// Weight is the stack total to one decimal. The comma replacement keeps a dot separator
		// under cultures that format decimals with a comma, so 3 × 0.5 shows "1.5" rather than
		// "1,5".
		_infoWeight.text = $"{itemCount * itemData.Mass:F1}".Replace(",", ".");
		// The season wipe warning needs several conditions together: a consumable, animal or raw
		// item that is not immune itself, is not in an immune container, and the custom mode's rot
		// setting is on.
		bool setActive = itemData.IsConsumable || itemData.IsForAnimals || itemData.IsRaw;
		setActive = setActive && !itemData.IsImmuneToSeasonWipe;
		setActive = setActive && (itemContainer == null || !itemContainer.GetImmuneToSeasonWipe) && CustomModeManager.Instance.GetRot;
		SetSeasonWipeInfo(setActive);
		if (!damageIconEnabled)
		{
			_damageParent.SetActive(value: false);
		}
		else
		{
			_damageParent.SetActive(itemData.CanBeBroken);
		}
		_infoCapacity.text = (itemData.Size * itemCount).ToString("0.0").Replace(",", ".");
		if (_damageParent.activeSelf)
		{
			// Damage is rounded up to a whole percent, so 0.341 shows as 35%.
			_infoDamage.text = Mathf.CeilToInt(hoveredSlot.Item.GetDamageNormalized() * 100f) + "%";
		}
		if (itemData.IsConsumable || itemData.IsForAnimals)
		{
			_nutritionParent.SetActive(value: true);
			_hunger.gameObject.SetActive(value: true);
			// Bars take a 0–1 fraction, so values are divided by 100; the number beside each bar
			// goes to a child object named "Text".
			_hunger.UpdateAdditionalBar(itemData.NutritionValues.Energy / 100f);
			_hunger.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(itemData.NutritionValues.Energy).ToString();
			_thirst.gameObject.SetActive(value: true);
			_thirst.UpdateAdditionalBar(itemData.NutritionValues.Hydration / 100f);
			_thirst.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(itemData.NutritionValues.Hydration).ToString();
			_energy.gameObject.SetActive(value: true);
			_energy.UpdateAdditionalBar(itemData.NutritionValues.Rest / 100f);
			_energy.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(itemData.NutritionValues.Rest).ToString();
			_isolation.gameObject.SetActive(value: false);
		}
		else if (itemData.ItemType == ItemType.Clothing)
		{
			_nutritionParent.SetActive(value: true);
			_hunger.gameObject.SetActive(value: false);
			_energy.gameObject.SetActive(value: false);
			_thirst.gameObject.SetActive(value: false);
			_isolation.gameObject.SetActive(value: true);
			// Insulation is read from the slot's item taken as a ClothingItem, and that reference
			// is kept in m_CI.
			m_CI = hoveredSlot.Item as ClothingItem;
			_isolation.UpdateAdditionalBar(m_CI.Insulation / 100f);
			_isolation.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(m_CI.Insulation).ToString();
		}
		else
		{
			_nutritionParent.SetActive(value: false);
		}
		LoreItem loreItem = hoveredSlot.Item.GetComponent<LoreItem>();
		FloorChanger floorChanger = hoveredSlot.Item.GetComponent<FloorChanger>();
		FurnishingItem furnishingItem = hoveredSlot.Item.GetComponent<FurnishingItem>();
		// Lore items take precedence over floor changers, which take precedence over furnishing
		// items. Each branch sets the lore window and sample image, so nothing from a previous
		// item stays visible.
		if (loreItem != null)
		{
			_loreWindow.SetActive(value: true);
			if (loreItem.HasText)
			{
				_loreInfoTextWindow.SetActive(value: true);
				_loreText.text = LocalizedTexts.Get(loreItem.TextID);
			}
			else
			{
				_loreInfoTextWindow.SetActive(value: false);
			}
			_loreImage.sprite = loreItem.Picture;
			m_SampleTex.gameObject.SetActive(value: false);
		}
		else if (floorChanger != null)
		{
			_loreWindow.SetActive(value: false);
			m_SampleTex.gameObject.SetActive(value: true);
			m_SampleTex.texture = floorChanger.GetSampleTex();
			// When a sample texture exists the method returns early, after the lore window has been
			// hidden.
			if (m_SampleTex.texture)
			{
				return;
			}
			m_SampleTex.gameObject.SetActive(value: false);
		}
		else
		{
			if (furnishingItem != null)
			{
				// Furnishing items show their icon as the sample image and replace the description
				// with empty text.
				m_SampleTex.gameObject.SetActive(value: true);
				m_SampleTex.texture = furnishingItem.ItemData.Icon.texture;
				_description.text = "";
				_loreWindow.SetActive(value: false);
				return;
			}
			_loreWindow.SetActive(value: false);
			m_SampleTex.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// The label is only replaced when showing. Price and coin are reset to white, undoing a red
	/// colour left by SetBuyInfo.
	/// </summary>
	public void SetSellInfo(bool set, int iValue = -1)
	{
		_sellInfo.SetActive(set);
		_sellValue.text = $"{iValue}";
		if (set)
		{
			_sellBuyLabel.text = LocalizedTexts.Get("Shop_Sell");
		}
		_coinIcon.color = (_sellValue.color = Color.white);
	}

	public void SetBuyInfo(bool set, int price)
	{
		_sellInfo.SetActive(set);
		_sellValue.text = $"{price}";
		if (set)
		{
			_sellBuyLabel.text = LocalizedTexts.Get("Shop_Buy");
		}
		// Coin, price and label turn red when the player's money is below the price, e.g. 40
		// against 50; equal money counts as affordable.
		_coinIcon.color = (_sellValue.color = (_sellBuyLabel.color = ((Player.Instance.GetMoney >= price) ? Color.white : Color.red)));
	}

	public void SetTransferInfo(bool set)
	{
		_transferInfo.SetActive(set);
	}

	public void SetRelationsHint(bool set)
	{
		_relationsTip.SetActive(set);
	}

	private void SetSeasonWipeInfo(bool set)
	{
		_seasonWip.SetActive(set);
	}
}
