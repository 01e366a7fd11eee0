/*
 * SetSnowness maps an amount onto the range from m_fNoSnowness to m_fFullSnowness and writes it to
 * the named float property of each listed material. Every renderer using those materials shows the
 * change.
 */
using UnityEngine;

//#################################################################################
public class MaterialSnowness : MonoBehaviour
//#################################################################################
{
	[SerializeField]
	Material[]						m_Materials					= null;
	[SerializeField]
	string							m_sPropertyName				= "";
	[SerializeField]
	float							m_fFullSnowness				= 1.0f;
	[SerializeField]
	float							m_fNoSnowness				= 0.0f;

	//#################################################################################
	public void SetSnowness(float fSnowness)
	//#################################################################################
	{
		foreach (Material mtl in m_Materials)
		{
			// Mathf.Lerp clamps the amount to 0..1. For example, 0.25 with a range from 0 to 2
			// gives 0.5, and 1.5 gives 2.
			mtl.SetFloat(m_sPropertyName, Mathf.Lerp(m_fNoSnowness, m_fFullSnowness, fSnowness));
		}
	}
}
