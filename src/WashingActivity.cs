/*
 * Activity that ends in the same call that starts it, running only the base start and end steps
 * before removing itself.
 */
using UnityEngine;

public class WashingActivity : Activity
{
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();
        Destroy(this);
    }
}
