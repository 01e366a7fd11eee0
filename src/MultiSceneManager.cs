/*
 * Loads a fixed list of scenes one after another in additive mode, and keeps the child
 * MultiSceneArea components checked against the camera position. Update runs a small mode machine.
 * Start waits for an initial area check and for the areas to settle, Idle and Loading walk through
 * m_sSceneNames one scene at a time, and Done keeps rechecking areas every half second. Areas
 * report back through OnAreaLoaded and OnAreaUnloaded, and the events fired here tell other
 * systems when the sequence and any area work have finished. SetHoldForLoading freezes the machine
 * while a save loads, and a finished save load pushes every area back to its unloaded look.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MultiSceneManager : MonoBehaviour
{
    [Header("Scene names to load in sequence")]
    [SerializeField] private string[] m_sSceneNames;
    [SerializeField] private bool m_bShowDebugUI = true;

    public enum Mode
    {
        Start, Idle, Loading, Done, OnHoldForLoading
    }

    /// <summary>
    /// Index of the next scene to load from m_sSceneNames; it advances after each load finishes.
    /// </summary>
    private int m_iSceneID = 0;
    /// <summary>
    /// Seconds without an active area, counted in unscaled time, before Start hands over to Idle.
    /// </summary>
    private float m_fStartDelay = 2f;
    /// <summary>
    /// First serves as the countdown to the initial area check, then is reused as the 0.5 s
    /// interval between checks.
    /// </summary>
    private float m_fAreaRefreshTimer = 2f;
    private AsyncOperation m_AOP;
    private MultiSceneArea[] m_Areas;
    private bool m_bAreaIsActive = false;
    private bool m_bInitialAreaChecked = false;
    private bool _sceneIsLoadingUnloading = false;
    private Transform m_tCamera;

    public System.Action OnDelayedLodingDoneEvent { get; set; }
    public System.Action OnAreaLodingDoneEvent { get; set; }
    public System.Action OnAreaUnloadedEvent { get; set; }
    public System.Action OnAllLoadingDoneEvent { get; set; }
    public System.Action OnLoadingStartedEvent { get; set; }

    /// <summary>
    /// Each Awake overwrites this, so the last instance to wake is the one kept.
    /// </summary>
    public static MultiSceneManager Instance;
    public Mode m_iMode { get; private set; } = Mode.Start;

    void Awake()
    {
        Instance = this;
        // Areas are collected once, so only active MultiSceneArea components under this object at
        // wake time are ever checked.
        m_Areas = GetComponentsInChildren<MultiSceneArea>();
        Application.backgroundLoadingPriority = ThreadPriority.High; // we might need to load more
        Debug.Log(string.Format("Application prio: {0}", Application.backgroundLoadingPriority));
    }

    void Start()
    {
        m_tCamera = CameraController.Instance.transform;
        // A finished save load resets the areas through OnGameLoaded.
        SaveFileManager.Instance.OnPostLoad += OnGameLoaded;
    }

    // Update is called once per frame
    void Update()
    {
        // OnHoldForLoading matches no branch, so nothing here runs while a hold is set.
        if (m_iMode == Mode.Start)
        {
            if (!m_bInitialAreaChecked)
            {
                // This first wait uses scaled time, unlike the later timers.
                m_fAreaRefreshTimer -= Time.deltaTime;
                if (m_fAreaRefreshTimer <= 0f)
                {
                    m_bInitialAreaChecked = true;
                    CheckAreas();
                    return;
                }
            }
            else if (!m_bAreaIsActive)
            {
                // Counts down only while the last check found no active area, and is never reset,
                // so idle stretches add up. Example: 1.5 s idle, then an area loads, then another
                // 0.5 s idle reaches Idle.
                m_fStartDelay -= Time.unscaledDeltaTime;
                if (m_fStartDelay <= 0f)
                {
                    m_iMode = Mode.Idle;
                    return;
                }
            }
            else
            {
                m_fAreaRefreshTimer -= Time.unscaledDeltaTime;
                if (m_fAreaRefreshTimer <= 0f)
                {
                    CheckAreas();
                    return;
                }
            }
        }
        else if (m_iMode == Mode.Idle)
        {
            // Idle starts one queued scene per step; once m_iSceneID passes the last name,
            // OnFinished ends the sequence.
            if (m_iSceneID >= m_sSceneNames.Length)
            {
                OnFinished();
                return;
            }

            StartLoadingNextScene();
        }
        else if (m_iMode == Mode.Loading)
        {
            if (m_AOP.isDone)
            {
                OnSceneFinished();
            }
        }
        else if (m_iMode == Mode.Done)
        {
            m_fAreaRefreshTimer -= Time.unscaledDeltaTime;
            if (m_fAreaRefreshTimer <= 0f)
            {
                CheckAreas();
                return;
            }
        }
    }

    void OnGUI()
    {
        if (m_bShowDebugUI)
        {
            int iX = 50;
            int iY = 200;
            GUI.Box(new Rect(iX, iY, 400, 60), string.Format("Mode: {0}\n initial area checked: {1}\n area is active: {2}", m_iMode, m_bInitialAreaChecked, m_bAreaIsActive));
            iY += 70;
            GUI.Box(new Rect(iX, iY, 400, 60), string.Format("Scene is loading/unloading: {0}", _sceneIsLoadingUnloading));

            iY += 70;
            if (m_AOP != null)
            {
                // m_iSceneID still points at the scene being loaded, since it only advances in
                // OnSceneFinished.
                GUI.Box(new Rect(iX, iY, 300, 35), m_sSceneNames[m_iSceneID] + ": " + (int)(m_AOP.progress * 100) + "%");
            }

            iY = 400;
            foreach (MultiSceneArea msa in m_Areas)
            {
                GUI.Box(new Rect(iX, iY, 300, 35), msa.GetStatus());
                iY += 35;
            }
        }
    }

    ////////////////////////////

    private void StartLoadingNextScene()
    {
        m_iMode = Mode.Loading;
        Debug.Log("Loading scene " + m_iSceneID + " '" + m_sSceneNames[m_iSceneID] + "'");
        m_AOP = SceneManager.LoadSceneAsync(m_sSceneNames[m_iSceneID], LoadSceneMode.Additive);
    }

    private void OnSceneFinished()
    {
        Debug.Log("Finished");
        m_iMode = Mode.Idle;
        m_iSceneID++;
        m_AOP = null;
    }

    private void OnFinished()
    {
        // Background loading priority returns to low once the queued scenes are in; Awake raised
        // it to high.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        m_iMode = Mode.Done;
        Debug.Log("MultiScene: delayed was loaded");

        OnDelayedLodingDoneEvent?.Invoke();

        bool active = false;

        foreach (MultiSceneArea msa in m_Areas)
        {
            if (msa.IsActive())
            {
                active = true;
            }
        }

        // If an area is still busy, AllDone is left for OnAreaLoaded or OnAreaUnloaded to fire when it
        // finishes.
        if (!active)
        {
            Debug.Log("MultiScene: delayed was loaded, no active areas, calling AllDone event.");
            OnAllLoadingDoneEvent?.Invoke();
        }
    }

    private void CheckAreas()
    {
        // Schedules the next check 0.5 s later in unscaled time.
        m_fAreaRefreshTimer = 0.5f;
        bool active = false;
        bool scenesLoadingUnloading = false;
        foreach (MultiSceneArea msa in m_Areas)
        {
            if (msa.IsActive())
            {
                active = true;
            }

            if (msa.GetState == MultiSceneArea.State.Loading || msa.GetState == MultiSceneArea.State.Unloading)
            {
                scenesLoadingUnloading = true;
                // Stops at the first area already in a transition, so later areas are not checked
                // until it finishes.
                break;
            }

            // Check may start a load or unload, and stopping here means at most one area starts a
            // transition per pass. IsActive tested that area before the call, so m_bAreaIsActive
            // reflects it only on the next pass.
            if (msa.Check(m_tCamera.position))
            {
                scenesLoadingUnloading = true;
                break;
            }
        }

        _sceneIsLoadingUnloading = scenesLoadingUnloading;
        m_bAreaIsActive = active;
    }

    public void OnAreaLoaded(MultiSceneArea area)
    {
        OnAreaLodingDoneEvent?.Invoke();

        // Any area that finishes after the queued scenes are done raises the all-done event again,
        // once per area.
        if (m_iMode == Mode.Done) // delayed were loaded
        {
            Debug.Log("MultiScene: area was loaded, delayed is done, calling AllDone event.");
            OnAllLoadingDoneEvent?.Invoke();
        }
    }

    public void OnAreaUnloaded(MultiSceneArea area)
    {
        OnAreaUnloadedEvent?.Invoke();

        if (m_iMode == Mode.Done)
        {
            OnAllLoadingDoneEvent?.Invoke();
        }
    }

    public void SetHoldForLoading(bool bHold)
    {
        if (bHold)
        {
            // Hold stops all Update work until SetHoldForLoading(false) returns to Loading if a
            // scene was loading, else to Start, which restarts the timers' countdown from their
            // current values.
            m_iMode = Mode.OnHoldForLoading;
        }
        else
        {
            m_iMode = m_AOP != null ? Mode.Loading : Mode.Start;
        }
    }

    private void OnGameLoaded()
    {
        foreach (MultiSceneArea msa in m_Areas)
        {
            msa.OnGameLoaded();
        }
    }

    public void EnableRenderers(string sNamePart, bool bEnable)
    {
        Renderer[] rend = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rend)
        {
            // A case-sensitive substring match on the renderer's object name; renderers on
            // inactive objects are not returned by GetComponentsInChildren.
            if (r.name.Contains(sNamePart))
            {
                r.enabled = bEnable;
            }
        }
    }
}
