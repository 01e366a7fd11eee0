/*
 * Apply swaps one material slot on each renderer: renderer i receives m_MaterialsToApply[i] at
 * slot m_MatIDs[i]. The three arrays are read in parallel by index, so the other two must be at
 * least as long as m_Renderers.
 */
using UnityEngine;

//#############################################################################
public class MaterialSet : MonoBehaviour
//#############################################################################
{
	[SerializeField]
	Renderer[]		m_Renderers					= null;
	[SerializeField]
	int[]			m_MatIDs					= null;
	[SerializeField]
	Material[]		m_MaterialsToApply			= null;

	//#############################################################################
	public void Apply()
	//#############################################################################
	{
		for (int i = 0; i < m_Renderers.Length; i++)
		{
			Material[]		mats = m_Renderers[i].sharedMaterials;
			mats[m_MatIDs[i]] = m_MaterialsToApply[i];
			// The edited array is assigned back so the renderer takes up the change.
			m_Renderers[i].sharedMaterials = mats;
		}
	}
}
