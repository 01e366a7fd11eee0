/*
 * Makes an object selectable as a minigame element, reporting each pick to the BarMinigame found
 * among its parents.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarMinigameElement : MonoBehaviour, IInteractive
{
    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Select", gameObject, OnSelected));
    }

    private void OnSelected()
    {
        GetComponentInParent<BarMinigame>().OnElementPickedByPlayer(gameObject);
    }
}
