/*
 * Opens the sign text window for the targeted sign, locks the other GUI and freezes player
 * movement. Escape or the gamepad cancel event ends it, and EndActivity unlocks the GUI, closes
 * all windows, removes the cancel handler and destroys the component.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SetSignTextActivity : Activity
{
    SignText m_SignText;

    InputBasedMovementController _input;

    override public void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _input = GetComponent<InputBasedMovementController>();
        m_SignText = interaction.InteractionTarget.gameObject.GetComponent<SignText>();

        _guiManager = GUIManager.Instance;

        // Paired with LockAllOtherGUI(false) in EndActivity, so no other GUI opens over the sign
        // window while it is shown.
        LockAllOtherGUI(true);

        _guiManager.OpenSignTextWindow(m_SignText);

        InputBasedMovementController.ForceStopMovement = true;

        ControllerSupport cs = ControllerSupport.Instance;
        cs.OnCancelActionEvent += EndActivity;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();

        LockAllOtherGUI(false);

        InputBasedMovementController.ForceStopMovement = false;

        // Closes the sign text window together with any other open window.
        _guiManager.CloseAllWindows();

        if (ControllerSupport.Instance)
        {
            ControllerSupport cs = ControllerSupport.Instance;
            cs.OnCancelActionEvent -= EndActivity;
        }

        Destroy(this);
    }
}
