/*
 * Forwards danger notifications to the first Animator on this object or its children by toggling
 * its IsDangerNearby bool.
 */
using UnityEngine;

public class DangerDetector : MonoBehaviour
{
    private Animator _animator;

    private void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
    }

    private void Start()
    {
        
    }

    public void OnDangerDetected()
    {
        _animator.SetBool("IsDangerNearby", true);
    }

    public void OnDangerVanished()
    {
        _animator.SetBool("IsDangerNearby", false);
    }
}
