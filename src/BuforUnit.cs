/*
 * Pairs a GameObject prefab with a list of MemberShipUnit objects; the constructor replaces the
 * default empty list with the caller's list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuforUnit
{
    public GameObject GameObjectPrefab;
    public List<MemberShipUnit> Objects = new List<MemberShipUnit>();

    public BuforUnit(GameObject gm, List<MemberShipUnit> list)
    {
        this.GameObjectPrefab = gm;
        this.Objects = list;
    }
}
