/*
 * Base class for events fired at a set time of the game day. In ByDate mode it listens to
 * TimeController and aims at the configured time today, or tomorrow if that time has passed. It
 * calls StartEvent once game time passes the target, and repeating events then move the target
 * forward by whole days. In ByScript mode it does nothing by itself, and other code must call
 * StartEvent.
 */
using System;
using UnityEngine;

public abstract class RandomEvent : MonoBehaviour, ITimeHasChangedListener
{
    [Header("Time of day to run this even")]
    [SerializeField, Range(0, 23)] private int _hour;
    [SerializeField, Range(0, 61)] private int _minute;
    [SerializeField, Range(0, 61)] private int _second = 10;
    [SerializeField] private bool _isOneTimeEvent = true;
    [SerializeField] private ActivationMode _activationMode;

    private enum ActivationMode { ByScript, ByDate }

    private DateTime _dateTime;
    private bool _alreadyHappened;
    private bool _started;

    public abstract void StartEvent();

    private void Start()
    {
        if (_activationMode == ActivationMode.ByScript)
            return;

        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        var d = TimeController.Instance.CurrentDate;
        _dateTime = new DateTime(d.Year, d.Month, d.Day, _hour, _minute, _second, DateTimeKind.Local);
        if (_dateTime < d)
        {
            _dateTime = _dateTime.AddDays(1);
        }
        TimeController.Instance.AddCrucialDate(_dateTime);
        _alreadyHappened = false;
        _started = true;
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start, so the _started check keeps the first enable from
        // subscribing twice alongside Start; later re-enables subscribe again.
        if (!_started || _activationMode == ActivationMode.ByScript)
            return;

        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    private void OnDisable()
    {
        if (_activationMode == ActivationMode.ByScript)
            return;

        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    public void TimeHasChanged(DateTime currentDateTime)
    {
        if (_activationMode == ActivationMode.ByScript)
            return;

        // One-time events fire once; repeating events fire and then move to the next day.
        if (_dateTime < currentDateTime && !_alreadyHappened)
        {
            StartEvent();
            if (_isOneTimeEvent)
            {
                _alreadyHappened = true;
            }
            else
            {
                // Skips every day already passed, so missed days fire only once. A 10:00:10
                // target, with the clock at 12:00 two days later, moves three days ahead.
                while (_dateTime < currentDateTime)
                    _dateTime = _dateTime.AddDays(1);
                TimeController.Instance.AddCrucialDate(_dateTime);
            }
        }
    }
}
