/*
 * Scrolls the main texture of this object's renderer at a constant rate per second. It writes the
 * running offset into a private copy of the shared material, so other renderers using that
 * material keep still. Start builds that copy, and Update writes to it, so Start must run first.
 */
using UnityEngine;


//#####################################################################################
public class AnimatedUV : MonoBehaviour
//#####################################################################################
{
	public bool					m_bStartsDisabled					= false;
	public Vector2				m_vSpeed							= Vector2.zero;

	Renderer					m_Renderer							= null;
	Material					m_Material							= null;
	Vector2						m_vTexOffset						= Vector2.zero;

	//*****************************************************************************
	void Start()
	//*****************************************************************************
	{
		m_Renderer						= GetComponent<Renderer>();
		m_vTexOffset					= m_Renderer.material.GetTextureOffset("_MainTex");

		// The copy is assigned back as the shared material, so the offsets set in Update reach
		// only this renderer.
		m_Material						= new Material(m_Renderer.sharedMaterial);
		m_Renderer.sharedMaterial		= m_Material;

		// The material is still copied when the component starts disabled, so enabling it later
		// only resumes Update.
		if (m_bStartsDisabled == true)
		{
			this.enabled				= false;
		}
	}

	//*****************************************************************************
	void Update()
	//*****************************************************************************
	{
		// The offset grows by speed times frame time. For example, a speed of (0.5, 0) at 60 fps
		// adds about 0.0083 per frame, which is one full texture width every 2 seconds.
		m_vTexOffset					= m_vTexOffset + (Time.deltaTime * m_vSpeed);
		m_Material.SetTextureOffset("_MainTex", m_vTexOffset);
	}
}
