// Stand-in for the Addressables package: Addressables and AssetReference; assets resolve through Resources.Load (null where nothing is shipped), scenes load through SceneManager, and every operation completes at once.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public interface IKeyEvaluator
    {
        object RuntimeKey { get; }
        bool RuntimeKeyIsValid();
    }

    public class InvalidKeyException : Exception
    {
        public object Key { get; private set; }
        public InvalidKeyException(object key) : base("No asset found for key " + key) { Key = key; }
    }

    public static class Addressables
    {
        private static readonly HashSet<GameObject> s_Instances = new HashSet<GameObject>();

        public static string RuntimePath { get { return Application.streamingAssetsPath + "/aa"; } }
        public static string BuildPath { get { return "Library/com.unity.addressables/aa"; } }

        private static string KeyOf(object key)
        {
            IKeyEvaluator eval = key as IKeyEvaluator;
            object k = eval != null ? eval.RuntimeKey : key;
            return k != null ? k.ToString() : null;
        }

        internal static AsyncOperationHandle<TObject> Load<TObject>(object key)
        {
            string path = KeyOf(key);
            Object asset = string.IsNullOrEmpty(path) ? null : Resources.Load(path, typeof(TObject) == typeof(object) ? typeof(Object) : typeof(TObject));
            if (asset == null || !(asset is TObject))
            {
                Debug.LogError(new InvalidKeyException(key).Message);
                return AsyncOperationHandle<TObject>.Done(default(TObject), false, "No asset found for key " + key);
            }
            return AsyncOperationHandle<TObject>.Done((TObject)(object)asset, true);
        }

        internal static AsyncOperationHandle<GameObject> Instantiate(object key, InstantiationParameters parameters)
        {
            AsyncOperationHandle<GameObject> load = Load<GameObject>(key);
            if (load.Status != AsyncOperationStatus.Succeeded)
                return load;
            GameObject instance = parameters.Instantiate(load.Result);
            s_Instances.Add(instance);
            return AsyncOperationHandle<GameObject>.Done(instance, true);
        }

        internal static AsyncOperationHandle<SceneInstance> LoadScene(object key, LoadSceneMode loadMode)
        {
            string name = KeyOf(key);
            SceneManager.LoadScene(name, loadMode);
            var instance = new SceneInstance { Scene = SceneManager.GetSceneByName(name) };
            return AsyncOperationHandle<SceneInstance>.Done(instance, true);
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            return AsyncOperationHandle<IResourceLocator>.Done(null, true);
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle)
        {
            return InitializeAsync();
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) { return Load<TObject>(key); }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            var list = new List<TObject>();
            AsyncOperationHandle<TObject> one = Load<TObject>(key);
            if (one.Status == AsyncOperationStatus.Succeeded)
            {
                list.Add(one.Result);
                if (callback != null)
                    callback(one.Result);
            }
            return AsyncOperationHandle<IList<TObject>>.Done(list, list.Count > 0);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return Instantiate(key, new InstantiationParameters(parent, instantiateInWorldSpace));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            return Instantiate(key, new InstantiationParameters(position, rotation, parent));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, InstantiationParameters instantiateParameters, bool trackHandle = true)
        {
            return Instantiate(key, instantiateParameters);
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            return LoadScene(key, loadMode);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, bool autoReleaseHandle = true)
        {
            if (scene.Scene.IsValid())
                SceneManager.UnloadSceneAsync(scene.Scene);
            return AsyncOperationHandle<SceneInstance>.Done(scene, true);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle handle, bool autoReleaseHandle = true)
        {
            return UnloadSceneAsync(handle.Convert<SceneInstance>().Result, autoReleaseHandle);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true)
        {
            return UnloadSceneAsync(handle.Result, autoReleaseHandle);
        }

        public static void Release<TObject>(TObject obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
                ReleaseInstance(go);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { handle.Release(); }
        public static void Release(AsyncOperationHandle handle) { handle.Release(); }

        // Destroys an instance that Addressables made; other objects are left alone.
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null || !s_Instances.Remove(instance))
                return false;
            Object.Destroy(instance);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle handle)
        {
            bool released = ReleaseInstance(handle.Result as GameObject);
            handle.Release();
            return released;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            bool released = ReleaseInstance(handle.Result);
            handle.Release();
            return released;
        }
    }

    public interface IResourceLocator
    {
        string LocatorId { get; }
    }

    [Serializable]
    public class AssetReference : IKeyEvaluator
    {
        [SerializeField] protected internal string m_AssetGUID = "";
        [SerializeField] private string m_SubObjectName;
        [SerializeField] private string m_SubObjectType;

        private AsyncOperationHandle m_Operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        public string AssetGUID { get { return m_AssetGUID; } }
        public string SubObjectName { get { return m_SubObjectName; } set { m_SubObjectName = value; } }
        public virtual object RuntimeKey { get { return m_AssetGUID ?? ""; } }
        public AsyncOperationHandle OperationHandle { get { return m_Operation; } internal set { m_Operation = value; } }
        public bool IsDone { get { return m_Operation.IsDone; } }
        public virtual Object Asset { get { return m_Operation.IsValid() ? m_Operation.Result as Object : null; } }

        public bool IsValid() { return m_Operation.IsValid(); }
        public virtual bool RuntimeKeyIsValid() { return !string.IsNullOrEmpty(m_AssetGUID); }
        public virtual bool ValidateAsset(Object obj) { return true; }
        public virtual bool ValidateAsset(string path) { return true; }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (m_Operation.IsValid())
                throw new Exception("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
            AsyncOperationHandle<TObject> result = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = result;
            return result;
        }

        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            if (m_Operation.IsValid())
                throw new Exception("Attempting to load AssetReference Scene that has already been loaded. Handle is exposed through getter OperationHandle");
            AsyncOperationHandle<SceneInstance> result = Addressables.LoadSceneAsync(RuntimeKey, loadMode, activateOnLoad, priority);
            m_Operation = result;
            return result;
        }

        public virtual AsyncOperationHandle<SceneInstance> UnLoadScene()
        {
            AsyncOperationHandle<SceneInstance> result = Addressables.UnloadSceneAsync(m_Operation, true);
            m_Operation = default(AsyncOperationHandle);
            return result;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent, true);
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace, true);
        }

        public virtual void ReleaseAsset()
        {
            if (!m_Operation.IsValid())
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            m_Operation.Release();
            m_Operation = default(AsyncOperationHandle);
        }

        public virtual void ReleaseInstance(GameObject obj) { Addressables.ReleaseInstance(obj); }

        public override string ToString() { return "[" + m_AssetGUID + "]"; }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() { return LoadAssetAsync<TObject>(); }
        public override bool ValidateAsset(Object obj) { return obj is TObject; }
        public new TObject Asset { get { return base.Asset as TObject; } }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceTexture2D : AssetReferenceT<Texture2D>
    {
        public AssetReferenceTexture2D(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid) : base(guid) { }
    }
}
