/*
 * Holds the state of one land plot. A plot has four features the player can unlock (forestry,
 * farming, building and electricity) and an optional idle farm. Feature flags come from the
 * inspector and from SetupFromData. Prices are the configured amounts with a discount that depends
 * on the current wife. An electricity billing state moves forward on each time period and is
 * cleared when a bill is paid. Awake sets the idle farm price from the farm size. Start creates
 * the IdleFarm logic only when the plot allows an idle farm, and Update ticks that logic every
 * frame. GetSaveData and SetupFromData write and read one colon-separated string, and unlocking
 * the idle farm shows its physical object and turns off field visuals.
 */
using System;
using UnityEngine;

public class PlotArea : MonoBehaviour
{
	public float ElectricityUsed { get; set; }

	public IdleFarm GetIdleFarmLogic
	{
		get
		{
			return _idleFarmLogic;
		}
	}

	public bool SetTurnedOnByMasterSwitch
	{
		set
		{
			this._turnedOnByMasterSwitch = value;
		}
	}

	public bool TurnedOnByMasterSwitch
	{
		get
		{
			return this._turnedOnByMasterSwitch;
		}
	}

	/// <summary>
	/// Small, medium and big farms cost 1000, 2000 and 3000. Any other size value keeps the field
	/// default of 10000.
	/// </summary>
	private void Awake()
	{
		this.m_Renderer = base.GetComponent<Renderer>();
		this.m_Collider = base.GetComponent<Collider>();
		if (_sizeOfFarm == SizeOfFarm.Small)
		{
			_idleFarmPrice = 1000;
			return;
		}
		if (_sizeOfFarm == SizeOfFarm.Medium)
		{
			_idleFarmPrice = 2000;
			return;
		}
		if (_sizeOfFarm != SizeOfFarm.Big)
		{
			return;
		}
		_idleFarmPrice = 3000;
	}

	/// <summary>
	/// _idleFarmLogic stays null unless _idleFarm is set. Update, GetSaveData and SetupFromData all
	/// use it, so they rely on that flag and on Start having run.
	/// </summary>
	private void Start()
	{
		if (this._idleFarm)
		{
			this._idleFarmLogic = new IdleFarm(_idleFarmType, _sizeOfFarm);
		}
	}

	private void Update()
	{
		if (this._idleFarm)
		{
			this._idleFarmLogic.Tick();
		}
	}

	public bool CheckOldBuilding()
	{
		// An index of -1 means no old building is linked, and the method returns false without
		// asking the linker.
		return this._indexSearchForOldBuilding != -1 && RuinedHouseLinker.Instance.CheckIndexIsBuildingStanding(this._indexSearchForOldBuilding);
	}

	/// <summary>
	/// Replaces every material slot whose name contains "Border". The renderer hands back a copy of
	/// its array, so the edited array has to be assigned back.
	/// </summary>
	public void SetBorderMaterial(Material mat)
	{
		Material[] sharedMaterials = this.m_Renderer.sharedMaterials;
		for (int i = 0; i < sharedMaterials.Length; i++)
		{
			if (sharedMaterials[i].name.Contains("Border"))
			{
				sharedMaterials[i] = mat;
			}
		}
		this.m_Renderer.sharedMaterials = sharedMaterials;
	}

	/// <summary>
	/// The opposite of SetBorderMaterial: every slot whose name does not contain "Border" gets the
	/// new material.
	/// </summary>
	public void SetFillMaterial(Material mat)
	{
		Material[] sharedMaterials = this.m_Renderer.sharedMaterials;
		for (int i = 0; i < sharedMaterials.Length; i++)
		{
			if (!sharedMaterials[i].name.Contains("Border"))
			{
				sharedMaterials[i] = mat;
			}
		}
		this.m_Renderer.sharedMaterials = sharedMaterials;
	}

	public void RefreshPhysicalIdleFarm()
	{
		if (this._physicalFarm)
		{
			this._physicalFarm.SetActive(this._idleFarmUnlocked);
		}
	}

	public bool Raycast(Ray ray)
	{
		// Tests only this plot's own collider, up to 1000 units along the ray.
		return this.m_Collider.Raycast(ray, out this.m_RayHit, 1000f);
	}

	public bool ForestryUnlocked
	{
		get
		{
			return this.m_bForestryUnlocked;
		}
	}

