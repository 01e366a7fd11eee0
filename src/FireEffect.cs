/*
 * Fades a set of fire effect objects in and out by moving _lerpValue between 0 and 1 at 0.2 per
 * second, about five seconds for a full ramp. Update runs the ramp for the current state. Turning
 * on activates the effects, and the first ramp-up after any ChangeFireState call restarts from 0
 * through FireReset. Reaching 0 while off deactivates them. The virtual ramp methods return false
 * when already at their end, so overrides can skip their own work.
 */
using UnityEngine;

public abstract class FireEffect : MonoBehaviour
{
    private State _fireState;

    public State FireState => _fireState;

    [SerializeField] protected GameObject[] _fireEffects;

    protected float _speed = 0.2f;
    protected float _lerpValue = 0;

    protected bool _firstState = false;

    protected void Update()
    {
        switch (_fireState)
        {
            case State.Off:
                FireDownUpdate();
                break;
            case State.On:
                FireUpUpdate();
                break;
        }
    }

    public void ChangeFireState(State s)
    {
        _firstState = true;
        _fireState = s;
    }

    protected virtual bool FireUpUpdate()
    {
        // A fire already fully on returns before FireReset, so a repeated On request keeps full
        // strength and leaves the reset flag pending.
        if (_lerpValue == 1f)
        {
            return false;
        }

        // Only the first effect is checked, and all are activated together.
        if (!_fireEffects[0].activeSelf)
        {
            foreach (GameObject effect in _fireEffects)
            {
                effect.SetActive(true);
            }
        }

        if (_firstState)
        {
            FireReset();
            _firstState = false;
        }

        _lerpValue += Time.deltaTime * _speed;
        _lerpValue = Mathf.Clamp(_lerpValue, 0f, 1f);

        return true;
    }

    protected virtual bool FireDownUpdate()
    {
        if (_lerpValue == 0f)
        {
            return false;
        }

        _lerpValue -= Time.deltaTime * _speed;
        _lerpValue = Mathf.Clamp(_lerpValue, 0f, 1f);

        if (_lerpValue == 0f)
        {
            foreach (GameObject effect in _fireEffects)
            {
                effect.SetActive(false);
            }
        }

        return true;
    }

    protected virtual void FireReset()
    {
        _lerpValue = 0f;
    }

    public enum State { Off, On}
}
