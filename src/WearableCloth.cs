/*
 * Handles a pickable item with two child visuals, one worn and one lying loose, and switches it
 * between dropped and equipped states by toggling its physics, its colliders and which child is
 * active. Picking it up removes the scene object and returns its item data.
 */
using System;
using UnityEngine;

public class WearableCloth : Item, IPickUp
{
    [Header("Child intended to be active on character")]
    [SerializeField] private GameObject equipped = null;
    [Header("Child intended to be lying somewhere outside of player")]
    [SerializeField] private GameObject dropped = null;

    private Collider[] _colliders;
    private Transform[] _bones;
    private Transform _rootBone;

    public override Type ItemHoldingBehaviourType => null;

	protected override void Awake()
	{
		base.Awake();
        // Passing true also collects colliders on inactive children, so both visuals' colliders
        // get toggled whichever child is active.
        _colliders = GetComponentsInChildren<Collider>(true);
	}

	public ItemData PickUp()
    {
        // Unity's Destroy takes effect at the end of the frame, so ItemData is still readable on
        // the next line.
        Destroy(gameObject);
        return ItemData;
    }
    public override void Initialize(ItemState itemState)
    {
        var inventory = Player.Instance.GetComponent<Inventory>();
        base.Initialize(itemState);
    }
    protected override void InitializeDropped()
    {
        Rigidbody.isKinematic = false;
        Collider.enabled = true;
        equipped.SetActive(false);
        dropped.SetActive(true);
        foreach (var c in _colliders)
        {
            c.enabled = true;
        }
        // Reparenting stops the loose object from moving with its previous parent.
        transform.parent = DynamicsHolder.Instance.transform;
    }

    protected override void InitializeEquipped()
    {
        // Kinematic with colliders off, so physics neither moves the worn cloth nor collides with
        // it.
        Rigidbody.isKinematic = true;
        Collider.enabled = false;
        equipped.SetActive(true);
        dropped.SetActive(false);
        foreach (var c in _colliders)
        {
            c.enabled = false;
        }
        var smr = equipped.GetComponent<SkinnedMeshRenderer>();
        // Only an equipped child that has a SkinnedMeshRenderer is rebound to the stored bones and
        // root bone.
        if (smr)
        {
            smr.bones = _bones;
            smr.rootBone = _rootBone;
        }
    }
}
