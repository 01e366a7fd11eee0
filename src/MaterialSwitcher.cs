/*
 * SetSwitched replaces, on every listed renderer, each material whose name contains m_sKeyword. It
 * uses the switched material when the argument is true and the default material when it is false.
 */
using UnityEngine;

//#####################################################################
public class MaterialSwitcher : MonoBehaviour
//#####################################################################
{
	[SerializeField]
	string				m_sKeyword			= null;
	[SerializeField]
	Renderer[]			m_Renderers			= null;
	[SerializeField]
	Material			m_MaterialDefault	= null;
	[SerializeField]
	Material			m_MaterialSwitched	= null;

	//#####################################################################
	public void SetSwitched(bool b)
	//#####################################################################
	{
		foreach (Renderer r in m_Renderers)
		{
			Material[]	mats = r.sharedMaterials;

			for (int i = 0; i < mats.Length; i++)
			{
				// Material names are tested again on the next call, so switching back finds the
				// slot only if both replacement materials' names also contain the keyword.
				if (mats[i].name.Contains(m_sKeyword) == true)
				{
					mats[i]	= b ? m_MaterialSwitched : m_MaterialDefault;
				}
			}
			// The edited array is assigned back so the renderer takes up the new materials.
			r.sharedMaterials = mats;
		}
	}
}
