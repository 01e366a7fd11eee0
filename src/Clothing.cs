/*
 * Manages the player's worn clothing in per-slot arrays indexed by ClothingItem.Mode, keeping for
 * each slot the stored item instance and any spawned visual object. Putting an item on either
 * applies its materials to a named part of the body model or spawns a prefab under a bone or bone
 * mapper; taking it off destroys the spawned object. Changes recompute a summed insulation, capped
 * at 100, that scales temperature influence, and most also refresh which base underwear parts
 * show. The class also switches the camera to a preview profile and can dress separate external
 * models.
 */
using System.Collections.Generic;
using UnityEngine;

public class Clothing : MonoBehaviour
{
	[SerializeField]
	private Transform m_tBodyParent;

	[SerializeField]
	private float m_fRotationSens = 30f;

	[SerializeField]
	private LayerMask m_FreeSpaceLayerMask;

	[SerializeField]
	private ItemData[] m_DefaultItemDatas;

	[SerializeField]
	private string[] m_sNamesInModel;

	[SerializeField]
	private CameraProfile m_CamProfile;

	[SerializeField]
	private float m_fMaxTempInfluenceMul = 10f;

	[SerializeField]
	private float m_fMinTempInfluenceMul = 0.1f;

	private bool m_bActive;

	private CameraProfile m_CamProfileToRestore;

	private ClothingItem[] m_Clothes;

	/// <summary>
	/// Holds the spawned visual objects per slot, separate from m_Clothes, so TakeOff can destroy
	/// them.
	/// </summary>
	private GameObject[] m_CurrentPrefabs;

	private float m_fInsulation = 50f;

	private List<GameObject> m_ExternalModels = new List<GameObject>();

	private void Awake()
	{
		// Both arrays have four entries, and the slot loops index them by ClothingItem.Mode.
		m_CurrentPrefabs = new GameObject[4];
		m_Clothes = new ClothingItem[m_CurrentPrefabs.Length];
		ApplyDefaultClothing();
	}

	public ClothingItem Get(ClothingItem.Mode m)
	{
		return m_Clothes[(int)m];
	}

	public bool IsSpaceToActivate()
	{
		Transform cameraTransform = CameraController.Instance.transform;
		// The sphere is centred half the profile distance behind the camera, with a radius just
		// over half that distance. It therefore spans from the camera to the full distance behind
		// it, and any non-trigger hit on the mask means there is no room.
		return Physics.OverlapSphere(cameraTransform.position - 0.5f * cameraTransform.forward * m_CamProfile.Distance, 0.51f * m_CamProfile.Distance, m_FreeSpaceLayerMask.value, QueryTriggerInteraction.Ignore).Length == 0;
	}

	public void SetActive(bool b)
	{
		m_bActive = b;
		if (b)
		{
			// The current profile is kept so that deactivating can restore it.
			m_CamProfileToRestore = CameraController.Instance.CurrentCameraProfile;
			CameraController.Instance.OverrideProfile(m_CamProfile);
			CameraController.Instance.ResetRotationX();
			m_tBodyParent.localEulerAngles = Vector3.up * 180f;
		}
		else
		{
			CameraController.Instance.OverrideProfile(m_CamProfileToRestore);
			m_tBodyParent.localEulerAngles = Vector3.zero;
		}
	}

	public void Rotate(float fRot)
	{
		m_tBodyParent.Rotate(fRot * m_fRotationSens * Vector3.up, Space.World);
	}

	private void ApplyDefaultClothing()
	{
		for (ClothingItem.Mode mode = ClothingItem.Mode.Hat; mode < ClothingItem.Mode._MAX; mode++)
		{
			// Default items go through the same checks as the player's choices, with no slot and
			// no source container.
			TryToPutOn(m_DefaultItemDatas[(int)mode].ItemPrefab, null, null);
		}
		RefreshInsulation();
	}

	public void TakeOffItem(Item item)
	{
		for (ClothingItem.Mode mode = ClothingItem.Mode.Hat; mode < ClothingItem.Mode._MAX; mode++)
		{
			if (m_Clothes[(int)mode] == item)
			{
				if (m_Clothes[(int)mode])
				{
					TakeOff(m_Clothes[(int)mode]);
				}
				EnableInModel(m_sNamesInModel[(int)mode], bEnable: false);
				m_Clothes[(int)mode] = null;
				RefreshInsulation();
				RefreshUnderwear();
				break;
			}
		}
	}

