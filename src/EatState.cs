/*
 * Makes an animal eat on the spot, from its nearest food container or, failing that, from a crop
 * cell. Which source applies is fixed in StartState and kept in two flags. Tick runs a 3-second
 * bite timer and leaves for GoForTheWalkState once the animal is full or the source is gone. It
 * also leaves for a predator reaction whenever one is detected. EndState releases the food
 * container and re-enables physics.
 */
using System;
using UnityEngine;

public class EatState : BaseState
{
    private bool _isFoodContainerValid;
    private bool _isCropValid;
    private int _eatTriggerAnimator = Animator.StringToHash("Eat");
    private const float _timerForEatingFood = 3f;

    public EatState(GameObject gameObject) : base(gameObject)
    {

    }

    public override void StartState()
    {
        base.StartState();
        _aIAnimal.TimeLeftForEatingFood = _timerForEatingFood;
        _animator.SetTrigger(_eatTriggerAnimator);
        _rigidbody.isKinematic = true;

        // Validity is captured once here, so the branch taken by Tick depends on the source
        // present at the start, not on later changes.
        _isFoodContainerValid = _aIAnimal.NearestAnimalFoodContainer != null && _aIAnimal.NearestAnimalFoodContainer.IsEmpty() == false;
        _isCropValid = _aIAnimal.GetCropCellToEat != null;

        // Only container eating sets a facing direction, taken from GetEatRotation.
        if (_isFoodContainerValid)
        {
            transform.forward = _aIAnimal.GetEatRotation;
        }
       
    }

    public override Type Tick()
    {
        if (_aIAnimal.DetectPredator(out Type t))
        {
            return t;
        }

        if (_customAIPath.CustomAnimationControl)
        {
            _animator.SetInteger(lx, 6);
        }

        if (_animalHealth.IsCompletelyStuffed())
        {
            return typeof(GoForTheWalkState);
        }

        // A container that was valid at the start is checked again every frame, because it can be
        // destroyed or emptied while the animal eats.
        if (_isFoodContainerValid)
        {
            if (_aIAnimal.NearestAnimalFoodContainer == null)
            {
                return typeof(GoForTheWalkState);
            }

            if (_aIAnimal.NearestAnimalFoodContainer.IsEmpty())
            {
                return typeof(GoForTheWalkState);
            }
        }
        else if(_isCropValid == false)
        {

            return typeof(GoForTheWalkState);
        }
        

        _customAIPath.CanMove = false;
        _aIAnimal.TimeLeftForEatingFood -= Time.deltaTime;
        if (_aIAnimal.TimeLeftForEatingFood < 0)
        {
            if (_isFoodContainerValid)
            {
                // Container eating repeats: every 3 seconds the amount returned by Eat lowers
                // hunger and the timer restarts. This continues until the animal is full or the
                // container is empty.
                _animalHealth.ReduceHunger(_aIAnimal.NearestAnimalFoodContainer.Eat(_animalHealth.MaxHunger, false));
                _aIAnimal.TimeLeftForEatingFood = _timerForEatingFood;
                if (_customAIPath.CustomAnimationControl)
                {
                    _animator.SetInteger(lx, 0);
                }
            }
            else if(_isCropValid)
            {
                CropCell cropCell = _aIAnimal.GetCropCellToEat;
                if (cropCell != null)
                {
                    // One crop bite lowers hunger by a quarter of the maximum, e.g. 25 for
                    // MaxHunger 100, and the state then ends in IdleState.
                    float foodValue = _animalHealth.MaxHunger / 4f;
                    _animalHealth.ReduceHunger(foodValue);

                    GrowingPlantObject growingPlant = cropCell.m_GrowingPlant;
                    // Yearly cyclic plants lose only ripe fruit, which is marked harvested. Any
                    // other crop cell is destroyed.
                    if (growingPlant != null && cropCell.m_iGrowthType == CropCell.GrowthType.Plants && growingPlant.IsEveryYearCyclic())
                    {
                        if (growingPlant.IsReadyToHarvestFruits)
                        {
                            growingPlant.SetHarvested = true;
                            growingPlant.RefreshFruit();
                        }
                    }
                    else
                    {
                        cropCell.OnDestroyed(true);
                    }

                    GUIManager.Instance.GUITwitter.ShowLocalizedMessage("Animal_Ate_Crops", "EatingCrops");
                }

                return typeof(IdleState);
            }
            
        }
        return typeof(EatState);
    }

    public override void EndState()
    {
        base.EndState();
        _aIAnimal.ResetAnimalFoodContainer();
        _rigidbody.isKinematic = false;
        // The exact type is compared, so subclasses of AIAnimal2_0 other than AIHorseV2_0 still
        // get their animator rebound.
        if(_aIAnimal.GetType() != typeof(AIHorseV2_0))
        {
            _animator.Rebind(); // Fix for eat animation.
        }
    }
}
