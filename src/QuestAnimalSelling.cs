/*
 * Adds no behaviour of its own; Quest handles every event.
 */
using UnityEngine;

public class QuestAnimalSelling : Quest
{
}
