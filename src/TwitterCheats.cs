/*
 * Supplies a "Twitter" cheat category with one action, which shows a fixed test message through
 * GUITwitter with null as the second argument.
 */
using System;
using System.Collections.Generic;

public class TwitterCheats : CheatCategory
{
    public override string GetNameOfCategory
    {
        get
        {
            return "Twitter";
        }
    }

    public override List<(string, Action)> ReturnActions()
    {
        List<(string, Action)> actions = new List<(string, Action)>();

        actions.Add(("PushMessageToTwitter", PushMessageToTwitter));

        return actions;
    }

    void PushMessageToTwitter()
    {
        GUIManager.Instance.GUITwitter.ShowMessage("Test message", null);
    }
}
