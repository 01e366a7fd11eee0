/*
 * Caches the AIPig on the same object in Awake and adds no interactions.
 */
using System.Collections.Generic;
using UnityEngine;

public class PigOrderAble : MonoBehaviour, IInteractive
{
    private AIPig aIPig;

    void Awake()
    {
        aIPig = GetComponent<AIPig>();
    }

    public void GetInteractions(List<Interaction> list)
    {
    }
}
