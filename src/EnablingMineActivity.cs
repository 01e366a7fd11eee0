/*
 * Arms the targeted land mine after a short hold, with player movement frozen. Progress grows at
 * 0.5 per second, so arming takes 2 seconds. A Cancel interaction offered each frame can end the
 * activity first. When progress reaches 1, the mine is activated, and the activity ends and
 * destroys itself.
 */
using UnityEngine;

public class EnablingMineActivity : Activity
{
    LandMine _landMine;

    float _progress;

    const float _speedEnabling = 0.50f;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _landMine = interaction.InteractionTarget.GetComponent<LandMine>();
        InputBasedMovementController.ForceStopMovement = true;
    }

    private void Update()
    {
        _progress += Time.deltaTime * _speedEnabling;
        // Clamping makes progress land exactly on 1, so the equality check below is reached.
        _progress = Mathf.Clamp01(_progress);
        GUIProgressBar.Instance.SetAmount(_progress);

        GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", this.GetType(), _landMine.gameObject, EndActivity));

        if(_progress == 1f)
        {
            SuccessActivity();
        }
    }

    void SuccessActivity()
    {
        _landMine.Activate(true, false);
        EndActivity();
    }
    
    public override void EndActivity()
    {
        base.EndActivity();

        InputBasedMovementController.ForceStopMovement = false;
        Destroy(this);
    }
}
