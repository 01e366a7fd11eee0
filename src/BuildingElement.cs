/*
 * Plays a reveal animation for one building piece. StartAnimationWithDelay hides the mesh, shifts
 * the object half a unit along its pivot's forward axis, twists it about Y and records that pose.
 * Update then waits out the delay, shows the mesh, turns the piece back to the rotation from
 * Awake, waits 0.2 seconds and slides it back to the position from Awake. The Awake pose is the
 * resting pose every animation returns to.
 */
using System;
using UnityEngine;

public class BuildingElement : MonoBehaviour
{
    private enum State
    {
        ChangeRot,
        ChangePos,
        Reset
    }

    private State _animationState = State.ChangePos;
    private Vector3 _startingPosition = Vector3.zero;
    private Vector3 _endPosition = Vector3.zero;
    private Quaternion _startRotation;
    private Quaternion _endRotation;

    public Transform Pivot;
    private MeshRenderer _meshRenderer;
    public BuildingRepairElement BuildingRepairElement;

    private float _delay;

    private void Awake()
    {
        _startingPosition = transform.localPosition;
        _startRotation = transform.localRotation;
        _timeLeftDelayChangePos = _timerDelayChangePos;

        _meshRenderer = GetComponent<MeshRenderer>();
    }

    private void Update()
    {
        AnimationUpdate();
    }
    /// <summary>
    /// At 10 and 5 per second, the slide lasts 0.1 seconds and the turn 0.2 seconds.
    /// </summary>
    float _speedOfAnimationChangePos = 10f;
    float _speedOfRotation = 5f;

    float _clampValuePos = 0;
    float _clampValueRot = 0;

   private  float _timeLeftDelayChangePos;
    private const float _timerDelayChangePos = 0.2f;

    private void AnimationUpdate()
    {

        // With a delay of 1 second, the mesh appears at about 1.0 s and the turn ends near 1.2 s.
        // The slide starts near 1.4 s and ends near 1.5 s.
        switch (_animationState)
        {
            case State.ChangeRot:
                    _delay -= Time.deltaTime;
                if (_delay < 0)
                {
                    SetMeshRenderer(true);

                    _clampValueRot += Time.deltaTime * _speedOfRotation;
                    _clampValueRot = Mathf.Clamp(_clampValueRot, 0f, 1f);
                    transform.localRotation = Quaternion.Lerp(_endRotation, _startRotation, _clampValueRot);

                    if (_clampValueRot >= 1)
                    {
                        _animationState = State.ChangePos;
                        _timeLeftDelayChangePos = _timerDelayChangePos;
                    }
                }

                break;
            case State.ChangePos:


                _timeLeftDelayChangePos -= Time.deltaTime;
                if (_timeLeftDelayChangePos < 0)
                {
                    _clampValuePos += Time.deltaTime * _speedOfAnimationChangePos;
                    _clampValuePos = Mathf.Clamp(_clampValuePos, 0f, 1f);
                    transform.localPosition = Vector3.Lerp(_endPosition, _startingPosition, _clampValuePos);

                    if (_clampValuePos >= 1)
                    {
                        _animationState = State.Reset;
                    }
                }


                break;
            // Resting state: it only zeroes the factors until StartAnimationWithDelay switches to
            // ChangeRot.
            case State.Reset:

                _clampValuePos = 0;
                _clampValueRot = 0;

                break;
            default:
                break;
        }
    }


    public void StartAnimationWithDelay(float f, bool ignorePivot = false)
    {
        _delay = f;
        SetMeshRenderer(false);
        // Without a pivot, or with ignorePivot, the end pose is the current pose. Only the delayed
        // reveal and the return to the Awake pose then happen.
        if (Pivot && !ignorePivot)
        {
            float rot = UnityEngine.Random.Range(10f, 20f);

            // Integer Random.Range excludes its upper bound, so this is an even choice of twist
            // direction.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                rot = -rot;
            }

             Vector3 forward = Pivot.TransformDirection(Vector3.forward);
            Vector3 toOther = Player.Instance.transform.position - transform.position;

            //Move back if object is behind, move forward if object is above

            float fwdDist = 0.5f;
            // A negative dot product puts the player behind the pivot's forward axis.
            if (BuildingRepairElement.AlwaysFromAbove)
            {
                transform.position += Pivot.forward * fwdDist;
            }
            else if (Vector3.Dot(forward, toOther) < 0)
            {
                transform.position -= Pivot.forward * fwdDist;
            }
            else
            {
                transform.position += Pivot.forward * fwdDist;
            }
            transform.Rotate(new Vector3(0, rot, 0));

        }
        else
        {
            Debug.Log("Cant reach pivot");
        }

        _endPosition = transform.localPosition;
        _endRotation = transform.localRotation;

        _clampValuePos = 0;
        _clampValueRot = 0;

        _animationState = State.ChangeRot;
    }

    private void SetMeshRenderer(bool b)
    {
        if (_meshRenderer == null)
        {
            return;
        }
        _meshRenderer.enabled = b;
    }
}
