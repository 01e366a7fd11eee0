/*
 * Keeps a per-frame registry of AddressableConnect objects and a serialized list of additive
 * Addressables scenes, each tagged with a SceneID. Update first calls UnloadObject on every
 * registered object, then ticks each scene entry so it moves toward the status last requested
 * through LoadScene or UnloadScene. Scene entries cannot start coroutines themselves, so Awake
 * hands each one a MonoBehaviour on this GameObject to run its load and unload coroutines. Load
 * requests therefore depend on Awake having run first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class AddressableUnloadManager : MonoBehaviour
{
    public enum SceneID
    {
        ZalesieCenterVis,
        TadeusFarmVis,
    }

    /// <summary>
    /// Assigned in Awake with no check for an earlier instance, so the most recently awakened
    /// manager is the one other code reaches.
    /// </summary>
    public static AddressableUnloadManager Instance;

    private EfficientDatabase<AddressableConnect> _addressableUnpacks;
    [SerializeField]
    private SceneAndID[] _scenesToLoad;

    private void Awake()
    {
        Instance = this;

        // AddToBase and RemoveFromBase depend on this registry, so they must not be called before
        // Awake creates it.
        _addressableUnpacks = new EfficientDatabase<AddressableConnect>(50, "Addressable unload manager error");
        foreach (var ii in _scenesToLoad)
        {
            // GetComponent<MonoBehaviour>() returns the first MonoBehaviour on this GameObject,
            // which need not be this manager; coroutines stop if that component is disabled or
            // destroyed.
            ii.SetMonoBehaviour = gameObject.GetComponent<MonoBehaviour>();
        }
    }

    private void Update()
    {
        for (int i = 0; i < _addressableUnpacks.GetNumberOfObjects; i++)
        {
            _addressableUnpacks.GetObjects[i].UnloadObject();
        }

        for (int i = 0; i < _scenesToLoad.Length; i++)
        {
            // Tick reissues a request that arrived while the scene was still loading or unloading.
            _scenesToLoad[i].Tick();
        }
    }

    public void AddToBase(AddressableConnect bc)
    {
        // A linear reference-equality scan keeps each object in the registry at most once, so
        // duplicate calls are ignored.
        for (int i = 0; i < _addressableUnpacks.GetNumberOfObjects; i++)
        {
            if(_addressableUnpacks.GetObjects[i] == bc)
            {
                return;
            }
        }

        _addressableUnpacks.AddToDatabase(bc);
    }

    public void RemoveFromBase(AddressableConnect bc)
    {
        _addressableUnpacks.RemoveFromDatabase(bc);
    }

    public void LoadScene(SceneID sceneID)
    {
        // Every entry with a matching SceneID is handled, so duplicated IDs load or unload all of
        // those scenes.
        foreach (var ii in _scenesToLoad)
        {
            if (ii.SceneID == sceneID) ii.LoadThisScene();
        }
    }

    public void UnloadScene(SceneID sceneID)
    {
        foreach (var ii in _scenesToLoad)
        {
            if (ii.SceneID == sceneID) ii.UnloadThisScene();
        }
    }


    /// <summary>
    /// Tracks the actual status (_loadingStatus) and the requested one (_targetStatus) separately;
    /// a request made mid-transition only changes the target, and Tick acts on it once the
    /// transition settles.
    /// </summary>
    [Serializable]
    public class SceneAndID
    {
        public SceneID SceneID;
        public AssetReference SceneRef;

        /// <summary>
        /// Result of the successful load, later passed to Addressables.UnloadSceneAsync to unload
        /// this exact scene.
        /// </summary>
        private SceneInstance _sceneInstance;

        AsyncOperationHandle<SceneInstance> _loadingSceneHandle;
        AsyncOperationHandle<SceneInstance> _unloadingSceneHandle;
        AddressableConnect.LoadingStatus _loadingStatus;
        AddressableConnect.LoadingStatus _targetStatus;

        private MonoBehaviour _monoBehaviour;

        public MonoBehaviour SetMonoBehaviour { set => _monoBehaviour = value; }


        public void LoadThisScene()
        {
            // The target is recorded before the busy check. Example: a call during Unloading
            // returns early, but once status reaches Unloaded the next Tick sees target Loaded and
            // calls this method again, which then starts the coroutine.
            _targetStatus = AddressableConnect.LoadingStatus.Loaded;

            if (_loadingStatus == AddressableConnect.LoadingStatus.Loaded || _loadingStatus == AddressableConnect.LoadingStatus.Loading || _loadingStatus == AddressableConnect.LoadingStatus.Unloading) return;

            _monoBehaviour.StartCoroutine(LoadingSceneEnumerator());
        }

        public void UnloadThisScene()
        {
            // During application quit the request is dropped entirely, and the target is left
            // unchanged.
            if (QuitManager.GetIsApplicationQuitting) return;

            _targetStatus = AddressableConnect.LoadingStatus.Unloaded;

            if (_loadingStatus == AddressableConnect.LoadingStatus.Unloaded || _loadingStatus == AddressableConnect.LoadingStatus.Unloading || _loadingStatus == AddressableConnect.LoadingStatus.Loading) return;

            _monoBehaviour.StartCoroutine(UnloadingSceneEnumerator());
        }

        private IEnumerator LoadingSceneEnumerator()
        {
            float time = Time.realtimeSinceStartup;
            // Additive load that activates on completion; status switches to Loading in the same
            // frame, so repeated requests return early.
            _loadingSceneHandle = SceneRef.LoadSceneAsync(LoadSceneMode.Additive, activateOnLoad: true, priority: 1);

            _loadingStatus = AddressableConnect.LoadingStatus.Loading;

            // Waits until the request finishes; a failed load releases the handle and returns the
            // status to Unloaded.
            while (!_loadingSceneHandle.IsDone)
            {
                yield return 0;
            }

            if (_loadingSceneHandle.Status != AsyncOperationStatus.Succeeded)
            {
                Addressables.Release(_loadingSceneHandle);
                // The target is reset as well, so Tick does not retry the failed load every frame.
                _targetStatus = AddressableConnect.LoadingStatus.Unloaded;
                _loadingStatus = AddressableConnect.LoadingStatus.Unloaded;
                yield break;
            }

            _sceneInstance = _loadingSceneHandle.Result;

            _loadingStatus = AddressableConnect.LoadingStatus.Loaded;


            // Elapsed real time in seconds since the request began, passed on for reporting.
            time = Time.realtimeSinceStartup - time;
            Utils.ShowTimeInMs(time, "Scene connect vis loading scene");
        }

        private IEnumerator UnloadingSceneEnumerator()
        {
            float time = Time.realtimeSinceStartup;
            _loadingStatus = AddressableConnect.LoadingStatus.Unloading;
            bool done = false;

            // The true argument asks Addressables to release the unload handle automatically;
            // completion is observed through the captured done flag rather than by polling the
            // handle.
            Addressables.UnloadSceneAsync(_sceneInstance, true).Completed += (asyncOperationHandle) =>
             {
                 done = true;
                 return;
             };

            while (!done)
            {
                yield return 0;
            }

            // Status becomes Unloaded whatever the operation's result, because the callback does
            // not inspect it.
            _loadingStatus = AddressableConnect.LoadingStatus.Unloaded;

            time = Time.realtimeSinceStartup - time;

            Utils.ShowTimeInMs(time, "Scene connect vis unload scene");
        }

        /// <summary>
        /// Called every frame from Update; only the settled states Loaded and Unloaded trigger a
        /// new request, so Loading and Unloading simply wait.
        /// </summary>
        public void Tick()
        {
            switch (_targetStatus)
            {
                case AddressableConnect.LoadingStatus.Unloaded:
                    if (_loadingStatus == AddressableConnect.LoadingStatus.Loaded) UnloadThisScene();
                    break;
                case AddressableConnect.LoadingStatus.Loaded:
                    if (_loadingStatus == AddressableConnect.LoadingStatus.Unloaded) LoadThisScene();
                    break;
                default:
                    break;
            }
        }
    }
}
