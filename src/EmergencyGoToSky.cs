/*
 * Relocates the bird straight into the air instead of flying it there. One Tick picks a spot
 * within 30 units horizontally and lifts it above the low-res terrain height. It stores that spot
 * on the crow as the first sky target, teleports the body there, stops the rigidbody and hands
 * control to FlyState.
 */
using System;
using UnityEngine;

public class EmergencyGoToSky : BaseState
{
    private HeightMapModel _heightMap;
    private AICrowV2 _aiCrow;

    public EmergencyGoToSky(GameObject gameObject) : base(gameObject)
    {
        _heightMap = TerrainHeightMapManager.Instance.GetLowResModel;
        _aiCrow = gameObject.GetComponent<AICrowV2>();
    }

    public override Type Tick()
    {
        RandomizePositionInSky();
        return typeof(FlyState);
    }

    private void RandomizePositionInSky()
    {
        const float areaRand = 30f;
        float tempX = UnityEngine.Random.Range(-areaRand, areaRand);
        float tempZ = UnityEngine.Random.Range(-areaRand, areaRand);
        Vector3 newPos = transform.position + new Vector3(tempX, 0, tempZ);
        // newPos.y still holds the current height, so the result is current y plus the terrain
        // height under the new x/z plus HighAboveGround.
        newPos.y += _heightMap.GetHeightForPos(new Vector2(newPos.x, newPos.z)) + AIAnimal2_0.HighAboveGround;

        _aiCrow.FirstPositionInTheSky = newPos;
        _aiCrow.ResetTimerFly();

        if (_customAIPath.CustomAnimationControl)
            _animator.SetTrigger("TakeOff");

        if (_aiCrow.DebugMode)
        {
            Debug.Log("First pos in sky: " + newPos);
            Debug.Log("Pos before lerp: " + transform.position + ". ID of gameObject: " + gameObject.GetInstanceID());
        }

        // Subtracting (0, -2, 0) adds 2, placing the body 2 units above the target, so FlyState's
        // TakeOff check on y passes at once and it moves on to Fly.
        transform.position = _aiCrow.FirstPositionInTheSky - new Vector3(0f, -2f, 0f);

        if (_aiCrow.DebugMode)
            Debug.Log("Pos after lerp: " + transform.position + ". ID of gameObject: " + gameObject.GetInstanceID());

        transform.LookAt(_aiCrow.FirstPositionInTheSky);

        // Zeroing both velocities and sleeping the body keeps earlier momentum out of the next
        // state.
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;
        _rigidbody.Sleep();
    }
}
