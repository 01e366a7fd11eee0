/*
 * Lets a furnishing switch between child variant objects, keeping only the one at the current
 * index active. Start takes the first active child as the initial index. On load, the saved index
 * is read in ReadAdditionaInfoFromSave but applied only in PostLoad.
 */
using System;
using UnityEngine;

public class DecorationItem : FurnishingItem
{

	[SerializeField] private GameObject[] m_Variants = null;

	private int m_iCurrentVariantID = 0;

	private int m_iVarLoad;

	protected override void Start()
	{
		base.Start();
		// If no variant is active at start, the index stays 0 and nothing is activated.
		for (int i = 0; i < m_Variants.Length; i++)
		{
			if (m_Variants[i].activeSelf)
			{
				m_iCurrentVariantID = i;
				return;
			}
		}
	}

	public override bool HasVariants()
	{
		return m_Variants.Length > 1;
	}

	public override bool IsModelReady()
	{
		return true;
	}

	public override int GetVariant()
	{
		return m_iCurrentVariantID;
	}

	public override void ChangeVariant(int iDir)
	{
		m_iCurrentVariantID += iDir;

		// The index wraps both ways: stepping past the last variant goes to 0, and stepping below
		// 0 goes to the last.
		if (m_iCurrentVariantID >= m_Variants.Length)
			m_iCurrentVariantID = 0;
		else if (m_iCurrentVariantID < 0)
			m_iCurrentVariantID = m_Variants.Length - 1;

		RefreshVariant();
	}

	public override void ForceVariant(int iVar)
	{
		base.ForceVariant(iVar);
		m_iCurrentVariantID = iVar;
		RefreshVariant();
	}

	private void RefreshVariant()
	{
		for (int i = 0; i < m_Variants.Length; i++)
		{
			m_Variants[i].SetActive(i == m_iCurrentVariantID);
		}
	}


	public override Transform GetGhostOverride()
	{
		// Transform.Find returns null when the active variant has no child named GhostOverride.
		return m_Variants[m_iCurrentVariantID].transform.Find("GhostOverride");
	}

	public override string GiveAdditionalInfoSave()
	{
		string sOutput = base.GiveAdditionalInfoSave();

		//Variant
		string sVariant = "Var>";
		// Appends for example "Var>2<Var" after the base save data.
		sVariant += m_iCurrentVariantID;
		sVariant += "<Var";
		return sOutput + sVariant;
	}

	public override string[] ReadAdditionaInfoFromSave(string info)
	{
		base.ReadAdditionaInfoFromSave(info);

		if(info.Contains("Var>"))
		{
			string sVar = Utils.ExtractString(info, "Var>", "<Var");
			// The value is held until PostLoad; if the tag is absent it stays 0, so PostLoad shows
			// the first variant.
			m_iVarLoad = int.Parse(sVar);
		}

		return null;
	}

	public override void PostLoad()
	{
		base.PostLoad();

		m_iCurrentVariantID = m_iVarLoad;
		RefreshVariant();
	}
}
