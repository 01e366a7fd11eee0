/*
 * Base GUI window: Open and Close toggle the GameObject and fire optional events, Close also
 * deactivates an enabled ControllerNavigation, and StartInit caches it.
 */
using System;
using UnityEngine;

public class GUIWindow : MonoBehaviour {
    public Action OnOpenEvent { get; set; }
    public Action OnCloseEvent { get; set; }

    /// <summary>
    /// Set only in StartInit, so overrides must call base before using it.
    /// </summary>
    protected ControllerNavigation nl;

    public virtual bool IsOpened {
        get { return gameObject.activeInHierarchy; }
    }

    public virtual void Open() {
        gameObject.SetActive(true);
        OnOpenEvent?.Invoke();
    }

    public virtual void Close()
    {
        gameObject.SetActive(false);
        OnCloseEvent?.Invoke();

        if (nl && nl.enabled)
        {
            nl.OnDeactivated();
        }
    }

    public virtual void Init() {}

    public virtual void StartInit() {
        nl = GetComponent<ControllerNavigation>();
    }

    public virtual void Refresh() { }

}
