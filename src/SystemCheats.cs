/*
 * System-level debug actions. They set Unity's target frame rate, and they set flags or call
 * methods on quest, tutorial, save, custom-mode and achievement singletons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemCheats : CheatCategory
{
    public override string GetNameOfCategory => "System";
    public override List<(string, Action)> ReturnActions()
    {
        return new List<(string, Action)>()
        {
            (nameof(ForceMaxFPS), ForceMaxFPS),
            (nameof(Force15FPS), Force15FPS),
            (nameof(Force10FPS), Force10FPS),
            (nameof(TakeSomeQuests), TakeSomeQuests),
            (nameof(SkipTutorialDay), SkipTutorialDay),
            (nameof(ForceErrorInSaveFile), ForceErrorInSaveFile),
            (nameof(ActivateCustomMode), ActivateCustomMode),
            (nameof(DisableEnableAchievementsDebug), DisableEnableAchievementsDebug),
            (nameof(ResetAchievements), ResetAchievements),
        };
    }

    private void Force15FPS()
    {
        // Unity ignores targetFrameRate on platforms where vSync is on, so these caps only take
        // effect when vSync is off.
        Application.targetFrameRate = 15;
    }

    private void Force10FPS()
    {
        Application.targetFrameRate = 10;
    }

    private void ForceMaxFPS()
    {
        // A value of -1 returns Unity to the platform's default frame rate, which undoes the 15
        // and 10 caps.
        Application.targetFrameRate = -1;
    }

    private void TakeSomeQuests()
    {
        QuestManager.Instance.TakeAllQuestsCheat();
    }

    private void SkipTutorialDay()
    {
        // The tutorial director is deactivated first, and then the day is set to 7, which jumps
        // the game past the tutorial day.
        TutorialDayDirector.Instance.gameObject.SetActive(false);
        GameManager.Instance.SetDay(7);
    }

    private void ForceErrorInSaveFile()
    {
        AnimalsManager.Instance.SetForceErrorInSaveFile = true;
    }

    private void ActivateCustomMode()
    {
        // A static flag set directly on the type, with no instance involved.
        CustomModeManager.CustomModeActivated = true;
    }

    private void DisableEnableAchievementsDebug()
    {
        // Flipped from its current value, so running it a second time restores the previous state.
        AchievementsManager.Instance.SetAchievementDisabled =
            !AchievementsManager.Instance.GetAchievementDisabled;
    }

    private void ResetAchievements()
    {
        AchievementsManager.Instance.ResetAllAchievements();
    }
}
