/*
 * Camera anchor that follows _follow. It snaps to the target's pose in Start, then tracks its
 * position each frame, either eased or instantly. It can also copy only the target's horizontal
 * heading.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    [SerializeField] private bool _startsInInterior;
    
    [Header("transform that wil be followed")]
    [SerializeField] private Transform _follow;
    
    [SerializeField] public float m_fPosLerpMul = 10;

    [SerializeField] public bool m_bApplyRotation = false;

    public bool Smooth { get; set; } = true;

    private Vector3 m_vFlatDir = Vector3.forward;

    void Start()
    {
        transform.position = _follow.position;
        transform.rotation = _follow.rotation;
    }

    void Update()
    {
        if (Smooth)
        {
            // With the default multiplier at 60 frames per second, this closes about 17% of the
            // gap per frame; a factor above 1 is clamped by Lerp and snaps.
            transform.position = Vector3.Lerp(transform.position, _follow.position, Time.smoothDeltaTime * m_fPosLerpMul);
        }
        else
        {
            transform.position = _follow.position;
        }
        if(m_bApplyRotation)
        {
            m_vFlatDir = _follow.forward;
            // Dropping the vertical part keeps only the heading, so the anchor never pitches or
            // rolls.
            m_vFlatDir.y = 0;
            transform.rotation = Quaternion.LookRotation(m_vFlatDir.normalized, Vector3.up);
        }
    }

    /// <summary>
    /// Snaps position only; rotation is left to Update.
    /// </summary>
    public void ForceFullTransition()
    {
        transform.position = _follow.position;
    }
}
