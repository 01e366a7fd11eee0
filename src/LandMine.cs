/*
 * An item that can be armed or disarmed through interactions. While armed, its detonation collider
 * is a trigger, and contact with the player, an animal body part, an NPC or any rigidbody explodes
 * it. The armed flag is saved as True/False text. In old mode the mine arms itself at spawn and is
 * kept active every tick.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

public class LandMine : Item
{
    [SerializeField] private Collider m_DetonationCollider;
    [SerializeField] private ExplosionFeature _explosion;

    [SerializeField] private AudioClip _onArmAudio;

    private AnimalsManager _animalsManager;
    private TimeController _timeController;
    private Player _player;

    public ExplosionFeature GetExplosion { get => _explosion; }
    public bool IsActive { get; set;}

    public bool OldLandMineMode;

    protected override void Start()
    {
        base.Start();
        _animalsManager = AnimalsManager.Instance;
        _timeController = TimeController.Instance;
        _player = Player.Instance;

        // Old-mode mines arm silently at spawn; mines restored from a save get their state from
        // ReadAdditionaInfoFromSave instead.
        if (OldLandMineMode && !LoadedBySave)
        {
            Activate(true, true);
        }
    }

    public override void GetInteractions(List<Interaction> list)
    {
        if (IsActive)
        {
            // When the version data locks landmines, Disable_Mine is still listed but only runs
            // LockedMessage instead of starting an activity.
            if (Version.Instance.GetVersionData.LockLandmines)
            {
                list.Add(new Interaction("Disable_Mine", null, gameObject, LockedMessage));
            }
            else
            {
                list.Add(new Interaction("Disable_Mine", typeof(DisablingMineActivity), gameObject));
            }
        }
        else
        {
            list.Add(new Interaction("Enable_Mine", typeof(EnablingMineActivity), gameObject));
        }
        base.GetInteractions(list);

        // Base interactions are added first so the Pick entry can be stripped; an armed mine
        // cannot be picked up.
        if (IsActive)
        {
            list.RemoveAll(x => x.Name == "Pick");
        }
    }

    public override void Tick()
    {
        base.Tick();

        // Sets IsActive back to true every tick, even after a detonation cleared it; only
        // Activate(false) leaves old mode.
        if (OldLandMineMode)
        {
            IsActive = true;
        }
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        // A dropped mine does not fall under physics, and its collider reports overlaps as trigger
        // events.
        Rigidbody.isKinematic = true;
        Collider.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        KillObject(other);
    }

    private void KillObject(Collider other)
    {
        // Disarmed mines ignore every contact.
        if (IsActive)
        {
            PlayerHealth ph = other.GetComponent<PlayerHealth>();
            BodyPartAnimal bpa = other.GetComponent<BodyPartAnimal>();
            AINPC ainpc = other.GetComponent<AINPC>();
            Rigidbody rb = other.GetComponent<Rigidbody>();
            // A collider on a child of a rigidbody body still counts as a hit.
            if (rb == null)
            {
                rb = other.GetComponentInParent<Rigidbody>();
            }
            if (bpa != null || ph != null || ainpc != null || rb != null)
            {
                if (ph != null)
                {
                    ph.GetComponent<SpeakAbility>().Speak("HurtByHuntingLandMine");
                }

                // Cleared before exploding so further trigger entries from the same contact find
                // the mine inactive.
                IsActive = false;
                _explosion.Explode(0, OldLandMineMode);
            }
        }
    }

    private void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_JunkyardLocked");
    }
    /// <summary>
    /// Arming hides the outline and makes the detonation collider a trigger; disarming does the
    /// reverse and also leaves old mode. ignoreSound skips the arm clip at spawn and on load.
    /// </summary>
    public void Activate(bool b, bool ignoreSound = false)
    {
        SetOutlineable(!b);
        SetArmedForDetonation(b);
        IsActive = b;
        if (b && !ignoreSound)
        {
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_onArmAudio);
        }

        if (!b)
        {
            OldLandMineMode = false;
        }

    }
    public void SetOutlineable(bool b)
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            // Every child renderer is retagged; armed mines get IgnoreOutline.
            r.gameObject.tag = b ? "Untagged" : "IgnoreOutline";
        }
    }
    public void SetArmedForDetonation(bool b)
    {
        // Only while armed is the detonation collider a trigger that can raise OnTriggerEnter;
        // disarmed, it stays solid.
        m_DetonationCollider.isTrigger = !b;
    }
    public override string GiveAdditionalInfoSave()
    {
        return IsActive.ToString();
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        // Empty info leaves the mine unchanged; otherwise bool.Parse expects the True or False
        // text written above and throws on anything else.
        if (string.IsNullOrEmpty(info)) { return null; }
        Activate(bool.Parse(info), true);
        return null;
    }
}
