/*
 * Recovery state entered from FlyState when a falling bird stops moving. Each Tick tests a grid of
 * 50 headings for one with no hit within 20 units. On the first clear heading it sets a sky target
 * 100 units out along it, resets the crow's fly timer, triggers the take-off animation and
 * switches to FlyState. StartState first makes the rigidbody dynamic and clears the landing
 * trigger and falling flag. When every heading is blocked it returns its own type, so the search
 * repeats on the next tick.
 */
using System;
using UnityEngine;

public class EmergencyTakeOffState : BaseState
{
    private AICrowV2 _aiCrow;
    private HeightMapModel _heightMap;
    private int _terrainLayer = 1 << 11;
    private int _fallingBoolAnimator = Animator.StringToHash("Falling");
    private int _landingTriggerAnimator = Animator.StringToHash("Landing");
    private int _takeOffTriggerAnimator = Animator.StringToHash("TakeOff");

    public EmergencyTakeOffState(GameObject gameObject) : base(gameObject)
    {
        _aiCrow = gameObject.GetComponent<AICrowV2>();
        _heightMap = TerrainHeightMapManager.Instance.GetLowResModel;
    }

    public override void StartState()
    {
        base.StartState();
        if (_aiCrow.DebugMode)
            Debug.Log("Emergency take of state, ID: " + gameObject.GetInstanceID());
        _rigidbody.isKinematic = false;
        if (_customAIPath.CustomAnimationControl)
        {
            _animator.ResetTrigger(_landingTriggerAnimator);
            _animator.SetBool(_fallingBoolAnimator, false);
        }
    }

    public override Type Tick()
    {
        // checking possible Directions
        Vector3 direction = Vector3.forward;
        int iterX = 10, iterY = 5;
        // Integer division gives 36° yaw steps and 18° pitch steps: the outer loop covers 5 pitch
        // rows (0°, 18°, 36°, 54°, 72° upward) and the inner one 10 yaw steps around a full turn.
        float changeX = 360 / iterX, changeY = 90 / iterY;
        for (int xiter = 0; xiter < iterY; ++xiter)
        {
            Vector3 rowDir = Quaternion.AngleAxis(-changeY * xiter, Vector3.right) * direction;
            for (int yiter = 0; yiter < iterX; ++yiter)
            {
                // newDir is turned from the row start, so each yaw step tests a distinct heading.
                Vector3 newDir = Quaternion.AngleAxis(changeX * yiter, Vector3.up) * rowDir;
                if (CheckFlyCondition(newDir))
                {
                    FlyAway(newDir);
                    return typeof(FlyState);
                }
            }
        }
        if (_aiCrow.DebugMode)
            Debug.Log("Emergency takeOff error");
        return typeof(EmergencyTakeOffState);
    }

    private Type FlyAway(Vector3 dir)
    {
        Vector3 tempPos = transform.position;
        transform.LookAt(transform.position + dir);

        Vector3 newPosInTheSky = transform.position;
        // Height comes from the terrain under the start point plus HighAboveGround, while x and z
        // move by 100 times the direction's horizontal part, so steeper headings give shorter
        // offsets, about 31 units on the 72° row.
        newPosInTheSky.y = _heightMap.GetHeightForPos(new Vector2(tempPos.x, tempPos.z)) + AIAnimal2_0.HighAboveGround;
        newPosInTheSky.x += (dir.x * 100f);
        newPosInTheSky.z += (dir.z * 100f);
        _aiCrow.FirstPositionInTheSky = newPosInTheSky;
        _aiCrow.ResetTimerFly();

        if (_customAIPath.CustomAnimationControl)
            _animator.SetTrigger(_takeOffTriggerAnimator);

        return typeof(FlyState);
    }

    private bool CheckFlyCondition(Vector3 dir)
    {
        RaycastHit hit;
        // The ray uses the default layer mask, so a hit on any raycastable layer within 20 units
        // marks the heading as blocked.
        if (!Physics.Raycast(new Ray(transform.position, dir), out hit, 20f))
            return true;

        return false;
    }
}
