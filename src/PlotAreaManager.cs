/*
 * Holds every PlotArea found under this object and acts as the shared entry point for them. It
 * turns a click on the map into a world point and raycasts down to find the area beneath, tints
 * borders and fills to show selection and permit state, and answers whether an action is allowed
 * at a world position. It also prices electricity, passes time-period events on to each area, and
 * writes or reads all areas as one string. The area array and a downward ray are set up in Awake,
 * so queries depend on Awake having run, and Start needs GUIManager and TimeController to exist.
 */
using System;
using System.Linq;
using UnityEngine;

public class PlotAreaManager : MonoBehaviour, ISaveManager
{
    /// <summary>
    /// Multiplier from electricity used to bill amount; see GetElectricityBill for a worked figure.
    /// </summary>
    [SerializeField]
    private float m_fElectricityBillRate = 1.0f;
    [SerializeField]
    private int m_iMaxMonthsToPayBills = 4;
    [SerializeField]
    private Camera          m_Camera; // used for picking plot area for display
    [SerializeField]
    private Material        m_AreaMatDefault;
    [SerializeField]
    private Material        m_AreaMatSelected;
    [SerializeField]
    private Material        m_AreaMatNoPermits;
    [SerializeField]
    private Material        m_AreaMatSomePermits;
    [SerializeField]
    private Material        m_AreaMatAllPermits;
    private GUIMap          m_Map;
    /// <summary>
    /// Filled from child components in Awake and again in LoadInformation. Its order decides which
    /// area wins when areas overlap in CheckForAreaAt or share a name in GetPlotByName.
    /// </summary>
    private PlotArea[]      m_PlotAreas;
    /// <summary>
    /// Reused for every area query: its direction is set to straight down once in Awake, and only
    /// the origin changes per call.
    /// </summary>
    private Ray             m_Ray;
    /// <summary>
    /// Null when nothing is selected; only SelectArea sets it to an area and DeselectAllAreas
    /// clears it.
    /// </summary>
    private PlotArea        m_SelectedArea;


    public PlotArea Selected { get { return m_SelectedArea; } }
    public int MaxMonthsToPayBills { get { return m_iMaxMonthsToPayBills; } }

    /// <summary>
    /// World height at which every area query ray starts before pointing down.
    /// </summary>
    static float ms_fDefaultCheckHeight = 400.0f;

    /// <summary>
    /// Set in Awake, so the last PlotAreaManager to wake is the one other code reaches.
    /// </summary>
    public static PlotAreaManager Instance;

    /// <summary>
    /// Set by UnlockIdleFarmsGlobally or LoadInformation, and written after '&amp;' in
    /// SaveInformation.
    /// </summary>
    bool _idleFarmsUnlocked;

    /// <summary>
    /// While true, Update lets the arrow keys lock and unlock the idle farm nearest the player.
    /// </summary>
    private bool _directorModeForIdleFarms;
    public bool GetIdleFarmsUnlocked { get { return _idleFarmsUnlocked; } }

    public bool SetDirectorModeForIdleFarms { set { _directorModeForIdleFarms = value; } }


    void Awake()
    {
        Instance = this;
        //..................................................
        m_PlotAreas = GetComponentsInChildren<PlotArea>();
        m_Ray.direction = Vector3.down;
        //..................................................
        m_Camera.enabled = false;
    }

    void Start()
    {
        m_Map = GUIManager.Instance.Map;
        // Each new time period is passed on to every area through OnNewTimePeriod.
        TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
        foreach(PlotArea pa in m_PlotAreas)
        {
            pa.RefreshPhysicalIdleFarm();
        }
    }

