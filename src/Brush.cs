/*
 * Brush item that, while used each frame, raises the animator's use value and cleans the animal
 * aimed at, and StopUse lowers that value again. A cleaning step that brings the animal's dirt to
 * zero or below reports a cleaning action to MoralitySystem. RandomizePlaySound plays a random
 * clip at a random pitch.
 */
using System;
using UnityEngine;

public class Brush : Item
{
    private float _useItemLerp = 0f;
    private const float _lerpSpeedUseItem = 1.2f;
    
    [SerializeField] private AudioClip[] _randomSound;
    [SerializeField] private AudioSource _audioSource;
    private const float _cleanAmount = 12f;
    public override Type ItemHoldingBehaviourType => typeof(BrushHoldingBehaviour);

    public override void Use()
    {
        _lastTimeUsed = Time.time;
        // The animator value moves 1.2 per second of use and is clamped to 0..1, so it goes from 0
        // to full in about 0.83 s.
        _useItemLerp += Time.deltaTime * _lerpSpeedUseItem;
        _useItemLerp = Mathf.Clamp01(_useItemLerp);
        Animator.SetFloat(_ACUseItemTriggerAnimator, _useItemLerp);
        
        
        if (CameraController.Instance.AimedAt != null)
        {
            AIAnimal2_0 ai = CameraController.Instance.AimedAt.GetComponent<AIAnimal2_0>();
            if (ai && ai.Dirt != 0)
            {
                // Removes 12 dirt per second of use, scaled by frame time; animals whose Dirt is
                // exactly 0 are skipped.
                ai.CleanAnimal(_cleanAmount * Time.deltaTime, true);
                if (ai.Dirt <= 0f)
                {
                    MoralitySystem.Instance.OnAction(MoralityActionType.CleaningHorse);
                }
            }
        }
    }

    public void StopUse()
    {
        _useItemLerp -= Time.deltaTime * _lerpSpeedUseItem;
        _useItemLerp = Mathf.Clamp01(_useItemLerp); 
        Animator.SetFloat(_ACUseItemTriggerAnimator, _useItemLerp);
    }

    //Want to randomize slightly the sound pitch & the sound
    public void RandomizePlaySound()
    {
        // The integer Range excludes its upper bound, so every clip index is valid; pitch varies
        // by up to 10% either way.
        int random = UnityEngine.Random.Range(0, _randomSound.Length);
        float pitchRandom = UnityEngine.Random.Range(0.9f, 1.1f);

        _audioSource.clip = _randomSound[random];
        _audioSource.pitch = pitchRandom;
        _audioSource.Play();
    }
}
