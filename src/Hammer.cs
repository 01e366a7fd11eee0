/*
 * Runs a hammer item: Use is ignored while the player has a BuildingActivity component. OnHit asks
 * the player's HammerHoldingBehaviour to build. Only on success does it play a random clip and
 * flag ShouldUseDamage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Hammer : Item
{
    public List<AudioClip> _audioClips = new List<AudioClip>();
    
    private AudioSource _audioSource;


    private HammerHoldingBehaviour _hammerHoldingBehaviour;

    public override Type ItemHoldingBehaviourType
    {
        get
        {
            return typeof(HammerHoldingBehaviour);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _audioSource = GetComponent<AudioSource>();
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();
    }

    override protected void InitializeEquipped()
    {
        base.InitializeEquipped();
    }

    public void RandomizeAndPlaySound()
    {
        // The integer Random.Range excludes its maximum, so any clip in the list can be picked.
        int v = UnityEngine.Random.Range(0, _audioClips.Count);
        _audioSource.clip = _audioClips[v];
        _audioSource.Play();
    }

    public override void Use()
    {
        if (Player.Instance.GetComponent<BuildingActivity>())
            return;

        base.Use();
    }

    public void OnHit()
    {
        // Looked up on every hit rather than cached.
        _hammerHoldingBehaviour = Player.Instance.GetComponent<HammerHoldingBehaviour>();

        if (_hammerHoldingBehaviour && _hammerHoldingBehaviour.CheckAndBuildElement())
        {
            int v = UnityEngine.Random.Range(0, _audioClips.Count);
            _audioSource.clip = _audioClips[v];
            _audioSource.Play();

            ShouldUseDamage = true;
        }
    }
}
