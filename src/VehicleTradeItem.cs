/*
 * An item that carries the prefab of the full vehicle object, exposed read-only through
 * VehicleSpawnPrefab.
 */
using UnityEngine;

public class VehicleTradeItem : Item
{
    [Tooltip("This is actual vehicle object to be used. With physics, controls, etc.")]
    [SerializeField]
    private GameObject m_SpawnPrefab;
    public GameObject VehicleSpawnPrefab { get { return m_SpawnPrefab; } }
}
