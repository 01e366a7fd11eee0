/*
 * Keeps this component subscribed to TimeController's time-change notifications while it is
 * enabled, and reads the elapsed time span on each notification.
 */
using System;
using UnityEngine;

internal class ExampleTimeDependentClass : MonoBehaviour, ITimeHasChangedListener
{
    private bool _isInitialized;

    private void Awake()
    {
        _isInitialized = false;
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start, so the first subscription waits for the explicit call
        // from Start.
        if (!_isInitialized) return;
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    private void Start()
    {
        _isInitialized = true;
        OnEnable();
    }

    private void OnDisable()
    {
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    public void TimeHasChanged(DateTime currentDateTime)
    {
        TimeSpan timeSpan = TimeController.Instance.DeltaTimeSpan;
    }
}
