/*
 * Plays a plant's growth as a frozen animation whose position follows game time. Start picks a
 * random growth delay, records the spawn date and subscribes to time changes. Each change sets the
 * animator's normalized time from the days elapsed, so growth keeps up across large time jumps.
 * Start also optionally randomizes the mesh's yaw and horizontal offset and the plant's overall
 * scale.
 */
using System;
using UnityEngine;

public class Plant : MonoBehaviour
{
    [SerializeField] private float _growingStartDelayInDaysMin;
    [SerializeField] private float _growingStartDelayInDaysMax = 2;
    [SerializeField] private Transform _mesh;
    [SerializeField] private float _growSpeed;
    [SerializeField] private float _lifeTimeInDays = 120;
    [SerializeField] private bool _randomRotationY = true;
    [SerializeField] private bool _randomScale = true;
    [SerializeField] private float _maxRandomScaleChange = 0.1f;
    [SerializeField] private bool _randomPositionOffset = true;

    [SerializeField] private float _randomPositionLocalMaxDistance = 0.2f;

    [SerializeField] private Animator animator;
    [SerializeField] private AnimationClip animationClip;

    private DateTime _ariseDateTime;
    private float _growingDelay;

    private void Start()
    {
        _growingDelay = UnityEngine.Random.Range(_growingStartDelayInDaysMin, _growingStartDelayInDaysMax);
        _ariseDateTime = TimeController.Instance.CurrentDate;

        TimeController.Instance.OnTimeChanged += OnTimeChanged;
        
        // Speed 0 keeps the animator from advancing by itself; only OnTimeChanged moves it.
        animator.Play(0, 0, 0);
        animator.speed = 0;
        
        if (_randomRotationY)
        {
            float angle = UnityEngine.Random.value * 360;

            _mesh.localEulerAngles = new Vector3(_mesh.localEulerAngles.x, angle,
                _mesh.localEulerAngles.z);
        }

        if (_randomPositionOffset)
        {
            // A random unit-circle point scaled by a random distance, so the mesh lands at most
            // _randomPositionLocalMaxDistance from the plant's origin in world x and z.
            Vector2 pointInUnitCircle =
                (UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0, _randomPositionLocalMaxDistance));

            _mesh.position = new Vector3(transform.position.x + pointInUnitCircle.x, transform.position.y,
                transform.position.z + pointInUnitCircle.y);
        }

        if (_randomScale)
        {
            // The same amount is added to every axis: a scale of 1 with a draw of 0.05 becomes
            // 1.05.
            float randomScale = UnityEngine.Random.Range(-_maxRandomScaleChange, _maxRandomScaleChange);

            transform.localScale = new Vector3(transform.localScale.x + randomScale, transform.localScale.y + randomScale, transform.localScale.z + randomScale);
        }
    }

    private void OnDisable()
    {
        TimeController.Instance.OnTimeChanged -= OnTimeChanged;
    }

    private void OnTimeChanged(TimeSpan deltaTimeSpan)
    {
        var currDate = TimeController.Instance.CurrentDate;
        TimeSpan timeSpan = currDate - _ariseDateTime;

        // Days since spawn minus the delay, floored at 0, then taken over the lifetime and clamped
        // to 0..1. Example: 31.5 days with a 1.5-day delay and a 120-day lifetime gives 30 / 120 =
        // 0.25.
        float currentTime = (float)timeSpan.TotalDays - _growingDelay;
        currentTime = currentTime < 0 ? 0 : currentTime;

        float progress = Mathf.InverseLerp(0, _lifeTimeInDays, currentTime);

        animator.Play(0, 0, progress);
        animator.speed = 0;
    }
}
