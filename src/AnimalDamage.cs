/*
 * Links a collider object to its BodyPartAnimal owner; Awake puts the object on layer 24 and makes
 * its collider solid.
 */
using UnityEngine;

public class AnimalDamage : MonoBehaviour
{
    public BodyPartAnimal SetOwner { set => _owner = value; }
    public BodyPartAnimal GetOwner { get => _owner; }

    private BodyPartAnimal _owner { get; set; }

    private void Awake()
    {
        gameObject.layer = 24;
        GetComponent<Collider>().isTrigger = false;
    }
}
