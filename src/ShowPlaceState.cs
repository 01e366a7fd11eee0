/*
 * Leads the player to a fluffy animal's point of interest and plays a show animation there. When
 * the animal has a custom path, the path component follows it, speed is reset at each check from
 * where the animal, player and next path point lie, and a callback marks arrival. Without one, the
 * animal paths toward the player or toward PointOfInterest depending on player distance. In both
 * modes, once in place it faces the point and fires the ShowPlace trigger every six seconds.
 */
using System;
using UnityEngine;

public class ShowPlaceState : BaseState
{
    private AIFluffy _aIPigV2_0;
    private float _timeLeftCheck;
    /// <summary>
    /// Seconds between movement decisions; CustomSpeed sets it to 0.4 or 1.
    /// </summary>
    private float _timerCheck = 0.4f;
    private float _timeLeftShowPlace;
    private const float _timerShowPlace = 6f;
    /// <summary>
    /// In the simple mode, beyond this distance the animal heads back to the player; between this
    /// and the wait distance below it stands still; closer than that it heads to the point.
    /// </summary>
    private float _distanceBetweenGoToPlayer { get; set; } = 22f;
    private float _distanceBetweenWaitForPlayer { get; set; } = 17f;
    private const float _distanceBeetweenPointOfInterest = 3.2f;
    private const float _customizableSpeed = 6.5f;
    /// <summary>
    /// Tick pushes this speed into the path component before the branches run, so a speed chosen in
    /// one Tick takes effect on the next.
    /// </summary>
    private float _setOnAnimalCustomAIPathSpeed;
    /// <summary>
    /// Ensures the custom path and its arrival callback are set up once per StartState or reset,
    /// not on every frame.
    /// </summary>
    private bool _isCustomPathActivated = false;
    private bool _targetReached = false;
    private bool _isPigClosePlayerAndPointOfInterest;
    private bool _customSpeed { get; set; }
    #region Animator Parameters  
    private int _speedFloatAnimator = Animator.StringToHash("Speed");
    private int _showPlaceTriggerAnimator = Animator.StringToHash("ShowPlace");
    #endregion
    public ShowPlaceState(GameObject gameObject) : base(gameObject)
    {
        _aIPigV2_0 = gameObject.GetComponent<AIFluffy>();
    }

    public override void StartState()
    {
        base.StartState();
        _timeLeftCheck = _timerCheck;
        _timeLeftShowPlace = _timerShowPlace;
        // Clearing the custom-path flags on entry makes the first Tick with a custom path activate
        // it again.
        ShowPlaceCustomPathReset();
    }

