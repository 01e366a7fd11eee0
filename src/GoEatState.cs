/*
 * Walks an animal to its nearest food container through GoEatStateBaseTick, which snaps the animal
 * onto the terrain under the target on arrival. StartState skips the base reset, so the
 * destination is kept. Clearing the crop cell leaves the container as the only food source
 * EatState sees.
 */
using System;
using UnityEngine;

public class GoEatState : BaseState
{
    public GoEatState(GameObject gameobject) : base(gameobject)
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
        _aIAnimal.SetCropCellToEat = null;
        _customAIPath.OnTargetReach = null;
    }

    public override Type Tick()
    {
        Type returnType = GoEatStateBaseTick(CheckFoodContainers, true);
        return returnType == null ? GetType() : returnType;
    }
}
