/*
 * Drives an animal toward a sleeping spot at night and hands it to SleepState once it is there.
 * StartState turns on walking and calls SearchPathToPlaceToSleep. That method either asks
 * AnimalsManager for a spot and arms a one-second wait, or sets the wait to zero when the animal
 * is tied or already forced to a known spot. Tick checks predators, daylight and the tether first,
 * then waits out the timer, and only after that reads PlaceToSleep. With no spot, the animal goes
 * walking in storm or rain and sleeps where it stands otherwise.
 */
using System;
using UnityEngine;

public class GoToSleepState : BaseState
{
    public float SetTimeLeftWaitForPlaceToSleep { set { _timeLeftWaitForPlaceToSleep = value; } }
    private float _timeLeftWaitForPlaceToSleep { get; set; }
    public GoToSleepState(GameObject gameobject) : base(gameobject)
    {
    }

    public override void StartState()
    {
        base.StartState();
        _customAIPath.CanMove = true;
        _customAIPath.SetTargetSpeed = _aIAnimal.WalkingSpeed;
        // Clearing OnTargetReach drops any arrival callback left by an earlier state, such as
        // RunningAwayState's ChangeToIdle, so reaching the sleep spot does not trigger it.
        _customAIPath.OnTargetReach = null;
        if (_customAIPath.CustomAnimationControl)
            _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
        SearchPathToPlaceToSleep();
    }

    public override Type Tick()
    {
        if (_aIAnimal.DetectPredator(out var predatorState))
            return predatorState;
        // While a save is loading the daylight check is skipped, so a load that begins in daytime
        // does not clear the assigned spot.
        if (!_animalsManager.IsNight && !SaveFileManager.IsLoading)
        {
            _aIAnimal.ClearPlaceToSleep();
            return typeof(IdleState);
        }
        if (_aIAnimal.Mode == AIAnimal2_0.SystemMode.Tied)
            return typeof(SleepState);

        // The one-second wait gives the AnimalsManager request time to fill PlaceToSleep before
        // the code below reads it.
        _timeLeftWaitForPlaceToSleep -= Time.deltaTime;
        if (_timeLeftWaitForPlaceToSleep > 0)
            return GetType();

        if (_aIAnimal.PlaceToSleep == null)
        {
            switch (WeatherForecast.Instance.CurrentWeatherType)
            {
                case WeatherForecast.WeatherType.Storm:
                case WeatherForecast.WeatherType.Rain:
                    return typeof(GoForTheWalkState);
                default:
                    return typeof(SleepState);
            }
        }

        if (_aIAnimal.IsForcedToSleep)
        {
            // A forced sleeper whose assigned spot does not accept its type gives the spot up and
            // goes idle instead of walking there.
            if (_aIAnimal.PlaceToSleep != null && !_aIAnimal.PlaceToSleep.CheckType(_aIAnimal.GetType()))
            {
                _aIAnimal.ClearPlaceToSleep();
                return typeof(IdleState);
            }

            if (_aIAnimal.TeleportToSleepPlace)
            {
                this.transform.position = _aIAnimal.PlaceToSleep.transform.position;
                return typeof(SleepState);
            }
        }

        // Zero means no target: the search zeroes PosToGo, and the path destination can be zero
        // before any request, so either case triggers a fresh request toward the spot's point.
        if (_aIAnimal.PosToGo == Vector3.zero || _customAIPath.DestinationPoint == Vector3.zero)
        {
            Vector3 posToGo = _aIAnimal.PlaceToSleep.GetPosToGoBasedOnCustomPoint();
            _aIAnimal.PosToGo = posToGo;
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }

        if (_customAIPath.IsTargetReached)
        {
            Vector3 posToGo = _aIAnimal.PlaceToSleep.GetPosToGoBasedOnCustomPoint();
            // Example: if the path ends 6 units from the spot's point, 6 > 5, so the spot is
            // dropped and a new request starts; at 3 units the animal snaps onto the spot and
            // sleeps.
            if (Vector3.Distance(this.transform.position, posToGo) > 5f)
            {
                _aIAnimal.ClearPlaceToSleep();
                SearchPathToPlaceToSleep();
                return GetType();
            }
            else
            {
                this.transform.position = _aIAnimal.PlaceToSleep.transform.position;
                return typeof(SleepState);
            }
        }
        return GetType();
    }

    private void SearchPathToPlaceToSleep()
    {
        if (_aIAnimal.Mode == AIAnimal2_0.SystemMode.Tied)
        {
            _timeLeftWaitForPlaceToSleep = 0;
            return;
        }
        
        if (_aIAnimal.IsForcedToSleep && _aIAnimal.PlaceToSleep != null)
        {
            _timeLeftWaitForPlaceToSleep = 0;
            return;
        }
        AnimalsManager.Instance.SendPlaceToSleepRequest(_aIAnimal);
        _timeLeftWaitForPlaceToSleep = 1f;
        _aIAnimal.PosToGo = Vector3.zero;
    }
}
