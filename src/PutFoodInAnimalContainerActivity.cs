/*
 * Activity for filling an animal food container. It refuses at once with a spoken line if the
 * container blocks feeding; otherwise it freezes player movement, opens the container UI and waits
 * for the controller cancel event, Escape, the EQ input or the container becoming blocked. Ending
 * restores movement, unsubscribes and destroys the component.
 */
using UnityEngine;

public class PutFoodInAnimalContainerActivity : Activity
{
    private AnimalFoodContainer _foodContainer;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _foodContainer = interaction.InteractionTarget.GetComponent<AnimalFoodContainer>();

        if (_foodContainer.BlockGivingFood)
        {
            Player.Instance.SpeakAbility.Speak("Stack_CantTakeItem");
            // The refusal path also goes through EndActivity; removing a handler that was never
            // added to an event does nothing.
            EndActivity();
            return;
        }

        InputBasedMovementController.ForceStopMovement = true;

        _foodContainer.OpenUI();

        ControllerSupport.Instance.OnCancelActionEvent += EndActivity;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || 
            SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || _foodContainer.BlockGivingFood)
        {
            GUIManager.Instance.GUIAnimalFoodContainer.Close();
            GUIManager.Instance.Inventory.Close();
            EndActivity();
        }

    }
    public override void EndActivity()
    {
        base.EndActivity();
        InputBasedMovementController.ForceStopMovement = false;

        if (ControllerSupport.Instance) ControllerSupport.Instance.OnCancelActionEvent -= EndActivity;

        // Each activity instance is single-use: the component removes itself when finished.
        Destroy(this);
    }
}
