/*
 * Asset for the cart driving activity that supplies randomly chosen speed-up and speed-down sound
 * clips.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Driving cart preset", menuName = "Activity/DrivingCart")]
public class CartDrivingActivityPreset : ActivityPreset
{
    public override System.Type ActivityType
    {
        get
        {
            return typeof(CartDrivingActivity);
        }
    }

    [Header("Audio settings")]
    [Tooltip("Sound to be played on SpeedUp")]
    [SerializeField]
    private AudioClip[] m_acSpeedUpClips;
    [Tooltip("Sound to be played on SpeedDown")]
    [SerializeField]
    private AudioClip[] m_acSpeedDownClips;

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so with 3 clips the index is 0, 1 or 2.
    /// </summary>
    public AudioClip RandomSpeedUpClip() { return m_acSpeedUpClips[Random.Range(0, m_acSpeedUpClips.Length)]; }
    public AudioClip RandomSpeedDownClip() { return m_acSpeedDownClips[Random.Range(0, m_acSpeedDownClips.Length)]; }
}
