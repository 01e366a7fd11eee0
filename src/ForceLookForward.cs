/*
 * On every physics step, this object's forward direction is set to the bicycle controller's
 * forward.
 */
using UnityEngine;

public class ForceLookForward : MonoBehaviour
{
    [SerializeField] BicycleController player;

    private void FixedUpdate()
    {
        transform.forward = player.transform.forward;
    }
}
