/*
 * Ties the pedal sound to the bike's flat speed on each physics step: pitch rises from 0.5 at rest
 * to 1.6 at speed 10, and volume from silence to its inspector level at speed 4. Example: at speed
 * 5, pitch is 1.05 and volume is already full.
 */
using UnityEngine;

public class AudioPedals : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private WheelCollider _wheelCollider;

    private Vector3 _currentEuler;
    private Vector3 _previousEuler;
    private float _yDegreesPerSecond;
    private float _originalVolume;
    private Bike m_Bike;

    private void Awake()
    {
        // The inspector volume becomes the ceiling for the speed-based fade.
        _originalVolume = _audioSource.volume;
        m_Bike = GetComponent<Bike>();
    }

    private void FixedUpdate()
    {
        _audioSource.pitch = Mathf.Lerp(0.5f, 1.6f, Mathf.Clamp01(this.m_Bike.GetFlatVelocity() / 10f));
        _audioSource.volume = Mathf.Lerp(0f, _originalVolume, Mathf.Clamp01(this.m_Bike.GetFlatVelocity() / 4f));
    }
}
