/*
 * Fills a progress bar while the player stands still and arms the targeted trap when it is full.
 * Progress grows by 0.8 per second, so setting a trap takes 1.25 seconds.
 */
using UnityEngine;

public class SetTrapActivity : Activity
{
    Trap _trap;

    const float _speed = 0.8f;
    float _progress = 0.0f;

    override public void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _trap = interaction.InteractionTarget.GetComponent<Trap>();

        InputBasedMovementController.ForceStopMovement = true;
    }

    void Update()
    {
        _progress += Time.deltaTime * _speed;
        // Clamping makes the exact comparison with 1.0 below reachable.
        _progress = Mathf.Clamp01(_progress);

        GUIProgressBar.Instance.SetAmount(_progress);

        // Sent again every frame so the stop option stays on screen; choosing it calls EndActivity
        // without arming the trap.
        GUIInteractions.Instance.SetInteraction(new Interaction("Stop_setting_trap", GetType(), _trap.gameObject, EndActivity));

        if (_progress == 1.0f)
        {
            SuccessActivity();
        }
    }

    void SuccessActivity()
    {
        _trap.SetTrap();

        EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();

		InputBasedMovementController.ForceStopMovement = false;

        Destroy(this);
    }
}
