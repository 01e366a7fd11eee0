/*
 * Decides where a hungry animal eats and starts the path there. For animals that are not wild,
 * StartState caches the nearest usable food container and clears the eating target. Tick goes idle
 * when the path reports skipping, auto-feeds animals in a pen or held still by distance, and
 * zeroes hunger for wild animals. Otherwise it tries the cached container first and crop cells
 * second. A path request is sent only when CollisionHeatMapManager reports no intersection between
 * the animal and the chosen target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class SearchEatPathState : BaseState
{
    public SearchEatPathState(GameObject gameobject) : base(gameobject)
    {
    }
    public override void StartState()
    {
        base.StartState();

        // Wild animals skip the container search; Tick later zeroes their hunger instead.
        if (_aIAnimal.IsWild) return;

        _aIAnimal.NearestAnimalFoodContainer = FindNearestOne();
        _aIAnimal.PosToGo = Vector3.zero;
        _aIAnimal.SetEatRotation = Vector3.zero;
        _aIAnimal.SetCropCellToEat = null;
        _rigidbody.isKinematic = false;
        _customAIPath.OnTargetReach = null;
    }
    public override Type Tick()
    {
        if (_customAIPath.GetStateOfStuck == CustomAIPath.StateOfStuck.skipSomePath)
            return typeof(IdleState);

        if (_aIAnimal.Mode == AIAnimal2_0.SystemMode.StayStillCauseOfDistance ||
            _aIAnimal.Mode == AIAnimal2_0.SystemMode.AnimalPen)
        {
            _aIAnimal.AutoFeed();
            return typeof(IdleState);
        }

        if (_aIAnimal.IsWild)
        {
            _animalHealth.ReduceHungerToZero();
            return typeof(IdleState);
        }

        if (!DetectFoodContainers())
        {
            if (!DetectCropCells())
                return typeof(IdleState);
            else
                return typeof(GoEatCropState);
        }

        return typeof(GoEatState);
    }

    private bool DetectFoodContainers()
    {
        // A missing container, or one emptied since StartState cached it, fails here, so Tick
        // moves on to crops.
        if (_aIAnimal.NearestAnimalFoodContainer == null || _aIAnimal.NearestAnimalFoodContainer.IsEmpty())
            return false;

        // The container supplies a feeding spot for this animal, and the spot's forward direction
        // becomes the eating rotation.
        Transform posToEat = _aIAnimal.NearestAnimalFoodContainer.GetPositionToEat(this.gameObject);
        if (posToEat != null)
        {
            _aIAnimal.PosToGo = posToEat.position;
            _aIAnimal.SetEatRotation = posToEat.transform.forward;
            // When an intersection is reported, PosToGo and the rotation stay set but no path is
            // requested, and crops are tried next.
            if (CollisionHeatMapManager.Instance.CheckIntersaction(this.transform.position, _aIAnimal.PosToGo) == true)
                return false;
            _customAIPath.CanMove = true;
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }
        else 
            return false;

        return true;
    }
    private bool DetectCropCells()
    {
        _aIAnimal.ResetAnimalFoodContainer();
        CropCell n = null;

        // Small animals and pets never look for crops, so for them a failed container search ends
        // in IdleState.
        if (!_aIAnimal.IsSmall && !_aIAnimal.IsPet)
        {
            (CropCell, float) pair = CropManager.GetInstance().FindNearestCropCellWithVegies(this.transform.position);
            //if there is a accessable CropCell in 400 distance
            if (pair.Item2 < 400f)
            {
                n = pair.Item1;
            }
        }
        else
            return false;

        // With no crop found, the result depends on the path destination: a non-zero destination
        // returns false, while a zero one falls through and returns true.
        if (n != null)
        {
            _aIAnimal.SetCropCellToEat = n;
            Debug.Log($"GoEat: cc pos: {n.GetPosition()} and type: {n.m_iGrowthType}");
            _aIAnimal.PosToGo = n.GetPosition();
            if (CollisionHeatMapManager.Instance.CheckIntersaction(this.transform.position, _aIAnimal.PosToGo) == true)
                return false;
            _customAIPath.CanMove = true;
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }
        else if (_customAIPath.DestinationPoint != Vector3.zero) //If it was searched before and the plants run out
            return false;


        return true;
    }
    public AnimalFoodContainer FindNearestOne(bool checkPos = true)
    {
        if (_animalsManager == null)
            return null;
        List<AnimalFoodContainer> closestContainers = _animalsManager.FindContainersForAnimal(_aIAnimal);
        float dis = Mathf.Infinity;
        AnimalFoodContainer a = null;
        foreach (AnimalFoodContainer c in closestContainers)
        {
            float dis2 = Vector3.Distance(c.transform.position, transform.position);
            // A container qualifies only if it is within 50 units, closer than the best so far and
            // not empty, and, when checkPos is true, passes CheckVaiablePositions. Example:
            // containers at 30 and 60 units give the one at 30; with none under 50 the result is
            // null.
            if (dis2 < 50f && dis2 < dis && c.IsEmpty() == false)
                if (!checkPos || c.CheckVaiablePositions() == true)
                {
                    dis = dis2;
                    a = c;
                }
        }
        return a;
    }
}