    void Update()
    {
        if (_directorModeForIdleFarms)
        {
            // Left arrow locks the nearest available idle farm that is currently unlocked. Ties go
            // to the earlier area because the test is strict less-than, and nothing happens if no
            // area qualifies.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                float closestDistance = float.MaxValue;
                PlotArea closestArea = null;
                Vector3 playerPosition = Player.Instance.transform.position;
                for (int pa = 0; pa < m_PlotAreas.Length; pa++)
                {
                    PlotArea area = m_PlotAreas[pa];
                    if (!area.IdleFarmAvaible || !area.IdleFarmUnlocked)
                        continue;
                    float distance = Vector3.Distance(playerPosition, area.transform.position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestArea = area;
                    }
                }
                if (closestArea != null)
                {
                    closestArea.LockIdleFarm();
                }
            }
            // Right arrow is the mirror case: it unlocks the nearest available idle farm that is
            // still locked.
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                float closestDistance = float.MaxValue;
                PlotArea closestArea = null;
                Vector3 playerPosition = Player.Instance.transform.position;
                for (int pa = 0; pa < m_PlotAreas.Length; pa++)
                {
                    PlotArea area = m_PlotAreas[pa];
                    if (!area.IdleFarmAvaible || area.IdleFarmUnlocked)
                        continue;
                    float distance = Vector3.Distance(playerPosition, area.transform.position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestArea = area;
                    }
                }
                if (closestArea != null)
                {
                    closestArea.UnlockIdleFarm();
                }
            }
        }
    }

    //...........................................................................
    public void Pick()
    {
        // Clearing first means SelectArea never sees the old selection. A click on the already
        // selected area selects it again, and a click that hits nothing or an invisible area
        // leaves no selection.
        DeselectAllAreas();

        Vector2 uv = GUIManager.Instance.Map.PickMapArea();
        // Maps uv onto the camera's square view: uv (0,0) gives the corner at +size on x and z,
        // and uv (1,1) the corner at -size. With the camera at x=z=0 and orthographicSize 100, uv
        // (0.25,0.5) gives x = 100 - 50 = 50 and z = 100 - 100 = 0.
        Vector3 vCheck = m_Camera.transform.position + Vector3.right * m_Camera.orthographicSize + Vector3.forward * m_Camera.orthographicSize;
        vCheck.x -= (uv.x * 2.0f) * m_Camera.orthographicSize;
        vCheck.z -= (uv.y * 2.0f) * m_Camera.orthographicSize;
        vCheck.y = ms_fDefaultCheckHeight;
        PlotArea pa = CheckForAreaAt(vCheck);
        if(pa != null)
        {
            SelectArea(pa);
        }
    }
    //...........................................................................
    public PlotArea CheckForAreaAt(Vector3 vCheck)
    {
        // Any input height is overwritten, so callers can pass a ground or player position
        // directly; only x and z matter.
        vCheck.y = ms_fDefaultCheckHeight;
        m_Ray.origin = vCheck;
        // Returns the first area in array order whose own Raycast reports a hit, or null when none
        // do.
        foreach (PlotArea pa in m_PlotAreas)
        {
            if (pa.Raycast(m_Ray))
                return pa;
        }
        return null;
    }
    //...........................................................................
    private void SelectArea(PlotArea pa)
    {
        // Ignores an area that is already selected or not visible, so the map and materials change
        // only when the selection really changes.
        if(m_SelectedArea != pa && pa.IsVisible())
        {
            m_SelectedArea = pa;
            m_Map.OnPlotAreaSelected(pa);
            Refresh();
        }
    }
    //...........................................................................
    public void DeselectAllAreas()
    {
        m_SelectedArea = null;
        foreach (PlotArea pa in m_PlotAreas)
        {
            pa.SetBorderMaterial(m_AreaMatDefault);
        }
        // The map is told of the cleared selection before Refresh, which then only re-renders the
        // camera since nothing is selected.
        m_Map.OnPlotAreaSelected(null);

        Refresh();
    }
    //...........................................................................
    public void Refresh()
    {
        if (m_SelectedArea != null)
        {
            // The border shows the selection; RefreshArea then sets the fill from the permits.
            m_SelectedArea.SetBorderMaterial(m_AreaMatSelected);
            RefreshArea(m_SelectedArea);
        }

        //...................................
        m_Camera.Render();
    }
    //...........................................................................
    public void RefreshAllAreas()
    {
        foreach (PlotArea pa in m_PlotAreas)
        {
            // Updates fills only; borders and the camera render are left to DeselectAllAreas and
            // Refresh.
            RefreshArea(pa);
        }
    }
    //...........................................................................
    void RefreshArea(PlotArea pa)
    {
        // Order matters: an unlocked idle farm shows the all-permits fill even if the separate
        // permits are partly locked. Otherwise, no permits unlocked gives the no-permits fill, and
        // any other mix gives the some-permits fill.
        if(pa.IdleFarmUnlocked || pa.AllUnlocked)
        {
            pa.SetFillMaterial(m_AreaMatAllPermits);
            return;
        }
        if (pa.NoneUnlocked)
        {
            pa.SetFillMaterial(m_AreaMatNoPermits);
            return;
        }
        pa.SetFillMaterial(m_AreaMatSomePermits);
    }
    //...........................................................................
    public bool CanChopTreesAt(Vector3 vCheck)
    {
        // Positions outside every area return false, as do areas without forestry; the three
        // checks below follow the same pattern with their own permit.
        PlotArea pa = CheckForAreaAt(vCheck);
        return (pa != null && pa.ForestryUnlocked);
    }
    //...........................................................................
    public bool CanPlowAt(Vector3 vCheck)
    {
        PlotArea pa = CheckForAreaAt(vCheck);
        return (pa != null && pa.FarmingUnlocked);
    }
    //...........................................................................
    public bool CanBuildAt(Vector3 vCheck)
    {
        PlotArea pa = CheckForAreaAt(vCheck);
        return (pa != null && pa.BuildingUnlocked);
    }
    //...........................................................................
    public bool CanElectrifyAt(Vector3 vCheck)
    {
        PlotArea pa = CheckForAreaAt(vCheck);
        return (pa != null && pa.ElectricityUnlocked);
    }
    //...........................................................................
    private PlotArea GetPlotByName(string sName)
    {
        // Matches on GameObject name and returns the first hit, so area names must be unique for
        // loading to reach the right one.
        foreach (PlotArea pa in m_PlotAreas)
        {
            if (pa.name == sName)
                return pa;
        }
        return null;
    }
    //...........................................................................
    public bool IsAnyAreaUpgradedToIdleFarm()
    {
        foreach (PlotArea pa in m_PlotAreas)
        {
            if (pa.IdleFarmUnlocked)
                return true;
        }
        return false;
    }
    //...........................................................................
    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);
    //...........................................................................
    public void UnlockIdleFarmsGlobally()
    {
        _idleFarmsUnlocked = true;
    }
    //...........................................................................
    public (int, int) GetAvarageEarningsThisYearAndLastYear()
    {
        (int, int) avarages = (0, 0);
        int count = 0;
        foreach (PlotArea pa in m_PlotAreas)
        {
            // Only unlocked idle farms count toward both sums and the divisor.
            if (!pa.IdleFarmUnlocked)
                continue;
            count++;
            IdleFarm idleFarm = pa.GetIdleFarmLogic;
            avarages.Item1 += idleFarm.GetAvarageEarnings(-1);
            avarages.Item2 += idleFarm.GetAvarageEarningAtEndOfLastYear;
        }
        // When no idle farm is unlocked, count is 0 and zero averages are returned. Results are
        // rounded up, so earnings of 10 and 11 over two farms give 11.
        if (count == 0)
            return avarages;
        avarages.Item1 = Mathf.CeilToInt((float)avarages.Item1 / (float)count);
        avarages.Item2 = Mathf.CeilToInt((float)avarages.Item2 / (float)count);
        return avarages;
    }
    //...........................................................................
    public int GetNumberOfIdleFarms()
    {
        int result = 0;
        foreach (PlotArea pa in m_PlotAreas)
        {
            if (!pa.IdleFarmUnlocked)
                continue;
            result++;
        }
        return result;
    }
    //...........................................................................
    public void CheatGiveAllPermissions()
    {
        foreach (PlotArea pa in m_PlotAreas)
        {
            pa.UnlockBuilding();
            pa.UnlockFarming();
            pa.UnlockForestry();
            pa.UnlockElectricity();
            if (pa.IdleFarmAvaible)
                pa.UnlockIdleFarm();
        }
    }
    //...........................................................................
    public bool IsElectricityBillPaid(PlotArea pa)
    {
        // Areas that are not visible always count as paid.
        if (!pa.IsVisible()) { return true; }
        // Paid means the floored bill is zero, which holds while used times rate times discount
        // stays under 1. With rate 1 and the discount, 1.05 used gives 0.945, which floors to 0,
        // so the bill is paid.
        return GetElectricityBill(pa.ElectricityUsed) < 1;
    }
    //...........................................................................
    public int GetElectricityBill(float fElectricityUsed)
    {
        AINPC wife = WifeManager.Instance.GetCurrentWife;
        float fTotalBillDiscount = 1.0f;
        // Testing wife as a bool is Unity's object check, so a missing or destroyed wife skips the
        // discount.
        if (wife && wife.name.Contains("Sophia"))
        {
            // Ten percent off: with rate 1, 25 units used cost floor(25 * 0.9) = floor(22.5) = 22
            // instead of 25.
            fTotalBillDiscount -= 0.1f;
        }

        return Mathf.FloorToInt(fElectricityUsed * m_fElectricityBillRate * fTotalBillDiscount);
    }
    //...........................................................................
    void OnNewTimePeriod()
    {
        foreach (PlotArea pa in m_PlotAreas)
        {
            pa.OnNewTimePeriod();
        }
    }

    //...........................................................................
    public void PostCropManagerStart()
    {
        foreach (PlotArea pa in m_PlotAreas)
        {
            pa.RefreshFieldProjectors();
        }
    }

    //...........................................................................
    public string SaveInformation()
    {
        // Writes the count, then each area's data joined by '|', then '&' and the global idle-farm
        // flag. Three areas give 3|a|b|c&True, where a, b and c are the areas' GetSaveData
        // strings.
        string result = "";
        result += m_PlotAreas.Length + "|";
        for (int i = 0; i < m_PlotAreas.Length; i++)
        {
            result += m_PlotAreas[i].GetSaveData();
            if (i < m_PlotAreas.Length - 1)
                result += "|";
        }
        result += "&";
        result += _idleFarmsUnlocked.ToString();

        return result;
    }

    //...........................................................................
    public void LoadInformation(string info)
    {
        // Gathers the children again so names resolve against the current hierarchy.
        m_PlotAreas = GetComponentsInChildren<PlotArea>();
        string sPlotSaveData = null;

        string[] sPropertyData = info.Split('&');

        // Data with no '&' holds only plot entries, and the global idle-farm flag keeps its
        // current value.
        if (sPropertyData.Length > 1)
        {
            sPlotSaveData = sPropertyData[0];
            _idleFarmsUnlocked = bool.Parse(sPropertyData[1]);
        }
        else
        {
            sPlotSaveData = info;
        }
        string[] sData = sPlotSaveData.Split('|');
        // The saved count, not the number of live areas, sets how many entries are read.
        int iNumberOfPlots = int.Parse(sData[0]);
        for (int i = 0; i < iNumberOfPlots; i++)
        {
            // The area name is everything before the first ':' of the entry; the whole entry, name
            // included, goes to SetupFromData.
            string sPlotName = sData[i + 1].Substring(0, sData[i + 1].IndexOf(":"));
            PlotArea pa = GetPlotByName(sPlotName);
            if (pa != null)
            {
                pa.SetupFromData(sData[i + 1]);
            }
            else
            {
                // A saved area missing from the scene is logged and skipped, and the others still
                // load.
                Debug.Log("ERROR: plot area '" + sPlotName + "' not found.");
            }
        }
    }

    //...........................................................................
    public void PostLoad()
    {
        // Lets areas redraw their field projectors once loaded data is in place, the same step
        // PostCropManagerStart runs.
        foreach (PlotArea pa in m_PlotAreas)
        {
            pa.RefreshFieldProjectors();
        }
    }

}
