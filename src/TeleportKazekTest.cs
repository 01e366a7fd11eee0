/*
 * Teleports the player to a randomly picked transform from a list whenever Space is pressed.
 */
using UnityEngine;

public class TeleportKazekTest : MonoBehaviour
{
    [SerializeField]
    private Transform[] _places;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Transform place = this._places[UnityEngine.Random.Range(0, this._places.Length)];
            Player.Instance.Teleport(place.position, place.rotation);
        }
    }
}
