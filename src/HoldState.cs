/*
 * AI state for an object being held by the player. On start it hands the object to the player's
 * additional item holder, stops pathing, sets idle animation 10 and snaps to a fixed local pose.
 * Each tick keeps movement off and the rigidbody kinematic, and returns its own type so the state
 * never switches away by itself.
 */
using System;
using UnityEngine;

public class HoldState : BaseState
{
    private AdditionalItemHolder _additionalItemHolder;

    public HoldState(GameObject gameObject) : base(gameObject) 
    {
        _additionalItemHolder = Player.Instance.Inventory.AdditionalItemHolder.GetComponent<AdditionalItemHolder>();
    }

    public override void StartState()
    {
        base.StartState();
        _customAIPath.CanMove = false;
        _additionalItemHolder.SetObject(gameObject);
        _animator.SetInteger(_s3IDRandomIdle, 10);

        // Fixed local offset and tilt, applied after the holder has received the object.
        transform.localPosition = new Vector3(-0.185f, -0.5f, 0.6f);
        transform.localRotation = Quaternion.Euler(new Vector3(-60f, 9f, 0f));
    }

    public override Type Tick()
    {
        _customAIPath.CanMove = false;
        _rigidbody.isKinematic = true;
        return GetType();
    }
}
