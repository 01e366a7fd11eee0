/*
 * Walks an animal to a crop cell through the shared GoEatStateBaseTick. When the target is
 * reached, it ends near the target in EatState without moving the animal onto it. StartState skips
 * the base reset, so a destination set before entry is kept. Clearing the food container makes
 * EatState take the crop branch.
 */
using System;
using UnityEngine;

public class GoEatCropState : BaseState
{
    public GoEatCropState(GameObject gameobject) : base(gameobject)
    {

    }

    public override void StartState()
    {
        OnStartState?.Invoke();
        if (_customAIPath)
        {
            _customAIPath.IsTargetReached = false;
        }
        _rigidbody.isKinematic = false;
        _customAIPath.OnTargetReach = null;
        _aIAnimal.ResetAnimalFoodContainer();
    }

    public override Type Tick()
    {
        Type returnType = GoEatStateBaseTick(CheckCropCells, false);
        return returnType == null ? GetType() : returnType;
    }
}
