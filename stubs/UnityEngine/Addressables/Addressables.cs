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
    }

    public class InvalidKeyException : Exception
    {
        public object Key { get; private set; }
        public InvalidKeyException(object key) : base("No asset found for key " + key) { Key = key; }
    }

    public static class Addressables
    {
        private static readonly HashSet<GameObject> s_Instances = new HashSet<GameObject>();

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

        /// <summary>
        /// trackHandle is ignored here. In the package it lets ReleaseInstance also release the
        /// handle behind the instance.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return Instantiate(key, new InstantiationParameters(parent, instantiateInWorldSpace));
        }

        /// <summary>
        /// activateOnLoad and priority are ignored: the scene is loaded and the handle is done
        /// before this returns. In the package, passing activateOnLoad as false holds the scene
        /// until ActivateAsync is called.
        /// </summary>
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

        // Releases a handle: it is invalid afterwards.
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid())
                throw new Exception("Attempting to release an invalid operation handle");
            // Only the handle is marked invalid here. The package also lowers the reference count
            // of what the handle loaded and unloads it when the count reaches zero.
            handle.m_Op.Valid = false;
        }

        // Destroys an instance that Addressables made; other objects are left alone.
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null || !s_Instances.Remove(instance))
                return false;
            Object.Destroy(instance);
            return true;
        }
    }

    [Serializable]
    public class AssetReference : IKeyEvaluator
    {
        [SerializeField] protected internal string m_AssetGUID = "";

        private AsyncOperationHandle m_Operation;

        public AssetReference() { }

        public virtual object RuntimeKey { get { return m_AssetGUID ?? ""; } }

        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            if (m_Operation.IsValid())
                throw new Exception("Attempting to load AssetReference Scene that has already been loaded. Handle is exposed through getter OperationHandle");
            AsyncOperationHandle<SceneInstance> result = Addressables.LoadSceneAsync(RuntimeKey, loadMode, activateOnLoad, priority);
            m_Operation = result;
            return result;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace, true);
        }

        public virtual void ReleaseInstance(GameObject obj) { Addressables.ReleaseInstance(obj); }

        public override string ToString() { return "[" + m_AssetGUID + "]"; }
    }
}
