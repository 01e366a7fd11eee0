/*
 * Asks the player to ignore or report an error: ignore just closes the window, while report closes
 * it, opens the main menu and shows the bug reporter. Opening activates navigation.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIErrorNotifier : GUIWindow
{
    [SerializeField]
    private Button _ignore;

    [SerializeField]
    private Button _report;

    public override void Init()
    {
        base.Init();

        _ignore.onClick.AddListener(() =>
        {
            Close();
        });

        _report.onClick.AddListener(() =>
        {
            Close();
            GUIManager.Instance.MainMenu.Open();
            BugReporter.Instance.Show(true);
        });
    }

    public override void Open()
    {
        base.Open();

        nl.OnActivated();
    }
}
