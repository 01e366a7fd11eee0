using System.Collections.Generic;
using UnityEngine;

public class RMCustomAIPath : CustomAIPath
{
    [Header("FeetIK")]
    [Range(0f, 1f)]
    public float DistanceToGround;
    private float _currentY;
    private float _currentX;
    private float _targetY;
    private float _targetX;
    private float _speedBlend { get; set; }= 2f;

    private int _xblendFloatAnimator = Animator.StringToHash("XBlend");
    private int _yblendFloatAnimator = Animator.StringToHash("YBlend");
    private int _turnInPlaceTriggerAnimator = Animator.StringToHash("TurnInPlace");

    private float _timeLeftTurnInPlace;
    private const float _timerTurnInPlace = 3f;

    private LayerMask _IKLayerMask;

    public int NuberOfAllNPCS;

    private int _indexFromManager = -1;

    private float _timeLeftDrawLine { get; set; }
    private const float _timerDrawLine = 0.1f;

    public bool Running { get; set; }

    public Collider MainCollider { get; set; }

    private AnimationCurve _turnCurve { get; set; }
    private NPCPropertiesScriptableObject _properties { get; set; }

    private const string _nameRightFoot = "IKRightFootWeight";
    private const string _nameLeftFoot = "IKLeftFootWeight";

    private const string _playerTag = "Player";
    public int SetIndexFromManager { set { _indexFromManager = value; } }

    protected override void Awake()
    {
        base.Awake();
        MainCollider = GetComponent<Collider>();
        LoadFromScriptableObject();
        LayerMask ignorePlayerCam = 1 << 13;
        _IKLayerMask = _terrainMask | ignorePlayerCam;

    }
    protected override void FixedUpdate()
    {
    }

    protected override void UpdateRotation(Vector3 nextPos)
    {
        _timeLeftDrawLine -= Time.deltaTime;
        _timeLeftTurnInPlace -= Time.deltaTime;

        if (_customPathActivated)
        {
            if (!CanMove || !_isUpdateRotation) return;
            RotationInDir(_customTransformVectors[PathIterator]);
        }
        else
        {
            if (!CanMove || Path == null || !_isUpdateRotation) return;
            RotationInDir(Path.vectorPath[PathIterator]);
        }
    }

    private void RotationInDir(Vector3 nextPosInPath)
    {
        nextPosInPath.y = transform.position.y;
        Vector3 dir = (nextPosInPath - transform.position).normalized;
        float dotRight = Vector3.Dot(dir, transform.right);
        float dotForward = Vector3.Dot(dir, transform.forward);
        _debugAnimalState.UpdateDotForward((decimal)dotForward);
        float animValue = 0;
        if (CheckNextPointsDot())
        {
            if (_timeLeftTurnInPlace < 0) // turn in place animation timer
            {
#if DEBUG_ON
                if (_debugMode)
                    Debug.DrawLine(transform.position + Vector3.up, transform.position + dir, Color.magenta, _timerTurnInPlace);
#endif
                _animator.ResetTrigger(_turnInPlaceTriggerAnimator);
                _animator.SetTrigger(_turnInPlaceTriggerAnimator);
                _timeLeftTurnInPlace = _timerTurnInPlace; //set timer to count down

            }
        }
        else
        {
            float value = Mathf.Clamp01(dotForward);
            animValue = 1f - _turnCurve.Evaluate(value);
        }

        animValue = Mathf.Clamp01(animValue);
        const float requireDistance = 4f;
        float distance = Mathf.Clamp(Vector3.Distance(transform.position, nextPosInPath), 0f, requireDistance) / requireDistance;
        distance = 1f - distance;
        float moveSpeed = Running ? 1f : 0.5f;
        float addedSpeedToDrop = animValue * distance * 0.6f;
        moveSpeed = moveSpeed - addedSpeedToDrop;
        moveSpeed = Mathf.Clamp(moveSpeed, 0.5f, 1f);
        if (dotRight > 0f)
        {
            ChangeTargetXY(animValue, moveSpeed);
#if DEBUG_ON
            if (_debugMode) DebugDrawDirectionLineUpdate(true, nextPosInPath);
#endif
        }
        else
        {
            ChangeTargetXY(-animValue, moveSpeed);
#if DEBUG_ON
            if (_debugMode) DebugDrawDirectionLineUpdate(false, nextPosInPath);
#endif
        }
    }

    protected override void Update()
    {
#if DEBUG_ON
        if (_debugMode)
        {

            _debugAnimalState.UpdateCanMove(CanMove);
            _debugAnimalState.UpdateMask(_searchMask);
        }
#endif
        TargetBlendUpdate();
        CheckCollisionInFrontOfMeUpdate();
        if (CanMove)
        {
            ChangePhysicsMaterialInLegs(_physicsGo);

        }
        else
        {
            ChangeTargetXY(0f, 0f);
            ChangePhysicsMaterialInLegs(_physicsStay);
        }

        UpdatePath(true);

    }

