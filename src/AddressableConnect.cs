/*
 * Tracks a load state for an object that loads when enabled and unloads when disabled. Subclasses
 * supply the real work through LoadWhenUnloaded, UnloadWhenLoaded and AfterUnload. An object
 * disabled while Loading is passed to AddressableUnloadManager.AddToBase. It is removed again on
 * the next load or on a completed unload.
 */
using UnityEngine;

public class AddressableConnect : MonoBehaviour
{
    public enum LoadingStatus
    {
        Unloaded,
        Unloading,
        Loading,
        Loaded
    }

    public LoadingStatus GetLoadingStatus => _loadingStatus;

    protected LoadingStatus _loadingStatus;
    [SerializeField] protected bool _doNotUnload = false;

    protected void OnEnable()
    {
        LoadObject();
    }

    protected void LoadObject()
    {
        AddressableUnloadManager.Instance.RemoveFromBase(this);

        // Loading starts only from Unloaded. If LoadWhenUnloaded returns true, the state stays
        // Unloaded instead of becoming Loading.
        if (_loadingStatus != LoadingStatus.Loading && _loadingStatus == LoadingStatus.Unloaded)
        {
            if (LoadWhenUnloaded()) { return; }

            _loadingStatus = LoadingStatus.Loading;
        }
    }
    protected virtual bool LoadWhenUnloaded()
    { 
        return false;
    }

    protected void OnDisable()
    {
        UnloadObject();
    }
    public void UnloadObject()
    {
        // _doNotUnload skips every unload step, AfterUnload included.
        if (_doNotUnload)
        {
            return;
        }

        if (_loadingStatus == LoadingStatus.Loading)
        {
            AddressableUnloadManager.Instance.AddToBase(this);
        }

        if (_loadingStatus == LoadingStatus.Loaded)
        {
            UnloadWhenLoaded();
            _loadingStatus = LoadingStatus.Unloaded;
            AddressableUnloadManager.Instance.RemoveFromBase(this);
        }

        AfterUnload();
    }

    protected virtual void UnloadWhenLoaded()
    {
        //For inheritage classes
    }

    protected virtual void AfterUnload()
    {
        //For inheritage classes
    }
}
