/*
 * A delivery contract: item counts, a (period, year) deadline and a reward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Contract
{
	public List<(ItemData, int)> ItemAmount;

	public (int, int) Deadline;

	private int _reward;

	public int SetReward
	{
		set
		{
			_reward = value;
		}
	}

	public int Penalty => Mathf.CeilToInt(_reward * 0.7f);

	public int GetReward()
	{
		AINPC currentWife = WifeManager.Instance.GetCurrentWife;
		// A current wife whose name contains Maria raises the reward by 20%, rounded up.
		if (currentWife && currentWife.name.Contains("Maria"))
		{
			return Mathf.CeilToInt(_reward * 1.2f);
		}
		return _reward;
	}
}
