/*
 * Passes UI pointer enter and exit events to the OnEnter and OnExit callbacks. A callback left
 * null makes that event do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class CraftingStationButtonsEventHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Action OnEnter;
    public Action OnExit;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(OnEnter != null)
        {
            OnEnter();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (OnExit != null)
        {
            OnExit();
        }
    }
}
