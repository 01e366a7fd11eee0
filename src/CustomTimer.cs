/*
 * Runs a countdown on its own child GameObject. SetTimer stores the duration and the callback but
 * does not start the timer; StartTimer does that. Update then counts down by frame time, and once
 * the time runs out it invokes the callback. After that the timer either stops with its time
 * reloaded or reloads and keeps running, depending on stopAfter.
 */
using UnityEngine;

public class CustomTimer : MonoBehaviour
{
    private System.Action OnTimeEnd { get; set; }
    private float _timeLeft { get; set; }
    private float _timer { get; set; }
    private bool _stopAfter { get; set; }
    private bool _active { get; set; }

    public static CustomTimer CreateTimer(string name, Transform parent)
    {
        var gm = new GameObject(name);
        gm.transform.SetParent(parent,false);
        gm.transform.localPosition = parent.transform.position;
        return gm.AddComponent<CustomTimer>();
    }

    private void Update()
    {
        if(_active)
        {
            _timeLeft -= Time.deltaTime;
            // The check is strictly below zero, and any overshoot is dropped: the next round
            // starts again from the full _timer.
            if(_timeLeft < 0f)
            {
                // The callback runs before the stop or restart below. A callback that calls
                // StopTimer on a repeating timer is undone by RestartTimer.
                OnTimeEnd?.Invoke();
                if(_stopAfter)
                {
                    ResetTimer();
                    return;
                }
                RestartTimer();
            }
        }
    }

    public void SetTimer(float time, System.Action eventAfterTime, bool stopAfter = true)
    {
        _timer = time;
        _timeLeft = _timer;
        OnTimeEnd = eventAfterTime;
        _stopAfter = stopAfter;
    }

    public void RestartTimer()
    {
        _timeLeft = _timer;
        StartTimer();
    }

    public void ResetTimer()
    {
        _timeLeft = _timer;
        StopTimer();
    }

    public void StartTimer()
    {
        _active = true;
    }

    public void StopTimer()
    {
        _active = false;
    }
}
