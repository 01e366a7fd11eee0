/*
 * Plays bike sounds: a hit clip on collisions while moving, and one bike clip and one rider clip
 * together when the Bike reports falling over.
 */
using UnityEngine;

[RequireComponent(typeof(Bike))]
[RequireComponent(typeof(Rigidbody))]
public class AudioHitAndFall : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip[] _bicycleFallClips;
    [SerializeField] private AudioClip[] _riderFallClips;

    [Header("optional")]
    [SerializeField] private AudioClip _bicycleHit;
    private Bike _bike;
    private Rigidbody _rb;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _bike = GetComponent<Bike>();
        _bike.OnFallOver += OnBikeFall;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // The hit clip is optional; without it, collisions make no sound.
        if (!_bicycleHit)
        {
            return;
        }
        // Speeds of 0.1 or less count as resting contact and stay silent.
        if (_rb.velocity.magnitude > 0.1f)
        {
            _audioSource.PlayOneShot(_bicycleHit);
        }
    }

    private void OnBikeFall()
    {
        // Both arrays need at least one clip; the two picks play at once on the same source.
        _audioSource.PlayOneShot(_bicycleFallClips[Random.Range(0, _bicycleFallClips.Length)]);
        _audioSource.PlayOneShot(_riderFallClips[Random.Range(0, _riderFallClips.Length)]);
    }
}
