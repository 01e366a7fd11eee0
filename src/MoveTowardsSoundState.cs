/*
 * Walks the animal at walking speed toward the spot where its Enemy stood when the state started.
 * Each Tick checks for predators first, and returns IdleState once within 3 units of PosToGo.
 */
using UnityEngine;

public class MoveTowardsSoundState : BaseState
    {
        private Vector3 _posOfEnemy = Vector3.zero;
        public MoveTowardsSoundState(GameObject gameObject) : base(gameObject)
        {

        }

        public override void StartState()
        {
            base.StartState();

            _posOfEnemy = _aIAnimal.Enemy.transform.position;

            _customAIPath.CanMove = true;
            _customAIPath.SetTargetSpeed = _aIAnimal.WalkingSpeed;
        }

        public override System.Type Tick()
        {
            if (_aIAnimal.DetectPredator(out var newState))
            {
                return newState;
            }

            // A zero PosToGo marks that there is no target yet, and assigning it here keeps later
            // ticks from sending the path request again.
            if(_aIAnimal.PosToGo == Vector3.zero)
            {
                _aIAnimal.PosToGo = _posOfEnemy;
                _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
            }
            else if(Vector3.Distance(transform.position, _aIAnimal.PosToGo) < 3f)
            {
                return typeof(IdleState);
            }

            return GetType();
        }
    }
