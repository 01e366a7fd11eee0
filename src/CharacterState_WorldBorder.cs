/*
 * Mirrors whether the player is at the world border: each game-time tick starts the state when the
 * check turns true and ends it when it turns false.
 */
using System;
using UnityEngine;

public class CharacterState_WorldBorder : CharacterState
{
	private Player m_Player;

	public override void Start()
	{
		base.Start();
		m_Player = Player.Instance;
	}

	public override void TimeHasChanged(DateTime date)
	{
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (!m_Player.IsAtBorder())
			{
				OnEnded();
			}
		}
		else if (m_Player.IsAtBorder())
		{
			OnStarted();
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
}
