/*
 * Exposes one action, ForceWipeNow, under the FoodWipe category; running it calls
 * SeasonFoodManager's WipeSummary immediately.
 */
using System;
using System.Collections.Generic;

public class FoodWipeCheats : CheatCategory
{
	public override string GetNameOfCategory => "FoodWipe";

	public override List<(string, Action)> ReturnActions()
	{
		var actions = new List<(string, Action)>
		{
			("ForceWipeNow", ForceWipeNow),
		};
		return actions;
	}

	private void ForceWipeNow()
	{
		SeasonFoodManager.Instance.WipeSummary();
	}
}