	public bool FarmingUnlocked
	{
		get
		{
			return this.m_bFarmingUnlocked;
		}
	}

	public bool BuildingUnlocked
	{
		get
		{
			return this.m_bBuildingUnlocked;
		}
	}

	public bool ElectricityUnlocked
	{
		get
		{
			return this.m_bElectricityUnlocked;
		}
	}

	public bool IdleFarmUnlocked
	{
		get
		{
			return this._idleFarmUnlocked;
		}
	}

	public bool SetForestryUnlocked
	{
		set
		{
			this.m_bForestryUnlocked = value;
		}
	}

	public bool SetFarmingUnlocked
	{
		set
		{
			this.m_bFarmingUnlocked = value;
		}
	}

	public bool SetBuildingUnlocked
	{
		set
		{
			this.m_bBuildingUnlocked = value;
		}
	}

	public bool SetElectricityUnlocked
	{
		set
		{
			this.m_bElectricityUnlocked = value;
		}
	}

	public bool ForestryAvailable
	{
		get
		{
			return this.m_bForestry;
		}
	}

	public bool FarmingAvailable
	{
		get
		{
			return this.m_bFarming;
		}
	}

	public bool BuildingAvailable
	{
		get
		{
			return this.m_bBuilding;
		}
	}

	public bool ElectricityAvailable
	{
		get
		{
			return this.m_bElectricity;
		}
	}

	public bool IdleFarmAvaible
	{
		get
		{
			// Needs all three conditions: the plot allows an idle farm, the manager has idle farms
			// unlocked globally, and this plot is not blocked.
			return this._idleFarm && PlotAreaManager.Instance.GetIdleFarmsUnlocked && !this._idleFarmBlocked;
		}
	}

	public int ForestryPrice
	{
		get
		{
			// When the current wife's name contains the checked text, the multiplier drops to
			// 0.95. The result is rounded up. For example, a configured price of 150 becomes 142.5
			// and then 143. The other feature prices follow the same rule.
			float priceMultiplier = 1f;
			AINPC currentWife = WifeManager.Instance.GetCurrentWife;
			if (currentWife != null && currentWife.name.Contains("Sophia"))
			{
				priceMultiplier -= 0.05f;
			}
			return Mathf.CeilToInt(this.m_iForestryPrice * priceMultiplier);
		}
	}

	public int FarmingPrice
	{
		get
		{
			float priceMultiplier = 1f;
			AINPC currentWife = WifeManager.Instance.GetCurrentWife;
			if (currentWife != null && currentWife.name.Contains("Sophia"))
			{
				priceMultiplier -= 0.05f;
			}
			return Mathf.CeilToInt(this.m_iFarmingPrice * priceMultiplier);
		}
	}

	public int BuildingPrice
	{
		get
		{
			float priceMultiplier = 1f;
			AINPC currentWife = WifeManager.Instance.GetCurrentWife;
			if (currentWife != null && currentWife.name.Contains("Sophia"))
			{
				priceMultiplier -= 0.05f;
			}
			return Mathf.CeilToInt(this.m_iBuildingPrice * priceMultiplier);
		}
	}

	public int ElectricityPrice
	{
		get
		{
			float priceMultiplier = 1f;
			AINPC currentWife = WifeManager.Instance.GetCurrentWife;
			if (currentWife != null && currentWife.name.Contains("Sophia"))
			{
				priceMultiplier -= 0.05f;
			}
			return Mathf.CeilToInt(this.m_iElectricityPrice * priceMultiplier);
		}
	}

	public int IdleFarmPrice
	{
		get
		{
			// The idle farm discount is smaller, 3 percent instead of 5.
			float priceMultiplier = 1f;
			AINPC currentWife = WifeManager.Instance.GetCurrentWife;
			if (currentWife != null && currentWife.name.Contains("Sophia"))
			{
				priceMultiplier -= 0.03f;
			}
			return Mathf.CeilToInt(this._idleFarmPrice * priceMultiplier);
		}
	}

	public void UnlockForestry()
	{
		this.m_bForestryUnlocked = true;
	}

	public void UnlockFarming()
	{
		this.m_bFarmingUnlocked = true;
		this.RefreshFieldProjectors();
	}

	public void UnlockBuilding()
	{
		this.m_bBuildingUnlocked = true;
	}

