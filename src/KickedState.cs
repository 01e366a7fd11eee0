/*
 * Reacts to the player kicking an animal. StartState wakes a sleeping animal and stops path
 * movement. It then plays a loud sound and a kick sound, pushes the body away from the player and
 * reports the action to MoralitySystem. Tick waits one second and then sends the animal for a
 * walk.
 */
using System;
using UnityEngine;

public class KickedState : BaseState
{
    private float _timeLeft;
    private const float _timer = 1f;

    public override void StartState()
    {
        base.StartState();
        _timeLeft = _timer;

        var aiPig = _aIAnimal as AIFluffy;
        if (_aIAnimal.Mode == AIAnimal2_0.SystemMode.SleepInPlace)
            aiPig.WakeUp();

        _customAIPath.CanMove = false;

        if (_aIAnimal.LoudRandomAudio.Count != 0)
        {
            _audioSource.clip = _aIAnimal.LoudRandomAudio[UnityEngine.Random.Range(0, _aIAnimal.LoudRandomAudio.Count)];
            _audioSource.Play();
        }

        Vector3 pos = Player.Instance.transform.position;
        // Copying the animal's height into the player position keeps the push horizontal. Example:
        // a player at (0,1,0) and an animal at (3,0.5,4) give a direction of (0.6,0,0.8) and an
        // impulse of (150,0,200).
        pos.y = transform.position.y;
        Vector3 dirFromPlayerToObj = transform.position - pos;
        var dirFromPlayerToObjNormilized = dirFromPlayerToObj.normalized;
        float moveForce = 250;
        _rigidbody.AddForce(dirFromPlayerToObjNormilized * moveForce, ForceMode.Impulse);

        if (AnimatorHasParameter("GetHit"))
            _animator.SetTrigger("GetHit");
        Player.Instance.AdditionalAudioSource.PlayRandomSoundOfType("Kick", -11f);
        MoralitySystem.Instance.OnAction(MoralityActionType.KickingAnimal);
    }
    public KickedState(GameObject gameObject) : base(gameObject)
    {
    }
    public override Type Tick()
    {
        _timeLeft -= Time.deltaTime;

        if (_timeLeft < 0)
        {
            // The timer is refilled on leaving, and StartState refills it again on the next kick.
            _timeLeft = _timer;
            return typeof(GoForTheWalkState);
        }

        return this.GetType();
    }
}
