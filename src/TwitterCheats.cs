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
        List<(string, Action)> result = new List<(string, Action)>();

        result.Add(("PushMessageToTwitter", PushMessageToTwitter));

        return result;
    }

    void PushMessageToTwitter()
    {
        // Sends a fixed test text with a null second argument, only to check that the popup shows.
        GUIManager.Instance.GUITwitter.ShowMessage("Test message", null);
    }
}