    public override Type Tick()
    {
        _rigidbody.isKinematic = false;
        _customAIPath.SetTargetSpeed = _setOnAnimalCustomAIPathSpeed;

        if (_customAIPath.CustomAnimationControl)
            _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
        _timeLeftCheck -= Time.deltaTime;

        //custom path
        if (_aIPigV2_0.GetCustomPath != null)
        {
            //call only one time
            if (!_isCustomPathActivated)
            {
                _customAIPath.ActivateCustomPath(CustomPathNoAStar.TypeOfPath.IN);
                _isCustomPathActivated = true;
                // On arrival the callback stops movement, clears the animal's custom path and
                // target, and turns custom path following off. Setting _targetReached then
                // switches later Ticks to the show loop below.
                _customAIPath.OnTargetReach = (b) => {  
                _targetReached = true;
                _customAIPath.CanMove = false;
                _aIAnimal.SetCustomPath = null;
                _aIAnimal.PosToGo = Vector3.zero;
                _customAIPath.DisableCustomPath();
                };
            }

            Vector3 playerPos = Player.Instance.transform.position;
            float playerDistanceToObject = Vector3.Distance(this.transform.position, playerPos);
            //if nextPosInPath is closer to player then object
            float playerDistanceToNextPosInPath = Vector3.Distance(playerPos, _customAIPath.GetNextPositionInPath);
            //if object is closer to NextPos in path then to player
            float objectDistanceToNextPosInPath = Vector3.Distance(this.transform.position, _customAIPath.GetNextPositionInPath);
            
            // After arrival the six-second timer counts down, and each time it runs out the animal
            // turns to the point again and fires the trigger.
            if (_targetReached)
            {
                _timeLeftShowPlace -= Time.deltaTime;
                if (_timeLeftShowPlace < 0f)
                {
                    if (_aIPigV2_0.InterestingPoint != null)
                        transform.rotation = _aIPigV2_0.InterestingPoint.rotation;
                    else
                    {
                        var interestingPointPos = _aIPigV2_0.PointOfInterest;
                        // Index 1 is y; setting it to the animal's height makes LookAt turn the
                        // animal only around the vertical axis.
                        interestingPointPos[1] = this.transform.position.y;
                        transform.LookAt(interestingPointPos);
                    }

                    if (_customAIPath.CustomAnimationControl)
                        _animator.SetTrigger(_showPlaceTriggerAnimator);
                    _timeLeftShowPlace = _timerShowPlace;
                }
            }
            else if (_timeLeftCheck < 0f)
            {
                // Cases are tried in order. If the player is nearer the next path point than the
                // animal is, the animal moves at the custom speed to catch up. Within 6 units of
                // the player it uses custom or running speed, within 20 units walking speed, and
                // beyond 20 it stops and waits.
                if (objectDistanceToNextPosInPath > playerDistanceToNextPosInPath)
                {
                    _customAIPath.CanMove = true;

                    _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
                    _setOnAnimalCustomAIPathSpeed = _customizableSpeed;
                }
                else if (playerDistanceToObject < 6f)
                {
                    _customAIPath.CanMove = true;
                    _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
                    if (_customSpeed)
                        _setOnAnimalCustomAIPathSpeed = _customizableSpeed;
                    else
                        _setOnAnimalCustomAIPathSpeed = _aIAnimal.RunningSpeed;
                }
                else if (playerDistanceToObject < 20f)
                {
                    _customAIPath.CanMove = true;
                    _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
                    _setOnAnimalCustomAIPathSpeed = _aIAnimal.WalkingSpeed;
                }
                else
                {
                    _customAIPath.CanMove = false;
                    _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
                }
                _timeLeftCheck = _timerCheck;
            }
        }
        //simple custom showPlace
        else
        {
            // The show starts only when the animal is within 3.2 units of the point and the player
            // is within 13 units of the animal.
            _isPigClosePlayerAndPointOfInterest = Vector3.Distance(transform.position, _aIPigV2_0.PointOfInterest) < _distanceBeetweenPointOfInterest &&
                                                  Vector3.Distance(Player.Instance.transform.position, transform.position) < 13f;
            //other formulas
            float playerDistance = Vector3.Distance(_player.transform.position, transform.position);
            Vector3 dirToPlayer = _player.transform.position;
            dirToPlayer.y = transform.position.y;
            Vector3 dirToPlayerNormalized = (dirToPlayer - transform.position).normalized;
            // This dots the animal's facing direction with the player direction, so a negative
            // value means the player is behind it.
            float dirToPlayerFromObjDot = Vector3.Dot(transform.forward, dirToPlayerNormalized);

            // Example: a player 8 units away and behind the animal gives walking speed. A player 4
            // units away, or 8 units away in front, gives the custom speed or running speed.
            if (playerDistance > 6f && dirToPlayerFromObjDot < 0f)
                _setOnAnimalCustomAIPathSpeed = _aIAnimal.WalkingSpeed;
            else if (_customSpeed)
                _setOnAnimalCustomAIPathSpeed = _customizableSpeed;
            else
                _setOnAnimalCustomAIPathSpeed = _aIAnimal.RunningSpeed;

            if (_timeLeftCheck < 0f)
            {
                // With the default 22 and 17, a player at 30 units makes the animal path to the
                // player, at 20 it stops, and at 10 it heads to the point. CustomSpeed(true)
                // changes the thresholds to 25 and 15, and CustomSpeed(false) to 12 and 8.
                if (playerDistance > _distanceBetweenGoToPlayer)
                {
                    _customAIPath.CanMove = true;
                    // The path is re-requested only when the player has moved since the last
                    // request to them.
                    if (_aIAnimal.PosToGo != _player.transform.position)
                    {
                        _aIAnimal.PosToGo = _player.transform.position;
                        _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                    }
                }
                else if(playerDistance > _distanceBetweenWaitForPlayer && playerDistance <= _distanceBetweenGoToPlayer)
                {
                    _customAIPath.CanMove = false;
                    if (_customAIPath.CustomAnimationControl)
                        _animator.SetFloat(_speedFloatAnimator, 0);
                }
                else
                {
                    _customAIPath.CanMove = true;
                    if (_aIAnimal.PosToGo != _aIPigV2_0.PointOfInterest)
                    {
                        _aIAnimal.PosToGo = _aIPigV2_0.PointOfInterest;
                        _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                    }
                }
                _timeLeftCheck = _timerCheck;
            }

            if (_isPigClosePlayerAndPointOfInterest)
            {
                _timeLeftShowPlace -= Time.deltaTime;
                if (_timeLeftShowPlace < 0f)
                {
                    if (_aIPigV2_0.InterestingPoint != null)
                        transform.rotation = _aIPigV2_0.InterestingPoint.rotation;
                    else
                    {
                        var interestingPointPos = _aIPigV2_0.PointOfInterest;
                        interestingPointPos[1] = this.transform.position.y;
                        transform.LookAt(interestingPointPos);
                    }

                    if (_customAIPath.CustomAnimationControl)
                        _animator.SetTrigger(_showPlaceTriggerAnimator);
                    _timeLeftShowPlace = _timerShowPlace;
                }
                // While in place, movement is stopped on every frame, which overrides the CanMove
                // set by the check above.
                _customAIPath.CanMove = false;
            }
            else
            {
                if (_customAIPath.CustomAnimationControl)
                    _animator.ResetTrigger(_showPlaceTriggerAnimator);
            }
        }
        return GetType();
    }
    /// <summary>
    /// Switches between two sets of distances, check interval and speed. The speed set here reaches
    /// the path component on the next Tick, and the new interval is used the next time the check
    /// timer is refilled.
    /// </summary>
    public void CustomSpeed(bool b)
    {
        _customSpeed = b;
        if (_customSpeed)
        {
            _distanceBetweenGoToPlayer = 25f;
            _distanceBetweenWaitForPlayer = 15f;
            _timerCheck = 0.4f;
            _setOnAnimalCustomAIPathSpeed = _customizableSpeed;
        }
        else
        {
            _distanceBetweenGoToPlayer = 12f;
            _distanceBetweenWaitForPlayer = 8f;
            _timerCheck = 1f;
            _setOnAnimalCustomAIPathSpeed = _aIAnimal.RunningSpeed;

        }
    }
    /// <summary>
    /// Clearing both flags makes the next Tick with a custom path activate it again and attach a
    /// fresh arrival callback.
    /// </summary>
    public void ShowPlaceCustomPathReset()
    {
        _isCustomPathActivated = false;
        _targetReached = false;
    }
}
