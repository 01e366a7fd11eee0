/*
 * Base class for tutorial UI panels. Each time the panel is enabled it restarts a 0.3 s countdown
 * and calls the overridable ResetLayout. If m_fAutoHideTimer is positive, it also schedules the
 * panel to hide itself after that many seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialLayout : MonoBehaviour
{
    [SerializeField]
    List<Animator> _animators;

    const float _timer = 0.3f;
    float _timeLeft;


    [SerializeField]
    float m_fAutoHideTimer;

    public void ResetAnimators()
    {
        foreach (Animator anim in _animators)
        {
            anim.Rebind();
        }
    }

    protected virtual void Update()
    {
        _timeLeft -= Time.deltaTime;
    }

    protected virtual void OnEnable()
    {
        _timeLeft = _timer;
        ResetLayout();

        // A value of zero or less keeps the layout visible until other code deactivates it.
        if (m_fAutoHideTimer > 0)
        {
            Invoke("Hide", m_fAutoHideTimer);
        }
    }

    protected virtual void ResetLayout()
    {

    }

    void Hide()
    {
        gameObject.SetActive(false);
    }
}
