/*
 * Stores the player's GameObject at Start; its per-frame Update is empty.
 */
using UnityEngine;

public class BuildingRepairObject : MonoBehaviour
{
    GameObject _player;

    [SerializeField] Transform _objectCollisions;
    private void Start()
    {
        _player = Player.Instance.gameObject;
    }

    private void Update()
    {
    }
}
