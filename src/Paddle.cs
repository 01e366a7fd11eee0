/*
 * Drives a paddle's effects and relays its actions. Forward, Stop and the two direction setters
 * only invoke the matching events, and the direction setters also record which particle system
 * PlayFrontSfx uses. Sound plays only when both this paddle and _synchPaddle have finished their
 * half-second cooldowns. Because playing resets only the player's own timer, which the partner
 * also checks, a pair of paddles produces at most one clip per half second between them.
 */
using UnityEngine;

public class Paddle : MonoBehaviour
{
    public System.Action OnForward;
    public System.Action OnStop;
    public System.Action OnDirectionSetForward;
    public System.Action OnDirectionSetBackward;

    [SerializeField] private Paddle _synchPaddle;

    [SerializeField] private AudioClip[] _sfxFrontRandom;
    [SerializeField] private AudioClip[] _sfxBackRandom;
    [SerializeField] private AudioSource _audioSource;

    [Header("Particle systems")]
    [SerializeField] private ParticleSystem _frontParticles;
    [SerializeField] private ParticleSystem _backParticles;


    /// <summary>
    /// Counts down every frame with no lower limit; any value below zero means ready.
    /// </summary>
    private float _timeLeftPlaySound;
    private const float _timerPlaySound = .5f;
    private bool _toForward;
    private void Update()
    {
        _timeLeftPlaySound -= Time.deltaTime;
    }

    public bool ReadyToPlaySound()
    {
        return _timeLeftPlaySound < 0;
    }


    private void PlayAudio(bool front)
    {
        // Picks a random pitch between 0.8 and 1.2 and a random clip from the chosen array, which
        // must not be empty.
        float pitchChange = Random.Range(0.8f, 1.2f);

        _audioSource.pitch = pitchChange;

        int randomSfx = 0;

        if (front)
        {
            randomSfx = Random.Range(0, _sfxFrontRandom.Length);

            _audioSource.PlayOneShot(_sfxFrontRandom[randomSfx]);
        }
        else
        {
            randomSfx = Random.Range(0, _sfxBackRandom.Length);

            _audioSource.PlayOneShot(_sfxBackRandom[randomSfx]);
        }

        _timeLeftPlaySound = _timerPlaySound;
    }

    public void Forward()
    {
        OnForward?.Invoke();
    }

    public void Stop()
    {
        OnStop?.Invoke();
    }

    public void DirectionSetToForward()
    {
        OnDirectionSetForward?.Invoke();
        _toForward = true;
    }

    public void DirectionSetToBackward()
    {
        OnDirectionSetBackward?.Invoke();
        _toForward = false;
    }

    /// <summary>
    /// Particles play on every call, even when the cooldown suppresses the sound.
    /// </summary>
    public void PlayFrontSfx()
    {
        if (_toForward)
        {
            _frontParticles.Play();
        }
        else
        {
            _backParticles.Play();
        }

        if (!_synchPaddle.ReadyToPlaySound() || !ReadyToPlaySound())
        {
            return;
        }
        
        PlayAudio(true);
    }

    public void PlayBackSfx()
    {
        if (!_synchPaddle.ReadyToPlaySound() || !ReadyToPlaySound())
        {
            return;
        }

        PlayAudio(false);
    }
}
