/*
 * Completes on an AlcoholismHealed event, after base event handling.
 */
using UnityEngine;

public class QuestAlcoholism : Quest {

	public override void OnEvent (Event e)
	{
		base.OnEvent (e);

		if (e == Event.AlcoholismHealed)
		{
			SetCompleted(true);
		}
	}

}
