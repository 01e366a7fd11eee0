/*
 * Trigger zone that marks any AIAnimal2_0 entering it as inside a no-ride zone and hands it the
 * configured _KazioReaction text. On exit it clears the flag and sets the reaction to null, and it
 * ignores colliders without that component.
 */
using UnityEngine;

public class NoRideZone : MonoBehaviour
{
    [SerializeField] private string _KazioReaction;

    private void OnTriggerEnter(Collider other)
    {
        AIAnimal2_0 animal = other.GetComponent<AIAnimal2_0>();

        if (animal != null)
        {
            animal.SetIsInCannotRideZone = true;
            animal.SetReactionKazio = _KazioReaction;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        AIAnimal2_0 animal = other.GetComponent<AIAnimal2_0>();

        if (animal != null)
        {
            animal.SetIsInCannotRideZone = false;
            animal.SetReactionKazio = null;
        }
    }
}
