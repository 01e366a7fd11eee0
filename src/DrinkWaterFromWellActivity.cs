/*
 * Runs a fixed 3-second drink at a well, with movement frozen, the rigidbody kinematic and the
 * well's Filling animation on. Each frame the countdown drives the progress bar. Hydration and
 * cooling are applied once, when less than a second remains. At zero, EndActivity restores the
 * rigidbody, animation and movement, then destroys the component.
 */
using UnityEngine;

public class DrinkWaterFromWellActivity : Activity
{
    Well _well;
    /// <summary>
    /// Counts down from 3 s; with 1.5 s left the bar shows 1 - 1.5/3 = 0.5.
    /// </summary>
    float _timeLeft = 3f;
    GUIProgressBar _guiProgressBar;
    int _fillingBoolAnimator = Animator.StringToHash("Filling");
    bool _drank;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        _guiProgressBar = GUIProgressBar.Instance;
        _well = interaction.InteractionTarget.GetComponent<Well>();
        _well.GetComponent<Animator>().SetBool(_fillingBoolAnimator, true);
        InputBasedMovementController.ForceStopMovement = true;
        Rigidbody.isKinematic = true;
        _drank = false;
    }

    private void Update()
    {
        _timeLeft -= Time.deltaTime;
        _guiProgressBar.SetAmount(1f - _timeLeft / 3);
        // _drank limits the effect to one drink, about 2 seconds in.
        if (!_drank && _timeLeft < 1f)
        {
            Physiology.AddHydration(_well.HydrationPerDrink);
            Physiology.CoolToNeutral();
            Player.Instance.SpeakAbility.PlayDefaultDrinkSound();
            _drank = true;
        }
        if (_timeLeft < 0f)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        Rigidbody.isKinematic = false;
        _well.GetComponent<Animator>().SetBool(_fillingBoolAnimator, false);
        InputBasedMovementController.ForceStopMovement = false;
        base.EndActivity();
        Destroy(this);
    }
}
