/*
 * Opens the seeder setup window while player movement is frozen. The activity ends on Escape, the
 * EQ input action or the gamepad cancel event, and EndActivity unfreezes movement, removes the
 * cancel handler and destroys the component.
 */
using UnityEngine;

public class SeederSetupActivity : Activity
{
    Seeder m_Seeder;

    override public void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Seeder = interaction.InteractionTarget.GetComponent<Seeder>();

        InputBasedMovementController.ForceStopMovement = true;

        ControllerSupport cs = ControllerSupport.Instance;
        // Removed again in EndActivity, which checks that the ControllerSupport instance still
        // exists first.
        cs.OnCancelActionEvent += EndActivity;

        GUIManager.Instance.OpenSeederWindow(m_Seeder);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();

        InputBasedMovementController.ForceStopMovement = false;

        if (ControllerSupport.Instance)
        {
            ControllerSupport cs = ControllerSupport.Instance;
            cs.OnCancelActionEvent -= EndActivity;
        }

        Destroy(this);
    }
}
