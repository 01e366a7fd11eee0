/*
 * Demo window whose single action returns to the main menu and closes; opening it also activates
 * controller navigation.
 */
using UnityEngine;

public class GUIDemoLimit : GUIWindow
{
    public void OnMainMenu()
    {
        GameManager.Instance.ReturnToMainMenuPressed();
        Close();
    }

    public override void Open()
    {
        base.Open();
        nl.OnActivated();
    }
}
