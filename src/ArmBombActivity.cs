/*
 * A timed interaction that freezes the player facing a bomb, fills a progress bar over about one
 * second and then arms the bomb. Finishing and choosing Cancel both go through EndActivity, which
 * restores the camera and movement and removes this component.
 */
using UnityEngine;

public class ArmBombActivity : Activity {
    private GUIInteractions _guiInteractions;
    private GUIProgressBar _guiProgressBar;
    private Transform _harvestTransform;
    private Bomb _bomb;
    private float _fillAmount;
    public override void StartActivity(Interaction interaction)
    {
        _guiProgressBar = GUIProgressBar.Instance;
        base.StartActivity(interaction);

        GetComponents(interaction);
        // Zero speed and a forced stop hold the player in place for the whole fill.
        Animator.SetFloat("Speed", 0);
        this.InputBasedMovementController.ForceStopMovement = true;

        // Looks at the target on the horizontal plane only, keeping the player upright.
        transform.LookAt(new Vector3(_harvestTransform.position.x, transform.position.y, _harvestTransform.position.z));

        Rigidbody.velocity = Vector3.zero;
        Rigidbody.angularVelocity = Vector3.zero;
         // Replaces the prompt with Cancel, which ends the activity without arming.
         _guiInteractions.SetInteraction(new Interaction("Cancel", GetType(), interaction.InteractionTarget, EndActivity));

        CameraController.Instance.OverrideProfile(SaveFileManager.Instance.LoadAssetsFromResource.SearchCameraProfileByName("DefaultGui", "Activities"));
    }

    public override void EndActivity()
    {
        base.EndActivity();
        CameraController.Instance.ResetToDefault();
        this.InputBasedMovementController.ForceStopMovement = false;
        // The component removes itself once the movement and camera state are restored.
        Destroy(this);
    }

    private void Update()
    {
        // The fill rises by elapsed seconds, so starting from zero it reaches 1 after one second.
        _fillAmount += Time.deltaTime;
        _fillAmount = Mathf.Clamp01(_fillAmount);

        _guiProgressBar.SetAmount(_fillAmount);

        if (_fillAmount >= 1)
        {
            _bomb.ArmBomb();
            EndActivity();
        }
    }

    private void GetComponents(Interaction interaction)
    {
        var garden = interaction.InteractionTarget;
        _harvestTransform = garden.transform;
        _guiInteractions = GUIInteractions.Instance;
        _bomb = garden.GetComponent<Bomb>();
    }
}
