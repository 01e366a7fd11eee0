/*
 * Offers drinking within 2 units of the well, plus bucket filling when the player has a
 * BucketHoldingBehaviour, and exposes PlayAudio and StopAudio for the well's sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class Well : MonoBehaviour, IInteractive
{
    [SerializeField] float m_fHydarationPerDrink = 100;
    Player _player;
    AudioSource _audioSource;
    public float HydrationPerDrink => m_fHydarationPerDrink;

    void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        _player = Player.Instance;
    }

    public void GetInteractions(List<Interaction> list)
    {   
        // _player is cached in Start, so this assumes Start has run.
        if (Vector3.Distance(_player.transform.position, transform.position)<2)
        {

            if(_player.GetComponent<BucketHoldingBehaviour>())
                list.Add(new Interaction("FillBucket", typeof(FillBucketWithWaterActivity), gameObject));

            list.Add(new Interaction("Drink_Well", typeof(DrinkWaterFromWellActivity), gameObject));
        }
    }
    
    public void PlayAudio()
    {
        _audioSource.Play();
        // Playback starts 2 seconds into the clip.
        _audioSource.time = 2;
    }
    
    public void StopAudio()
    {
        _audioSource.Stop();
    }
}
