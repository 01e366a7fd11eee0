/*
 * Shows cleaning progress as a whole percentage, so 0.456 gives 45%, and completes once
 * FarmCleaningManager reports at least 0.99. SetStarted replays the cleaning event so that
 * progress made before the start counts.
 */
using System;
using UnityEngine;

public class QuestFarmCleaning : Quest
{
    public override string GetStats()
    {
        float fProg = FarmCleaningManager.Instance.GetProgress();
        return LocalizedTexts.Get("Progress") + "  " + (int)(fProg * 100f) + "%";
    }

    public override void OnEvent(Event e)
    {
        base.OnEvent(e);

        if (e == Event.FarmCleaningOccured)
        {
            if (FarmCleaningManager.Instance != null && FarmCleaningManager.Instance.GetProgress() >= 0.99)
            {
                SetCompleted(true);
            }
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        OnEvent(Event.FarmCleaningOccured);
    }
}
