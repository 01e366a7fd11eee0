/*
 * State for an animal going to sleep, either at an assigned sleep place or where it stands. On
 * start it marks the place occupied, moves the animal into the place's pen if there is one,
 * freezes the rigidbody, can snap the animal onto the place, and switches head and torso to the
 * stay physic material. Each tick returns IdleState once it is no longer night, unless a save is
 * loading; an animal without a place can also leave for a predator or for rain or storm. On end it
 * restores the go material, clears the sleep place and calls SpawnShit.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using static MalbersAnimations.Utilities.MTools;

public class SleepState : BaseState
{
    private bool _animationRebindDone;
    private PhysicMaterial _physicStay;
    private PhysicMaterial _physicGo;
    /// <summary>
    /// Both physic materials are loaded from Resources once for each state instance.
    /// </summary>
    public SleepState(GameObject gameObject) : base(gameObject)
    {
        _physicStay = Resources.Load<PhysicMaterial>("Physics/AnimalPhysics/AnimalStay");
        _physicGo = Resources.Load<PhysicMaterial>("Physics/AnimalPhysics/AnimalGo");
    }

    public override void StartState()
    {
        base.StartState();
        _customAIPath.CanMove = false;
 
        if (_aIAnimal.PlaceToSleep != null)
        {
            _aIAnimal.PlaceToSleep.IsOccupied = true;
            AnimalPen pen = _aIAnimal.PlaceToSleep.GetAnimalPen;
            if(pen != null)
            {
                _aIAnimal.GoToAnimalPen(pen, false);
                _aIAnimal.SetIsAnimalInAnimalPen = true;
            }
            _rigidbody.isKinematic = true;
            // The animal is snapped onto the place only when the place centers animals and the
            // animal allows teleporting. It then gets either a random yaw or the place's forward
            // direction.
            if (_aIAnimal.PlaceToSleep.CenterAnimal && _aIAnimal.TeleportToSleepPlace)
            {
                transform.position = _aIAnimal.PlaceToSleep.transform.position;

                if (_aIAnimal.PlaceToSleep.RandomRot)
                {
                    // The rotation is reset first so that the random yaw of 0 to 360 degrees
                    // replaces the old facing instead of adding to it.
                    transform.rotation = Quaternion.identity;
                    transform.Rotate(new Vector3(0, UnityEngine.Random.Range(0f, 360f), 0));
                }
                else
                {
                    transform.forward = _aIAnimal.PlaceToSleep.transform.forward;
                }
            }
        }

        _animationRebindDone = false;
        if (_customAIPath.CustomAnimationControl)
            _animator.SetInteger(lx, 8);

        _animalHealth.GetHeadAnimal.SetPhysicMaterial(_physicStay);
        _animalHealth.GetTorso.SetPhysicMaterial(_physicStay);
    }

    public override Type Tick()
    {
        // Only an animal sleeping without a place reacts to predators and bad weather; one with a
        // place sleeps until day.
        if (_aIAnimal.PlaceToSleep == null)
        {
            if (_aIAnimal.DetectPredator(out System.Type newState))
                return newState;

            WeatherForecast.WeatherType currWeather = WeatherForecast.Instance.CurrentWeatherType;
            if (currWeather == WeatherForecast.WeatherType.Rain || currWeather == WeatherForecast.WeatherType.Storm)
                return typeof(GoForTheWalkState);
        }

        // While a save is loading, the animal stays asleep even in daytime.
        if (!_animalsManager.IsNight && !SaveFileManager.IsLoading)
        {
            // Passing true regenerates the animal's resource on a normal wake-up. EndState calls
            // this again with false; after this path the place is already cleared, so that second
            // call only rebinds the animator.
            BackFromSleep(true);
            return typeof(IdleState);
        }

        return GetType();
    }

    public override void EndState()
    {
        base.EndState();
        BackFromSleep(false);
        _animalHealth.RefreshLastHungerCheckWithCurrentDate();
        _aIAnimal.IsForcedToSleep = false;
        _aIAnimal.SpawnShit();
        _animalHealth.GetHeadAnimal.SetPhysicMaterial(_physicGo);
        _animalHealth.GetTorso.SetPhysicMaterial(_physicGo);
    }

    private void BackFromSleep(bool regenRes)
    {
        if (_aIAnimal.PlaceToSleep != null)
        {
            // If the animal is still within 1 unit of a place that has a custom exit point, and it
            // is not in a pen, it moves to that point with up to 0.4 units of random x/z offset.
            if (_aIAnimal.PlaceToSleep.CustomPointToReach != null && _aIAnimal.AnimalPen == null)
            {
                if (Vector3.Distance(_aIAnimal.PlaceToSleep.transform.position, _aIAnimal.transform.position) < 1)
                {
                    float offset = 0.4f;
                    float offsetX = UnityEngine.Random.Range(-offset, offset);
                    float offsetZ = UnityEngine.Random.Range(-offset, offset);
                    Vector3 posToReach = _aIAnimal.PlaceToSleep.CustomPointToReach.position + new Vector3(offsetX, 0, offsetZ);
                    transform.position = posToReach;
                }
            }
            if (regenRes)
            {
                _aIAnimal.RegenResource();
                // Sends the message to every component under the place's grandparent; a receiver
                // is not required.
                _aIAnimal.PlaceToSleep.transform.parent.parent.BroadcastMessage("OnAnimalRegenResourceNow", _aIAnimal, SendMessageOptions.DontRequireReceiver);
            }
            
            _aIAnimal.ClearPlaceToSleep();
        }

        // Every animal type except AIHorseV2_0 has its animator rebound.
        if (_aIAnimal.GetType() != typeof(AIHorseV2_0))
            _animator.Rebind();
    }
}
