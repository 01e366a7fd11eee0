/*
 * Circling flight state for a stork. Each frame it turns 10 degrees per second around the vertical
 * axis, moves forward at 13 units per second, and eases its height toward the low-res terrain
 * height plus a fixed clearance at up to 10 units per second. After a random 10 to 20 seconds it
 * returns StorkLandState.
 */
using System;
using UnityEngine;

public class StorkFlyState : BaseState
{
    private Vector3 _pointToFlyAround;
    private const float _speed = 13f;
    private float _timeLeftGoDown;
    private float _currHeight;
    private float _timeLeftCheckHeight;
    private HeightMapModel _heightMap;
    public StorkFlyState(GameObject gameObject) : base(gameObject)
    {
        _heightMap = TerrainHeightMapManager.Instance.GetLowResModel;
    }
    public override void StartState()
    {
        base.StartState();
        _rigidbody.isKinematic = true;
        _pointToFlyAround = transform.position;
        _animator.SetInteger(lx, 2);
        _animalHealth.SetAllColl(true);
        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
        _timeLeftGoDown = UnityEngine.Random.Range(10f, 20f);
        _timeLeftCheckHeight = UnityEngine.Random.Range(4f, 15f);
    }
   
    public override Type Tick()
    {
        _currHeight = transform.position.y;
        _timeLeftGoDown -= Time.deltaTime;
        if (_timeLeftGoDown < 0)
        {
            return typeof(StorkLandState);
        }

        // At 10 degrees per second a full circle takes 36 seconds, so the circle's radius is about
        // 13 * 36 / (2π), roughly 74 units.
        transform.forward = Quaternion.AngleAxis(10 * Time.deltaTime, Vector3.up) * transform.forward;
        transform.position += Time.deltaTime * transform.forward * _speed;
        Vector3 posToGo = transform.position;
        float heightToStay = _heightMap.GetHeightForPos(new Vector2(posToGo.x, posToGo.z));
        posToGo.y = heightToStay + AIAnimal2_0.HighAboveGround;
        
        transform.position = Vector3.MoveTowards(transform.position, posToGo, Time.deltaTime * 10);

        return GetType();
    }
}
