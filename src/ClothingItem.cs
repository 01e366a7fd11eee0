/*
 * Describes a wearable item by slot, intended wearer and how it is put on a character. It is
 * applied either by swapping materials and toggling named renderers under a given transform, or by
 * spawning a configured prefab under a transform. Insulation, the bone name and the tank top and
 * underwear flags are only exposed through getters here and are not acted on.
 */
using UnityEngine;
using static Utils;

public class ClothingItem : Item
{
	public enum Mode
	{
		Hat,
		Jacket,
		Pants,
		Boots,

		/// <summary>
		/// _MAX comes after the real values, so its numeric value equals their count.
		/// </summary>
		_MAX
	}

	public enum Wearer
	{
		Male,
		Female,
		Child,
		Animal,

		_MAX
	}

	public enum ApplyMode
	{
		ReplaceMaterial,
		SpawnAndParentAsset,
		SpawnBoneMappedAsset,
		
		_MAX
	}

	//----------------------
	[SerializeField] private Mode m_iMode;
	[SerializeField] private ApplyMode m_iApplyMode;
	[SerializeField] private Wearer m_iWearer;

	[Header("Material replacement on default model")]
	[SerializeField] private string[] m_sRendererNamesToApply = null;
	[SerializeField] private Material[] m_MaterialsToApply = null;

	[Header("Prefab spawning (hats, etc.)")]
	[SerializeField] private GameObject m_Prefab = null;
	/// <summary>
	/// SetupPrefab does not use this name; it parents to whatever transform it is given.
	/// </summary>
	[SerializeField] private string m_sParentBoneName = "NAME IT!";
	[SerializeField] private float m_fSpawnScale = 1;
	[SerializeField] private Vector3 m_vSpawnLocalOffset = Vector3.zero;
	[SerializeField] private Vector3 m_vSpawnLocalEuler = Vector3.zero;

	[Header("Properties")]
	[SerializeField] private float m_fInsulation = 0;
	[SerializeField] private bool m_bTurnOffTankTop = false;
	[SerializeField] private bool m_bTurnOffUnderwear = false;
	[SerializeField] private string[] m_sRendererNamesToDisable = null;
	[SerializeField] private string[] m_sRendererNamesToEnable = null;

	public Mode GetMode => m_iMode;
	public ApplyMode GetApplyMode => m_iApplyMode;
	public Wearer GetWearer => m_iWearer;
	public string ParentBoneName => m_sParentBoneName;
	public float Insulation => m_fInsulation;
	public bool TurnOffTankTop => m_bTurnOffTankTop;
	public bool TurnOffUnderwear => m_bTurnOffUnderwear;

	//----------------------

	public GameObject SetupPrefab(Transform t)
	{
		GameObject go = Instantiate(m_Prefab);
		// The clone name joins the prefab name and the slot: a prefab "X" in Hat mode becomes
		// "X_Hat".
		go.name = m_Prefab.name + "_" + m_iMode;

		// The offset, rotation and scale are set after parenting, so they apply relative to t.
		go.transform.parent = t;
		go.transform.localPosition = m_vSpawnLocalOffset;
		go.transform.localEulerAngles = m_vSpawnLocalEuler;
		go.transform.localScale = Vector3.one * m_fSpawnScale;

		return go;

	}

	public void ApplyMaterials(Transform tParent)
	{
		Transform tr;
		// Names and materials are paired by index, so the material array must be at least as long
		// as the name list. Names not found under tParent are skipped.
		for (int i = 0; i < m_sRendererNamesToApply.Length; i++)
		{
			tr = Utils.FindTransform(tParent, m_sRendererNamesToApply[i]);
			if(tr)
				tr.GetComponent<Renderer>().sharedMaterial = m_MaterialsToApply[i];
		}

		// Disabling runs before enabling, so a name listed in both ends up active.
		for (int k = 0; k < m_sRendererNamesToDisable.Length; k++)
		{
			tr = Utils.FindTransform(tParent, m_sRendererNamesToDisable[k]);
			if (tr)
				tr.gameObject.SetActive(false);
		}

		for (int k = 0; k < m_sRendererNamesToEnable.Length; k++)
		{
			tr = Utils.FindTransform(tParent, m_sRendererNamesToEnable[k]);
			if (tr)
				tr.gameObject.SetActive(true);
		}
	}
}
