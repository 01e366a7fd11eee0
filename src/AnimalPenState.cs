/*
 * A state for an animal held in its pen, ticked once per frame, that returns the type of the next
 * state or its own type to stay. StartState reads the pen's return point and stay pose from the
 * animal and turns off head and torso colliders; EndState turns them back on. Mode picks the
 * direction. IN walks the animal by pathfinding to the return point, then along a custom path to
 * the stay point, where it is pinned. OUT runs the custom path outward and hands the animal back
 * to leading at the return point.
 */
using System;
using UnityEngine;

public class AnimalPenState : BaseState
{
    /// <summary>
    /// Direction of travel for Tick: IN brings the animal into the pen and holds it there, OUT
    /// takes it out.
    /// </summary>
    public enum State
    {
        IN,
        OUT
    }

    public State Mode;

    const float _reqDistanceToReturn = 2f;
    const float _reqDistanceToStay = 2f; //Co to dislanceToStay charakter nie wejdzie dokladnie w srdoku zagrody my go z tego wyciagamy

    /// <summary>
    /// Seconds between path requests toward the return point. _timeLeftRefresh counts down from it
    /// in Tick and starts at zero, so the first IN tick outside the pen sends a request at once.
    /// </summary>
    const float _timerRefresh = 1;
    float _timeLeftRefresh { get; set; }

    AIAnimal2_0 _aiAnimal { get; set; }

    Vector3 _posToReturn { get; set; }
    Vector3 _posToStay { get; set; }

    Quaternion _rotStay { get; set; }

    public AnimalPenState(GameObject gameObject) : base(gameObject) { }

    public override void StartState()
    {
        base.StartState();

        // The body stays non-kinematic while the animal walks; it becomes kinematic only once
        // snapped to the stay point.
        _rigidbody.isKinematic = false;

        _posToReturn = _aIAnimal.AnimalPenPointToReturn;
        _posToStay = _aIAnimal.AnimalPenPointToStay.position;
        _rotStay = _aIAnimal.AnimalPenPointToStay.rotation;
        _aiAnimal = _aIBasic as AIAnimal2_0;
        //when animal is IN zone we want to rleify him when we touch or gun shot
        _animalHealth.SetHeadAndTorsoColl(false);
    }

    public override Type Tick()
    {
        _timeLeftRefresh -= Time.deltaTime;

        Vector3 posToReturnYnotY = _posToReturn;
        Vector3 posToStayYnotY = _posToStay;

        // Distances are measured on the horizontal plane by copying the animal's own height into
        // both targets. Example: an animal at (0,5,0) and a stay point at (1,0,1) give (1,5,1), a
        // distance of about 1.41, under 2, so the animal counts as in the pen.
        posToReturnYnotY.y = transform.position.y;
        posToStayYnotY.y = transform.position.y;

        float distanceToReturn = Vector3.Distance(transform.position, posToReturnYnotY);
        float distanceToStay = Vector3.Distance(transform.position, posToStayYnotY);

        // This runs on every tick, so the animal is never led while this state runs; OUT turns
        // leading back on only when the animal leaves.
        _aIAnimal.StopLeadingAnimal();
        switch (Mode)
        {
            case State.IN:
                //animal moves too the animal pen, but he is not already there
                if (distanceToStay < _reqDistanceToStay)
                {
                    //he is in zone
                    _customAIPath.CanMove = false;
                    // Snapping straight to the stay point and freezing the body keeps the animal
                    // there; only its rotation still eases toward the stay rotation, at 400
                    // degrees per second.
                    transform.position = _posToStay;
                    _customAIPath.DisableCustomPath();
                    _rigidbody.isKinematic = true;

                    _aIAnimal.SetIsAnimalInAnimalPen = true;

                    transform.rotation = Quaternion.RotateTowards(transform.rotation, _rotStay, Time.deltaTime * 400f);

                    // At night the animal takes its sleep place from the pen and switches to
                    // SleepState, unless that is already its current state.
                    if (AnimalsManager.Instance.IsNight && _aiAnimal.CurrentStateType != typeof(SleepState))
                    {
                        _aiAnimal.PlaceToSleep = _aiAnimal.AnimalPen.GetPlaceToSleep;
                        return typeof(SleepState);
                    }
                }
                else
                {
                    if (_customAIPath.GetCustomPathActivated)
                    {
                        _animator.SetInteger(LocationHash, (int)AnimationLoco.Walking);
                        _customAIPath.SetTargetSpeed = _aIAnimal.WalkingSpeed;
                        _customAIPath.CanMove = true;
                    }
                    else
                    {
                        MoveTowardsDefautlPos();

                        // Once pathfinding brings the animal within 2 units of the return point,
                        // the custom IN path takes over, and from then on the branch above drives
                        // it at walking speed.
                        if (distanceToReturn < _reqDistanceToReturn)
                        {
                            _customAIPath.ActivateCustomPath(CustomPathNoAStar.TypeOfPath.IN);
                        }
                    }
                }
                break;
            case State.OUT:
                // The first OUT tick starts the custom path and clears the in-pen flag. Later
                // ticks only wait until the animal is within 2 units of the return point, then
                // resume leading and go to IdleState.
                if (_customAIPath.GetCustomPathActivated)
                {
                    if (distanceToReturn < _reqDistanceToReturn)
                    {
                        _aiAnimal.LeadAnimal();
                        return typeof(IdleState);
                    }
                }
                else
                {
                    _animator.SetInteger(LocationHash, (int)AnimationLoco.Walking);
                    _customAIPath.CanMove = true;
                    _rigidbody.isKinematic = false;

                    _aIAnimal.SetIsAnimalInAnimalPen = false;

                    _customAIPath.ActivateCustomPath(CustomPathNoAStar.TypeOfPath.OUT);
                }
                break;
            default:
                break;
        }

        // Returning its own type keeps this state running for the next tick.
        return GetType();

    }

    private void MoveTowardsDefautlPos()
    {
        // Sends at most one path request per timer period, only after the timer has run out, and
        // then resets it to _timerRefresh.
        if (_timeLeftRefresh < 0)
        {
            _aIBasic.PosToGo = _posToReturn;
            _customAIPath.SetTargetSpeed = _aIAnimal.WalkingSpeed;
            _customAIPath.SendPathRequest(_aIBasic.PosToGo);
            _timeLeftRefresh = _timerRefresh;
            _customAIPath.CanMove = true;
            _animator.SetInteger(LocationHash, (int)AnimationLoco.Walking);
        }
    }

    public override void EndState()
    {
        base.EndState();

        _animalHealth.SetHeadAndTorsoColl(true);
    }

    /// <summary>
    /// Sets the animal back to Normal mode. When a pen is assigned, the pen and the animal both
    /// drop their links to each other, the cannot-ride-zone flag is cleared and SetReactionKazio is
    /// set to null.
    /// </summary>
    public void FreeAnimal()
    {
        _aIAnimal.Mode = AIAnimal2_0.SystemMode.Normal;
        if (_aIAnimal.AnimalPen != null)
        {
            _aIAnimal.AnimalPen.NullAnimal();
            _aIAnimal.AnimalPen = null;


            _aIAnimal.SetIsInCannotRideZone = false;
            _aIAnimal.SetReactionKazio = null;
        }
    }
}
