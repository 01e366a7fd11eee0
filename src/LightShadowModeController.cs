/*
 * Sets this object's light shadows from the global lamp shadow setting. Off removes shadows.
 * Single gives hard shadows only when forced or when the light sits under a
 * PortableLightHoldingBehaviour. All restores hard shadows to lights that started with hard
 * shadows. Init finds the light and its starting shadow mode once, and Refresh reapplies the
 * setting on every enable and on demand.
 */
using UnityEngine;

//#####################################################################
public class LightShadowModeController : MonoBehaviour
//#####################################################################
{
	LightShadows						m_iStartMode						= LightShadows.None;
	Light								m_Light								= null;

	//#####################################################################
	void Awake()
	//#####################################################################
	{
		Init();
	}

	//#####################################################################
	void OnEnable()
	//#####################################################################
	{
		Init();
		Refresh();
	}

	//#####################################################################
	void Init()
	//#####################################################################
	{
		// The null check makes the repeated Init calls from Awake and OnEnable run the lookup only
		// until a light is found, so the starting mode is recorded once and later Refresh changes
		// never overwrite it.
		if (m_Light == null)
		{
			m_Light					= GetComponent<Light>();

			if (m_Light == null)
			{
				return;
			}
			m_iStartMode			= m_Light.shadows;
		}
	}

	//#####################################################################
	public void Refresh(bool bForceShadowsOn=false)
	//#####################################################################
	{
		// Refresh quietly does nothing when there are no visual settings yet or no light on this
		// object.
		if (SettingsVisuals.Instance == null)
		{
			return;
		}

		if (m_Light == null)
		{
			return;
		}

		switch (SettingsVisuals.Instance.lamp_shadows_mode)
		{
			case SettingsVisuals.LampShadowsMode.Off	:
				if (m_Light.shadows != LightShadows.None)
				{
					m_Light.shadows = LightShadows.None;
				}
			    break;

			case SettingsVisuals.LampShadowsMode.Single	:
				if (bForceShadowsOn == true)
				{
					m_Light.shadows		= LightShadows.Hard;
				}
				else
				{
					if (GetComponentInParent<PortableLightHoldingBehaviour>() != null)
					{
						m_Light.shadows	= LightShadows.Hard;
					}
					else
					{
						m_Light.shadows	= LightShadows.None;
					}
				}
				break;

			case SettingsVisuals.LampShadowsMode.All	:
				// Only lights that started with Hard are turned back on. A light that started with
				// None or Soft keeps whatever mode it has now.
				if ((m_Light.shadows != LightShadows.Hard) && (m_iStartMode == LightShadows.Hard))
				{
					m_Light.shadows = LightShadows.Hard;
				}
				break;
		}
	}
}
