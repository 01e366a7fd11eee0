/*
 * Decides whether a crow can take off and, if so, where it first heads in the sky. Each Tick first
 * turns the crow away from any enemy. It then casts a short sphere along one random upward
 * direction and, if that is blocked, along a fan of directions across 180 degrees. The first clear
 * direction starts FlyState, unless the crow is far below the terrain height map, which sends it
 * to EmergencyGoToSky. If every direction is blocked, it falls back to RunningAwayState when an
 * enemy exists, else IdleState.
 */
using System;
using UnityEngine;

public class TakeOffState : BaseState
{
    private AICrowV2 _aICrowV2;
    private Type _typeHandler;
    private LayerMask _terrainLayer;
    private Ray _rayCheckFly;
    private Vector3 _lookDir = Vector3.zero;
    private Vector3 _rotation = Vector3.zero;
    private Vector3 _offsetLookDir = new Vector3(0, 0.45f, 0);
    private Vector3 _offsetHeight = new Vector3(0, 0.3f, 0);
    private const float _range = 90f;
    private const float _distanceOfObstacleCheck = 10f;
    private const float _howFarFromOriginPointSky = 100f;
    private HeightMapModel _heightMap;
    private int _landingTriggerAnimator = Animator.StringToHash("Landing");
    private int _takeOffTriggerAnimator = Animator.StringToHash("TakeOff");
    private int _fallingBoolAnimator = Animator.StringToHash("Falling");
    private float _x;

    public TakeOffState(GameObject gameObject) : base(gameObject)
    {
        _aICrowV2 = gameObject.GetComponent<AICrowV2>();
        _terrainLayer = LayerMask.GetMask("Terrain");
        // TerrainHeightMapManager.Instance must exist when this state is built.
        _heightMap = TerrainHeightMapManager.Instance.GetLowResModel;
    }

    public override void StartState()
    {
        base.StartState();
        ResetRandomTimerWalking();
        if (_customAIPath.CustomAnimationControl)
        {
            _animator.ResetTrigger(_landingTriggerAnimator);
            _animator.SetBool(_fallingBoolAnimator, false);
        }
        _rigidbody.isKinematic = false;
    }

    public override Type Tick()
    {
        _rayCheckFly.origin = transform.position + _offsetHeight;

        ReactionForTheEnemy();

        // The 0.45 upward offset is added before rotating, so each test direction rises while the
        // yaw changes. It is not normalised, so its horizontal length is 1 only when the crow
        // faces level.
        _lookDir = transform.forward + _offsetLookDir;
        _x = UnityEngine.Random.Range(-_range, _range);
        _lookDir = Quaternion.Euler(0, _x, 0) * _lookDir;
        _rayCheckFly.direction = _lookDir;

        _typeHandler = CheckFlyConditions();
        if (_typeHandler != null)
        {
            return _typeHandler;
        }
        else
        {
            // Sweeps yaw from -90 toward 90 degrees in steps of 10, testing 18 directions (-90,
            // -80 … 80).
            _x = -_range;
            while (_x < _range)
            {
                _lookDir = transform.forward + _offsetLookDir;
                _lookDir = Quaternion.Euler(0, _x, 0) * _lookDir;
                _rayCheckFly.direction = _lookDir;
                _typeHandler = CheckFlyConditions();

                if (_typeHandler != null)
                {
                    return _typeHandler;
                }

                _x += _distanceOfObstacleCheck;
            }
        }
        ResetRandomTimerWalking();
        if (_aIAnimal.Enemy)
        {
            return typeof(RunningAwayState);
        }
        else
        {
            return typeof(IdleState);
        }
    }

    private Type StartFlying(Vector3 v)
    {
        transform.LookAt(transform.position + _lookDir);
        Vector3 tmp = v;
        // The sky point is AIAnimal2_0.HighAboveGround above the terrain height, shifted 100 times
        // the look direction's x and z. With a level forward of length 1, that is 100 units out.
        tmp[1] += AIAnimal2_0.HighAboveGround;
        Vector3 returnV = tmp;
        returnV.x += _lookDir.x * _howFarFromOriginPointSky;
        returnV.z += _lookDir.z * _howFarFromOriginPointSky;
        _aICrowV2.FirstPositionInTheSky = returnV;

        if (_aICrowV2.DebugMode)
        {
            Debug.Log("Pos in sky: " + _aICrowV2.FirstPositionInTheSky + "handler: " + tmp + " lookDir: " + _lookDir);
        }
        _aICrowV2.ResetTimerFly();
        if (_customAIPath.CustomAnimationControl)
        {
            _animator.SetTrigger(_takeOffTriggerAnimator);
        }

        return typeof(FlyState);
    }

    private void ReactionForTheEnemy()
    {
        if (_aIAnimal.Enemy)
        {
            Vector3 tmp = _aIAnimal.PosOfEnemy;
            tmp[1] = transform.position.y;
            transform.LookAt(tmp);
            _rotation.x = 0;
            // Facing the enemy and then turning 180 degrees, plus or minus up to 30, points the
            // crow away from it before the take-off directions are tested.
            _rotation.y = 180 + UnityEngine.Random.Range(-30f, 30f);
            _rotation.z = 0;
            transform.Rotate(_rotation);
        }
    }

    private Type CheckFlyConditions()
    {
        // A 0.2-radius sphere cast 10 units long along the test direction, against all layers; any
        // hit rejects the direction.
        if (Physics.SphereCast(_rayCheckFly, 0.2f, out var hit, _distanceOfObstacleCheck) == false)
        {
            Vector3 posHandler = transform.position;
            float x = posHandler.x;
            float z = posHandler.z;
            float y = _heightMap.GetHeightForPos(new Vector2(x, z));
            // If the crow is more than 30 units below the height-map terrain height, it is treated
            // as lost under ground and sent upward instead of taking off normally.
            if (posHandler.y - y < -30f)
            {
                if (_aICrowV2.DebugMode)
                {
                    Debug.Log("Error: I dont see ground, object: " + transform.name + " my position: " + transform.position + ". Emergency go to sky");
                }
                ResetRandomTimerWalking();
                return typeof(EmergencyGoToSky);
            }
            return StartFlying(new Vector3(x, y, z));
        }
        return null;
    }
}
