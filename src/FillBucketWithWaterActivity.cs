/*
 * Fills the held bucket with water at a well over three seconds. StartActivity freezes the player,
 * turns them to the well and sets the well animator's Filling flag. Update advances the bar and
 * fills the bucket in the last second, and EndActivity clears the flag and frees the player. If
 * the bucket or well is missing at start, or the bucket disappears later, the equipped item is
 * forgotten and the activity ends at once.
 */
using System;
using UnityEngine;

public class FillBucketWithWaterActivity : Activity
{
    private GUIProgressBar _guiProgressBar;
    private float _timeLeft = 3f;

    private GameObject _well;
    private Bucket _bucket;

     /// <summary>
     /// The parameter hash is computed once and used both to set and to clear the flag.
     /// </summary>
     private int _fillingBoolAnimator = Animator.StringToHash("Filling");

    public override void StartActivity(Interaction interaction)
    {
        _guiProgressBar = GUIProgressBar.Instance;
        base.StartActivity(interaction);

        //CHeck if we are running this activity after load
        if(GetComponent<BucketHoldingBehaviour>()==null || interaction.InteractionTarget==null ||
            GetComponent<BucketHoldingBehaviour>().GetBucket()==null)
        {
            Player.Instance.Inventory.ForgetEquippedItem();
            EndActivity();
            return;
        }

        _bucket = GetComponent<BucketHoldingBehaviour>().GetBucket();
        _well = interaction.InteractionTarget;
        _well.GetComponent<Animator>().SetBool(_fillingBoolAnimator,true);

        this.InputBasedMovementController.ForceStopMovement = true;
        Rigidbody.isKinematic = true;

        Vector3 wellPos = _well.transform.position;
        // Looks at the well at the player's own height so the body only turns and never tilts.
        transform.LookAt(new Vector3(wellPos.x,transform.position.y,wellPos.z));
    }

    // Update is called once per frame
    private void Update()
    {
        if(_bucket==null)
        {
            Player.Instance.Inventory.ForgetEquippedItem();
            EndActivity();
            return;
        }
        _timeLeft -= Time.deltaTime;
        // The bar goes from 0 to 1 over the three seconds; with 1.5 seconds left it shows 0.5.
        _guiProgressBar.SetAmount(1f - (_timeLeft / 3));

        // From the last second on, the bucket is filled again on every frame.
        if (_timeLeft < 1f)
        {
            _bucket.FillWith(Fluid.Type.Water);
        }

        if (_timeLeft < 0f)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        Rigidbody.isKinematic = false;
        // _well is still null when EndActivity runs from the early exit in StartActivity.
        if(_well!=null)
        {
            _well.GetComponent<Animator>().SetBool(_fillingBoolAnimator, false);
        }
        this.InputBasedMovementController.ForceStopMovement = false;
        base.EndActivity();
        Destroy(this);
    }
}
