/*
 * Changes one piece of a plant to match a growth value from 0 to 1: it scales the piece along a
 * curve, swaps a growth-phase material into a chosen slot of each renderer, and shows one
 * sub-object per stage. Awake must find the slots and copy the material arrays before Refresh
 * writes into them.
 */
using System.Collections.Generic;
using UnityEngine;

public class GrowingPlantObjectPart:MonoBehaviour
{
	[SerializeField] private bool m_bApplyScale = true;
	[SerializeField] private AnimationCurve m_cScale;
	[SerializeField] private bool m_bApplyLeafness;
	[SerializeField] private AnimationCurve m_cLeafness;
	[SerializeField] private bool m_bApplyFlowerness;
	[SerializeField] private AnimationCurve m_cFlowerness;
	[SerializeField] private Material m_LFMatSource;
	[SerializeField] private Material[] m_GrowthPhaseMats;
	[SerializeField] private GrowingPlantObjectPart m_CoexistingPart;
	[SerializeField] private bool m_bApplySubObjects;
	[SerializeField] private GameObject[] m_SubObjects;

	private Renderer[] m_LFRenderers;
	private int[] m_iMatIDs;
	private List<Material[]> m_SharedMaterials = new List<Material[]>();

	void Awake()
	{
		if(m_bApplyFlowerness || m_bApplyLeafness)
		{
			m_LFRenderers = GetComponentsInChildren<Renderer>();
			m_iMatIDs = new int[m_LFRenderers.Length];
			for(int i = 0; i < m_LFRenderers.Length; i++)
			{
				// sharedMaterials returns a copy, so the copy is kept and assigned back. The slot
				// used is the last one holding m_LFMatSource, or 0 if none does.
				m_SharedMaterials.Add(m_LFRenderers[i].sharedMaterials);
				for(int j = 0; j < m_SharedMaterials[i].Length; j++)
				{
					if(m_SharedMaterials[i][j]==m_LFMatSource)
					{
						m_iMatIDs[i] = j;
					}
				}
				m_LFRenderers[i].sharedMaterials = m_SharedMaterials[i];
			}
		}
	}

	public void Refresh(float fGrowthNormalized)
	{
		if (m_bApplyScale)
		{
			transform.localScale = Vector3.one * m_cScale.Evaluate(fGrowthNormalized);
		}
		if (m_bApplyLeafness || m_bApplyFlowerness)
		{
			int iID = Mathf.FloorToInt(fGrowthNormalized * m_GrowthPhaseMats.Length);
			if (iID > m_GrowthPhaseMats.Length - 1) iID = m_GrowthPhaseMats.Length - 1;
			for (int i = 0; i < m_LFRenderers.Length; i++)
			{
				if(m_CoexistingPart!=null)
				{
					// Writes into the other part's kept arrays at the same renderer index and
					// slot. That part's renderers only show the change when its own arrays are
					// assigned to them.
					m_CoexistingPart.SharedMaterials[i][m_iMatIDs[i]] = m_GrowthPhaseMats[iID];
				}
				m_SharedMaterials[i][m_iMatIDs[i]] = m_GrowthPhaseMats[iID];
				m_LFRenderers[i].sharedMaterials = m_SharedMaterials[i];
			}
		}
		if (m_bApplySubObjects)
		{
			// With 4 sub-objects, growth 0.6 shows index 2; growth 1 gives 4, which is held at 3.
			// Exactly one sub-object is active.
			int iID = Mathf.FloorToInt(fGrowthNormalized * m_SubObjects.Length);
			if (iID > m_SubObjects.Length - 1) iID = m_SubObjects.Length - 1;
			for (int i = 0; i < m_SubObjects.Length; i++)
			{
				m_SubObjects[i].SetActive(i == iID);
			}
		}
	}

	public void SetVisible(bool s)
	{
		gameObject.SetActive(s);
	}
	public List<Material[]> SharedMaterials { get { return m_SharedMaterials; } set { m_SharedMaterials = value; } }
}
