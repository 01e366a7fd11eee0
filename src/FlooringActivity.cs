/*
 * Runs a one-second flooring action on a FloorChanger target. The player is stopped and offered a
 * Cancel interaction that calls EndActivity. Update fills the bar until progress reaches 1, then
 * applies the flooring and ends. Cancelling ends without calling ApplyFlooringToTarget.
 */
using UnityEngine;

public class FlooringActivity : Activity
{
    private GUIInteractions _guiInteractions;
    private GUIProgressBar _guiProgressBar;
    private FloorChanger m_FC;
    private float m_fProgress;

    public override void StartActivity(Interaction interaction)
    {
        _guiProgressBar = GUIProgressBar.Instance;
        base.StartActivity(interaction);

        m_FC = interaction.InteractionTarget.GetComponent<FloorChanger>();
        _guiInteractions = GUIInteractions.Instance;
        // Clears the speed parameter and the body's velocities so the player stands still during
        // the work.
        this.Animator.SetFloat("Speed", 0f);
        this.InputBasedMovementController.ForceStopMovement = true;
        this.Rigidbody.velocity = Vector3.zero;
        this.Rigidbody.angularVelocity = Vector3.zero;
        _guiInteractions.SetInteraction(new Interaction("Cancel", this.GetType(), m_FC.gameObject, this.EndActivity));
    }

    public override void EndActivity()
    {
        base.EndActivity();
        this.InputBasedMovementController.ForceStopMovement = false;
        Player.Instance.Inventory.PlayRandomSound();
        Destroy(this);
    }

    private void Update()
    {
        m_fProgress += Time.deltaTime;
        // Progress is seconds elapsed and goes straight to the bar, so it can pass 1 slightly on
        // the last frame.
        _guiProgressBar.SetAmount(m_fProgress);

        if(m_fProgress >= 1f)
        {
            OnFinished();
            EndActivity();
        }
    }

    void OnFinished()
    {
        m_FC.ApplyFlooringToTarget();
    }
    


}
