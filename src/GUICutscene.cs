/*
 * Cutscene overlay: Open sets the Animator's "Show" flag, and Hide clears it and closes the window
 * two seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUICutscene : GUIWindow
{
    private Animator m_AC;

    private void Awake()
    {
        m_AC = GetComponent<Animator>();
    }

    public override void Open()
    {
        base.Open();
        Show();
    }

    private void Show()
    {
        m_AC.SetBool("Show", true);
    }

    public void Hide()
    {
        m_AC.SetBool("Show", false);
        // Close is delayed 2 seconds; nameof keeps the Invoke string tied to the method's name.
        Invoke(nameof(Close), 2f);
    }
}
