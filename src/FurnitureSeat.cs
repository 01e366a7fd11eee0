/*
 * Marks one seating spot on a furnishing piece, with serialized transforms for approaching, NPC
 * and player sitting and the table, plus the GameObject occupying it. A seat is free while
 * CurrentUser is null, and Release clears it.
 */
using UnityEngine;

public class FurnitureSeat : MonoBehaviour
{    
    [SerializeField] private Transform m_tEntryPoint;
    [SerializeField] private Transform m_tSitPointNPC;
    [SerializeField] private Transform m_tSitPointPlayer;
    [SerializeField] private Transform m_tTablePoint;

    public GameObject CurrentUser {get; set;}

    public Transform EntryPoint => m_tEntryPoint;
    public Transform SitPointNPC => m_tSitPointNPC;
    public Transform SitPointPlayer => m_tSitPointPlayer;
    public Transform TablePoint => m_tTablePoint;

    public bool IsFree()
    {
        return CurrentUser == null;
    }

    public void Release()
    {
        CurrentUser = null;
    }

    public int GetFurnitureSaveID()
    {
        // SaveID of the nearest FurnishingItem on this object or its parents.
        return GetComponentInParent<FurnishingItem>().SaveID;
    }
}
