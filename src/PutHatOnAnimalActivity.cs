/*
 * Activity for choosing a hat for an animal. It opens the hat window for the targeted animal,
 * freezes both player movement and the animal, and ends on the controller cancel event or when the
 * inherited extra-cancel check reports true. Ending releases both, unsubscribes and destroys the
 * component.
 */
using UnityEngine;

public class PutHatOnAnimalActivity: Activity
{
    private AIAnimal2_0 _aiAnimal;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _aiAnimal = interaction.InteractionTarget.GetComponent<AIAnimal2_0>();

        InputBasedMovementController.ForceStopMovement = true;

        GUIManager.Instance.OpenGUIHatWindow(_aiAnimal);

        _aiAnimal.IsStayStill = true;

        // Integration with Controller Support
        ControllerSupport.Instance.OnCancelActionEvent += EndActivity;
    }

    private void Update()
    {
        if (CheckForAdditionalCancel())
        {
           EndActivity();
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();
        InputBasedMovementController.ForceStopMovement = false;

        _aiAnimal.IsStayStill = false;

        if (ControllerSupport.Instance) ControllerSupport.Instance.OnCancelActionEvent -= EndActivity;

        Destroy(this);
    }
}
