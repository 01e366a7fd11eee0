/*
 * Runs one crop or tree planted in a cell: it advances growth hour by hour, spreads weeds, shows
 * fruit by season, and hands out harvest items. OnTimePassed, OnNewTimePeriod and OnNewYear drive
 * the state; after each change, Refresh and RefreshFruit update visuals, the collider and fruit
 * visibility. Harvest goes through one of three entry points, each of which either marks a yearly
 * plant harvested or destroys a one-off plant through OnDestroyRotten, which also notifies the
 * owning CropCell. GetSaveData and SetupFromData store and restore the growth, weed and harvest
 * state as a colon-separated string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GrowingPlantObject : MonoBehaviour, IInteractive
{
	/// <summary>
	/// Yearly plants never count as rotten, and they are marked harvested instead of destroyed
	/// after picking.
	/// </summary>
	[SerializeField] private bool m_bEveryYearCyclic;
	/// <summary>
	/// Only applies to yearly plants: their growth resets to zero at the start of each winter
	/// period.
	/// </summary>
	[SerializeField] private bool m_bRegrowsFromScratch;
	[SerializeField] private bool m_bCanBeHarvestedByCutting = false;
	[SerializeField] private bool m_bCanBeDestroyedWithScythe = true;
	[SerializeField] protected int m_iHoursToFullyGrown = 30;
	[SerializeField] private int m_iHoursToRot = 10;
	/// <summary>
	/// Weedness grows by one over this many hours, so this must not be zero while weeds are active.
	/// </summary>
	[SerializeField] private int m_iHoursToFullWeeds = 12;
	/// <summary>
	/// Counted only once weedness is full; zero or below turns off weed killing.
	/// </summary>
	[SerializeField] private int m_iHoursToKillByWeeds = 12;
	[SerializeField] private float m_fScaleVariation = 0.15f;
	[SerializeField] private int m_iChanceForItems = 50;
	[SerializeField] private GameObject[] m_Plants;
	[SerializeField] private GameObject m_SoilMound;
	[SerializeField] private Transform m_WeedsParent;
	[SerializeField] private Material[] m_WeedPhaseMats;
	[SerializeField] private Ingredient[] m_HarvestedItems;
	[SerializeField] private Ingredient[] m_ChanceItems;
	[SerializeField] private GameObject m_SpawnFX;
	[SerializeField] private Material m_HighlightMaterial;
	[SerializeField] private GameObject m_Fruit;
	[SerializeField] private bool _isTree;
	[SerializeField] protected ItemData m_SourceItemData;
	[SerializeField] protected TimePeriodPreset.Season m_FruitSeason = TimePeriodPreset.Season.SUMMER;

	public bool GetIsTree { get { return _isTree;  } }
	public GameObject GetFruit { get { return m_Fruit; } }
	public ItemData SourceItemData { get { return m_SourceItemData; } }
	public bool SetHarvested { set { m_bHarvested = value; } }

	/// <summary>
	/// Replaced in Awake by the number of m_Plants, so the upper bound of the harvest count is that
	/// array's length.
	/// </summary>
	private int m_iMaxPlantCount = 3;

	/// <summary>
	/// Seconds gathered toward the next whole growth hour.
	/// </summary>
	private float m_fTimeGrowing;
	protected int m_iHoursGrowing;
	/// <summary>
	/// Number of m_Plants shown and the multiplier on harvested amounts, set from cell fertility in
	/// Setup.
	/// </summary>
	private int m_iHarvestCount = 1;

	private bool m_bHarvested;

	private Collider m_Collider;
	private GrowingPlantObjectPart[] m_Parts;

	public CropCell m_CropCell;

	protected virtual void Awake()
	{
		m_Collider = GetComponent<Collider>();
		m_Parts = GetComponentsInChildren<GrowingPlantObjectPart>();
		// Weed renderers are collected before RefreshWeeds because that method writes the phase
		// material onto each of them.
		m_iMaxPlantCount = m_Plants.Length;
		if(m_WeedsParent != null)
		{
			m_WeedRenderers = new List<Renderer>();
			for(int i = 0; i < m_WeedsParent.childCount; i++)
			{
				Transform child = m_WeedsParent.GetChild(i);
				m_WeedRenderers.AddRange(child.GetComponentsInChildren<Renderer>());
			}
			RefreshWeeds();
		}
	}

	protected virtual void Start()
	{
		Refresh();
		if (m_SpawnFX != null)
		{
			GameObject c = GameObject.Instantiate(m_SpawnFX);
			c.transform.position = transform.position;
		}

		RefreshFruit();
	}

	public void GetInteractions(List<Interaction> list)
	{
		// Rotten plants offer only Destroy; yearly plants offer Pick only while their fruit is
		// showing, and other plants offer it once fully grown. Weeding is added on its own
		// whenever weedness is above one half.
		if (IsRotten())
		{
			list.Add(new Interaction("Destroy", null, gameObject, OnDestroyRotten));
		}
		else if (IsEveryYearCyclic())
		{
			if (IsReadyToHarvestFruits)
			{
				list.Add(new Interaction("Pick", typeof(PickUpPlantActivity), gameObject));
			}
		}
		else if (IsReadyToHarvest())
		{
			list.Add(new Interaction("Pick", typeof(PickUpPlantActivity), gameObject));
		}

		if(m_fWeedness > 0.5f)
		{
			list.Add(new Interaction("Weed", null, gameObject, OnWeed));
		}
	}

	public void OnHarvest(Dictionary<ItemData, int> harvested)
	{
		// The space check covers only m_HarvestedItems. Chance items then go the same route, so
		// when space is short, everything lands in one ground stack spawned at the plant.
		Inventory inv = Player.Instance.Inventory;
		float fSizeCanHold = inv.Backpack.ItemContainer.DeltaSpace();
		float fSizeToHold = 0f;

		foreach (var ing in m_HarvestedItems)
		{
			// Example: 2 of an item of size 0.5, harvest count 3, needs 3 units of free space.
			fSizeToHold += ing._fAmount * m_iHarvestCount * ing._itemData.Size;
		}

		ItemStack iS = null;
		bool bEnoughSpaceInEq = fSizeToHold <= fSizeCanHold;
		if(!bEnoughSpaceInEq)
		{
			GameObject o = GameObject.Instantiate(SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DefaultStack","Stack"), transform.position, Quaternion.identity);
			iS = o.GetComponent<ItemStack>();
			iS.transform.parent=DynamicsHolder.Instance.transform;
			iS.transform.localScale =Vector3.one;
		}
		TryAddItemsToInventory(bEnoughSpaceInEq, inv, harvested, iS, m_HarvestedItems, m_iHarvestCount);
		if (Utils.Chance(m_iChanceForItems))
			TryAddItemsToInventory(bEnoughSpaceInEq, inv, harvested, iS, m_ChanceItems, 1);

		if(m_bEveryYearCyclic)
		{
			m_bHarvested = true;
			RefreshFruit();
		}
		else
		{
			OnDestroyRotten();
		}
	}

	private void TryAddItemsToInventory(bool enoughSpaceInEq,Inventory inv, Dictionary<ItemData, int> harvested,ItemStack itemStack, Ingredient[] ings,int harvestedCount)
	{
		// The amount is truncated before it is multiplied: 2.5 with a count of 3 gives 2 × 3 = 6.
		// With a null dictionary, each addition shows the on-screen item counter; otherwise the
		// amounts are added up in the caller's dictionary.
		int iAmount;
		foreach (var ing in ings)
		{
			 iAmount = (int)ing._fAmount * harvestedCount;
			if (enoughSpaceInEq)
			{
				inv.AddItemsToInventory(ing._itemData, iAmount);
				if (harvested == null)
					InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, iAmount, true);
				else
				{
					if (harvested.ContainsKey(ing._itemData)) harvested[ing._itemData] += iAmount;
					else harvested.Add(ing._itemData, iAmount);
				}
			}
			else
			{
				itemStack.AddItems(ing._itemData, iAmount);
				SpeakAbility.SpeakNoMoreSpace();
			}
			// Quests hear about the items whether they went to the backpack or to the ground
			// stack.
			QuestManager.Instance.OnPlayerHarvestedItems(ing._itemData, iAmount);
		}
	}

	/// <summary>
	/// Puts the harvest straight into a container with no space check. It uses the same
	/// truncate-then-multiply amounts as TryAddItemsToInventory.
	/// </summary>
	public void OnHarvestedToContainer(ItemContainer container)
	{
		Inventory inv = Player.Instance.Inventory;
		foreach (var ing in m_HarvestedItems)
		{
			container.AddItemsFromData(ing._itemData, (int)ing._fAmount * m_iHarvestCount);
			QuestManager.Instance.OnPlayerHarvestedItems(ing._itemData, (int)ing._fAmount * m_iHarvestCount);
		}
		if (Utils.Chance(m_iChanceForItems))
			foreach (var ing in m_ChanceItems)
			{
				container.AddItemsFromData(ing._itemData, (int)(ing._fAmount));
				QuestManager.Instance.OnPlayerHarvestedItems(ing._itemData, (int)(ing._fAmount));
			}
		if (m_bEveryYearCyclic)
		{
			m_bHarvested = true;
			RefreshFruit();
		}
		else
		{
			OnDestroyRotten();
		}
	}

	/// <summary>
	/// Returns false and changes nothing unless the fruit object is active, so m_Fruit must be
	/// assigned. Here the product is truncated as a whole: 2.5 × 3 gives 7. Quests are not told.
	/// </summary>
	public bool ArtificialWifeHarvest(ItemContainer ic)
	{
		if (!m_Fruit.activeSelf)
			return false;

		else
		{
			foreach (var ing in m_HarvestedItems)
			{
				ic.AddItemsFromData(ing._itemData, (int)(ing._fAmount * m_iHarvestCount));
			}
			if (Utils.Chance(m_iChanceForItems))
				foreach (var ing in m_ChanceItems)
				{
					ic.AddItemsFromData(ing._itemData, (int)(ing._fAmount));
				}
			if (m_bEveryYearCyclic)
			{
				m_bHarvested = true;
				RefreshFruit();
			}
			else
			{
				OnDestroyRotten();
			}
		}
		return true;
	}
	/// <summary>
	/// Same total as the space check in OnHarvest, with untruncated amounts.
	/// </summary>
	public float GetSizeOfHarvestedItems()
	{
		float size=0;
		foreach (var ing in m_HarvestedItems)
		{
			size +=ing._itemData.Size*(ing._fAmount * m_iHarvestCount);
		}
		return size;
	}

	#region Weeds
	private float m_fWeedness;
	private int m_iFullWeedsHours;
	private List<Renderer> m_WeedRenderers;

	void OnWeed()
	{
		// Hiding the weeds object also stops further weed growth, because OnTimePassed only grows
		// weeds while it is active.
		m_WeedsParent.gameObject.SetActive(false);
		m_fWeedness = 0f;
		m_iFullWeedsHours = 0;
		RefreshWeeds();
	}
	#endregion

	#region Testing
	public void OnDestroyRotten()
	{
		if (m_CropCell != null)
		{
			m_CropCell.OnPlantDestroyed(this);
		}
		Destroy(gameObject);
	}

	public void OnTimePassed(float fTime)
	{
		// Each call that reaches 3600 seconds advances exactly one hour, and any seconds beyond
		// 3600 are dropped.
		m_fTimeGrowing += fTime;
		if(m_fTimeGrowing >= 3600f)
		{
			m_fTimeGrowing = 0f;
			m_iHoursGrowing++;
			if(m_WeedsParent != null && m_WeedsParent.gameObject.activeSelf)
			{
				// With 12 hours to full weeds, each hour adds 1/12. It reaches 1 after 12 hours,
				// then the clamp holds it there.
				m_fWeedness += (1f / m_iHoursToFullWeeds);
				if (m_fWeedness > 1f) m_fWeedness = 1f;
				RefreshWeeds();
			}
			if(m_fWeedness >=1f && m_iHoursToKillByWeeds>0)
			{
				// Full weeds must last m_iHoursToKillByWeeds hours in a row before the plant is
				// forced past its rot time.
				m_iFullWeedsHours++;
				if (m_iFullWeedsHours >= m_iHoursToKillByWeeds)
				{
					ForceRotten();
				}
			}
			Refresh();
			RefreshFruit();
		}
	}

	public void OnNewTimePeriod()
	{
		RefreshFruit();
		// RefreshFruit runs first for the new season. A winter reset then sets growth back to zero
		// and refreshes again so the fruit hides.
		if(m_bEveryYearCyclic && m_bRegrowsFromScratch && TimeController.Instance.CurrentTimePeriod.PeriodSeason==TimePeriodPreset.Season.WINTER)
		{
			m_iHoursGrowing = 0;
			Refresh();
			RefreshFruit();
		}
	}

	/// <summary>
	/// Yearly plants can bear fruit again after the year turns.
	/// </summary>
	public void OnNewYear()
	{
		m_bHarvested = false;
	}

	public void RefreshFruit()
	{
		if (m_Fruit == null) return;
		// Fruit appears only on a grown, unharvested, non-rotten plant, and only during
		// m_FruitSeason.
		if(m_bHarvested || !IsReadyToHarvest() || IsRotten())
		{
			m_Fruit.SetActive(false);
		}
		else
		{
			m_Fruit.SetActive(TimeController.Instance.CurrentTimePeriod.PeriodSeason == m_FruitSeason);
		}
	}

	public void SetAt(CropCell cc)
	{
		m_CropCell = cc;
		SetAt(cc.m_iX,cc.m_iZ, cc.m_fHeight);
		Setup(cc.m_iFertility);
	}

	void Setup(int iCropCellFertility)
	{
		// Lerp clamps fertility to 0–100. With 3 plants, fertility 50 gives 2; fertility 25 gives
		// 1.5, which RoundToInt turns into 2.
		m_iHarvestCount = Mathf.RoundToInt(Mathf.Lerp(1, m_iMaxPlantCount, iCropCellFertility/100f));
		for(int i = 0; i < m_Plants.Length; i++)
		{
			m_Plants[i].SetActive(i < m_iHarvestCount);
		}
	}

	public void SetAt(int iCellX,int iCellZ,float fHeight)
	{
		// Places the plant at the centre of the cell, half a cell size in from the cell's corner
		// on both axes, at the given height.
		transform.position = new Vector3(CropCell.ToFloat(iCellX) + 0.5f * CropCell.ms_fSize, fHeight, CropCell.ToFloat(iCellZ) + 0.5f * CropCell.ms_fSize) + CropCell.ms_vWorldOffset;
	}

	public void Randomize()
	{
		// Scale is multiplied, so calling this more than once compounds the variation.
		transform.localScale *= Random.Range(1f - m_fScaleVariation, 1f + m_fScaleVariation);
		transform.Rotate(Vector3.up * Random.Range(0f, 360f), Space.World);
		if (m_SoilMound)
		{
			m_SoilMound.transform.Rotate(Vector3.up * Random.Range(0f, 360f), Space.World);
			m_SoilMound.transform.localScale *= Random.Range(0.8f, 1.2f);
		}
		if(m_WeedsParent!=null)
		{
			m_WeedsParent.transform.Rotate(Vector3.up * Random.Range(0f, 360f), Space.World);
			m_WeedsParent.transform.localScale *= Random.Range(0.8f, 1.2f);
		}
	}

	public void InitWeeds(bool s)
	{
		if(m_WeedsParent != null)
		{
			if (s)
			{
				// Weeds start on 30 percent of the time.
				m_WeedsParent.gameObject.SetActive(Utils.Chance(30));
			}
			else
			{
				m_WeedsParent.gameObject.SetActive(false);
			}
		}
	}

	void ForceRotten()
	{
		// One hour past full growth plus rot time. IsRotten still stays false for yearly plants or
		// when m_iHoursToRot is zero or below.
		m_iHoursGrowing = m_iHoursToFullyGrown + m_iHoursToRot+1;
	}

	protected virtual void Refresh()
	{
		if (IsRotten())
		{
			SetVisible(false);
			ShowRotten(true);
		}
		else
		{
			// Example: 15 of 30 hours gives 0.5 for every part. Hours past full growth stay
			// clamped at 1.
			float fGrowthNormalized = Mathf.Clamp01(m_iHoursGrowing / (float)m_iHoursToFullyGrown);
			foreach (var p in m_Parts)
			{
				p.Refresh(fGrowthNormalized);
			}
		}
		// The collider is on only when there is something to do: a ripe plant, or any weeds.
		m_Collider.enabled = IsReadyToHarvest() || m_fWeedness > 0f;

	}

	public void GrowToFull()
	{
		m_iHoursGrowing = m_iHoursToFullyGrown;
		Refresh();
	}

	protected virtual void RefreshWeeds()
	{
		if(m_WeedsParent!=null)
		{
			// With 3 materials, weedness 0.5 picks index 1. Full weeds give 3, which is held at
			// the last index, 2.
			int iID = Mathf.FloorToInt(m_fWeedness * m_WeedPhaseMats.Length);
			if (iID > m_WeedPhaseMats.Length - 1) iID = m_WeedPhaseMats.Length - 1;
			foreach (var r in m_WeedRenderers)
			{
				r.sharedMaterial = m_WeedPhaseMats[iID];
			}
		}
	}

	void SetVisible(bool s)
	{
		foreach (var p in m_Parts)
		{
			p.SetVisible(s);
		}
	}

	void ShowRotten(bool s)
	{
		for (int i = 0; i < m_Plants.Length; i++)
		{
			// Each plant must have a child named "Rotten".
			m_Plants[i].transform.Find("Rotten").gameObject.SetActive(s);
		}
	}

	public virtual string GetStatusName()
	{
		if (m_HarvestedItems.Length > 0)
		{
			return LocalizedTexts.Get(m_HarvestedItems[0]._itemData.name);
		}
		else
		{
			return "";
		}
	}

	public virtual string GetStatusInfo()
	{
		if (m_HarvestedItems.Length > 0)
		{
			if (IsRotten())
			{
				return LocalizedTexts.Get("PlantRotten");
			}
			else if (IsReadyToHarvest())
			{
				if (m_bEveryYearCyclic)
				{
					if (m_Fruit.activeSelf)
					{
						return LocalizedTexts.Get("ReadyToHarvest");
					}
					else
					{
						return "";
					}
				}
				else
				{
					return LocalizedTexts.Get("ReadyToHarvest");
				}
			}
			else
			{
				// Shows the hours left before full growth, never below zero.
				return Mathf.Clamp(m_iHoursToFullyGrown - m_iHoursGrowing, 0, 10000) + " " + LocalizedTexts.Get("Hours");
			}
		}
		else
		{
			return "";
		}
	}
	public bool IsReadyToHarvestFruits
	{
		get
		{
			return m_Fruit != null && m_Fruit.activeSelf && !IsRotten();
		}
	}
	public bool IsReadyToHarvest()
	{
		return m_iHoursGrowing >= m_iHoursToFullyGrown;
	}

	public bool IsRotten()
	{
		// Needs a positive rot time, growth past full plus rot hours, and a non-yearly plant.
		return m_iHoursToRot > 0 && m_iHoursGrowing >= m_iHoursToFullyGrown+m_iHoursToRot && !m_bEveryYearCyclic;
	}

	public bool IsEveryYearCyclic()
	{
		return m_bEveryYearCyclic;
	}
	public bool CanBeHarvestedByCutting()
	{
		return m_bCanBeHarvestedByCutting;
	}

	public bool CanBeDestroyedWithScythe()
	{
		return m_bCanBeDestroyedWithScythe;
	}

	public Material HighlightMaterial { get { return m_HighlightMaterial; } }

	public void Test_ToggleRenderers()
	{
		foreach (var p in m_Plants)
		{
			foreach (var r in p.GetComponentsInChildren<Renderer>(true))
			{
				r.enabled = !r.enabled;
			}
		}
	}
	#endregion
	public virtual string GetSaveData()
	{
		string sData = "";
		// Field order: name, seconds, hours, harvest count, weedness, full-weed hours, then an
		// optional weeds-active flag and an optional harvested flag.
		sData += name + ":" + m_fTimeGrowing + ":" + m_iHoursGrowing + ":" + m_iHarvestCount + ":" + m_fWeedness + ":" + m_iFullWeedsHours + ":";
		if (m_WeedsParent != null)
		{
			sData += m_WeedsParent.gameObject.activeSelf ? "1" : "0";
		}
		if(m_Fruit != null)
		{
			// Without weeds, the string already ends in a colon, so the harvested flag follows it
			// directly. With weeds, a colon is added after the weeds flag.
			if (!sData.EndsWith(":"))
			{
				sData += ":";
			}
			sData += m_bHarvested ? "1" : "0";
		}
		return sData;
	}

	public virtual void SetupFromData(string sData)
	{
		// Fields are read by fixed position starting at index 2. Index 7 is read whenever a weeds
		// parent exists.
		string[] aData = sData.Split(':');
		m_fTimeGrowing = Utils.GetFloat(aData[2]);
		m_iHoursGrowing = int.Parse(aData[3]);
		m_iHarvestCount = int.Parse(aData[4]);
		m_fWeedness = Utils.GetFloat(aData[5]);
		m_iFullWeedsHours = int.Parse(aData[6]);
		if (m_WeedsParent != null)
		{
			m_WeedsParent.gameObject.SetActive(aData[7] == "1");
		}
		if (m_Fruit != null)
		{
			// The harvested flag sits one slot earlier when there are no weeds. Older strings that
			// lack it leave m_bHarvested unchanged.
			int i = 8;
			if(m_WeedsParent == null)
			{
				i = 7;
			}
			if(aData.Length >= i + 1)
			{
				m_bHarvested = aData[i]=="1";
			}
		}
		Refresh();
		RefreshFruit();
	}
}
