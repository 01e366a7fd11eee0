/*
 * Holds the hammer's marker, raycast origin and sounds for horse shoeing, and relays events to the
 * ShoeHorseActivity on the player. PlaySound acts only when IsNailHit is true: it reports the hit,
 * then plays a random clip at a pitch between 0.8 and 1.1.
 */
using UnityEngine;

public class ShoeingHorseHammer : MonoBehaviour
{
    [SerializeField]
    private GameObject _shoeingHorseMarker;
    [SerializeField]
    private Transform _raycastTransform;
    [SerializeField]
    private AudioSource _audioSource;
    [SerializeField]
    private AudioClip[] _audioClips;
    public bool IsNailHit
    {
        get; set;
    }
    public GameObject ShoeingHorseMarker { get { return _shoeingHorseMarker; } }
    public Transform RaycastTransform { get { return _raycastTransform; } }

    public void PlaySound()
    {
        Debug.Log("Play sound");
        if (IsNailHit)
        {
            Player.Instance.GetComponent<ShoeHorseActivity>().HitNail();

            int ran = Random.Range(0, _audioClips.Length);
            _audioSource.clip = _audioClips[ran];
            _audioSource.pitch = Random.Range(0.8f,1.1f);
            _audioSource.Play();
            
        }
    }

    public void ChangeToShoeing()
    {
        Debug.Log("Shoeing");
        // Forwards directly to the player's ShoeHorseActivity, which must be present on the player
        // object.
        Player.Instance.GetComponent<ShoeHorseActivity>().ChangeToShoeing();
    }
}
