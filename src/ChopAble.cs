/*
 * Offers no interactions; GetInteractions leaves the supplied list untouched.
 */
using System.Collections.Generic;
using UnityEngine;


public class ChopAble : MonoBehaviour, IInteractive
{
    public void GetInteractions(List<Interaction> list)
    {
    }
}
