/*
 * Trigger volume at the edge of the world. When the player enters it, or a horse, tractor or
 * motorcycle the player is currently driving enters it, the player is told this border is active;
 * leaving clears the border with null. Vehicles count only when they match the one held by the
 * player's driving-activity component. Each check runs independently.
 */
using MalbersAnimations.Controller;
using UnityEngine;

public class WorldBorderField : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        Player pl = other.GetComponent<Player>();
        if (pl != null)
        {
            pl.SetWorldBorderActive(this);
        }

        MAnimal horse = other.GetComponent<MAnimal>();
        if (horse != null)
        {
            // The activity component may be absent, so the test also relies on Unity's null check
            // before the horse is compared.
            CartDrivingActivity cda = Player.Instance.GetComponent<CartDrivingActivity>();

            if(cda && cda.Horse == horse)
            {
                Player.Instance.SetWorldBorderActive(this);
            }
        }

        Tractor trac = other.GetComponent<Tractor>();
        if(trac != null)
        {
            TractorDrivingActivity tda = Player.Instance.GetComponent<TractorDrivingActivity>();
            if(tda && tda.Tractor == trac)
            {
                Player.Instance.SetWorldBorderActive(this);
            }
        }

        Motorcycle motor = other.GetComponent<Motorcycle>();
        if(motor != null)
        {
            MotorcycleDrivingActivity mda = Player.Instance.GetComponent<MotorcycleDrivingActivity>();
            if(mda && mda.Motor == motor)
            {
                Player.Instance.SetWorldBorderActive(this);
            }
        }
    }

    /// <summary>
    /// Mirrors OnTriggerEnter, passing null to clear the active border.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        Player pl = other.GetComponent<Player>();
        if (pl != null)
        {
            pl.SetWorldBorderActive(null);
        }

        MAnimal horse = other.GetComponent<MAnimal>();
        if (horse != null)
        {
            CartDrivingActivity cda = Player.Instance.GetComponent<CartDrivingActivity>();

            if (cda && cda.Horse == horse)
            {
                Player.Instance.SetWorldBorderActive(null);
            }
        }

        Tractor trac = other.GetComponent<Tractor>();
        if (trac != null)
        {
            TractorDrivingActivity tda = Player.Instance.GetComponent<TractorDrivingActivity>();
            if (tda && tda.Tractor == trac)
            {
                Player.Instance.SetWorldBorderActive(null);
            }
        }

        Motorcycle motor = other.GetComponent<Motorcycle>();
        if (motor != null)
        {
            MotorcycleDrivingActivity mda = Player.Instance.GetComponent<MotorcycleDrivingActivity>();
            if (mda && mda.Motor == motor)
            {
                Player.Instance.SetWorldBorderActive(null);
            }
        }
    }
}
