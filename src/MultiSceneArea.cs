/*
 * Streams one additive scene in and out depending on how far a given position lies from this
 * object, measured horizontally. MultiSceneManager, found among the parents, calls Check on a
 * timer. Check starts an async load when the position comes within the load range, and an async
 * unload once it passes the larger destroy range. Update polls the pending operation; on
 * completion it notifies the listed objects, toggles the far objects, and unfreezes or freezes
 * nearby items through IAreaSustainObject. After an unload, the area waits a number of frames
 * before unloading unused assets and returning to Unloaded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MultiSceneArea : MonoBehaviour
{
    [Header("Scene name to load or unload")]
    [SerializeField] private string m_sSceneName = "";
    [Header("Loaded scene root object name")]
    [SerializeField] private string m_sSceneRootName = "";
    [Header("List of objects to notify on scene load or destruction")]
    [SerializeField] private GameObject[] m_ObjectsToNotify;
    [Header("List of objects to hide on load and show on destroy")]
    [SerializeField] private GameObject[] m_FarObjects;
    [Header("If camera is within this range scene gets loaded")]
    [SerializeField] private float m_fLoadRange = 300f;
    [Header("If camera is beyond this range scene gets unloaded")]
    [SerializeField] private float m_fDestroyRange = 350f;
    [Header("All physically active items within this range will be set to static on destruction")]
    [SerializeField] private float m_fItemSustainRange = 50f;

    public enum State
    {
        Unloaded, Loading, Loaded, Unloading, Clearing
    }

    /// <summary>
    /// The cycle runs Unloaded, Loading, Loaded, Unloading, Clearing and back to Unloaded; Check
    /// acts only in Unloaded and Loaded.
    /// </summary>
    private State m_iState = State.Unloaded;
    private MultiSceneManager m_MSM;
    private AsyncOperation m_AOP;
    private GameObject m_Root;

    const int _unloadResourcesFramesDelay = 15;
    /// <summary>
    /// -1 means idle; OnSceneUnloaded sets it to 15 to start the countdown toward CleareAssets.
    /// </summary>
    int _unloadResourcesCounter = -1;
    Version _version;
    [SerializeField] bool _skipInDemo = false;

    public State GetState { get { return m_iState; } }

    public string GetSceneName() { return m_sSceneName; }
    public string GetSceneRootName() { return m_sSceneRootName; }
    public GameObject GetRoot() { return m_Root; }

    void Awake()
    {
        m_MSM = GetComponentInParent<MultiSceneManager>();
    }

    void Start()
    {
        _version = Version.Instance;
    }

    // Update is called once per frame
    void Update()
    {
        // At rest the counter drops from -1 to -2 once and then stays there. After an unload it
        // goes 15, 14, ... 0, so CleareAssets runs on the 16th Update; the counter then falls past
        // -1 and stops again.
        if (_unloadResourcesCounter >= -1)
        {
            if (_unloadResourcesCounter == 0)
            {
                CleareAssets();
            }

            _unloadResourcesCounter--;
        }

        if (m_iState == State.Loading)
        {
            if (m_AOP.isDone)
            {
                OnSceneLoaded();
            }
        }
        else if (m_iState == State.Unloading)
        {
            if (m_AOP.isDone)
            {
                OnSceneUnloaded();
            }
        }
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, m_fLoadRange);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, m_fDestroyRange);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, m_fItemSustainRange);
    }

    public bool Check(Vector3 vCheckPos)
    {
        // A demo build never loads or unloads an area marked _skipInDemo.
        if (_skipInDemo)
        {
            if (_version.IsDemo())
            {
                return false;
            }
        }

        Vector3 vDelta = vCheckPos - transform.position;
        // Height is ignored, so the ranges act as radii on the horizontal plane.
        vDelta.y = 0;
        float fDistance = vDelta.magnitude;

        if (m_iState == State.Unloaded) // not loaded scene, check if should load
        {
            // Loading at 300 but unloading only at 350 leaves a band where nothing changes: a
            // camera at 320 keeps an unloaded area unloaded and a loaded area loaded.
            if (fDistance <= m_fLoadRange)
            {
                StartLoadingScene();
                // True tells the manager a transition began, which ends its pass over the areas.
                return true;
            }
        }
        else if (m_iState == State.Loaded) // scene was loaded, check if it is far enough to be destroyed
        {
            if (fDistance >= m_fDestroyRange)
            {
                DestroyScene();
                return true;
            }
        }

        return false;
    }

    public string GetStatus()
    {
        return name + ": " + m_iState;
    }

    private void StartLoadingScene()
    {
        m_iState = State.Loading;
        if (m_MSM.OnLoadingStartedEvent != null)
        {
            m_MSM.OnLoadingStartedEvent();
        }
        m_AOP = SceneManager.LoadSceneAsync(m_sSceneName, LoadSceneMode.Additive);
        Debug.Log(name + " area is loading " + m_sSceneName);
    }

    private void OnSceneLoaded()
    {
        m_AOP = null;
        m_iState = State.Loaded;
        // GameObject.Find matches active objects by name, so m_Root stays null if the name does
        // not match or the root is inactive.
        m_Root = GameObject.Find(m_sSceneRootName);
        Debug.Log(name + " area has loaded " + m_sSceneName + ", root? " + (m_Root != null));

        // Every item in the sustain range is told it is unfrozen, now that its scene is back.
        RestoreSustainedItems();

        foreach (GameObject g in m_ObjectsToNotify)
        {
            g.SendMessage("OnSceneLoadedByArea", gameObject, SendMessageOptions.DontRequireReceiver);
        }

        foreach (GameObject g in m_FarObjects)
        {
            g.SetActive(false);
        }

        // The manager is told last, after listeners and far objects have been updated.
        m_MSM.OnAreaLoaded(this);
    }

    private void OnSceneUnloaded()
    {
        m_iState = State.Clearing;
        _unloadResourcesCounter = _unloadResourcesFramesDelay;
        m_MSM.OnAreaUnloaded(this);
    }

    private void CleareAssets()
    {
        m_iState = State.Unloaded;
        Resources.UnloadUnusedAssets();
        Debug.Log(name + " UnloadUnusedAssets");
    }

    private void DestroyScene()
    {
        foreach (GameObject g in m_ObjectsToNotify)
        {
            // Sent with the default options, which require every listed object to have an
            // OnSceneDestroyedByArea receiver.
            g.SendMessage("OnSceneDestroyedByArea", gameObject);
        }

        foreach (GameObject g in m_FarObjects)
        {
            g.SetActive(true);
        }

        Debug.Log(name + " area is destroying " + m_sSceneRootName);

        // Items are frozen before the unload starts, while the scene under them still exists.
        GatherItemsToSustain();

        m_Root = null;
        m_AOP = SceneManager.UnloadSceneAsync(m_sSceneName);
        m_iState = State.Unloading;
    }

    private void GatherItemsToSustain()
    {
        // Only colliders on the Item layer are found, triggers included; the component may sit on
        // the collider or on a parent.
        int iItemLayer = 1 << LayerMask.NameToLayer("Item");
        Collider[] col = Physics.OverlapSphere(transform.position, m_fItemSustainRange, iItemLayer, QueryTriggerInteraction.Collide);
        foreach (Collider c in col)
        {
            IAreaSustainObject aso = c.GetComponent<IAreaSustainObject>();
            if (aso == null)
            {
                aso = c.GetComponentInParent<IAreaSustainObject>();
            }

            if (aso != null)
            {
                // Only items that report ShouldBeFrozen are frozen here, whereas restoring
                // unfreezes every item it finds.
                if (aso.ShouldBeFrozen())
                {
                    aso.OnFrozenByArea();
                }
            }
        }
    }

    private void RestoreSustainedItems()
    {
        int iItemLayer = 1 << LayerMask.NameToLayer("Item");
        Collider[] col = Physics.OverlapSphere(transform.position, m_fItemSustainRange, iItemLayer, QueryTriggerInteraction.Collide);

        foreach (Collider c in col)
        {
            IAreaSustainObject aso = c.GetComponent<IAreaSustainObject>();
            if (aso == null)
            {
                aso = c.GetComponentInParent<IAreaSustainObject>();
            }

            if (aso != null)
            {
                aso.OnUnfrozenByArea();
            }
        }
    }

    public void OnGameLoaded()
    {
        // After a save load, any area not in Loaded state, including one still loading, gets its
        // unloaded look: far objects shown and nearby items frozen, with no scene operation
        // started.
        if (m_iState != State.Loaded)
        {
            foreach (GameObject g in m_ObjectsToNotify)
            {
                g.SendMessage("OnSceneDestroyedByArea", gameObject, SendMessageOptions.DontRequireReceiver);
            }

            foreach (GameObject g in m_FarObjects)
            {
                g.SetActive(true);
            }

            GatherItemsToSustain();
        }
    }

    public bool IsActive()
    {
        // Clearing is not counted, so the manager may move on while the asset cleanup countdown is
        // still running.
        return (m_iState == State.Loading || m_iState == State.Unloading);
    }
}
