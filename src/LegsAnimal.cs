/*
 * A legs body part with multiplier 3 that can set a physics material on every collider on its
 * object, not just the first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LegsAnimal : BodyPartAnimal
{
	private List<Collider> _colliders { get; set; }

	protected override void Awake()
	{
		base.Awake();
		_damagemultiplier = 3;
		_colliders = GetComponents<Collider>().ToList();
	}

	/// <summary>
	/// Covers every collider, while SetPhysicMaterial changes only the one cached in Awake.
	/// </summary>
	public void ChangeCollider(PhysicMaterial material)
	{
		foreach (Collider collider in _colliders)
		{
			collider.material = material;
		}
	}
}
