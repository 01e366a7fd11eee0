/*
 * Item that carries an array of audio clips, exposed through the getter-only property GetTrack.
 */
using UnityEngine;

public class SMDisk : Item
{
    [SerializeField]
    private AudioClip[] _track;
    public AudioClip[] GetTrack
    {
        get
        {
            return _track;
        }
    }

}
