/*
 * Extends Item with the prefab of the live animal to spawn and a forced color variant index, which
 * defaults to -1.
 */
using UnityEngine;
using Random = System.Random;

public class LivestockTradeItem : Item
{
    [Tooltip("This is actual animal object to be used. With AI, etc.")]
    [SerializeField] private GameObject m_SpawnPrefab;
    public GameObject AnimalSpawnPrefab => m_SpawnPrefab;

    public int ForceColorVariant => m_iForceColorVariant;
    [SerializeField] private int m_iForceColorVariant = -1;
}
