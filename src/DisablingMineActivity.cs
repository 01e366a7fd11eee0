/*
 * Runs the mine-disarming minigame for the targeted mine, with player movement frozen and the
 * disarm window open. The window's success and failure events call back into the activity. Success
 * deactivates the mine and unlocks an achievement. Failure marks the mine to explode once the
 * activity ends. EndActivity unsubscribes, restores movement, closes the window, triggers any
 * explosion and destroys the component.
 */
using UnityEngine;

public class DisablingMineActivity : Activity
{
    LandMine _landMine;
    bool _explode;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        // With no target the activity ends at once. EndActivity still unsubscribes and closes the
        // window, though nothing was opened.
        if (interaction.InteractionTarget == null)
        {
            EndActivity();
            return;
        }

        _landMine = interaction.InteractionTarget.GetComponent<LandMine>();

        InputBasedMovementController.ForceStopMovement = true;

        GUIManager.Instance.CloseAllWindows();
        GUIManager.Instance.GUIMineDisarming.Open();
        GUIManager.Instance.GUIMineDisarming.OnSuccessEvent += SuccessActivity;
        GUIManager.Instance.GUIMineDisarming.OnFailureEvent += FailActivity;
    }

    private void Update()
    {
        // The mine can be destroyed elsewhere during the minigame; the activity then ends.
        if (_landMine == null)
        {
            EndActivity();
            return;
        }
        GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", this.GetType(), _landMine.gameObject, EndActivity));
        if (CheckForAdditionalCancel())
        {
            EndActivity();
        }
    }

    void FailActivity()
    {
        // The flag must be set before EndActivity, which reads it to decide on the explosion.
        _explode = true;
        EndActivity();
    }

    void SuccessActivity()
    {
        if (_landMine != null)
        {
            _landMine.Activate(false, false);
        }
        AchievementsManager.Instance.UnlockAchievement(AchievementNames.SkillfulHands);
        EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();

        GUIManager.Instance.GUIMineDisarming.OnSuccessEvent -= SuccessActivity;
        GUIManager.Instance.GUIMineDisarming.OnFailureEvent -= FailActivity;
        InputBasedMovementController.ForceStopMovement = false;
        GUIManager.Instance.GUIMineDisarming.Close();
        if (_explode)
        {
            _landMine.GetExplosion.Explode(0f, _landMine.OldLandMineMode);
        }

        Destroy(this);
    }
}
