/*
 * An item exposing the separate prefab spawned as its usable object.
 */
using UnityEngine;

public class GeneralTradeItem : Item 
{
    [SerializeField, Tooltip("This is actual object to be used. With physics, controls, etc.")] private GameObject m_SpawnPrefab;
    public GameObject SpawnPrefab => m_SpawnPrefab;
}
