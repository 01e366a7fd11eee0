/*
 * Runs a crafting session on a portable crafting item. Starting it freezes the target's physics,
 * stops the player's movement, stands the item upright facing the same way as this object, locks
 * other GUI and opens the portable craft chooser a frame later. Pressing Escape ends the session,
 * undoes each of these steps and removes this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CraftingProtableActivity : Activity
{
    private GameObject _activityTarget { get; set; }
    private InputBasedMovementController _input;
    private Rigidbody _rb;
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        LockAllOtherGUI(true);
        _activityTarget = interaction.InteractionTarget;
        _rb = _activityTarget.GetComponent<Rigidbody>();
        _input = GetComponent<InputBasedMovementController>();
        _rb.isKinematic = true;
        _input.ForceStopMovement = true;

        _activityTarget.transform.up = Vector3.up;
        _activityTarget.transform.forward = this.transform.forward;

        StartCoroutine(DelayOpenGUI());
        GUIKnowledgeBase.Instance.TryToShowTopic("CigaretteMaking");
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            EndActivity();
        }
    }

    private IEnumerator DelayOpenGUI()
    {
        // Yields one frame, so the chooser opens on the next frame rather than during
        // StartActivity.
        yield return 0;
        GUIManager.Instance.GUIChooseCraftPortable.Open();
    }

    public override void EndActivity()
    {
        base.EndActivity();
        LockAllOtherGUI(false);
        GUIManager.Instance.GUIChooseCraftPortable.Close();
        _rb.isKinematic = false;
        _input.ForceStopMovement = false;
        Destroy(this);
    }
}