    protected override void UpdateCheckObstacle()
    {
        float halfExtents = 0.2f;
        Collider[] hits = Physics.OverlapBox(_pointRaycast.position, new Vector3(halfExtents, halfExtents, halfExtents), Quaternion.identity, _checkObstacleLayer, QueryTriggerInteraction.Ignore);
        bool foundSomething = false;
        bool foundPlayer = false;

        foreach (var item in hits)
        {
            if (item.gameObject != gameObject && !item.transform.IsChildOf(transform))
            {
                foundSomething = true;
                if (item.gameObject.CompareTag(_playerTag))
                {
                    foundPlayer = true;
                }
            }

        }

        if (foundPlayer)
        {
            IsPlayerInFrontOfMe = true;
            return;
        }
        if (foundSomething)
        {
            RefreshPath();
        }
        IsPlayerInFrontOfMe = false;

    }

    private void ChangeTargetXY(float x, float y)
    {
        _targetX = x;
        _targetY = y;
    }

    private void TargetBlendUpdate()
    {
        float log = _speedBlend * Time.deltaTime;
        _currentX = Mathf.MoveTowards(_currentX, _targetX, log);
        _currentY = Mathf.MoveTowards(_currentY, _targetY, log);
        _animator.SetFloat(_xblendFloatAnimator, _currentX);
        _animator.SetFloat(_yblendFloatAnimator, _currentY);
        const float requiredTargetX = 0.2f;
        float valueX = Mathf.Abs(requiredTargetX);
        const float anglePerSecond = 300f;
        float changeAnglePerSecond = anglePerSecond * valueX;
        if (_targetX > requiredTargetX)
        {
            transform.Rotate(transform.up, changeAnglePerSecond * Time.deltaTime);

        }
        else if (_targetX < -requiredTargetX)
        {
            transform.Rotate(transform.up, -changeAnglePerSecond * Time.deltaTime);
        }

    }

    protected override void ChangePhysicsMaterialInLegs(PhysicMaterial pm)
    {
        MainCollider.material = pm;
    }
    protected void LoadFromScriptableObject()
    {
        _properties = Resources.Load<NPCPropertiesScriptableObject>("NPCProperties/Default");
        _turnCurve = _properties.TurnRateCurve;
        RequiredDistance = _properties.RequiredDistance;

    }

    private bool CheckNextPointsDot()
    {
        List<Vector3> path = _customPathActivated ? _customTransformVectors : Path.vectorPath;
        float requireDot = -0.6f;
        if (!_customPathActivated)
        {
            if (Path == null) return false;
        }

        int countToCalculate = 0;
        for (int i = PathIterator; i < path.Count; i++)
        {
            Vector3 nextPos = path[i];
            nextPos.y = transform.position.y;
            float dot = Vector3.Dot((nextPos - transform.position).normalized, transform.forward);
            if (dot > requireDot)
            {
                return false;
            }

            countToCalculate++;
            if (countToCalculate == 2)
            {
                return true;
            }
        }
        return true;
    }

    private void OnAnimatorIK(int layerIndex)
    {
        float valueRightFoot = _animator.GetFloat(_nameRightFoot);
        float valueLeftFoot = _animator.GetFloat(_nameLeftFoot);
        _animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, valueLeftFoot);
        _animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, valueLeftFoot);

        RaycastHit hit;
        if (Physics.Raycast(new Ray(_animator.GetIKPosition(AvatarIKGoal.LeftFoot) + (Vector3.up), Vector3.down), out hit, DistanceToGround + 1f, _IKLayerMask))
        {
            Vector3 footPos = hit.point;
            footPos.y = footPos.y + DistanceToGround;
            _animator.SetIKPosition(AvatarIKGoal.LeftFoot, footPos);
            _animator.SetIKRotation(AvatarIKGoal.LeftFoot, Quaternion.LookRotation(transform.forward, hit.normal));
        }

        _animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, valueRightFoot);
        _animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, valueRightFoot);

        if (Physics.Raycast(new Ray(_animator.GetIKPosition(AvatarIKGoal.RightFoot) + (Vector3.up), Vector3.down), out hit, DistanceToGround + 1f, _IKLayerMask))
        {
            Vector3 footPos = hit.point;
            footPos.y = footPos.y + DistanceToGround;
            _animator.SetIKPosition(AvatarIKGoal.RightFoot, footPos);
            _animator.SetIKRotation(AvatarIKGoal.RightFoot, Quaternion.LookRotation(transform.forward, hit.normal));
        }
    }

    public void PlayFootstepSound()
    {

    }

    private void DebugDrawDirectionLineUpdate(bool right, Vector3 pos)
    {
        Color color = Color.white;
        if (right)
        {
            color = Color.yellow;
        }
        else
        {
            color = Color.blue;
        }
        if (_timeLeftDrawLine < 0f)
        {
            Debug.DrawLine(transform.position, pos, color, 5f);
            _timeLeftDrawLine = _timerDrawLine;
        }


    }

}
