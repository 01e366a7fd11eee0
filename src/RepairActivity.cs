/*
 * Runs a three-second repair on the target's RepairElement while the player stands still, and
 * fills the shared progress bar each frame. StartActivity finds the target and the GUI singletons,
 * and it ends at once if the machine's requirements fail. Otherwise it freezes movement and offers
 * a Cancel interaction that ends the activity. When the bar is full, Update calls OnDamagingUsage
 * on the equipped item, plays a clip if that item is a Wrench, repairs the machine and ends.
 */
using UnityEngine;

public class RepairActivity : Activity
{
    private GUIInteractions _guiInteractions;
    private GUIProgressBar _guiProgressBar;

    private RepairElement _repairAbleMachine;

    private float _timeLeftRepair;
    private const float _timerRepair = 3f;

    private Inventory m_Inventory;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        GetComponents(interaction);

        if (!_repairAbleMachine.CheckRequirementsFromActivity())
        {
            EndActivity();
            return;
        }

        Animator.SetFloat("Speed", 0.0f);
        InputBasedMovementController.ForceStopMovement = true;
        Rigidbody.velocity = Vector3.zero;
        Rigidbody.angularVelocity = Vector3.zero;

        _guiInteractions.SetInteraction(new Interaction("Cancel", GetType(), _repairAbleMachine.gameObject, EndActivity));

        m_Inventory = Player.Instance.Inventory;
        _guiProgressBar = GUIProgressBar.Instance;
        _guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
        _timeLeftRepair = _timerRepair;
    }

    public override void EndActivity()
    {
        base.EndActivity();

        InputBasedMovementController.ForceStopMovement = false;

        Destroy(this);
    }

    private void Update()
    {
        _timeLeftRepair -= Time.deltaTime;
        // Fraction done: after 1.2 s elapsed, 1.8 s remain, so the value is 1 - 1.8/3 = 0.4.
        // Clamp01 holds the bar at 1 once the time left goes negative.
        var amount = 1f - (_timeLeftRepair / _timerRepair);
        amount = Mathf.Clamp01(amount);
        _guiProgressBar.SetAmount(amount);

        // Unequipping the item ends the activity without repairing.
        if (m_Inventory.EquippedItem == null)
        {
            EndActivity();
            return;
        }

        if (amount >= 1f)
        {
            Item hammer = Player.Instance.Inventory.EquippedItem;
            if (hammer != null)
            {
                hammer.OnDamagingUsage();
            }
            Wrench wrench = hammer as Wrench;
            if (wrench != null)
            {
                wrench.PlayRandomAudioClip();
            }
            _repairAbleMachine.Repair();
            EndActivity();
        }
    }

    private void GetComponents(Interaction interaction)
    {
        _repairAbleMachine = interaction.InteractionTarget.GetComponent<RepairElement>();
        _guiInteractions = GUIInteractions.Instance;
    }
}