	public void UnlockElectricity()
	{
		this.m_bElectricityUnlocked = true;
	}

	public void UnlockIdleFarm()
	{
		this._idleFarmUnlocked = true;
		// The achievement is unlocked only if it is not already recorded. RefreshFieldProjectors
		// then turns field visuals off, because an unlocked idle farm counts as deactivating them.
		if (AchievementsManager.Instance && !AchievementsManager.Instance.CheckAchievementLocal(AchievementNames.GreatExpansion))
		{
			AchievementsManager.Instance.UnlockAchievement(AchievementNames.GreatExpansion);
		}
		this.RefreshPhysicalIdleFarm();
		this.RefreshFieldProjectors();
	}

	public void LockIdleFarm()
	{
		this._idleFarmUnlocked = false;
		this.RefreshPhysicalIdleFarm();
	}

	public bool SetCutOffDueLatePayments
	{
		set
		{
			this._cutOffDueLatePayments = value;
		}
	}

	public bool GetCutOffDueLatePayments
	{
		get
		{
			return this._cutOffDueLatePayments;
		}
	}

	/// <summary>
	/// Backing store for the public getter and setter above. Changing it directly through them does
	/// not broadcast a material refresh.
	/// </summary>
	private bool _cutOffDueLatePayments { get; set; }

	public bool AllUnlocked
	{
		get
		{
			return this.m_bBuildingUnlocked && this.m_bFarmingUnlocked && this.m_bForestryUnlocked && this.m_bElectricityUnlocked;
		}
	}

	public bool NoneUnlocked
	{
		get
		{
			return !this.m_bBuildingUnlocked && !this.m_bFarmingUnlocked && !this.m_bForestryUnlocked && !this.m_bElectricityUnlocked;
		}
	}

	public bool IsElectricityAvailable()
	{
		// Needs the feature unlocked, no cut-off for unpaid bills, and the master switch on. The
		// IgnoreSwitch variant below leaves out the switch.
		return this.ElectricityUnlocked && !this._cutOffDueLatePayments && this._turnedOnByMasterSwitch;
	}

	public bool IsElectricityAvailableIgnoreSwitch()
	{
		return this.ElectricityUnlocked && !this._cutOffDueLatePayments;
	}

	public Vector3 GetWorldCenter()
	{
		return this.m_Renderer.bounds.center;
	}

