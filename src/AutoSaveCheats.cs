/*
 * Adds an "AutoSave" cheat category with a single action that writes 1100 to SaveFileManager's
 * auto-save timer through SetTimeAutoSave.
 */
using System;
using System.Collections.Generic;

public class AutoSaveCheats : CheatCategory
{
    public override String GetNameOfCategory => "AutoSave";

    public override List<(string, Action)> ReturnActions()
    {
        List<(string, Action)> actions = new List<(string, Action)>();

        actions.Add(("ResetToOneMintUntilsAutoSave", ResetToOneMintUntilsAutoSave));

        return actions;
    }

    void ResetToOneMintUntilsAutoSave()
    {
        SaveFileManager.Instance.SetTimeAutoSave = 1100;
    }
}
