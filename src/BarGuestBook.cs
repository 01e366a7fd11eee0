/*
 * Offers an "Open" interaction that shows the bar guest book window through GUIManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarGuestBook : MonoBehaviour, IInteractive {
    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Open", this.gameObject, () => OpenUI()));
    }

    private void OpenUI()
    {
        GUIManager.Instance.OpenBarGuestBook();
    }
}
