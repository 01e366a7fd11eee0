/*
 * A throwable item that works only once the player is drunk enough. Use starts the use animation.
 * ThrowGrenade drops the grenade from the inventory, tries to auto-equip another of the same item,
 * and 0.1 s later restores the held pose and launches it with impulse and spin, starting the
 * explosion countdown. Equipping or storing it stops the explosion's coroutines.
 */
using System;
using UnityEngine;

public class Grenade : Item
{
    public override Type ItemHoldingBehaviourType => typeof(GrenadeHoldingBehaviour);
    
    [SerializeField] private ExplosionFeature _explosion = null;

    private Inventory _playerInventory = null;

    private Vector3 _temporaryPosition = Vector3.zero;
    private Quaternion _temporaryRotation = Quaternion.identity;

    private const float _powerThrow = 13.0f;    

    private const float _torque = 100f;
    private const float _delayTimer = 3f;

    protected override void Start()
    {
        base.Start();
        _playerInventory = Player.Instance.GetComponent<Inventory>();     
    }

    public ExplosionFeature GetExplosion => _explosion;

    public override void Use()
    {
        // Use is ignored while a put-down is in progress.
        if (GUIItemGrabber.Instance.GetPutDownHelper.IsPuttingDownNow()) 
            return;

        // A DrunkLevel below 0.3 refuses use with a spoken line.
        if (Player.Instance.DrunkLevel < 0.3f)
        {
            Player.Instance.SpeakAbility.Speak("MustBeDrunk_Grenade");
            return;
        }

        Animator.SetTrigger(_ACUseItemTriggerAnimator);
        _lastTimeUsed = Time.time;
    }

    public override void OnEquipped()
    {
        base.OnEquipped();
        _explosion.StopAllCoroutines();
    }

    public override void OnStored(Transform storageTransform)
    {
        base.OnStored(storageTransform);
        _explosion.StopAllCoroutines();
    }

    public void ThrowGrenade()
    {
        // The pose is saved so ThrowGrenadeDelay can put the grenade back where it was held.
        _temporaryPosition = transform.position;
        _temporaryRotation = transform.rotation;
        
        Animator.enabled = false;
        
        _playerInventory.DropEquippedItem();
        _playerInventory.TryToAutoEquipItem(ItemData);

        // The body stays kinematic for the 0.1 s before the throw.
        Rigidbody.isKinematic = true;
              
        Invoke(nameof(ThrowGrenadeDelay), 0.1f);
    }

    private void ThrowGrenadeDelay()
    {
        transform.position = _temporaryPosition;
        transform.rotation = _temporaryRotation;
        Rigidbody.isKinematic = false;

        // The launch direction is forward turned 2° left about up, then tilted 15° upward about
        // right. An impulse of 13 and a torque of 100 are applied, and the explosion follows 3 s
        // later.
        Vector3 addDirection = Quaternion.AngleAxis(-2, transform.up) * transform.forward;
        addDirection = Quaternion.AngleAxis(-15, transform.right) * addDirection;

        Rigidbody.AddForce(addDirection * _powerThrow , ForceMode.Impulse);        
        Rigidbody.AddTorque(transform.right * _torque, ForceMode.Impulse);
                
        _explosion.Explode(_delayTimer, false);
    }
}
