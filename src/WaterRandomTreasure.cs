/*
 * Holds a floating object near an attachment point with a damped spring force and bobs it with a
 * repeating downward push. Interacting with it only makes the player say it can't be gathered
 * without a boat.
 */
using System.Collections.Generic;
using UnityEngine;


public class WaterRandomTreasure : MonoBehaviour, IInteractive
{
    [SerializeField] private Rigidbody _rigidbody;

    private Vector3 _attachmentPos;
    [SerializeField] private float _strength;
    [SerializeField] private float _damping;
    [SerializeField] private AnimationCurve _addForceDownCurve;

    [SerializeField] private float _waveStrength = 10f;

    private void FixedUpdate()
    {
        // The spring pulls toward _attachmentPos in proportion to the offset. Subtracting velocity
        // times _damping lets the motion settle instead of swinging on.
        Vector3 force = (_attachmentPos - transform.position) * _strength - _rigidbody.velocity * _damping;
        _rigidbody.AddForce(force, ForceMode.Force);
     
        // Sine is mapped from -1..1 into 0..1, so the curve is sampled over its unit range once
        // every 2π seconds.
        float sinusNormalize = (Mathf.Sin(Time.time) + 1) / 2f;
        float valueToAdd = _addForceDownCurve.Evaluate(sinusNormalize);
        _rigidbody.AddForce(Vector3.down * valueToAdd * _waveStrength, ForceMode.Force);
    }

    public void SetupAttachmentPos(Vector3 pos)
    {
        _attachmentPos = pos;
    }

    public void ResetForces()
    {
        // Stops linear and angular motion at once, and the spring force starts again on the next
        // physics step.
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;
    }

    public void GetInteractions(List<Interaction> listOfInteractions)
    {
        listOfInteractions.Add(new Interaction("Gather", gameObject, () =>
        {
            Player.Instance.SpeakAbility.Speak("Cant_Gather_Without_Boat");
        }));
    }
}
