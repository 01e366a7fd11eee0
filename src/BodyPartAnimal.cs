/*
 * Base for an animal's head, torso and legs: each part caches its collider, registers itself with
 * its damage component, and links to the owning AIHealth.
 */
using UnityEngine;

public class BodyPartAnimal : MonoBehaviour
{
	[SerializeField]
	private AnimalDamage _animalDamage;

	protected AIHealth _animalHealth;

	/// <summary>
	/// Subclasses raise it in Awake: head 10, torso 5, legs 3.
	/// </summary>
	protected int _damagemultiplier = 1;

	public AIHealth AnimalHealth => _animalHealth;

	public int DamageMultiplier => _damagemultiplier;

	public Collider Collider { get; protected set; }

	protected virtual void Awake()
	{
		Collider = GetComponent<Collider>();
		_animalDamage.SetOwner = this;
	}

	public void SetAnimalHealth(AIHealth animalHealth, PhysicMaterial pm)
	{
		SetPhysicMaterial(pm);
		_animalHealth = animalHealth;
	}

	public void SetPhysicMaterial(PhysicMaterial pm)
	{
		Collider.material = pm;
	}
}