	public bool TryToPutOn(Item item, GUIItemSlot slot, ItemContainer sourceContainer)
	{
		if (item.ItemData.IsHat)
		{
			Player.Instance.SpeakAbility.Speak("WillNotWearAnimalHat");
			return false;
		}
		if (item.ItemData.ItemType != ItemType.Clothing)
		{
			return false;
		}
		ClothingItem clothingItem = (ClothingItem)item;
		ClothingItem.Mode mode = clothingItem.GetMode;
		// When the item is dropped on a UI slot, the slot's parent object must be named after the
		// mode, for example "Hat".
		if (slot != null && slot.transform.parent.name != string.Concat(mode))
		{
			return false;
		}
		if (clothingItem.GetWearer != 0)
		{
			Player.Instance.SpeakAbility.Speak("WillNotWearFemaleClothes");
			return false;
		}
		if (m_Clothes[(int)mode])
		{
			TakeOff(m_Clothes[(int)mode]);
			// The replaced item goes back to the source container as fresh item data before its
			// instance is destroyed.
			if (sourceContainer != null)
			{
				sourceContainer.AddItemFromData(m_Clothes[(int)mode].ItemData);
			}
			Object.Destroy(m_Clothes[(int)mode].gameObject);
			m_Clothes[(int)mode] = null;
		}
		// A new instance of the item's prefab is stored for the slot, not the item that was passed
		// in.
		m_Clothes[(int)mode] = Object.Instantiate(item.ItemData.ItemPrefab) as ClothingItem;
		m_Clothes[(int)mode].OnStored(base.transform);
		if (clothingItem.GetApplyMode == ClothingItem.ApplyMode.ReplaceMaterial)
		{
			Transform modelPart = EnableInModel(m_sNamesInModel[(int)mode], bEnable: true);
			if (modelPart)
			{
				PutOn(clothingItem, modelPart);
			}
		}
		else
		{
			// Spawned clothing hides the matching base-model part instead of applying materials to
			// it.
			EnableInModel(m_sNamesInModel[(int)mode], bEnable: false);
			PutOn(clothingItem, m_tBodyParent);
		}
		return true;
	}

	private Transform EnableInModel(string sPartName, bool bEnable)
	{
		Transform modelPart = Utils.FindTransform(m_tBodyParent, sPartName);
		if (modelPart)
		{
			modelPart.gameObject.SetActive(bEnable);
		}
		return modelPart;
	}

	public void PutOn(ClothingItem ci, Transform tModelPart)
	{
		if (ci.GetApplyMode == ClothingItem.ApplyMode.ReplaceMaterial)
		{
			ci.ApplyMaterials(tModelPart);
		}
		else if (ci.GetApplyMode == ClothingItem.ApplyMode.SpawnAndParentAsset)
		{
			Transform parentBone = Utils.FindTransform(tModelPart, ci.ParentBoneName);
			if (parentBone)
			{
				int slotIndex = (int)ci.GetMode;
				// If the bone is not found, nothing is spawned and the slot keeps no visual
				// object.
				m_CurrentPrefabs[slotIndex] = ci.SetupPrefab(parentBone);
			}
		}
		else if (ci.GetApplyMode == ClothingItem.ApplyMode.SpawnBoneMappedAsset)
		{
			int slotIndex = (int)ci.GetMode;
			m_CurrentPrefabs[slotIndex] = ci.SetupPrefab(m_tBodyParent);
			m_CurrentPrefabs[slotIndex].GetComponent<BoneMapper>().Init();
		}
		RefreshUnderwear();
		RefreshInsulation();
	}

	/// <summary>
	/// Equips directly from item data, skipping TryToPutOn's checks and not returning the replaced
	/// item anywhere.
	/// </summary>
	public void PutOn(ClothingItem.Mode slot, ItemData itemData)
	{
		if (m_Clothes[(int)slot])
		{
			TakeOff(m_Clothes[(int)slot]);
			Object.Destroy(m_Clothes[(int)slot].gameObject);
			m_Clothes[(int)slot] = null;
		}
		m_Clothes[(int)slot] = Object.Instantiate(itemData.ItemPrefab) as ClothingItem;
		m_Clothes[(int)slot].OnStored(base.transform);
		if (m_Clothes[(int)slot].GetApplyMode == ClothingItem.ApplyMode.ReplaceMaterial)
		{
			Transform modelPart = EnableInModel(m_sNamesInModel[(int)slot], bEnable: true);
			if (modelPart)
			{
				PutOn(m_Clothes[(int)slot], modelPart);
			}
		}
		else
		{
			EnableInModel(m_sNamesInModel[(int)slot], bEnable: false);
			PutOn(m_Clothes[(int)slot], m_tBodyParent);
		}
	}

