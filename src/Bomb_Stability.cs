/*
 * Arms the bomb: starts the explosion fuse and an accelerating beep loop that runs until the
 * object stops it.
 */
using System.Collections;
using UnityEngine;

public partial class Bomb : Item
{
    public void ArmBomb()
    {
        _isActivated = true;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_onArmAudio);

        _explosion.Explode(_delayTimer, false);
        StartCoroutine(PipSound());
    }

    private IEnumerator PipSound()
    {
        // Each beep shortens the wait by 0.15 s down to 0.1 s and raises the pitch by 0.1 up to
        // 1.3. Example: the first beep is at 0.7, then a 1.35 s wait; the second is at 0.8, then
        // 1.2 s.
        float startTimer = 1.5f;
        float pitch = 0.7f;

        while (true)
        {
            _audioSource.pitch = pitch;
            _audioSource.Play();

            startTimer -= 0.15f;
            pitch += 0.1f;

            startTimer = Mathf.Clamp(startTimer, 0.1f, Mathf.Infinity);
            pitch = Mathf.Clamp(pitch, 0f, 1.3f);

            yield return new WaitForSeconds(startTimer);
        }
    }
}
