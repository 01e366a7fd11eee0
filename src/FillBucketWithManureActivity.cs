/*
 * Fills the held bucket from a manure container in a short timed action. The player is frozen
 * while the progress bar runs, and at the end the container is notified and movement is restored.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FillBucketWithManureActivity : Activity
{
    private GUIProgressBar _guiProgressBar;

    /// <summary>
    /// Starts at 1 while Update divides it by 2, so the bar runs from about 0.5 to 1 over one
    /// second; at 0.4 seconds left it shows 0.8.
    /// </summary>
    private float _timeLeft = 1f;

    private Bucket _bucket;

    private ManureContainer m_MC;

    public override void StartActivity(Interaction interaction)
    {
        _guiProgressBar = GUIProgressBar.Instance;
        base.StartActivity(interaction);


        m_MC = interaction.InteractionTarget.GetComponent<ManureContainer>();
        _bucket = GetComponent<BucketHoldingBehaviour>().GetBucket();

        this.InputBasedMovementController.ForceStopMovement = true;
        Rigidbody.isKinematic = true;

        // Activate knowledge
        if (m_MC.ActualContents == Fluid.Type.Compost)
        {
            GUIKnowledgeBase.Instance.TryToShowTopic("Compost");
        }
        else if (m_MC.ActualContents == Fluid.Type.Manure)
        {
            GUIKnowledgeBase.Instance.TryToShowTopic("Manure");
        }
    }

    // Update is called once per frame
    private void Update()
    {
        _timeLeft -= Time.deltaTime;
        _guiProgressBar.SetAmount(1f - (_timeLeft / 2));

        // Since _timeLeft starts at 1, this holds from the first frame, so FillWith is called on
        // every frame of the action.
        if (_timeLeft < 1f)
        {
            _bucket.FillWith(m_MC.ActualContents);
        }

        if (_timeLeft < 0f)
        {
            // The container is told before EndActivity destroys this component.
            m_MC.OnBucketFilled();
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        Rigidbody.isKinematic = false;
        this.InputBasedMovementController.ForceStopMovement = false;
        base.EndActivity();
        Destroy(this);
    }
}
