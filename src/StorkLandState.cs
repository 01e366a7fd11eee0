/*
 * Landing state for a stork. On start it picks either its nest or, with even odds, a nearby ground
 * point, and each frame it moves straight toward that point at 10 units per second. Far from the
 * target it turns to face it; within 10 units it levels out and sets the animator integer to 12;
 * within 0.05 units it snaps onto the point and returns StorkIdleState.
 */
using System;
using UnityEngine;

public class StorkLandState : BaseState
{
    private const float _flySpeed = 10;
    private const float _rotSpeed = 150;
    private AIStork _ai;
    private Vector3 _placeToLand;
    private int _landInNest;
    private int _numberOfIterationsSearchPlace = 5;
    public StorkLandState(GameObject gameObject) : base(gameObject)
    {
        _ai = gameObject.GetComponent<AIStork>();
    }

    public override void StartState()
    {
        base.StartState();
        _rigidbody.isKinematic = true;
        // Int Range(0, 2) yields 0 or 1 with equal odds; 0 means landing in the nest.
        _landInNest = UnityEngine.Random.Range(0, 2);
        Vector3 nestPos = _ai.GetNest.transform.position;
        if (_landInNest == 0)
        {
            _placeToLand = nestPos;
            return;
        }

        // The nest is the default target. The loop below tries up to five random points around it
        // and keeps the first acceptable hit.
        _placeToLand = nestPos;
        // searching for place to land
        for (int i = 0; i < _numberOfIterationsSearchPlace; i++)
        {
            // Passes _flySpeed (10) and 30 as the range for a signed random offset on each axis.
            float offsetX = Utils.RandomNumberInRangeWithRandomSign(_flySpeed, 30);
            float offsetZ = Utils.RandomNumberInRangeWithRandomSign(_flySpeed, 30);
            Vector3 pos = nestPos + new Vector3(offsetX, 0, offsetZ);
            pos.y = 500;
            // The ray starts at y 500 and reaches 800 units down, hits any layer and ignores
            // triggers. Only a hit on layer 11 is accepted.
            if (Physics.Raycast(new Ray(pos, Vector3.down), out RaycastHit hit, 800f, ~0, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.gameObject.layer == 11)
                {
                    _placeToLand = hit.point;
                    return;
                }
            }
            else
            {
                _placeToLand = nestPos;
            }
        }
    }

    public override Type Tick()
    {
        Vector3 dirToLand = (_placeToLand - transform.position).normalized;
        transform.position = Vector3.MoveTowards(transform.position, _placeToLand, _flySpeed * Time.deltaTime);
        float distanceToLand = Vector3.Distance(transform.position, _placeToLand);
        if (distanceToLand < 0.05f)
        {
            transform.position = _placeToLand;
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            return typeof(StorkIdleState);
        }
        else if (distanceToLand < _flySpeed)
        {
            // Within 10 units, pitch and roll are levelled toward the current yaw at 150 degrees
            // per second.
            transform.rotation = Quaternion.RotateTowards(transform.rotation,
                Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0), Time.deltaTime * _rotSpeed);

            _animator.SetInteger(lx, 12);
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation,
                Quaternion.LookRotation(dirToLand, Vector3.up), Time.deltaTime * _rotSpeed);
        }

        return GetType();
    }
}
