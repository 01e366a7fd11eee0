/*
 * Building subclass with a MasterSwitch reference; its scaffolding override forwards only the two
 * snap indices to the base.
 */
using UnityEngine;

public class MasterSwitchBuilding : Building
{
	[SerializeField]
	private MasterSwitch _masterSwitch;

	public override void OnScaffolding(int activeSnapPointIndex, int index = -1, bool checkHeights = true, DataForDoubleSnap d = null)
	{
		base.OnScaffolding(activeSnapPointIndex, index);
	}
}
