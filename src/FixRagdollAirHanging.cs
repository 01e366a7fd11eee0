/*
 * Watches a ragdoll puppet and switches it to Unpinned when it has hung in the Puppet state with
 * no ground below for longer than mintimeToTrigger, as long as the player has no current activity.
 */
using RootMotion.Dynamics;
using UnityEngine;

public class FixRagdollAirHanging : MonoBehaviour
{
    [SerializeField] LayerMask _ground;
    [SerializeField] float minDistance = 0.3f;
    [SerializeField] BehaviourPuppet _behaviourPuppet;
    [SerializeField] float mintimeToTrigger = 0.5f;


    float timer;

    void OnEnable()
    {
        timer = 0;
    }

    void FixedUpdate()
    {
        // All three conditions must hold on the same physics step; any step where one fails resets
        // the timer, so only an unbroken airborne run triggers.
        if(!CheckIsGrounded() && _behaviourPuppet.state == BehaviourPuppet.State.Puppet && !Player.Instance.CurrentActivity)
        {
            timer += Time.fixedDeltaTime;
            
            if(timer > mintimeToTrigger)
            {                
                _behaviourPuppet.SetState(BehaviourPuppet.State.Unpinned);
                timer = 0;
            }                
        }
        else
        {
            timer = 0;
        }
    }

    bool CheckIsGrounded()
    {        
        // The ray is only minDistance long and starts at the object's origin; with the default
        // 0.3, an origin 0.4 above _ground counts as airborne.
        if(Physics.Raycast(transform.position, Vector3.down, minDistance, _ground))
        {
            return true;
        }
        return false;
    }
}