	public void DestroyItemAt(ClothingItem.Mode slot)
	{
		int slotIndex = (int)slot;
		if (m_Clothes[slotIndex])
		{
			TakeOff(m_Clothes[slotIndex]);
			Object.Destroy(m_Clothes[slotIndex].gameObject);
			m_Clothes[slotIndex] = null;
		}
		RefreshInsulation();
	}

	public void TakeOff(ClothingItem ci)
	{
		int slotIndex = (int)ci.GetMode;
		if (m_CurrentPrefabs[slotIndex])
		{
			Object.Destroy(m_CurrentPrefabs[slotIndex]);
			m_CurrentPrefabs[slotIndex] = null;
		}
		RefreshInsulation();
	}

	private void RefreshInsulation()
	{
		m_fInsulation = 0f;
		for (int i = 0; i < m_Clothes.Length; i++)
		{
			if (m_Clothes[i])
			{
				m_fInsulation += m_Clothes[i].Insulation;
			}
		}
		// For example, three items of 40 insulation sum to 120 and are capped at 100, which gives
		// a normalized value of 1.
		if (m_fInsulation > 100f)
		{
			m_fInsulation = 100f;
		}
	}

	private void RefreshUnderwear()
	{
		bool hideTankTop = false;
		bool hideUnderwear = false;
		for (int i = 0; i < m_Clothes.Length; i++)
		{
			if (m_Clothes[i])
			{
				if (m_Clothes[i].TurnOffTankTop)
				{
					// One worn item with the flag is enough to hide the part.
					hideTankTop = true;
				}
				if (m_Clothes[i].TurnOffUnderwear)
				{
					hideUnderwear = true;
				}
			}
		}
		EnableInModel("Tank_top", !hideTankTop);
		EnableInModel("Underwear_bottoms", !hideUnderwear);
	}

	public float GetInsulationNorm()
	{
		return m_fInsulation / 100f;
	}

	public float GetInsulationMul(float fTemperatureInfluence)
	{
		if (fTemperatureInfluence <= 0f)
		{
			// For zero or negative influence, more insulation lowers the multiplier; at the
			// defaults, an insulation of 50 gives Lerp(10, 0.1, 0.5) = 5.05. Positive influence
			// reverses the ends.
			return Mathf.Lerp(m_fMaxTempInfluenceMul, m_fMinTempInfluenceMul, GetInsulationNorm());
		}
		return Mathf.Lerp(m_fMinTempInfluenceMul, m_fMaxTempInfluenceMul, GetInsulationNorm());
	}

	public void ApplyToExternalModel(GameObject model)
	{
		for (int i = 0; i < m_Clothes.Length; i++)
		{
			if (m_Clothes[i] != null)
			{
				GameObject externalModel = m_Clothes[i].SetupPrefab(model.transform);
				externalModel.GetComponent<BoneMapper>().Init();
				// The spawned copies are tracked so DetroyExternalModels can remove them later.
				m_ExternalModels.Add(externalModel);
			}
		}
		KazekFightBodyConnect fightBodyConnect = model.GetComponent<KazekFightBodyConnect>();
		if (fightBodyConnect)
		{
			Transform bodyPart = Utils.FindTransform(m_tBodyParent, "Tank_top");
			// The external model copies tank-top and underwear visibility from the player's body,
			// through this component if it is present and otherwise by toggling its own named
			// parts.
			fightBodyConnect.TankTop = bodyPart.gameObject.activeSelf;
			bodyPart = Utils.FindTransform(m_tBodyParent, "Underwear_bottoms");
			fightBodyConnect.Underwear = bodyPart.gameObject.activeSelf;
		}
		else
		{
			Transform bodyPart = Utils.FindTransform(m_tBodyParent, "Tank_top");
			Utils.FindTransform(model.transform, "Tank_top").gameObject.SetActive(bodyPart.gameObject.activeSelf);
			bodyPart = Utils.FindTransform(m_tBodyParent, "Underwear_bottoms");
			Utils.FindTransform(model.transform, "Underwear_Bottoms").gameObject.SetActive(bodyPart.gameObject.activeSelf);
		}
	}

	public void DetroyExternalModels()
	{
		for (int i = 0; i < m_ExternalModels.Count; i++)
		{
			Object.Destroy(m_ExternalModels[i]);
		}
		m_ExternalModels.Clear();
	}

	public void GetExternalModels(ClothingItem.Mode mode, List<Renderer> models)
	{
		for (int i = 0; i < m_ExternalModels.Count; i++)
		{
			// Matching relies on the spawned copy's name containing "_" followed by the mode name,
			// for example "_Hat".
			if (m_ExternalModels[i].name.Contains("_" + mode))
			{
				models.Add(m_ExternalModels[i].GetComponentInChildren<Renderer>());
			}
		}
	}
}
