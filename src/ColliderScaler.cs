/*
 * Shrinks and restores the box, sphere and capsule colliders on its object between their starting
 * size and a small fraction of it. A fold value runs from 0 (folded) to 1 (unfolded). Fold and
 * Unfold register the object with ColliderScalerManager and start a timed change that advances
 * with each Tick call, while FoldNow and UnfoldNow jump straight to the end. Start records the
 * full sizes that every later resize scales from.
 */
using System;
using UnityEngine;

public class ColliderScaler : MonoBehaviour
{
    public enum State
    {
        Unfolding,
        Unfolded,
        Folding,
        Folded
    };

    /// <summary>
    /// Starting in Folded makes Start collapse the colliders at once.
    /// </summary>
    public State m_iState = State.Unfolded;

    /// <summary>
    /// Units of fold value per second: at 2, a full fold or unfold takes half a second.
    /// </summary>
    [SerializeField]
    float m_fFoldRate = 2f;
    /// <summary>
    /// Collider scale when fully folded; 0.01 means one hundredth of the recorded size.
    /// </summary>
    [SerializeField]
    float m_fFoldedMul = 0.01f;

    Vector3 m_vBoxSize = Vector3.one;
    float m_fSphereRadius = 1f;
    float m_fCapsuleHeight = 1f;
    float m_fCapsuleRadius = 1f;
    BoxCollider m_BoxCollider = null;
    SphereCollider m_SphereCollider = null;
    CapsuleCollider m_CapsuleCollider = null;
    float m_fFold = 1f;
    
    public Action OnUnfoldedEvent { get; set; }

    // Use this for initialization
    void Start()
    {
        m_BoxCollider = GetComponent<BoxCollider>();
        m_SphereCollider = GetComponent<SphereCollider>();
        m_CapsuleCollider = GetComponent<CapsuleCollider>();
        if (m_BoxCollider != null)
            m_vBoxSize = m_BoxCollider.size;
        if (m_SphereCollider != null)
            m_fSphereRadius = m_SphereCollider.radius;
        if (m_CapsuleCollider != null)
        {
            m_fCapsuleHeight = m_CapsuleCollider.height;
            m_fCapsuleRadius = m_CapsuleCollider.radius;
        }

        if (m_iState == State.Folded)
        {
            m_fFold = 0;
            Refresh();
        }
    }
    
    /// <summary>
    /// Advances an animated fold by delta seconds and returns true while still moving. It returns
    /// false once the target is reached or when there is nothing to animate.
    /// </summary>
    public bool Tick(float delta)
    {
        switch (m_iState)
        {
            case State.Folding:
                m_fFold -= delta * m_fFoldRate;
                Refresh();
                if (m_fFold <= 0)
                {
                    m_iState = State.Folded;
                    return false;
                }
                break;
            case State.Unfolding:
                m_fFold += delta * m_fFoldRate;
                Refresh();
                // The unfolded event fires only here, at the end of an animated unfold, never from
                // UnfoldNow.
                if (m_fFold >= 1f)
                {
                    m_iState = State.Unfolded;
                    OnUnfoldedEvent?.Invoke();
                    return false;
                }
                break;
            case State.Unfolded:
            case State.Folded:
                return false;
        }
        return true;
    }

    void OnEnable()
    {
        ColliderScalerManager.Instance.AddToBase(this);
    }

    void OnDisable()
    {
        ColliderScalerManager.Instance.RemoveFromBase(this);
    }

    void OnDestroy()
    {
        ColliderScalerManager.Instance.RemoveFromBase(this);
    }

    public void FoldNow()
    {
        m_iState = State.Folded;
        m_fFold = 0;
        Refresh();
    }

    public void Fold()
    {
        m_iState = State.Folding;
        ColliderScalerManager.Instance.AddToBase(this);
    }

    public void UnfoldNow()
    {
        m_iState = State.Unfolded;
        m_fFold = 1;
        Refresh();
    }

    public void Unfold()
    {
        m_iState = State.Unfolding;
        ColliderScalerManager.Instance.AddToBase(this);
    }

    void Refresh()
    {
        if (m_BoxCollider != null)
            m_BoxCollider.size = m_vBoxSize * GetFoldMul();
        if (m_SphereCollider != null)
            m_SphereCollider.radius = m_fSphereRadius * GetFoldMul();
        if (m_CapsuleCollider != null)
        {
            m_CapsuleCollider.height = m_fCapsuleHeight * GetFoldMul();
            m_CapsuleCollider.radius = m_fCapsuleRadius * GetFoldMul();
        }
    }
    
    float GetFoldMul()
    {
        // Mathf.Lerp clamps the fold value, so overshoot past 0 or 1 still gives a scale between
        // m_fFoldedMul and 1. Example: fold 0.5 with 0.01 gives 0.505, so a recorded box size of 2
        // becomes 1.01.
        return Mathf.Lerp(m_fFoldedMul, 1f, m_fFold);
    }
}
