/*
 * Ties a scene's loaded lifetime to this object: the scene loads on Start and unloads when the
 * object is destroyed.
 */
using UnityEngine;

public class SceneConnect : MonoBehaviour
{
    [SerializeField] private AddressableUnloadManager.SceneID _sceneID;

    private void Start()
    {
        AddressableUnloadManager.Instance.LoadScene(_sceneID);
    }

    private void OnDestroy()
    {
        AddressableUnloadManager.Instance.UnloadScene(_sceneID);
    }
}
