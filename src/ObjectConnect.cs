/*
 * Spawns an Addressables prefab when the AddressableConnect loading system asks for it and
 * releases the prefab on unload. LoadWhenUnloaded reuses an object that is still held and reports
 * true at once. Otherwise it starts InstantiateAsync and returns false, leaving OnObjectLoaded to
 * store the result and set _loadingStatus to Loaded. SetupSpawnedObject places the object at zero
 * local position and rotation under _parent, or under this object when none is set. If a LOD group
 * is set, it also puts all the object's renderers into one LOD entry.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class ObjectConnect : AddressableConnect
{
    private GameObject _spawnedObject;

    [SerializeField] private AssetReference _objectRef;
    [SerializeField] private Transform _parent;
    [Header("LOD")]
    [SerializeField] private LODGroup _lodGroup;
    [SerializeField] private int _lodIndex;

    #region Load system
    protected override bool LoadWhenUnloaded()
    {
        base.LoadWhenUnloaded();

        if (_spawnedObject != null)
        {
            _loadingStatus = LoadingStatus.Loaded;
            SetupSpawnedObject();
            return true;
        }

        _objectRef.InstantiateAsync().Completed += OnObjectLoaded;
        return false;
    }

    protected override void UnloadWhenLoaded()
    {
        base.UnloadWhenLoaded();

        if (_spawnedObject != null)
        {
            // Frees the instance through the same asset reference that created it.
            _objectRef.ReleaseInstance(_spawnedObject);
        }
    }

    private void OnObjectLoaded(AsyncOperationHandle<GameObject> asyncOperationHandle)
    {
        _spawnedObject = asyncOperationHandle.Result;
        _loadingStatus = LoadingStatus.Loaded;
        SetupSpawnedObject();
    }

    private void SetupSpawnedObject()
    {
        _spawnedObject.SetActive(true);

        if (_parent)
        {
            _spawnedObject.transform.SetParent(_parent);
        }
        else
        {
            _spawnedObject.transform.SetParent(transform);
        }
        
        _spawnedObject.transform.localPosition = Vector3.zero;
        _spawnedObject.transform.localRotation = Quaternion.identity;

        if (_lodGroup)
        {
            Renderer[] renderers = _spawnedObject.transform.GetComponentsInChildren<Renderer>();

            LOD[] lods = _lodGroup.GetLODs();
            // The new LOD keeps the transition height of the entry at _lodIndex and takes all
            // renderers of the spawned object, replacing that entry, which must be within the
            // group's LOD count.
            LOD newLod = new LOD(lods[_lodIndex].screenRelativeTransitionHeight, renderers);

            lods[_lodIndex] = newLod;

            _lodGroup.SetLODs(lods);
        }
    }
    #endregion
}
