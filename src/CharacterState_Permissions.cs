/*
 * While time passes in the mode whose value is zero, checks every m_fCheckInterval seconds which
 * plot area holds the player. Inside any plot area the state is active, and its info lists the
 * area's unlocked permissions joined by commas, or a localized none text. Leaving all areas ends
 * the state and clears the info.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_Permissions : CharacterState
{
	private float m_fCheckInterval = 2f;
	private string m_sInfo = "";
	private Player m_Player;
	private float m_fCheckTimer;
	public override void Start()
	{
		base.Start();
		m_Player = Player.Instance;
	}
	public override void TimeHasChanged(DateTime date)
	{
		base.TimeHasChanged(date);
		if (TimeController.Instance.TimePassMode != 0)
		{
			return;
		}
		// Adds the frame delta once per call, so how fast the interval fills depends on how often
		// TimeHasChanged is called.
		m_fCheckTimer += Time.deltaTime;
		if (m_fCheckTimer >= m_fCheckInterval)
		{
			m_fCheckTimer = 0f;
			PlotArea plotArea = PlotAreaManager.Instance.CheckForAreaAt(m_Player.transform.position);
			if (plotArea != null)
			{
				if (!IsActive)
				{
					OnStarted();
				}
				// Rebuilt on every check; e.g. forestry and building unlocked give the localized
				// "Forestry, Building" pair.
				m_sInfo = "";
				if (plotArea.ForestryUnlocked)
				{
					m_sInfo += LocalizedTexts.Get("Permission_Forestry");
				}
				if (plotArea.FarmingUnlocked)
				{
					if (m_sInfo.Length > 0)
					{
						m_sInfo += ", ";
					}
					m_sInfo += LocalizedTexts.Get("Permission_Farming");
				}
				if (plotArea.BuildingUnlocked)
				{
					if (m_sInfo.Length > 0)
					{
						m_sInfo += ", ";
					}
					m_sInfo += LocalizedTexts.Get("Permission_Building");
				}
				if (plotArea.ElectricityUnlocked)
				{
					if (m_sInfo.Length > 0)
					{
						m_sInfo += ", ";
					}
					m_sInfo += LocalizedTexts.Get("Permission_Electricity");
				}
				// An area with nothing unlocked still keeps the state active and shows the none
				// text.
				if (m_sInfo == "")
				{
					m_sInfo = LocalizedTexts.Get("Permission_None");
				}
			}
			else if (plotArea == null && IsActive)
			{
				OnEnded();
				m_sInfo = "";
			}
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
		}
	}
	public override string GetInfo()
	{
		return m_sInfo;
	}
}