	public void OnNewTimePeriod()
	{
		// Skipped while a save is loading, so restoring state does not count as unpaid periods.
		if (this.ElectricityUnlocked && !SaveFileManager.IsLoading)
		{
			if (!PlotAreaManager.Instance.IsElectricityBillPaid(this))
			{
				this.m_iMonthsNotPaid++;
				// For example, with a maximum of 3, the third unpaid period in a row cuts the plot
				// off. Later unpaid periods keep counting but do not broadcast again.
				if (this.m_iMonthsNotPaid >= PlotAreaManager.Instance.MaxMonthsToPayBills && !this._cutOffDueLatePayments)
				{
					this._cutOffDueLatePayments = true;
					// Sent to the administrator and all its children. Receivers without a
					// RefreshMaterials method are ignored.
					BuildingAdministrator.Instance.BroadcastMessage("RefreshMaterials", SendMessageOptions.DontRequireReceiver);
					return;
				}
			}
			else
			{
				// A paid period resets the count. The refresh is broadcast only when a cut-off is
				// actually lifted.
				this.m_iMonthsNotPaid = 0;
				if (this._cutOffDueLatePayments)
				{
					this._cutOffDueLatePayments = false;
					BuildingAdministrator.Instance.BroadcastMessage("RefreshMaterials", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public void OnElectricityBillPaid()
	{
		// Unlike the paid branch of OnNewTimePeriod, this clears usage as well and always
		// broadcasts, even if the plot was not cut off.
		this.ElectricityUsed = 0f;
		this._cutOffDueLatePayments = false;
		this.m_iMonthsNotPaid = 0;
		BuildingAdministrator.Instance.BroadcastMessage("RefreshMaterials", SendMessageOptions.DontRequireReceiver);
	}

	public virtual string GetSaveData()
	{
		// Writes 13 fields: name, four feature flags, electricity used, months unpaid, master
		// switch, idle farm flag, then product, efficiency, earnings and last-year average. An
		// example is "Plot_2:1:0:0:1:12.5:0:1:0:None:None:None:None". The plot name must not
		// contain ':', because loading splits on it.
		string saveString = base.name + ":";
		saveString = saveString + (this.m_bForestryUnlocked ? "1" : "0") + ":";
		saveString = saveString + (this.m_bFarmingUnlocked ? "1" : "0") + ":";
		saveString = saveString + (this.m_bBuildingUnlocked ? "1" : "0") + ":";
		saveString = saveString + (this.m_bElectricityUnlocked ? "1" : "0") + ":";
		saveString = saveString + this.ElectricityUsed + ":";
		saveString = saveString + this.m_iMonthsNotPaid + ":";
		saveString = saveString + (this._turnedOnByMasterSwitch ? "1" : "0") + ":";
		saveString = saveString + (this._idleFarmUnlocked ? "1" : "0") + ":";
		// The idle farm values are written only when the farm is unlocked. Otherwise four "None"
		// placeholders keep the field count at 13.
		if (this._idleFarmUnlocked)
		{
			ItemData currentProduct = this._idleFarmLogic.GetCurrentProduct;
			if (currentProduct)
			{
				saveString += currentProduct.name;
			}
			else
			{
				saveString += "None";
			}
			saveString += ":";
			saveString = saveString + this._idleFarmLogic.GetEfficiency.ToString() + ":";
			saveString = saveString + this._idleFarmLogic.GetEarnings.ToString() + ":";
			saveString += this._idleFarmLogic.GetAvarageEarningAtEndOfLastYear.ToString();
		}
		else
		{
			saveString += "None:";
			saveString += "None:";
			saveString += "None:";
			saveString += "None";
		}
		return saveString;
	}

	public virtual void SetupFromData(string data)
	{
		// Drops one trailing colon, so a string ending in ':' does not produce an empty last
		// field.
		if (data.EndsWith(":"))
		{
			data = data.Substring(0, data.Length - 1);
		}
		string[] fields = data.Split(new char[]
		{
			':'
		});
		// The object named Plot_1 always loads with all four features unlocked, whatever the data
		// says.
		bool isFirstPlot = base.name == "Plot_1";
		if (isFirstPlot)
		{
			this.m_bForestryUnlocked = true;
			this.m_bFarmingUnlocked = true;
			this.m_bBuildingUnlocked = true;
			this.m_bElectricityUnlocked = true;
		}
		else
		{
			this.m_bForestryUnlocked = (fields[1] == "1");
			this.m_bFarmingUnlocked = (fields[2] == "1");
			this.m_bBuildingUnlocked = (fields[3] == "1");
		}
		// Shorter strings are accepted and simply leave the later fields unchanged. Field 4 counts
		// only when field 5 is present too.
		if (fields.Length >= 6)
		{
			if (!isFirstPlot)
			{
				this.m_bElectricityUnlocked = (fields[4] == "1");
			}
			this.ElectricityUsed = Utils.GetFloat(fields[5]);
		}
		if (fields.Length >= 7)
		{
			this.m_iMonthsNotPaid = int.Parse(fields[6]);
		}
		if (fields.Length >= 8)
		{
			this._turnedOnByMasterSwitch = (fields[7] == "1");
		}
		// Once a ninth field exists, indexes 9 to 12 are read, so the string must carry all 13
		// fields as GetSaveData writes them. A non-"None" value also needs _idleFarmLogic to
		// exist.
		if (fields.Length >= 9)
		{
			this._idleFarmUnlocked = (fields[8] == "1");
			if (fields[9] != "None")
			{
				ItemData product = SaveFileManager.Instance.GetItemDataByString(fields[9]);
				this._idleFarmLogic.SetupProduct(product);
			}
			if (fields[10] != "None")
			{
				float efficiency = Utils.GetFloat(fields[10]);
				this._idleFarmLogic.SetEfficiency = efficiency;
			}
			if (fields[11] != "None")
			{
				int earnins = Utils.GetInt(fields[11]);
				this._idleFarmLogic.SetEarnings = earnins;
			}
			if (fields[12] != "None")
			{
				int averageEarningAtEndOfLastYear = Utils.GetInt(fields[12]);
				this._idleFarmLogic.SetAvarageEarningAtEndOfLastYear = averageEarningAtEndOfLastYear;
			}
		}
		// Shows or hides the physical farm to match the loaded flag.
		this.RefreshPhysicalIdleFarm();
	}

	public void RefreshFieldProjectors()
	{
		CropManager cropManager = CropManager.GetInstance();
		if (cropManager == null)
		{
			return;
		}
		// Field visuals are off when an idle farm replaces the plot or when farming is still
		// locked. Projectors are deactivated and VSP masks hidden in that case. Names the crop
		// manager cannot resolve are skipped.
		bool deactivateFieldVisuals = this.IdleFarmUnlocked || !this.FarmingUnlocked;
		foreach (string projectorName in this.m_sFieldProjectorsToDeactivate)
		{
			FieldProjector fieldProjector = cropManager.GetFieldProjector(projectorName);
			if (fieldProjector != null)
			{
				fieldProjector.SetDeactivated(deactivateFieldVisuals);
			}
		}
		foreach (string maskName in this.m_sVSPMasksToDeactivate)
		{
			GameObject vspmask = cropManager.GetVSPMask(maskName);
			if (vspmask != null)
			{
				vspmask.SetActive(!deactivateFieldVisuals);
			}
		}
	}

	public bool IsVisible()
	{
		return this.m_Renderer.enabled;
	}

	[Header("Forestry")]
	[Tooltip("Is tree chopping possible at this area at all?")]
	[SerializeField]
	private bool m_bForestry;

	[SerializeField]
	private int m_iForestryPrice;

	[Tooltip("Is player allowed to chop trees here?")]
	[SerializeField]
	private bool m_bForestryUnlocked;

	[Header("Farming")]
	[Tooltip("Is farming possible at this area at all?")]
	[SerializeField]
	private bool m_bFarming;

	[SerializeField]
	private int m_iFarmingPrice;

	[Tooltip("Is player allowed to farm here?")]
	[SerializeField]
	private bool m_bFarmingUnlocked;

	[Header("Building")]
	[Tooltip("Is building possible at this area at all?")]
	[SerializeField]
	private bool m_bBuilding;

	[SerializeField]
	private int m_iBuildingPrice;

	[Tooltip("Is player allowed to build here?")]
	[SerializeField]
	private bool m_bBuildingUnlocked;

	[Header("Electricity")]
	[Tooltip("Is electricity possible at this area at all?")]
	[SerializeField]
	private bool m_bElectricity;

	[SerializeField]
	private int m_iElectricityPrice;

	[Tooltip("Is player allowed to electrify here?")]
	[SerializeField]
	private bool m_bElectricityUnlocked;

	[Header("IdleFarm")]
	[Tooltip("Is idle farm allowed ?")]
	[SerializeField]
	private bool _idleFarm;

	[SerializeField]
	private PlotArea.IdleFarmType _idleFarmType;

	[SerializeField]
	private PlotArea.SizeOfFarm _sizeOfFarm;

	[SerializeField]
	private GameObject _physicalFarm;

	[SerializeField]
	private bool _idleFarmUnlocked;

	[SerializeField]
	private bool _idleFarmBlocked;

	/// <summary>
	/// Starts true, so a plot is powered by default until saved data or the master switch says
	/// otherwise.
	/// </summary>
	private bool _turnedOnByMasterSwitch = true;

	[SerializeField]
	private int _indexSearchForOldBuilding = -1;

	private int _idleFarmPrice = 10000;

	[Header("Field projectors names")]
	[Tooltip("Deactivate those FPs when plot upgraded")]
	[SerializeField]
	private string[] m_sFieldProjectorsToDeactivate;

	[Header("VSP masks names")]
	[Tooltip("Deactivate those masks when plot upgraded")]
	[SerializeField]
	private string[] m_sVSPMasksToDeactivate;

	private Renderer m_Renderer;

	private Collider m_Collider;

	private RaycastHit m_RayHit;

	private int m_iMonthsNotPaid;

	private IdleFarm _idleFarmLogic;

	[Header("Debug")]
	private const bool _debugMode = false;

	[TextArea(20, 20)]
	[SerializeField]
	private string _debugInfo;

	public enum IdleFarmType
	{
		Tree,
		Field,
		Farm,
		Fish,
		None
	}

	/// <summary>
	/// Awake maps each size to the idle farm price, and Start passes it with the type to the
	/// IdleFarm constructor.
	/// </summary>
	public enum SizeOfFarm
	{
		Small,
		Medium,
		Big
	}
}
