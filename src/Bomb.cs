/*
 * Part of the Bomb item that holds its explosion and audio. It offers an Arm_Bomb interaction
 * while the bomb is unarmed. Equipping or storing the bomb clears the armed flag and stops all
 * coroutines on the explosion component, so arming becomes available again.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Bomb : Item
{
    [SerializeField] private ExplosionFeature _explosion;
    [SerializeField] private AudioClip _onArmAudio;
    [SerializeField] private AudioSource _audioSource;

    private Inventory _playerInventory;

    private Vector3 _temporaryPosition;
    private Quaternion _temporaryRotation;

    public ExplosionFeature GetExplosion { get => _explosion; }
    private bool _isActivated;

    private const float _powerThrow = 13f;
    private const float _torque = 100f;
    /// <summary>
    /// The fuse time in seconds that ArmBomb passes to the explosion.
    /// </summary>
    private const float _delayTimer = 7f;

    protected override void Start()
    {
        base.Start();

        _playerInventory = Player.Instance.GetComponent<Inventory>();
    }

    public override void OnEquipped()
    {
        base.OnEquipped();

        _isActivated = false;
        _explosion.StopAllCoroutines();
    }

    public override void OnStored(Transform storageTransform)
    {
        base.OnStored(storageTransform);

        _isActivated = false;
        _explosion.StopAllCoroutines();
    }

    public override void GetInteractions(List<Interaction> list)
    {
        if (!_isActivated)
        {
            // The arm option is listed before the base item interactions, and only while the bomb
            // is not armed.
            list.Add(new Interaction("Arm_Bomb", typeof(ArmBombActivity), gameObject));
        }

        base.GetInteractions(list);
    }
}
