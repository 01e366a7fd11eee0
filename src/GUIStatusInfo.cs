/*
 * Fills a shared status panel with a name, an info text and a set of icons for the object it is
 * given: a crop cell, a living animal, an animal cage or a hay stand. Awake registers the
 * component as the static Instance and hides it, and each Setup overload shows the panel, writes
 * both texts and sets every icon for that case. The crop cell and hay stand overloads hide the
 * panel again when both texts come out empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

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

	/// <summary>
	/// Set in Awake, so the newest awakened panel wins if more than one exists.
	/// </summary>
	public static GUIStatusInfo Instance;

	private void Awake()
	{
		Instance = this;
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
		if (m_Name.text == "" && m_Info.text == "")
		{
			Show(b: false);
		}
	}

	public void Setup(AnimalHealth ah)
	{
		Show(b: true);
		m_Info.text = LocalizedTexts.Get("AnimalFeeding_State") + ": ";
		// Starving is checked before hungry, so a starving animal never reads as just hungry.
		if (ah.IsStarving())
		{
			m_Info.text += LocalizedTexts.Get("AnimalFeeding_Starving");
		}
		else if (ah.IsHungry())
		{
			m_Info.text += LocalizedTexts.Get("AnimalFeeding_Hungry");
		}
		else
		{
			m_Info.text += LocalizedTexts.Get("AnimalFeeding_Average");
		}
		m_Info.text += "<br>";
		// The animal component is used below without a null check, so the AnimalHealth must sit on
		// an object that also carries AIAnimal2_0; the horse component is optional.
		AIAnimal2_0 animal = ah.GetComponent<AIAnimal2_0>();
		AIHorseV2_0 horse = ah.GetComponent<AIHorseV2_0>();
		// Fatness is truncated, so 72.9 shows as "72%".
		m_Info.text = m_Info.text + LocalizedTexts.Get("Animal_Fatness") + ": " + (int)ah.GetFatness + "%";
		// Pregnancy lines appear only for adult females whose pregnancy recovery time is below 1.
		if (animal.GetSex == AIBasic.Sex.Female && !animal.IsChild && !(animal.GetRecoveryTimePreg >= 1f))
		{
			if (animal.GetIsPregnant)
			{
				m_Info.text += "<br>";
				string pregnantLabel = LocalizedTexts.Get("Animal_Pregnant");
				string monthsLabel = LocalizedTexts.Get("Months");
				// Months are floored: 2.7 shows as "2".
				int pregnantMonths = Mathf.FloorToInt(animal.GetPregnantTimeInverted);
				m_Info.text += $"{pregnantLabel} ({pregnantMonths} {monthsLabel})";
			}
			else if (animal.GetRecoveryTimePreg > 0f)
			{
				m_Info.text += "<br>";
				int recoveryMonths = Mathf.FloorToInt(animal.GetRecoveryTimePregInverted);
				string monthsLabel = LocalizedTexts.Get("Months");
				string recoveryLabel = LocalizedTexts.Get("Animal_PregnantRecovery");
				m_Info.text += $"{recoveryLabel} ({recoveryMonths} {monthsLabel})";
			}
		}
		// The line break is added for every animal without time resistance, but the life
		// expectancy text only when the custom mode has animals dying.
		if (!animal.GetTimeResistance)
		{
			m_Info.text += "<br>";
			string monthsLabel = LocalizedTexts.Get("Months");
			int lifeMonths = Mathf.FloorToInt(animal.GetCurrentLifeExpectancy);
			if (CustomModeManager.Instance.GetAnimalsDying)
			{
				m_Info.text += $"{LocalizedTexts.Get("Life_Expectancy")} {lifeMonths} {monthsLabel}";
			}
		}
		if (horse)
		{
			if (horse.GetShod)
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
		if (animal.Mode == AIAnimal2_0.SystemMode.Tied)
		{
			_tiedIcon.SetActive(value: true);
		}
		else
		{
			_tiedIcon.SetActive(value: false);
		}
		if (animal.GetSick)
		{
			_disease.SetActive(value: true);
		}
		else
		{
			_disease.SetActive(value: false);
		}
		m_Name.text = animal.GetPersonalName;
		// Unnamed animals that carry AnimalDead fall back to the localized name of their dead
		// item.
		if (string.IsNullOrEmpty(m_Name.text))
		{
			AnimalDead animalDead = ah.GetComponent<AnimalDead>();
			if (animalDead != null)
			{
				m_Name.text = LocalizedTexts.Get(animalDead.DeadItemData.name);
			}
		}
		m_SexFemale.SetActive(animal.GetSex == AIBasic.Sex.Female);
		m_SexMale.SetActive(animal.GetSex == AIBasic.Sex.Male);
		m_BeingLed.SetActive(animal.Mode == AIAnimal2_0.SystemMode.FollowPlayer);
	}

	public void Setup(AnimalCage ac)
	{
		Show(b: true);
		// Sex and the hunger threshold come from the cage's spawn prefab; hunger, fatness,
		// pregnancy and life expectancy come from the cage itself.
		AIAnimal2_0 animal = ac.SpawnPrefab.GetComponent<AIAnimal2_0>();
		m_Info.text = LocalizedTexts.Get("AnimalFeeding_State") + ": ";
		if (AIHealth.IsStarving(ac.GetHunger, ac.GetMaxHunger))
		{
			m_Info.text += LocalizedTexts.Get("AnimalFeeding_Starving");
		}
		else if (AIHealth.IsHungry(ac.GetHunger, animal.GetComponent<AIHealth>().PointOfBeingHungry))
		{
			m_Info.text += LocalizedTexts.Get("AnimalFeeding_Hungry");
		}
		else
		{
			m_Info.text += LocalizedTexts.Get("AnimalFeeding_Average");
		}
		m_Info.text += "<br>";
		m_Info.text = m_Info.text + LocalizedTexts.Get("Animal_Fatness") + ": " + (int)ac.GetFatness + "%";
		// Unlike the living-animal overload, the cage doesn't check for children.
		if (animal.GetSex == AIBasic.Sex.Female && !(ac.RecoveryTimePreg >= 1f))
		{
			if (ac.IsPregnant)
			{
				m_Info.text += "<br>";
				string pregnantLabel = LocalizedTexts.Get("Animal_Pregnant");
				string monthsLabel = LocalizedTexts.Get("Months");
				int pregnantMonths = Mathf.FloorToInt(ac.GetPregnantTimeInverted);
				m_Info.text += $"{pregnantLabel} ({pregnantMonths} {monthsLabel})";
				m_Info.text += "<br>";
			}
			else if (ac.RecoveryTimePreg > 0f)
			{
				m_Info.text += "<br>";
				int recoveryMonths = Mathf.FloorToInt(ac.GetRecoveryTimePregInverted);
				string monthsLabel = LocalizedTexts.Get("Months");
				string recoveryLabel = LocalizedTexts.Get("Animal_PregnantRecovery");
				m_Info.text += $"{recoveryLabel} ({recoveryMonths} {monthsLabel})";
				m_Info.text += "<br>";
			}
		}
		else
		{
			// Every branch ends with a line break, so the life expectancy line, always shown for
			// cages, starts on its own line; a female with recovery time between 0 and 1 that
			// isn't pregnant gets none.
			m_Info.text += "<br>";
		}
		m_Info.text = m_Info.text + LocalizedTexts.Get("Life_Expectancy") + " " + Mathf.FloorToInt(ac.GetCurrentLifeExp) + " " + LocalizedTexts.Get("Months");
		m_Name.text = LocalizedTexts.Get(ac.GetNameOfAnimalForInfo);
		m_SexFemale.SetActive(animal.GetSex == AIBasic.Sex.Female);
		m_SexMale.SetActive(animal.GetSex == AIBasic.Sex.Male);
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
		// The name key is the hay stand's item data name, localized.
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
