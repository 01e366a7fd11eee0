using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single status panel shared through Instance; each Setup overload fills it for one kind of object
/// and resets the icons it does not use.
/// </summary>
public class GUIStatusInfo : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_Name;

	[SerializeField]
	private TextMeshProUGUI m_Info;

	[Header("Right Panel")]
	[SerializeField]
	private GameObject m_SexMale;

	[SerializeField]
	private GameObject m_SexFemale;

	[SerializeField]
	private GameObject _shoeIcon;

	[SerializeField]
	private GameObject _disease;

	[Header("Left Panel")]
	[SerializeField]
	private GameObject m_BeingLed;

	[SerializeField]
	private GameObject _tiedIcon;

	public static GUIStatusInfo Instance;

	private void Awake()
	{
		Instance = this;
		// Starts hidden until a Setup call shows it.
		Show(b: false);
	}

	public void Show(bool b)
	{
		base.gameObject.SetActive(b);
	}

	public void Setup(CropCell cc)
	{
		Show(b: true);
		m_Name.text = cc.GetStatusName();
		m_Info.text = cc.GetStatusInfo();
		m_SexFemale.SetActive(value: false);
		m_SexMale.SetActive(value: false);
		_shoeIcon.SetActive(value: false);
		m_BeingLed.SetActive(value: false);
		_tiedIcon.SetActive(value: false);
		_disease.SetActive(value: false);
		// Nothing to show for this cell, so the panel is hidden again.
		if (m_Name.text == "" && m_Info.text == "")
		{
			Show(b: false);
		}
	}

	public void Setup(AnimalHealth ah)
	{
		Show(b: true);
		m_Info.text = LocalizedTexts.Get("AnimalFeeding_State") + ": ";
		if (ah.IsStarving())
		{
			TextMeshProUGUI info = m_Info;
			info.text += LocalizedTexts.Get("AnimalFeeding_Starving");
		}
		else if (ah.IsHungry())
		{
			TextMeshProUGUI info2 = m_Info;
			info2.text += LocalizedTexts.Get("AnimalFeeding_Hungry");
		}
		else
		{
			TextMeshProUGUI info3 = m_Info;
			info3.text += LocalizedTexts.Get("AnimalFeeding_Average");
		}
		TextMeshProUGUI info4 = m_Info;
		info4.text += "<br>";
		// The AIAnimal2_0 component is used without a null check, so this overload expects it on
		// the same object as AnimalHealth.
		AIAnimal2_0 component = ah.GetComponent<AIAnimal2_0>();
		AIHorseV2_0 component2 = ah.GetComponent<AIHorseV2_0>();
		TextMeshProUGUI info5 = m_Info;
		info5.text = info5.text + LocalizedTexts.Get("Animal_Fatness") + ": " + (int)ah.GetFatness + "%";
		// Pregnancy lines are skipped for males, young animals, and once recovery time has reached
		// 1 or more.
		if (component.GetSex == AIBasic.Sex.Female && !component.IsChild && !(component.GetRecoveryTimePreg >= 1f))
		{
			if (component.GetIsPregnant)
			{
				TextMeshProUGUI info6 = m_Info;
				info6.text += "<br>";
				string text = LocalizedTexts.Get("Animal_Pregnant");
				string text2 = LocalizedTexts.Get("Months");
				// The month counts are floored: 2.9 shows as 2.
				int num = Mathf.FloorToInt(component.GetPregnantTimeInverted);
				TextMeshProUGUI info7 = m_Info;
				info7.text += $"{text} ({num} {text2})";
			}
			else if (component.GetRecoveryTimePreg > 0f)
			{
				TextMeshProUGUI info8 = m_Info;
				info8.text += "<br>";
				int num2 = Mathf.FloorToInt(component.GetRecoveryTimePregInverted);
				string text3 = LocalizedTexts.Get("Months");
				string text4 = LocalizedTexts.Get("Animal_PregnantRecovery");
				TextMeshProUGUI info9 = m_Info;
				info9.text += $"{text4} ({num2} {text3})";
			}
		}
		if (!component.GetTimeResistance)
		{
			TextMeshProUGUI info10 = m_Info;
			info10.text += "<br>";
			string text5 = LocalizedTexts.Get("Months");
			int num3 = Mathf.FloorToInt(component.GetCurrentLifeExpectancy);
			// Only the line break is added when animals do not die in this mode, leaving an empty
			// line.
			if (CustomModeManager.Instance.GetAnimalsDying)
			{
				TextMeshProUGUI info11 = m_Info;
				info11.text += $"{LocalizedTexts.Get("Life_Expectancy")} {num3} {text5}";
			}
		}
		if ((bool)component2)
		{
			if (component2.GetShod)
			{
				_shoeIcon.SetActive(value: true);
			}
			else
			{
				_shoeIcon.SetActive(value: false);
			}
		}
		else
		{
			_shoeIcon.SetActive(value: false);
		}
		if (component.Mode == AIAnimal2_0.SystemMode.Tied)
		{
			_tiedIcon.SetActive(value: true);
		}
		else
		{
			_tiedIcon.SetActive(value: false);
		}
		if (component.GetSick)
		{
			_disease.SetActive(value: true);
		}
		else
		{
			_disease.SetActive(value: false);
		}
		m_Name.text = component.GetPersonalName;
		// Animals without a personal name fall back to the localized name of their dead item, when
		// an AnimalDead component exists.
		if (string.IsNullOrEmpty(m_Name.text))
		{
			AnimalDead component3 = ah.GetComponent<AnimalDead>();
			if (component3 != null)
			{
				m_Name.text = LocalizedTexts.Get(component3.DeadItemData.name);
			}
		}
		m_SexFemale.SetActive(component.GetSex == AIBasic.Sex.Female);
		m_SexMale.SetActive(component.GetSex == AIBasic.Sex.Male);
		m_BeingLed.SetActive(component.Mode == AIAnimal2_0.SystemMode.FollowPlayer);
	}

	public void Setup(AnimalCage ac)
	{
		Show(b: true);
		// Cage data has no live animal, so sex and the hunger threshold come from the spawn
		// prefab.
		AIAnimal2_0 component = ac.SpawnPrefab.GetComponent<AIAnimal2_0>();
		m_Info.text = LocalizedTexts.Get("AnimalFeeding_State") + ": ";
		if (AIHealth.IsStarving(ac.GetHunger, ac.GetMaxHunger))
		{
			TextMeshProUGUI info = m_Info;
			info.text += LocalizedTexts.Get("AnimalFeeding_Starving");
		}
		else if (AIHealth.IsHungry(ac.GetHunger, component.GetComponent<AIHealth>().PointOfBeingHungry))
		{
			TextMeshProUGUI info2 = m_Info;
			info2.text += LocalizedTexts.Get("AnimalFeeding_Hungry");
		}
		else
		{
			TextMeshProUGUI info3 = m_Info;
			info3.text += LocalizedTexts.Get("AnimalFeeding_Average");
		}
		TextMeshProUGUI info4 = m_Info;
		info4.text += "<br>";
		TextMeshProUGUI info5 = m_Info;
		info5.text = info5.text + LocalizedTexts.Get("Animal_Fatness") + ": " + (int)ac.GetFatness + "%";
		if (component.GetSex == AIBasic.Sex.Female && !(ac.RecoveryTimePreg >= 1f))
		{
			if (ac.IsPregnant)
			{
				TextMeshProUGUI info6 = m_Info;
				info6.text += "<br>";
				string text = LocalizedTexts.Get("Animal_Pregnant");
				string text2 = LocalizedTexts.Get("Months");
				int num = Mathf.FloorToInt(ac.GetPregnantTimeInverted);
				TextMeshProUGUI info7 = m_Info;
				info7.text += $"{text} ({num} {text2})";
				// Cage text always ends with a line break before life expectancy, whichever branch
				// runs.
				TextMeshProUGUI info8 = m_Info;
				info8.text += "<br>";
			}
			else if (ac.RecoveryTimePreg > 0f)
			{
				TextMeshProUGUI info9 = m_Info;
				info9.text += "<br>";
				int num2 = Mathf.FloorToInt(ac.GetRecoveryTimePregInverted);
				string text3 = LocalizedTexts.Get("Months");
				string text4 = LocalizedTexts.Get("Animal_PregnantRecovery");
				TextMeshProUGUI info10 = m_Info;
				info10.text += $"{text4} ({num2} {text3})";
				TextMeshProUGUI info11 = m_Info;
				info11.text += "<br>";
			}
		}
		else
		{
			TextMeshProUGUI info12 = m_Info;
			info12.text += "<br>";
		}
		TextMeshProUGUI info13 = m_Info;
		info13.text = info13.text + LocalizedTexts.Get("Life_Expectancy") + " " + Mathf.FloorToInt(ac.GetCurrentLifeExp) + " " + LocalizedTexts.Get("Months");
		m_Name.text = LocalizedTexts.Get(ac.GetNameOfAnimalForInfo);
		m_SexFemale.SetActive(component.GetSex == AIBasic.Sex.Female);
		m_SexMale.SetActive(component.GetSex == AIBasic.Sex.Male);
		// Caged animals cannot be shod, tied or led, so those icons are always off.
		_shoeIcon.SetActive(value: false);
		_tiedIcon.SetActive(value: false);
		m_BeingLed.SetActive(value: false);
		if (ac.GetSick)
		{
			_disease.SetActive(value: true);
		}
		else
		{
			_disease.SetActive(value: false);
		}
	}

	public void Setup(HayStand hs)
	{
		Show(b: true);
		m_Name.text = LocalizedTexts.Get(hs.ItemData.name);
		m_Info.text = hs.GetInfo();
		m_SexFemale.SetActive(value: false);
		m_SexMale.SetActive(value: false);
		_shoeIcon.SetActive(value: false);
		m_BeingLed.SetActive(value: false);
		_tiedIcon.SetActive(value: false);
		_disease.SetActive(value: false);
		if (m_Name.text == "" && m_Info.text == "")
		{
			Show(b: false);
		}
	}
}
