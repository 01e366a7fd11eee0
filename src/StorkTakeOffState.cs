/*
 * Take-off state for a stork. It turns kinematic, disables its colliders and picks a point in the
 * sky offset on x and z from its position, at terrain height plus a fixed clearance. After a 0.8
 * second pause it flies toward that point at 10 units per second, turning at up to 150 degrees per
 * second, and returns StorkFlyState once within 3 units.
 */
using System;
using UnityEngine;

public class StorkTakeOffState : BaseState
{
    private Vector3 _posToFly;
    private const float _rotSpeed = 150;
    private const float _speed = 10;
    private const float _timerGoUp = 0.8f;
    /// <summary>
    /// StartState replaces this 0.5 with _timerGoUp (0.8) before any tick runs.
    /// </summary>
    private float _timeLeftToGoUp = 0.5f;
    private HeightMapModel _heightMap;
    public StorkTakeOffState(GameObject gameObject) : base(gameObject)
    {
        _heightMap = TerrainHeightMapManager.Instance.GetLowResModel;
    }

    public override void StartState()
    {
        base.StartState();
        _rigidbody.isKinematic = true;
        _animator.SetInteger(lx, 2);
        _animalHealth.SetAllColl(false);
        RandomizePosInSky();
        _timeLeftToGoUp = _timerGoUp;
    }

    public override Type Tick()
    {
        _timeLeftToGoUp -= Time.deltaTime;
        if (_timeLeftToGoUp < 0)
        {
            Vector3 dirToFly = (_posToFly - transform.position).normalized;
            transform.position += Time.deltaTime * _speed * dirToFly;
            transform.rotation = Quaternion.RotateTowards(transform.rotation,
                    Quaternion.LookRotation(dirToFly, Vector3.up), Time.deltaTime * _rotSpeed);

            if (Vector3.Distance(_posToFly, transform.position) < 3)
            {
                return typeof(StorkFlyState);
            }

            Vector3 posToGo = transform.position;
            float heightToStay = _heightMap.GetHeightForPos(new Vector2(posToGo.x, posToGo.z));
            // The target height is read from the terrain under the stork's current x/z every
            // frame, so the climb follows the ground beneath the bird rather than the ground at
            // the target.
            _posToFly.y = heightToStay + AIAnimal2_0.HighAboveGround;
        }
        return GetType();
    }

    private void RandomizePosInSky()
    {
        // Passes 100 and _rotSpeed (150) as the range for a signed random offset on each axis.
        float randX = Utils.RandomNumberInRangeWithRandomSign(100, _rotSpeed);
        float randZ = Utils.RandomNumberInRangeWithRandomSign(100, _rotSpeed);
        Vector3 posCurr = transform.position;
        float heightToStay = _heightMap.GetHeightForPos(new Vector2(posCurr.x, posCurr.z));
        _posToFly = new Vector3(posCurr.x, heightToStay, posCurr.z) + new Vector3(randX, 0, randZ);
        _posToFly.y += AIAnimal2_0.HighAboveGround;
    }
}
