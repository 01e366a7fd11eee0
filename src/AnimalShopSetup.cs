/*
 * Gives AnimalShop its display animal places: every transform under one parent, including the
 * parent itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalShopSetup : ShopSetup
{
    [Header("Animal Position Setup")]
    [SerializeField]
    private Transform m_tPropAnimalPlacesParent;

    public void FillAnimalPlaces(ref List<Transform> places)
    {
        places.AddRange(m_tPropAnimalPlacesParent.GetComponentsInChildren<Transform>());
    }
}
