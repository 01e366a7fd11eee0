/*
 * Terminal state: Tick always returns DeadState. StartState makes the body physical, switches off
 * pathing and the death-relevant animation, and releases the animal's food container, sleep place
 * and pen. It also notifies the quest manager.
 */
using System;
using UnityEngine;

public class DeadState : BaseState
{
    private int _stateIntAnimator = Animator.StringToHash("State");

    public DeadState(GameObject gameObject) : base(gameObject)
    {
    }

    public override void StartState()
    {
        base.StartState();
        _animalHealth.SetAllColl(true);
        _aIAnimal.CheckCreateCopy();
        QuestManager.Instance.OnAnimalDeath(gameObject); // Check is death for active quest
        _aIAnimal.ResetAnimalFoodContainer();
        _aIAnimal.ClearPlaceToSleep();
        // Horses get animator State 10 and have their MAnimal controller disabled. Other animals
        // get Animer 7 only when there is no path controller or it has custom animation control.
        if (gameObject.GetComponent<AIHorseV2_0>())
        {
            _animator.SetInteger(_stateIntAnimator, 10);
            gameObject.GetComponent<MalbersAnimations.Controller.MAnimal>().enabled = false;
        }
        else if (_customAIPath == false || _customAIPath.CustomAnimationControl)
        {
            _animator.SetInteger(lx, 7);
        }
        _rigidbody.isKinematic = false;
        _rigidbody.useGravity = true;
        // Animals with a path controller get the path disabled and a higher drag of 4; the rest
        // get 2.
        if (_customAIPath)
        {
            _customAIPath.CanMove = false;
            _customAIPath.enabled = false;
            _rigidbody.drag = 4f;
        }
        else
        {
            _rigidbody.drag = 2f;
        }

        _aIAnimal.AnimalPenState?.FreeAnimal();
    }

    public override Type Tick()
    {
        return typeof(DeadState);
    }
}
