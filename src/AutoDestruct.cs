/*
 * Counts a lifetime down by frame time and destroys its own game object when the count reaches
 * zero. Setting Stop pauses the countdown, and SetLifetime restarts it from any value.
 */
using UnityEngine;

//######################################################################
public class AutoDestruct : MonoBehaviour
//######################################################################
{
	public bool		Stop		{ get; set; }

	[SerializeField]
	float							m_fLifetime = 2.0f;

	//#####################################################################
	void Update()
	//#####################################################################
	{
		if (Stop == false)
		{
			m_fLifetime			= m_fLifetime - Time.deltaTime;
			if (m_fLifetime		<= 0.0f)
			{
				Destroy(gameObject);
			}
		}
	}

	//#####################################################################
	public void SetLifetime(float fT)
	//#####################################################################
	{
		// A value of zero or less destroys the object on the next Update that runs while Stop is
		// false.
		m_fLifetime				= fT;
	}
}
