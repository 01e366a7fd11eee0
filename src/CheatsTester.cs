/*
 * Sets fixed test values in three steps: in-game time to 0, money to 2000 and health to 33.55.
 * Money and health go through setters named for loading from a save file.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheatsTester : CheatCategory
{
    public override string GetNameOfCategory => "CheatsTester";

    public override List<(string, System.Action)> ReturnActions()
    {
        List<(string, System.Action)> voidList = new List<(string, System.Action)>();
        voidList.Add(("ChangeTimeInGame", ChangeTimeInGame));
        voidList.Add(("ChangeMoney", ChangeMoney));
        voidList.Add(("ChangeHP", ChangeHP));

        return voidList;
    }

    void ChangeTimeInGame()
    {
        SaveFileManager.Instance.InGameTime = 0;
    }

    void ChangeMoney()
    {
        Player.Instance.SetMoneyViaSaveFile(2000);
    }

    void ChangeHP()
    {
        // PlayerHealth is looked up on the player object with GetComponent on each call.
        Player.Instance.GetComponent<PlayerHealth>().SetHPFromSave(33.55f);
    }
}
