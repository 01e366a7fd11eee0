/*
 * Gives the bar's main door a single interaction, either lock or unlock depending on BarManager's
 * Opened flag, which forwards the choice to TryToClose or TryToOpen.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarMainDoor : MonoBehaviour, IInteractive {

    [SerializeField]
    private GameObject m_VisualRepLocked;
    [SerializeField]
    private GameObject m_VisualRepOpen;

    public void GetInteractions(List<Interaction> list)
    {
        if (BarManager.Instance.Opened)
        {
            list.Add(new Interaction("Bar_Lock", BarManager.Instance.gameObject, () => CloseTheBar()));
        }
        else
        {
            list.Add(new Interaction("Bar_Unlock", BarManager.Instance.gameObject, () => OpenTheBar()));
        }
    }

    private void OpenTheBar()
    {
        BarManager.Instance.TryToOpen();
    }

    private void CloseTheBar()
    {
        BarManager.Instance.TryToClose();
    }

    /// <summary>
    /// Exactly one of the two models is active: the locked one when b is true, the open one
    /// otherwise.
    /// </summary>
    public void SetClosed(bool b)
    {
        m_VisualRepLocked.SetActive(b);
        m_VisualRepOpen.SetActive(!b);
    }
}
