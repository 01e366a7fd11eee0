/*
 * Destroys its own game object on the first frame the configured key is pressed, which is K unless
 * m_Key is set otherwise in the inspector.
 */
using UnityEngine;

//#####################################################################
public class DestructionOnDemand : MonoBehaviour
//#####################################################################
{
	[SerializeField]
	KeyCode		m_Key									= KeyCode.K;

	//#####################################################################
	void Update()
	//#####################################################################
	{
		if (Input.GetKeyDown(m_Key))
		{
			Destroy(gameObject);
		}
	}
}
