/*
 * Scissors item that shears the sheep the camera is aimed at while in use and drives a "UseItem"
 * animator float that ramps up during use and back down otherwise. ScissorsHoldingBehaviour picks
 * between Use and StopUse each frame. Use refuses sheep that are too dirty and has the player say
 * a line instead.
 */
using System;
using UnityEngine;

public class Scissors : Item
{
    private const string _useItemAnimation = "UseItem";

    private float _useItemLerp = 0;
    private const float _lerpSpeedUseItem = 1.2f;

    [SerializeField] private AudioClip[] _randomSound;
    [SerializeField] private AudioSource _audioSource;

    private const float _shearAmount = 15f;

    public override Type ItemHoldingBehaviourType => typeof(ScissorsHoldingBehaviour);

    public override void Use()
    {
        _lastTimeUsed = Time.time;

        // The float rises by 1.2 per second, so the full use pose is reached in about 0.83
        // seconds; StopUse lowers it at the same rate.
        _useItemLerp += Time.deltaTime * _lerpSpeedUseItem;
        _useItemLerp = Mathf.Clamp01(_useItemLerp);
        Animator.SetFloat(_useItemAnimation, _useItemLerp);

        if (CameraController.Instance.AimedAt != null)
        {
            AISheep sheep = CameraController.Instance.AimedAt.GetComponent<AISheep>();
            if (sheep != null)
            {
                // A sheep with more than 30 dirt is not sheared at all; the return skips the wool
                // check below.
                if (sheep.Dirt > 30) // Umubrdana ovca
                {
                    Player.Instance.SpeakAbility.Speak("Sheep_Dirty");
                    return;
                }

                // Ostrizanje
                if (sheep && sheep.GetWool != 0)
                {
                    // Shears 15 per second, scaled by frame time: at 60 frames per second each
                    // call passes 0.25.
                    sheep.Shearing(_shearAmount * Time.deltaTime);
                }
            }
        }
    }

    public void StopUse()
    {
        _useItemLerp -= Time.deltaTime * _lerpSpeedUseItem;
        _useItemLerp = Mathf.Clamp01(_useItemLerp);
        Animator.SetFloat(_useItemAnimation, _useItemLerp);
    }

    public void RandomizePlaySound()
    {
        // Random.Range with int arguments excludes the upper bound, so the index falls inside the
        // clip array; the pitch varies by up to 10% either way.
        int randomID = UnityEngine.Random.Range(0, _randomSound.Length);
        float randomPitch = UnityEngine.Random.Range(0.9f, 1.1f);

        _audioSource.clip = _randomSound[randomID];
        _audioSource.pitch = randomPitch;

        _audioSource.Play();
    }

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();
        GUIKnowledgeBase.Instance.TryToShowTopic("Scissors");
    }
}
