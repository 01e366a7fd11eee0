/*
 * Base for consumable items: it stores serialized nutritional values and leaves consuming and
 * listing interactions to subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Consumable : MonoBehaviour, IInteractive {

    [SerializeField]
    NutritionalValues _nutritionalValues;

    public abstract void Consume();
    public abstract void GetInteractions(List<Interaction> list);

    public NutritionalValues NutritionalValues { get => _nutritionalValues; }

}
