/*
 * Runs the in-game map window: each unpaused frame it reads mouse or gamepad input to zoom and pan
 * a UI map, places the player arrow and markers by scaling world X/Z into map space, and works out
 * which marker is under the cursor or crosshair. Hidden and fast-travel markers stay inactive
 * until the player comes within range, and the found set is saved as colon-joined names. Clicking
 * a found fast-travel marker checks fatigue, vehicle damage, fuel and activity, then sets up a
 * trip whose time comes from distance and speed; the teleport happens on confirmation and game
 * time counts the trip down. In MayorMap mode the same window shows plot areas and sells
 * permissions, and in RecoveryMap mode a chosen recovery marker is passed out through
 * OnRecoveryEvent. StartInit must run before Open, because it caches the player and the gamepad
 * navigation components that Open, Update and the bumper handlers read.
 */
using System;
using System.Collections.Generic;
using MalbersAnimations.Controller;
using MalbersAnimations.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Michsky.UI.Dark;
using Debug = UnityEngine.Debug;

public class GUIMap : GUIWindow, ITimeHasChangedListener, ISaveManager, IPointerDownHandler
{
    /// <summary>
    /// Picks the speed in GetTravelSpeed and the branch in MoveToFastTravelDestination;
    /// OnFootCarrying and Motorcycle only pick a speed and are then switched to PlayerActivity
    /// before the move.
    /// </summary>
    public enum FastTravelMode { OnFoot, Bicycle, Tractor, AnimalRide, PlayerActivity, OnFootCarrying, Motorcycle, Boat, Harvester }
    /// <summary>
    /// PlayerMap allows fast travel and legend toggles; MayorMap forces plot areas on and hides the
    /// other markers; RecoveryMap makes the recovery marker list clickable.
    /// </summary>
    public enum Mode { PlayerMap, MayorMap, RecoveryMap }

    /// <summary>
    /// Set through SetMode or directly; Open, OnMarkerClicked, IsMyMarker, the crosshair search and
    /// permission setup all branch on it.
    /// </summary>
    public Mode m_iMode;

    [SerializeField]
    private GameObject m_Blackness;
    [SerializeField]
    private GameObject m_Hints;

    [SerializeField]
    private RectTransform m_rtMapZoom;
    [SerializeField]
    private RectTransform m_rtMapPan;
    [SerializeField]
    private RectTransform m_rtPlayer;

    /// <summary>
    /// Always-present markers; GetMarkerByName and ShowMarker look only here.
    /// </summary>
    [SerializeField]
    private RectTransform[] m_rtMarkers;
    /// <summary>
    /// Start inactive in StartInit and become active only when discovered by Search,
    /// OnMarkerDiscovered, loading or the cheat.
    /// </summary>
    [SerializeField]
    private RectTransform[] m_rtHidden;
    /// <summary>
    /// Also start inactive; once found, these are the only array markers that count as fast-travel
    /// targets.
    /// </summary>
    [SerializeField]
    private RectTransform[] m_rtFastTravel;
    [SerializeField]
    private RectTransform m_rtMarkerInfo;
    [SerializeField]
    private RectTransform m_rtCrosshair;
    /// <summary>
    /// Added along world up to the hovered marker's position to place the name label above it.
    /// </summary>
    [SerializeField]
    private float m_fMarkerNameOffsetY = 25f;

    [SerializeField]
    private float m_fZoomRate = 1f;
    [SerializeField]
    private float m_fZoomRateController = 1f;
    [SerializeField]
    private float m_fMinScale = 1f;
    [SerializeField]
    private float m_fMaxScale = 10f;
    [SerializeField]
    private float m_fPanRate = 1f;
    [SerializeField]
    private float m_fCrosshairDetectionRadius = 20f;
    /// <summary>
    /// Rebuilt from input every frame and never accumulated; only the pan rect's anchored position
    /// keeps the result.
    /// </summary>
    private Vector2 m_vPan = Vector2.zero;

    /// <summary>
    /// World-to-map mapping: map = (world.x * m_fWorldPosMulX, world.z * m_fWorldPosMulY) + this
    /// offset, e.g. world (300, y, -150) with 0.33 and zero offset gives (99, -49.5).
    /// </summary>
    [SerializeField]
    private Vector2 m_vPlayerPosOffset = Vector2.zero;
    [SerializeField]
    private float m_fWorldPosMulX = 0.33f;
    [SerializeField]
    private float m_fWorldPosMulY = 0.33f;

    /// <summary>
    /// Added on top of the heading rotation, so the arrow sprite's own orientation can differ from
    /// the player's forward.
    /// </summary>
    [SerializeField]
    private float m_fPlayerAngleOffset = 180f;
    private Vector3 m_vPlayerEuler = Vector3.zero;
    /// <summary>
    /// Player arrow scale is this value divided by the zoom scale, e.g. 1.2 at zoom 4 gives 0.3, so
    /// the arrow keeps its on-screen size; markers copy the arrow's scale.
    /// </summary>
    [SerializeField]
    private float m_fPlayerPosScaleMul = 1.2f;

    [SerializeField]
    private TextMeshProUGUI m_MarkerName;
    /// <summary>
    /// Evaluated at normalized zoom t = (scale - 1) / (m_fMaxScale - 1) and used as the half-width
    /// of the allowed pan range on X; the Y curve works the same way.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_acPanClampXByZoom;
    [SerializeField]
    private AnimationCurve m_acPanClampYByZoom;

    /// <summary>
    /// Fuel per world unit of travel distance, e.g. 0.012 over 500 units needs 6 fuel; the
    /// motorcycle and harvester values work the same way.
    /// </summary>
    [SerializeField]
    private float m_fTractorFuelUsage = 0.012f;
    [SerializeField]
    private float m_fMotorFuelUsage = 0.001f;
    [SerializeField]
    private float m_fHarvesterFuelUsage = 0.012f;

    [Header("General")]
    [SerializeField]
    private TextMeshProUGUI m_RecoveryCost;

    [Header("Fast travel")]
    [SerializeField]
    private GameObject m_FastTravelConfirmation;
    /// <summary>
    /// Base speeds divided into the distance to get travel time, which is then multiplied by the
    /// time controller's TimeScale.
    /// </summary>
    [SerializeField]
    private float m_fSpeedOnFoot = 5.5f;
    [SerializeField]
    private float m_fSpeedOnFootCarrying = 3f;
    [SerializeField]
    private float m_fSpeedOnBike = 8f;
    [SerializeField]
    private float m_fSpeedOnHorseCart = 11f;
    [SerializeField]
    private float m_fSpeedOnTractor = 15f;
    [SerializeField]
    private float m_fSpeedOnAnimal = 8f;
    [SerializeField]
    private float m_fSpeedOnMotorcycle = 17f;
    [SerializeField]
    private float m_fSpeedOnHarvester = 8f;
    /// <summary>
    /// Targets closer than this to the player are refused with the "already here" line.
    /// </summary>
    [SerializeField]
    private float m_fMinDistanceToTravel = 15f;
    [SerializeField]
    private GameObject m_GeneralInfo;
    [SerializeField]
    private GameObject m_RecoveryConfirmation;
    [SerializeField]
    private TextMeshProUGUI m_GeneralInfoTitle;
    [SerializeField]
    private TextMeshProUGUI m_FastTravelTime;
    [SerializeField]
    private TextMeshProUGUI m_GeneralInfoDesc;
    [SerializeField]
    private GameObject m_FastTravelFasterHint;

    [Header("Permissions")]
    [SerializeField]
    private RectTransform m_rtPlotAreasOverlay;
    [SerializeField]
    private GameObject m_Permissions;
    [SerializeField]
    private GameObject m_SelectedArea;
    [SerializeField]
    private GameObject _permissionsHint;
    [SerializeField]
    private IdleFarmGUI _idleFarmPanel;
    [SerializeField]
    private GameObject m_ForestryPermission;
    [SerializeField]
    private GameObject m_FarmingPermission;
    [SerializeField]
    private GameObject m_BuildingPermission;
    [SerializeField]
    private GameObject m_ElectricityPermission;
    [SerializeField]
    private GameObject _idleFarmPermission;
    [SerializeField]
    SwitchManager m_ShowAreasToggle;
    [SerializeField]
    private RectTransform m_tAreaIconSetsParent;
    [SerializeField]
    private GameObject m_AreaIconSetPrefab;
    [SerializeField]
    private MyDropdown _dropdown;
    [SerializeField]
    private GameObject _allIdleFarmsPanel;
    [SerializeField]
    private TextMeshProUGUI _allFarmAvarageYear;
    [SerializeField]
    private TextMeshProUGUI _allFarmAvarageLastYear;
    [SerializeField]
    private GameObject m_SelectedAreaCancelHint;
    [SerializeField]
    private Color m_cColorGood = Color.green;
    [SerializeField]
    private Color m_cColorBad = Color.red;
    /// <summary>
    /// Multiplies the player arrow scale to size the plot area icon sets.
    /// </summary>
    [SerializeField]
    private float m_fPlotAreaIconsSizeMul = 1f;

    [Header("Farm stats")]
    [SerializeField]
    private Image[] _farmSizeIcons;
    [SerializeField]
    private Sprite _fieldIcon;
    [SerializeField]
    private Sprite _forestIcon;
    [SerializeField]
    private Sprite _animalIcon;

    [Header("Player stats")]
    [SerializeField]
    private TextMeshProUGUI m_Date;
    [SerializeField]
    private TextMeshProUGUI m_Time;
    [SerializeField]
    private TextMeshProUGUI m_Money;

    [Header("Markers")]
    [SerializeField]
    private TeklaMarkers _teklaMarkers;
    [SerializeField]
    private AnimalsAndTrapsMarkers _animalsTrapMarkers;
    [SerializeField]
    private PersonalMarker _personalMarker;
    [SerializeField]
    private Transform _legendList;
    [SerializeField]
    private MapLegend _mapLegend;

    public TeklaMarkers TeklaMarkers => _teklaMarkers;
    /// <summary>
    /// Receives the chosen recovery marker when the recovery confirmation is accepted.
    /// </summary>
    public Action<RectTransform> OnRecoveryEvent { get; set; }

    public RectTransform PlotAreasOverlayRT
    {
        get
        {
            return m_rtPlotAreasOverlay;
        }
    }

    /// <summary>
    /// Compared against distances between UI rect world positions, not scene positions, so it
    /// depends on canvas scale; it is also the length of the ground raycast used when placing
    /// animals after travel.
    /// </summary>
    private const float _distReqToDiscover = 30f;

    /// <summary>
    /// Recomputed in every unpaused frame that reaches CheckForMarker; null when nothing is under
    /// the cursor or crosshair.
    /// </summary>
    private RectTransform m_Hovered;
    /// <summary>
    /// Only stored and returned by SetLocked and IsLocked here.
    /// </summary>
    private bool m_bLocked;
    /// <summary>
    /// Blocks marker clicks, gamepad picking and discovery searches, and hides the hints.
    /// </summary>
    private bool m_bLimitedMode;

    /// <summary>
    /// Adds unscaled frame time on each time-change callback; Search runs and resets it once it
    /// reaches 1.1.
    /// </summary>
    private float m_fSearchTimer;

    /// <summary>
    /// Fast-travel state: CanReachDestination or SetupFarTravel fills the target and distance, the
    /// remaining time counts down from the start value, and the wait flag holds completion while
    /// areas load.
    /// </summary>
    private Transform m_tFastTravelTarget;
    private float m_fFastTravelDistance;
    private float m_fFastTravelTime;
    private float m_fFastTravelTimeStart;
    private bool m_bFastTravellingNow = false;
    private bool m_bMustWaitForMultiSceneManager = false;
    private float m_fFastTravelFuelUsage;

    private Player m_Player;
    private ControllerNavigation m_cnLegend;
    private ControllerNavigation m_cnSelectedPlot;
    private ControllerNavigation m_cnIdleFarm;

    /// <summary>
    /// Discovered hidden and fast-travel rects; AddToDiscoveredPoints keeps it free of duplicates,
    /// and its order is the order written by SaveInformation.
    /// </summary>
    List<RectTransform> m_FoundPoints = new List<RectTransform>();

    private FastTravelMode m_iFastTravelMode;

    private GUIProgressBar m_GuiProgressBar;
    private RectTransform m_SelectedTeklaMarker;

    /// <summary>
    /// Subscribes to time changes, hides all undiscovered markers, builds one icon set per plot
    /// area, and wires the legend switches to marker show/hide calls. The legend list must have
    /// children named "Tekla", "Traps", "Animals" and "Player" with a LegendLabel, or the Find
    /// calls return null.
    /// </summary>
    public override void StartInit()
    {
        base.StartInit();

        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        // Everything starts hidden; discovery and LoadInformation switch each rect back on later.
        foreach (RectTransform rt in m_rtHidden)
        {
            rt.gameObject.SetActive(false);
        }

        foreach (RectTransform rt in m_rtFastTravel)
        {
            rt.gameObject.SetActive(false);
        }

        m_GuiProgressBar = GUIProgressBar.Instance;

        m_Blackness.SetActive(false);

        m_Player = Player.Instance;

        // GetComponentsInChildren without includeInactive only returns active plot areas, so
        // inactive ones get no icon set.
        PlotArea[] areas = PlotAreaManager.Instance.gameObject.GetComponentsInChildren<PlotArea>();
        foreach (PlotArea pa in areas)
        {
            GameObject iconSet = Instantiate(m_AreaIconSetPrefab);
            iconSet.name = pa.name;
            iconSet.transform.SetParent(m_tAreaIconSetsParent, false);

            Vector3 vWorldCenter = pa.GetWorldCenter();

            // Same mapping as WorldPosToMapPos, applied to the area's world center.
            float fPosX = vWorldCenter.x * m_fWorldPosMulX;
            float fPosY = vWorldCenter.z * m_fWorldPosMulY;
            iconSet.GetComponent<GUIPlotAreaSet>().Init(pa, new Vector2(fPosX, fPosY) + m_vPlayerPosOffset);
        }

        // The serialized reference becomes the shared instance only when no other instance was
        // registered first.
        if (global::TeklaMarkers.Instance == null)
        {
            global::TeklaMarkers.Instance = _teklaMarkers;
        }

        // These two events let a trip that ends during area loading wait until loading is done.
        MultiSceneManager.Instance.OnLoadingStartedEvent += OnAreaLodingStarted;
        MultiSceneManager.Instance.OnAreaLodingDoneEvent += OnAreaLoadingFinished;

        SwitchManager teklaSwitch = _legendList.Find("Tekla").GetComponent<LegendLabel>().GetSwitchManager;
        teklaSwitch.OnEvents.AddListener(_teklaMarkers.ShowMarkers);
        teklaSwitch.OffEvents.AddListener(_teklaMarkers.HideMarkers);

        SwitchManager trapsSwitch = _legendList.Find("Traps").GetComponent<LegendLabel>().GetSwitchManager;
        trapsSwitch.OnEvents.AddListener(_animalsTrapMarkers.ShowTrapMarkers);
        trapsSwitch.OffEvents.AddListener(_animalsTrapMarkers.HideTrapMarkers);

        SwitchManager animalSwitch = _legendList.Find("Animals").GetComponent<LegendLabel>().GetSwitchManager;
        animalSwitch.OnEvents.AddListener(_animalsTrapMarkers.ShowAnimalsMarkers);
        animalSwitch.OffEvents.AddListener(_animalsTrapMarkers.HideAnimalsMarkers);

        SwitchManager playerMarker = _legendList.Find("Player").GetComponent<LegendLabel>().GetSwitchManager;
        playerMarker.OnEvents.AddListener(_personalMarker.ShowMarker);
        playerMarker.OffEvents.AddListener(_personalMarker.HideMarker);

        // Each Init runs on the first matching component found under this window.
        transform.GetComponentInChildren<AnimalsAndTrapsMarkers>().Init();
        transform.GetComponentInChildren<PersonalMarker>().Init();

        // The enabled state of these three components acts as the gamepad focus: while any is
        // enabled, sticks navigate that panel instead of moving the map, and OnCancel backs out of
        // it.
        m_cnLegend = _mapLegend.GetComponent<ControllerNavigation>();
        m_cnSelectedPlot = m_SelectedArea.GetComponent<ControllerNavigation>();
        m_cnIdleFarm = _idleFarmPanel.GetComponent<ControllerNavigation>();
    }

    /// <summary>
    /// Resets transient UI, applies per-mode marker visibility, refreshes plot areas and subscribes
    /// to gamepad actions; Close removes those handlers, so Open and Close are expected in pairs.
    /// </summary>
    public override void Open()
    {
        base.Open();

        m_rtMarkerInfo.gameObject.SetActive(false);

        // Clears any pending trip confirmation and target left from an earlier opening.
        OnCancelFastTravel();

        // Passing null hides the selected-area and idle farm panels and all farm size icons.
        OnPlotAreaSelected(null);

        _mapLegend.ShowCancelHint(false);
        m_SelectedAreaCancelHint.SetActive(false);

        // All gamepad panels start unfocused, so sticks and triggers drive the map at first.
        m_cnLegend.enabled = false;
        m_cnSelectedPlot.enabled = false;
        m_cnIdleFarm.enabled = false;

        if (m_iMode == Mode.MayorMap)
        {
            // Mayor mode always shows areas, whatever the toggle held before.
            m_ShowAreasToggle.isOn = true;
            OnShowAreas(true);

            _mapLegend.gameObject.SetActive(false);
            _teklaMarkers.HideMarkers();
            _animalsTrapMarkers.HideAnimalsMarkers();
            _animalsTrapMarkers.HideTrapMarkers();
            _personalMarker.HideMarker();

            _allIdleFarmsPanel.SetActive(false);
        }
        else if (m_iMode == Mode.PlayerMap)
        {
            _mapLegend.gameObject.SetActive(true);

            // Player mode restores each marker group from its legend switch, because the other
            // modes show or hide them regardless of the switches.
            LegendLabel teklaLegend = _legendList.Find("Tekla").GetComponent<LegendLabel>();
            if (teklaLegend.GetSwitchManager.isOn)
            {
                _teklaMarkers.ShowMarkers();
            }
            else
            {
                _teklaMarkers.HideMarkers();
            }
            teklaLegend.GetSwitchManager.Refresh();

            LegendLabel trapsLegend = _legendList.Find("Traps").GetComponent<LegendLabel>();
            if (trapsLegend.GetSwitchManager.isOn)
            {
                _animalsTrapMarkers.ShowTrapMarkers();
            }
            else
            {
                _animalsTrapMarkers.HideTrapMarkers();
            }
            trapsLegend.GetSwitchManager.Refresh();

            LegendLabel animalsLegend = _legendList.Find("Animals").GetComponent<LegendLabel>();
            if (animalsLegend.GetSwitchManager.isOn)
            {
                _animalsTrapMarkers.ShowAnimalsMarkers();
            }
            else
            {
                _animalsTrapMarkers.HideAnimalsMarkers();
            }
            animalsLegend.GetSwitchManager.Refresh();

            LegendLabel playerLegend = _legendList.Find("Player").GetComponent<LegendLabel>();
            if (playerLegend.GetSwitchManager.isOn)
            {
                _personalMarker.ShowMarker();
            }
            else
            {
                _personalMarker.HideMarker();
            }
            playerLegend.GetSwitchManager.Refresh();

            // The summary's this-year figure is green when above last year, red when below and
            // white when equal, e.g. 120 against 100 is green.
            if (PlotAreaManager.Instance.IsAnyAreaUpgradedToIdleFarm())
            {
                _allIdleFarmsPanel.SetActive(true);

                (int avarageEarningsThisYear, int avarageEarningsLastYear) = PlotAreaManager.Instance.GetAvarageEarningsThisYearAndLastYear();
                _allFarmAvarageYear.text = avarageEarningsThisYear.ToString();
                _allFarmAvarageLastYear.text = avarageEarningsLastYear.ToString();
                if (avarageEarningsThisYear > avarageEarningsLastYear)
                    _allFarmAvarageYear.color = new Color(0.14f, 0.82f, 0.28f);
                else if (avarageEarningsThisYear < avarageEarningsLastYear)
                    _allFarmAvarageYear.color = new Color(0.82f, 0.15f, 0.14f);
                else
                    _allFarmAvarageYear.color = Color.white;
            }
            else
            {
                _allIdleFarmsPanel.SetActive(false);
            }
        }
        else if (m_iMode == Mode.RecoveryMap)
        {
            // Recovery mode always shows the recovery markers, ignoring the legend.
            _mapLegend.gameObject.SetActive(false);

            _teklaMarkers.ShowMarkers();
            _animalsTrapMarkers.HideAnimalsMarkers();
            _animalsTrapMarkers.HideTrapMarkers();
            _personalMarker.HideMarker();

            _allIdleFarmsPanel.SetActive(false);
        }

        m_ShowAreasToggle.Refresh();

        PlotAreaManager.Instance.RefreshAllAreas();
        PlotAreaManager.Instance.Refresh();

        // Area icons follow ShowAreas, which keeps its value between openings except when mayor
        // mode forces it on.
        m_tAreaIconSetsParent.gameObject.SetActive(ShowAreas);
        RefreshPlotAreasIcons();

        SetupGeneralInfo(false, "", "");

        ControllerSupport.Instance.OnConfirmActionEvent += OnGamepadConfirm;
        ControllerSupport.Instance.OnCancelActionEvent += OnCancel;
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnLeftBumper;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnRightBumper;
    }

    /// <summary>
    /// Deselects areas, drops the gamepad handlers and leaves any focused gamepad panel. The null
    /// checks cover a Close that comes before StartInit cached the components.
    /// </summary>
    public override void Close()
    {
        base.Close();

        if (PlotAreaManager.Instance)
        {
            PlotAreaManager.Instance.DeselectAllAreas();
        }

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnConfirmActionEvent -= OnGamepadConfirm;
            ControllerSupport.Instance.OnCancelActionEvent -= OnCancel;
            ControllerSupport.Instance.OnLeftBumperActionEvent -= OnLeftBumper;
            ControllerSupport.Instance.OnRightBumperActionEvent -= OnRightBumper;
        }

        // OnCancel is called only while a panel is focused, so it takes a deactivation branch
        // instead of its final branch, which would call Close again.
        if ((m_cnLegend != null && m_cnLegend.enabled) || (m_cnIdleFarm != null && m_cnIdleFarm.enabled) || (m_cnSelectedPlot != null && m_cnSelectedPlot.enabled))
        {
            OnCancel();
        }
    }

    /// <summary>
    /// Skips everything while paused. During a trip it only advances the progress bar and clock;
    /// with the trip confirmation open, only the clock. Otherwise it applies zoom and pan input,
    /// clamps pan, places and rotates the player arrow, rescales markers, finds the hovered marker
    /// and handles a mouse click.
    /// </summary>
    private void Update()
    {
        if (GameManager.Instance.CurrentGameState == GameState.Paused)
        {
            return;
        }

        if (m_bFastTravellingNow)
        {
            // Progress is the fraction of time used, e.g. start 600 and remaining 150 gives 1 -
            // 0.25 = 0.75.
            m_GuiProgressBar.SetAmount(1f - (m_fFastTravelTime / m_fFastTravelTimeStart));

            m_Date.text = TimeController.Instance.GetCurrentDateName();
            m_Time.text = TimeController.Instance.GetCurrentTimeName();

            return;
        }

        if (m_FastTravelConfirmation.activeSelf)
        {
            m_Date.text = TimeController.Instance.GetCurrentDateName();
            m_Time.text = TimeController.Instance.GetCurrentTimeName();
            return;
        }

        // While the mouse is over the dropdown, scrolling is left to it; pan clamping and
        // everything after still run.
        if (_dropdown.GetIsMouseInDropdown == false)
        {
            float fZoom = 0f;
            m_vPan = Vector2.zero;

            float fZoomRate;
            if (ControllerSupport.Instance.IsActive())
            {
                fZoomRate = m_fZoomRateController;

                // Map input is read only when no gamepad panel is focused.
                if (!m_cnLegend.enabled && !m_cnSelectedPlot.enabled && !m_cnIdleFarm.enabled)
                {
                    fZoom = ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_Triggers);

                    // Both sticks add together; the horizontal sum is negated and the vertical is
                    // not.
                    m_vPan.x = -ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_R_H) - ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
                    m_vPan.y = ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_R_V) + ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_V);

                    // The X button flips area display and resyncs the toggle graphic.
                    if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_X))
                    {
                        OnShowAreas(!ShowAreas);
                        m_ShowAreasToggle.Refresh();
                    }
                }

                _mapLegend.RefreshHighlights();
            }
            else
            {
                fZoom = Input.GetAxis("Mouse ScrollWheel");
                fZoomRate = m_fZoomRate;

                // Mouse pans only while the left or middle button is held, using the raw mouse
                // axes times m_fPanRate.
                if (Input.GetMouseButton(0) || Input.GetMouseButton(2))
                {
                    m_vPan.x = Input.GetAxis("Mouse X");
                    m_vPan.y = Input.GetAxis("Mouse Y");
                }
            }



            // Zoom is additive on a uniform scale, then clamped into [m_fMinScale, m_fMaxScale] by
            // checking X only, e.g. 9.95 + 0.1 is set back to 10.
            m_rtMapZoom.localScale = m_rtMapZoom.localScale + Vector3.one * fZoom * fZoomRate;
            if (m_rtMapZoom.localScale.x > m_fMaxScale)
            {
                m_rtMapZoom.localScale = Vector3.one * m_fMaxScale;
            }
            else if (m_rtMapZoom.localScale.x < m_fMinScale)
            {
                m_rtMapZoom.localScale = Vector3.one * m_fMinScale;
            }


            m_rtMapPan.anchoredPosition = m_rtMapPan.anchoredPosition + m_vPan * m_fPanRate;

            // Icon sets are rescaled only when zoom really changed, since their scale and their
            // visibility at zoom 6 depend on it.
            if (ShowAreas)
            {
                // don't refresh only if the scale is the same
                if (Mathf.Abs(fZoom) > 0.01f)
                {
                    RefreshPlotAreasIcons();
                }
            }
        }

        // Clamping runs every unpaused frame even when input was skipped, so pans set elsewhere,
        // such as by ShowMarker, are also bounded.
        Vector3 anchoredPosition3 = m_rtMapPan.anchoredPosition;

        // With m_fMaxScale 10 and scale 5.5 the curve is read at (5.5 - 1) / 9 = 0.5, and the pan
        // X is held within plus or minus that value.
        float panClampX = m_acPanClampXByZoom.Evaluate((m_rtMapZoom.localScale.x - 1f) / (m_fMaxScale - 1f));
        if (anchoredPosition3.x < -panClampX)
        {
            anchoredPosition3.x = -panClampX;
        }
        else if (anchoredPosition3.x > panClampX)
        {
            anchoredPosition3.x = panClampX;
        }

        float panClampY = m_acPanClampYByZoom.Evaluate((m_rtMapZoom.localScale.x - 1f) / (m_fMaxScale - 1f));
        if (anchoredPosition3.y < -panClampY)
        {
            anchoredPosition3.y = -panClampY;
        }
        else if (anchoredPosition3.y > panClampY)
        {
            anchoredPosition3.y = panClampY;
        }

        m_rtMapPan.anchoredPosition = anchoredPosition3;

        // Updated before marker scaling and hover detection so both use this frame's arrow.
        RefreshPlayerPosition();

        // World yaw is negated for the UI Z rotation because positive yaw turns clockwise seen
        // from above while positive UI Z rotation turns counterclockwise on screen.
        m_vPlayerEuler.z = -m_Player.transform.eulerAngles.y;

        m_rtPlayer.eulerAngles = m_vPlayerEuler;
        m_rtPlayer.Rotate(Vector3.forward * m_fPlayerAngleOffset);

        m_rtPlayer.localScale = m_fPlayerPosScaleMul * Vector3.one * (1f / m_rtMapZoom.localScale.x);

        // Array and list markers are rescaled only while active; the personal marker is rescaled
        // every frame.
        UpdateScaleOfMarkers(m_rtMarkers);
        UpdateScaleOfMarkers(m_rtHidden);
        UpdateScaleOfMarkers(m_rtFastTravel);
        UpdateScaleOfMarkers(_teklaMarkers.GetListOfMarkers);
        UpdateScaleOfMarkers(_animalsTrapMarkers.GetAllMarkers);
        UpdateScaleMarker(_personalMarker.GetMarker);

        CheckForMarker();

        // Acts on button release, and never in limited mode.
        if (Input.GetMouseButtonUp(0) && !m_bLimitedMode)
        {
            OnMarkerClicked();
        }

        m_Date.text = TimeController.Instance.GetCurrentDateName();
        m_Time.text = TimeController.Instance.GetCurrentTimeName();

        m_Money.text = "" + m_Player.GetMoney;
    }

    /// <summary>
    /// In player mode a found fast-travel marker is checked in order: too tired, damaged tractor,
    /// not enough fuel, then CheckForTravel; the first failure speaks a line and stops.
    /// CanReachDestination must run before CheckForTravel because it stores the target that the
    /// distance check reads. In recovery mode a recovery marker opens the confirmation; mayor mode
    /// does nothing.
    /// </summary>
    private void OnMarkerClicked()
    {
        if (m_iMode == Mode.PlayerMap)
        {
            if (CheckForFastTravelMarker())
            {
                if (m_Player.GetComponent<Physiology>().IsTooTiredToTravel)
                {
                    m_Player.SpeakAbility.Speak("FastTravel_TooTired");
                }
                else if (IsVehicleDamaged())
                {
                    m_Player.SpeakAbility.Speak("FastTravel_VehicleDamaged");
                }
                else if (!CanReachDestination(m_Hovered))
                {
                    m_Player.SpeakAbility.Speak("FastTravel_LowFuel");
                }
                else
                {
                    if (CheckForTravel(m_Hovered))
                    {
                        SetupFastTravel(m_Hovered);
                    }
                }
            }
        }
        else if (m_iMode == Mode.RecoveryMap)
        {
            if (CheckForRecovery(m_Hovered))
            {
                SetupRecovery(m_Hovered);
            }
        }
    }

    /// <summary>
    /// List overload; active markers take the player arrow's scale.
    /// </summary>
    private void UpdateScaleOfMarkers(List<RectTransform> rects)
    {
        foreach (RectTransform rt in rects)
        {
            if (rt.gameObject.activeSelf)
            {
                rt.localScale = m_rtPlayer.localScale;
            }
        }
    }

    /// <summary>
    /// Array overload of the same rule.
    /// </summary>
    private void UpdateScaleOfMarkers(RectTransform[] rects)
    {
        foreach (RectTransform rt in rects)
        {
            if (rt.gameObject.activeSelf)
            {
                rt.localScale = m_rtPlayer.localScale;
            }
        }
    }

    /// <summary>
    /// No active check here, unlike the other two overloads.
    /// </summary>
    private void UpdateScaleMarker(RectTransform rect)
    {
        rect.localScale = m_rtPlayer.localScale;
    }

    /// <summary>
    /// Height is ignored: world X feeds map X and world Z feeds map Y, then the offset is added.
    /// </summary>
    public Vector2 WorldPosToMapPos(Vector3 worldPos)
    {
        Vector2 v = Vector2.zero;
        v.x = worldPos.x * m_fWorldPosMulX;
        v.y = worldPos.z * m_fWorldPosMulY;

        v += m_vPlayerPosOffset;

        return v;
    }

    /// <summary>
    /// Runs every frame in Update and before each Search so distances use a current arrow.
    /// </summary>
    private void RefreshPlayerPosition()
    {
        m_rtPlayer.anchoredPosition = WorldPosToMapPos(m_Player.transform.position);
    }

    /// <summary>
    /// Returns the pointer's position as a fraction of the plot area overlay, with (0,0) at its
    /// lower-left corner and (1,1) at its upper-right. With a gamepad the screen center is used and
    /// values outside 0..1 mean the center is off the overlay. With a mouse the result comes only
    /// from a UI raycast that hits the overlay, and is zero otherwise.
    /// </summary>
    public Vector2 PickMapArea()
    {
        Vector3 mousePos;
        if (ControllerSupport.Instance.IsActive())
        {
            mousePos = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        }
        else
        {
            mousePos = Input.mousePosition;
        }

        Vector3[] corners = new Vector3[4];
        PlotAreasOverlayRT.GetWorldCorners(corners);

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so entries 0 and 2
        // span the overlay, e.g. X from 100 to 900 with the pointer at 500 gives 0.5.
        float pracaWidthOnScreen = corners[2].x - corners[0].x;
        float pracaHeightOnScreen = corners[2].y - corners[0].y;

        float xRatio = (mousePos.x - corners[0].x) / pracaWidthOnScreen;
        float yRatio = (mousePos.y - corners[0].y) / pracaHeightOnScreen;

        if (ControllerSupport.Instance.IsActive())
        {
            return new Vector2(xRatio, yRatio);
        }

        PointerEventData cursor = new PointerEventData(EventSystem.current)
        {
            pointerId = -1,
        };
        cursor.position = Input.mousePosition;

        // Create a list to receive all results
        List<RaycastResult> results = new List<RaycastResult>();

        // Raycast in the position of the mouse on the canvas
        EventSystem.current.RaycastAll(cursor, results);

        for (int i = 0; i < results.Count; i++) // Loop through all results and check their T.gameObject
        {

            // Only a hit on the overlay itself counts; a marker above it stops no result but is
            // skipped.
            if (results[i].gameObject.GetComponent<RectTransform>() == PlotAreasOverlayRT) // If GameObject is a particular ui
            {
                Vector3 mousePos2 = results[i].screenPosition;

                Vector3[] corners2 = new Vector3[4];
                PlotAreasOverlayRT.GetWorldCorners(corners2);

                float pracaWidthOnScreen2 = corners2[2].x - corners2[0].x;
                float pracaHeightOnScreen2 = corners2[2].y - corners2[0].y;

                float xRatio2 = (mousePos2.x - corners2[0].x) / pracaWidthOnScreen2;
                float yRatio2 = (mousePos2.y - corners2[0].y) / pracaHeightOnScreen2;

                return new Vector2(xRatio2, yRatio2);
            }
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Sets m_Hovered from the crosshair on gamepad, or from the first UI raycast result that
    /// IsMyMarker accepts on mouse, then shows or hides the name label.
    /// </summary>
    private void CheckForMarker()
    {
        m_Hovered = null;

        if (ControllerSupport.Instance.IsActive())
        {
            m_Hovered = CheckForMarkerUsingCrosshair();
        }
        else
        {
            PointerEventData cursor = new PointerEventData(EventSystem.current)
            {
                pointerId = -1,
            };
            cursor.position = Input.mousePosition;

            // Create a list to receive all results
            List<RaycastResult> results = new List<RaycastResult>();

            // Raycast in the position of the mouse on the canvas
            EventSystem.current.RaycastAll(cursor, results);

            for (int i = 0; i < results.Count; i++) // Loop through all results and check their T.gameObject
            {
                RectTransform marker = results[i].gameObject.GetComponent<RectTransform>();

                if ((marker != null) && (IsMyMarker(marker)))
                {
                    m_Hovered = marker;
                    break;
                }
            }
        }

        if (m_Hovered)
        {
            string sMarkerName = m_Hovered.name;
            // Recovery markers share one label; others use the name up to the first underscore
            // with a "Map_" prefix, e.g. "Well_2" looks up "Map_Well".
            if (_teklaMarkers.GetListOfMarkers.Contains(m_Hovered))
            {
                m_MarkerName.text = LocalizedTexts.Get("RecoveryTarget");
            }
            else
            {
                if (sMarkerName.Contains("_"))
                {
                    sMarkerName = sMarkerName.Substring(0, sMarkerName.IndexOf("_"));
                }

                m_MarkerName.text = LocalizedTexts.Get("Map_" + sMarkerName);
            }

            m_rtMarkerInfo.gameObject.SetActive(true);
            m_rtMarkerInfo.position = m_Hovered.position + Vector3.up * m_fMarkerNameOffsetY;
        }
        else
        {
            m_rtMarkerInfo.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// True for any rect in the three marker arrays or the personal marker; recovery markers count
    /// only in recovery mode.
    /// </summary>
    private bool IsMyMarker(RectTransform marker)
    {
        foreach (RectTransform m in m_rtMarkers)
        {
            if (m == marker)
                return true;
        }

        foreach (RectTransform m in m_rtHidden)
        {
            if (m == marker)
                return true;
        }

        foreach (RectTransform m in m_rtFastTravel)
        {
            if (m == marker)
                return true;
        }

        if (marker == _personalMarker.GetMarker)
            return true;

        if (m_iMode == Mode.RecoveryMap)
        {
            foreach (RectTransform rt in _teklaMarkers.GetListOfMarkers)
            {
                if (rt == marker)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The rect named "PersonalMarker" always qualifies; any other must be both discovered and in
    /// the fast-travel array. Null returns false.
    /// </summary>
    private bool IsFastTravelMarker(RectTransform marker)
    {
        if (marker != null && marker.name == "PersonalMarker")
        {
            return true;
        }

        if (m_FoundPoints.Contains(marker))
        {
            foreach (RectTransform rt in m_rtFastTravel)
            {
                if (rt == marker)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first m_rtMarkers entry with that exact name, or null.
    /// </summary>
    private RectTransform GetMarkerByName(string sName)
    {
        foreach (RectTransform rt in m_rtMarkers)
        {
            if (rt.name == sName)
                return rt;
        }

        return null;
    }

    /// <summary>
    /// Opens the map at maximum zoom with the marker centered by panning to its negated anchored
    /// position; Update's clamp can then pull the view back inside the pan bounds. An unknown name
    /// only logs an error.
    /// </summary>
    public void ShowMarker(string sMarkerName)
    {
        RectTransform marker = GetMarkerByName(sMarkerName);
        if (marker != null)
        {
            Open();

            m_rtMapZoom.localScale = Vector3.one * m_fMaxScale;

            Vector3 vPosMarker = marker.anchoredPosition;
            m_rtMapPan.anchoredPosition = new Vector3(-vPosMarker.x, -vPosMarker.y, vPosMarker.z);
        }
        else
        {
            Debug.LogError("Error: no marker '" + sMarkerName + "' on map UI");
        }
    }

    /// <summary>
    /// Called on each game time change. During a trip, the game time step in seconds is taken off
    /// the remaining time and the trip completes at zero or below. Otherwise real unscaled frame
    /// time is summed toward the 1.1 threshold that triggers Search, except in limited mode.
    /// </summary>
    public void TimeHasChanged(DateTime time)
    {
        if (m_bFastTravellingNow)
        {
            TimeSpan deltaTime = TimeController.Instance.DeltaTimeSpan;
            m_fFastTravelTime -= (float)deltaTime.TotalSeconds;

            if (m_fFastTravelTime <= 0f)
            {
                OnFastTravelCompleted();
            }
        }
        else if (!m_bLimitedMode)
        {
            m_fSearchTimer += Time.unscaledDeltaTime;
            if (m_fSearchTimer >= 1.1f)
            {
                Search();
            }
        }
    }

    /// <summary>
    /// Reveals every undiscovered hidden or fast-travel marker whose UI position is within
    /// _distReqToDiscover of the player arrow.
    /// </summary>
    private void Search()
    {
        m_fSearchTimer = 0f;

        RefreshPlayerPosition();

        foreach (RectTransform rt in m_rtHidden)
        {
            if (!m_FoundPoints.Contains(rt) && Vector3.Distance(rt.position, m_rtPlayer.position) < _distReqToDiscover)
            {
                OnHiddenUncovered(rt);
            }
        }

        foreach (RectTransform rt in m_rtFastTravel)
        {
            if (!m_FoundPoints.Contains(rt) && Vector3.Distance(rt.position, m_rtPlayer.position) < _distReqToDiscover)
            {
                OnFastTravelUncovered(rt);
            }
        }
    }

    /// <summary>
    /// Does nothing while a save is loading, so the marker stays undiscovered. Otherwise it shows
    /// the marker, records it, posts a "found" message using the same underscore-trimmed "Map_"
    /// name as the hover label, and checks the explorer achievement.
    /// </summary>
    private void OnHiddenUncovered(RectTransform rt)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }

        rt.gameObject.SetActive(true);
        AddToDiscoveredPoints(rt);

        string markerName = rt.name;
        if (markerName.Contains("_"))
        {
            markerName = rt.name.Substring(0, rt.name.IndexOf("_"));
        }
        GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("YouHaveFound") + ": " + LocalizedTexts.Get("Map_" + markerName));

        CheckExplorerAchievement();
    }

    /// <summary>
    /// Looks up the scene transform named like the marker under the "FastTravelSystem" object,
    /// storing it and its distance from the player. Fuel is checked for the first of tractor,
    /// motorcycle or harvester the player is driving, e.g. 0.001 per unit over 2000 units needs 2;
    /// other modes always pass. A missing transform logs and returns false.
    /// </summary>
    private bool CanReachDestination(RectTransform targetMarker)
    {
        Transform target = Utils.FindTransform(GameObject.Find("FastTravelSystem").transform, targetMarker.name);
        if (target != null)
        {
            m_tFastTravelTarget = target;
            m_fFastTravelDistance = Vector3.Distance(m_tFastTravelTarget.position, m_Player.transform.position);

            TractorDrivingActivity da = m_Player.GetComponent<TractorDrivingActivity>();
            MotorcycleDrivingActivity mda = m_Player.GetComponent<MotorcycleDrivingActivity>();
            HarvesterDrivingActivity hda = m_Player.GetComponent<HarvesterDrivingActivity>();
            if (da != null)
            {
                float fFuelNeeded = m_fTractorFuelUsage * m_fFastTravelDistance;
                return da.Tractor.GetFuel() >= fFuelNeeded;
            }
            else if (mda != null)
            {
                float fFuelNeeded = m_fMotorFuelUsage * m_fFastTravelDistance;
                return mda.Motor.GetFuel() >= fFuelNeeded;
            }
            else if (hda != null)
            {
                float fFuelNeeded = m_fHarvesterFuelUsage * m_fFastTravelDistance;
                return hda.Harvester.GetFuel() >= fFuelNeeded;
            }

            return true;
        }
        else
        {
            Debug.LogError("Fast travel ERROR: There is no point '" + targetMarker + "' in FastTravelSystem hierarchy");
            return false;
        }
    }

    /// <summary>
    /// Only a driven tractor can block travel as damaged.
    /// </summary>
    private bool IsVehicleDamaged()
    {
        TractorDrivingActivity tdActivity = m_Player.GetComponent<TractorDrivingActivity>();

        return tdActivity != null && tdActivity.Tractor.IsDamaged();
    }

    /// <summary>
    /// Refuses while pulling a cart, when the stored target is within m_fMinDistanceToTravel, when
    /// the current activity forbids fast travel, or when sailing to any target not named "Harbor".
    /// Each refusal speaks its own line.
    /// </summary>
    private bool CheckForTravel(RectTransform targetMarker)
    {
        if (m_Player.GetComponent<CartPullingActivity>() != null)
        {
            m_Player.SpeakAbility.Speak("FastTravel_CartPulling");
            return false;
        }

        Transform target = Utils.FindTransform(GameObject.Find("FastTravelSystem").transform, targetMarker.name);
        if (target != null && Vector3.Distance(m_tFastTravelTarget.position, m_Player.transform.position) <= m_fMinDistanceToTravel)
        {
            m_Player.SpeakAbility.Speak("FastTravel_AlreadyHere");
            return false;
        }

        Activity activity = m_Player.GetComponent<Activity>();
        if (activity != null)
        {
            if (!activity.CanFastTravelNow())
            {
                m_Player.SpeakAbility.Speak("FastTravel_WrongActivity");
                return false;
            }

            if (activity.GetType() == typeof(SailBoatActivity) && target.name != "Harbor")
            {
                m_Player.SpeakAbility.Speak("FastTravel_WrongActivity");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Opens the confirmation and fills in mode, time and fuel. Mode checks run in sequence and
    /// each match overrides earlier ones, so the last matching check wins, e.g. a custom-travel
    /// activity that is also a motorcycle ends as Motorcycle. Time is distance / speed * TimeScale,
    /// e.g. 550 units on foot at 5.5 with a movement multiplier of 1 and TimeScale 60 gives 6000.
    /// </summary>
    private void SetupFastTravel(RectTransform targetMarker)
    {
        m_FastTravelConfirmation.gameObject.SetActive(true);

        Transform target = Utils.FindTransform(GameObject.Find("FastTravelSystem").transform, targetMarker.name);
        if (target != null)
        {
            m_tFastTravelTarget = target;
            m_fFastTravelDistance = Vector3.Distance(m_tFastTravelTarget.position, m_Player.transform.position);

            m_iFastTravelMode = FastTravelMode.OnFoot;

            if (m_Player.GetComponent<TractorDrivingActivity>() != null)
            {
                m_iFastTravelMode = FastTravelMode.Tractor;

                m_fFastTravelFuelUsage = m_fTractorFuelUsage * m_fFastTravelDistance;
            }
            if (m_Player.GetComponent<RidingBikeActivity>() != null)
            {
                m_iFastTravelMode = FastTravelMode.Bicycle;
            }
            if (m_Player.GetComponent<SailBoatActivity>())
            {
                m_iFastTravelMode = FastTravelMode.Boat;
            }

            Activity activity = m_Player.GetComponent<Activity>();
            if (activity != null && activity.IsCustomFastTravel())
            {
                m_iFastTravelMode = FastTravelMode.PlayerActivity;
            }

            MotorcycleDrivingActivity mda = m_Player.GetComponent<MotorcycleDrivingActivity>();
            if (mda != null)
            {
                m_fFastTravelFuelUsage = m_fMotorFuelUsage * m_fFastTravelDistance;
                m_iFastTravelMode = FastTravelMode.Motorcycle;
            }

            if (m_Player.GetComponent<RidingFPPActivity>() != null)
            {
                m_iFastTravelMode = FastTravelMode.AnimalRide;
            }

            CarryingActivity ca = m_Player.GetComponent<CarryingActivity>();
            if (ca != null)
            {
                m_iFastTravelMode = FastTravelMode.OnFootCarrying;
            }

            if (m_Player.GetComponent<HarvesterDrivingActivity>() != null)
            {
                m_fFastTravelFuelUsage = m_fHarvesterFuelUsage * m_fFastTravelDistance;
                m_iFastTravelMode = FastTravelMode.Harvester;
            }

            m_fFastTravelTime = m_fFastTravelTimeStart = m_fFastTravelDistance / GetTravelSpeed(m_iFastTravelMode) * TimeController.Instance.TimeScale;
            // Carrying and motorcycle keep their own speed for the time, but the move itself goes
            // through the activity's OnFastTravelTo.
            if (ca != null || mda != null)
            {
                m_iFastTravelMode = FastTravelMode.PlayerActivity;
            }

            Debug.Log("Distance to travel: " + m_fFastTravelDistance + ", time: " + m_fFastTravelTime + ", " + m_iFastTravelMode);


            m_FastTravelTime.text = LocalizedTexts.Get("FT_Time") + " " + Utils.TimeToStringHM2(m_fFastTravelTime);

            // The hint is shown only for plain walking.
            m_FastTravelFasterHint.SetActive(m_iFastTravelMode == FastTravelMode.OnFoot);
        }
        else
        {
            Debug.LogError("Fast travel ERROR: There is no point '" + targetMarker + "' in FastTravelSystem hierarchy");
            OnCancelFastTravel();
        }
    }

    /// <summary>
    /// True only when the marker is one of the recovery markers; null never matches.
    /// </summary>
    private bool CheckForRecovery(RectTransform targetMarker)
    {
        bool bRecoveryTarget = false;
        foreach (RectTransform rt in _teklaMarkers.GetListOfMarkers)
        {
            if (rt == targetMarker)
            {
                bRecoveryTarget = true;
                break;
            }
        }

        if (!bRecoveryTarget)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The stored marker is what OnConfirmRecovery passes to OnRecoveryEvent.
    /// </summary>
    private void SetupRecovery(RectTransform targetMarker)
    {
        m_SelectedTeklaMarker = targetMarker;

        m_RecoveryConfirmation.gameObject.SetActive(true);
    }

    /// <summary>
    /// Presses over the permissions panel or over any of this map's markers are ignored; any other
    /// left press picks a plot area.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        foreach (GameObject go in eventData.hovered)
        {
            if (go == m_Permissions)
            {
                return;
            }
            else if (IsMyMarker(go.GetComponent<RectTransform>()))
            {
                return;
            }
        }

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            PlotAreaManager.Instance.Pick();
        }
    }

    /// <summary>
    /// Same flow as OnHiddenUncovered with a generic message and no name lookup.
    /// </summary>
    private void OnFastTravelUncovered(RectTransform rt)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }

        rt.gameObject.SetActive(true);
        AddToDiscoveredPoints(rt);
        GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("FastTravelPointFound"));

        CheckExplorerAchievement();
    }

    /// <summary>
    /// Unlocks once the found count reaches all hidden plus fast-travel markers, e.g. 12 + 8 = 20;
    /// only those two kinds are ever added to the found list.
    /// </summary>
    private void CheckExplorerAchievement()
    {
        int iHiddenGoodCount = m_rtHidden.Length + m_rtFastTravel.Length;

        if (m_FoundPoints.Count >= iHiddenGoodCount)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.ZalesieExplorer);
        }
    }

    /// <summary>
    /// Ends ladder climbing, sets the travelling flag and blackness, then moves everything at once;
    /// the wait afterwards is game time passing in fast-travel mode, counted down by
    /// TimeHasChanged.
    /// </summary>
    public void OnConfirmFastTravel()
    {
        ClimbLadderActivity cla = m_Player.GetComponent<ClimbLadderActivity>();
        if (cla)
        {
            cla.EndActivity();
        }

        m_FastTravelConfirmation.SetActive(false);

        m_bFastTravellingNow = true;
        m_Blackness.SetActive(true);
        MoveToFastTravelDestination();

        TimeController.Instance.SetTimePassMode(TimePassMode.FastTravel);
    }

    /// <summary>
    /// Clearing the target also makes Close's cancel chain and Open start without a pending trip.
    /// </summary>
    public void OnCancelFastTravel()
    {
        m_FastTravelConfirmation.SetActive(false);

        m_tFastTravelTarget = null;
    }

    public void OnConfirmRecovery()
    {
        m_RecoveryConfirmation.SetActive(false);
        OnRecoveryEvent?.Invoke(m_SelectedTeklaMarker);
    }

    public void OnCancelRecovery()
    {
        m_RecoveryConfirmation.SetActive(false);
        m_SelectedTeklaMarker = null;
    }

    /// <summary>
    /// Shows or hides the overlay, permissions panel and icon sets together, and refreshes the plot
    /// area manager.
    /// </summary>
    public void OnShowAreas(bool bShow)
    {
        ShowAreas = bShow;

        m_rtPlotAreasOverlay.gameObject.SetActive(bShow);

        m_Permissions.SetActive(bShow);

        PlotAreaManager.Instance.Refresh();

        m_tAreaIconSetsParent.gameObject.SetActive(bShow);
    }

    /// <summary>
    /// A load started mid-trip holds completion until OnAreaLoadingFinished.
    /// </summary>
    private void OnAreaLodingStarted()
    {
        if (m_bFastTravellingNow)
        {
            m_bMustWaitForMultiSceneManager = true;
        }
    }

    /// <summary>
    /// If the timer already ran out while loading, the trip completes now; otherwise TimeHasChanged
    /// completes it later.
    /// </summary>
    private void OnAreaLoadingFinished()
    {
        if (m_bMustWaitForMultiSceneManager)
        {
            m_bMustWaitForMultiSceneManager = false;

            if (m_bFastTravellingNow && m_fFastTravelTime <= 0f)
            {
                OnFastTravelCompleted();
            }
        }
    }

    /// <summary>
    /// While loading is pending, time returns to normal but the travelling flag stays set, so
    /// OnAreaLoadingFinished can finish it. Otherwise all trip state is cleared, the bar is filled,
    /// the blackness hidden and the window closed.
    /// </summary>
    private void OnFastTravelCompleted()
    {
        if (m_bMustWaitForMultiSceneManager)
        {
            TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
            return;
        }

        m_bFastTravellingNow = false;
        m_bMustWaitForMultiSceneManager = false;
        m_tFastTravelTarget = null;
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
        m_GuiProgressBar.SetAmount(1f);
        m_Blackness.SetActive(false);
        Close();
    }

    private bool CheckForFastTravelMarker()
    {
        return IsFastTravelMarker(m_Hovered);
    }

    /// <summary>
    /// Returns true when nothing on the obstacle layer overlaps a box with half extents 1.5, 1, 4
    /// (3 by 2 by 8 units) at the target's position and rotation; triggers are ignored.
    /// </summary>
    private bool CheckForObstacles(Transform t)
    {
        Vector3 vExtents = new Vector3(1.5f, 1f, 4f);
        return Physics.OverlapBox(t.position, vExtents, t.rotation, Utils.ms_iLayerMask_FastTravelObstacle, QueryTriggerInteraction.Ignore).Length == 0;
    }

    /// <summary>
    /// Resets an equipped fishing rod, finds a clear landing spot, moves the player or vehicle and
    /// anything attached according to the mode, then places free-roaming animals behind the player.
    /// For targets not named with "Personal", the target is tried first, then its siblings with
    /// "_alt_1" and "_alt_2" suffixes; if all are blocked the original target is kept.
    /// </summary>
    private void MoveToFastTravelDestination()
    {
        Item clickedItem = m_Player.Inventory.EquippedItem;
        if (clickedItem)
        {
            FishingRod fr = clickedItem.GetComponent<FishingRod>();
            if (fr)
            {
                fr.CompleteRestart();
            }
        }

        Vector3 vOldPlayerPos = m_Player.transform.position;

        if (!m_tFastTravelTarget.name.Contains("Personal"))
        {
            if (!CheckForObstacles(m_tFastTravelTarget))
            {
                Transform t1_alt = m_tFastTravelTarget.parent.Find(m_tFastTravelTarget.name + "_alt_1");
                if (CheckForObstacles(t1_alt))
                {
                    m_tFastTravelTarget = t1_alt;
                }
                else
                {
                    Transform t2_alt = m_tFastTravelTarget.parent.Find(m_tFastTravelTarget.name + "_alt_2");
                    if (CheckForObstacles(t2_alt))
                    {
                        m_tFastTravelTarget = t2_alt;
                    }
                }
            }
        }

        // Animals in Normal mode are treated as free-roaming and travel along with the player.
        List<AIAnimal2_0> allAnimalAIs = Utils.FindAllObjectsOfTypeInScene<AIAnimal2_0>();
        List<AIAnimal2_0> freeRoaming = new List<AIAnimal2_0>();
        foreach (AIAnimal2_0 animalAI in allAnimalAIs)
        {
            if (animalAI.Mode == AIAnimal2_0.SystemMode.Normal)
            {
                freeRoaming.Add(animalAI);
            }
        }

        if (m_iFastTravelMode == FastTravelMode.OnFoot)
        {
            m_Player.transform.position = m_tFastTravelTarget.position;
            m_Player.transform.rotation = m_tFastTravelTarget.rotation;

            // A small cart moves by the same offset as the player, with its loaded items, then is
            // set behind the player at its former distance, facing the same way.
            Vector3 vOffset = m_Player.transform.position - vOldPlayerPos;

            SmallCartDrivingActivity scdActivity = m_Player.GetComponent<SmallCartDrivingActivity>();
            if (scdActivity)
            {
                scdActivity.Cart.transform.position += vOffset;
                scdActivity.Cart.OffsetLoadedItems(vOffset);

                Vector3 vPlayerCartOffset = scdActivity.Cart.transform.position - m_Player.transform.position;
                scdActivity.Cart.transform.position = m_Player.transform.position - m_Player.transform.forward * vPlayerCartOffset.magnitude;
                scdActivity.Cart.transform.forward = m_Player.transform.forward;
            }

            CameraController.Instance.Set(m_tFastTravelTarget);
        }
        else if (m_iFastTravelMode == FastTravelMode.Bicycle)
        {
            RidingBikeActivity rbActivity = m_Player.GetComponent<RidingBikeActivity>();

            // The offset is taken from the bike so a connected object keeps its relation to the
            // bike.
            vOldPlayerPos = rbActivity.Bike.transform.position;

            rbActivity.Bike.transform.position = m_tFastTravelTarget.position;
            rbActivity.Bike.transform.rotation = m_tFastTravelTarget.rotation;

            Vector3 vOffset = rbActivity.Bike.transform.position - vOldPlayerPos;

            GameObject goConnectedToBike = rbActivity.Bike.Connected;
            if (goConnectedToBike)
            {
                goConnectedToBike.transform.position += vOffset;

                SmallCart smallCart = goConnectedToBike.GetComponent<SmallCart>();
                if (smallCart)
                {
                    smallCart.OffsetLoadedItems(vOffset);
                }
            }

            if (goConnectedToBike)
            {
                // The connected object is then set straight behind the bike at its former distance
                // and aligned with it.
                Vector3 bikeToCartOffset = goConnectedToBike.transform.position - rbActivity.Bike.transform.position;
                goConnectedToBike.transform.position = rbActivity.Bike.transform.position - rbActivity.Bike.transform.forward * bikeToCartOffset.magnitude;
                goConnectedToBike.transform.forward = rbActivity.Bike.transform.forward;
            }
        }
        else if (m_iFastTravelMode == FastTravelMode.Tractor)
        {
            TractorDrivingActivity tractorDrivingActivity = m_Player.GetComponent<TractorDrivingActivity>();

            // Only position is set first; the heading is applied after fuel use so the attachment
            // offsets stay in the old frame until then.
            vOldPlayerPos = tractorDrivingActivity.Tractor.transform.position;

            tractorDrivingActivity.Tractor.transform.position = m_tFastTravelTarget.position;

            Vector3 vOffset = tractorDrivingActivity.Tractor.transform.position - vOldPlayerPos;


            tractorDrivingActivity.Tractor.ForcedStop();

            // A joint-connected trailer moves by the same offset and its rigidbody velocities are
            // zeroed.
            IJointConnectee connectee = tractorDrivingActivity.Tractor.Connectee;
            if (connectee != null)
            {
                connectee.GetMain().position += vOffset;
                connectee.Offset(vOffset);

                Rigidbody rigidbodyOfTrailer = connectee.GetMain().GetComponent<Rigidbody>();
                if (rigidbodyOfTrailer == null)
                    rigidbodyOfTrailer = connectee.GetMain().GetComponentInChildren<Rigidbody>();

                if (rigidbodyOfTrailer != null)
                {
                    Utils.ZeroRigidbody(rigidbodyOfTrailer);
                }
            }

            // Without a connectee, bodies on the tractor's spring joints move by the offset;
            // utility records whether each body's up axis pointed along the tractor's forward, so
            // its facing side can be kept after the tractor turns.
            SpringJoint[] aGetComponents = tractorDrivingActivity.Tractor.GetComponents<SpringJoint>();
            bool[] utility = null;
            if (connectee == null)
            {
                if (aGetComponents.Length != 0)
                {
                    utility = new bool[aGetComponents.Length];
                }
                for (int i = 0; i < aGetComponents.Length; i++)
                {
                    if (aGetComponents[i].connectedBody != null)
                    {
                        GameObject go = aGetComponents[i].connectedBody.gameObject;
                        go.transform.position += vOffset;
                        utility[i] = Vector3.Dot(go.transform.up, tractorDrivingActivity.Tractor.transform.forward) > 0f;
                    }
                }
            }

            tractorDrivingActivity.Tractor.UseFuel(m_fFastTravelFuelUsage);
            tractorDrivingActivity.Tractor.transform.forward = m_tFastTravelTarget.forward;

            // After the turn, the trailer is set straight behind the tractor at its former
            // distance, aligned with it.
            if (connectee != null)
            {
                Transform main = connectee.GetMain();

                Vector3 trailerStartOffset = main.position - tractorDrivingActivity.Tractor.transform.position;
                main.position = tractorDrivingActivity.Tractor.transform.position - tractorDrivingActivity.Tractor.transform.forward * trailerStartOffset.magnitude;
                main.forward = tractorDrivingActivity.Tractor.transform.forward;
            }
            else
            {
                for (int i = 0; i < aGetComponents.Length; i++)
                {
                    if (aGetComponents[i].connectedBody != null)
                    {
                        GameObject cart = aGetComponents[i].connectedBody.gameObject;

                        Vector3 cartStartOffset = cart.transform.position - tractorDrivingActivity.Tractor.transform.position;
                        // Spring-joint carts go behind the tractor at their former distance,
                        // shifted sideways by the joint anchor's X, with up set to plus or minus
                        // the tractor's forward as recorded.
                        cart.transform.position = tractorDrivingActivity.Tractor.transform.position - tractorDrivingActivity.Tractor.transform.forward * cartStartOffset.magnitude + tractorDrivingActivity.Tractor.transform.right * aGetComponents[i].anchor.x;
                        cart.transform.up = tractorDrivingActivity.Tractor.transform.forward * (utility[i] ? 1f : -1f);
                    }
                }
            }
        }
        else if (m_iFastTravelMode == FastTravelMode.PlayerActivity)
        {
            // The activity performs its own move to the target.
            Activity currentActivity = m_Player.GetComponent<Activity>();

            currentActivity.OnFastTravelTo(m_tFastTravelTarget);
        }
        else if (m_iFastTravelMode == FastTravelMode.AnimalRide)
        {
            // The ridden animal is taken out of the followers so it is not placed again behind the
            // player. Mounts with AIHorseV2_0 are teleported through MAnimal; others are moved
            // directly; anything joined to the mount moves by the same offset.
            GameObject goMount = m_Player.GetComponent<RidingFPPActivity>().ActivityTarget;

            AIAnimal2_0 hackAI = goMount.GetComponent<AIAnimal2_0>();
            if (hackAI != null)
            {
                freeRoaming.Remove(hackAI);
            }

            Vector3 vOldPos = goMount.transform.position;
            Vector3 vOffset = m_tFastTravelTarget.position - vOldPos;

            AIHorseV2_0 horseAI = goMount.GetComponent<AIHorseV2_0>();
            if (horseAI != null)
            {
                horseAI.GetComponent<MAnimal>().Teleport(horseAI.transform.position + vOffset);
                horseAI.transform.forward = m_tFastTravelTarget.forward;
            }
            else
            {
                goMount.transform.position += vOffset;
                goMount.transform.forward = m_tFastTravelTarget.forward;
            }

            IJointConnector jointConnector = goMount.GetComponent<IJointConnector>();
            if (jointConnector != null && jointConnector.IsConnected())
            {
                GameObject goConnected = jointConnector.GetConnected();
                goConnected.transform.position += vOffset;
            }

            if (jointConnector == null)
            {
                SpringJoint sj = goMount.GetComponent<SpringJoint>();
                if (sj != null)
                {
                    if (sj.connectedBody != null)
                    {
                        GameObject goConnectedBody = sj.connectedBody.gameObject;
                        goConnectedBody.transform.position += vOffset;
                    }
                }
            }
        }
        else if (m_iFastTravelMode == FastTravelMode.Boat)
        {
            // The boat always goes to the "Harbor_Boat" point, which also becomes the target, and
            // its forces are zeroed.
            Boat boat = m_Player.GetComponent<SailBoatActivity>().GetBoat;
            Transform boatSpawn = Utils.FindTransform(GameObject.Find("FastTravelSystem").transform, "Harbor_Boat");

            m_tFastTravelTarget = boatSpawn;
            boat.transform.position = boatSpawn.transform.position;
            boat.transform.rotation = boatSpawn.transform.rotation;
            boat.ZeroForces();
        }
        else if (m_iFastTravelMode == FastTravelMode.Harvester)
        {
            // The harvester jumps to the target, stops, pays fuel and faces the target's forward.
            HarvesterDrivingActivity harvesterDrivingActivity = m_Player.GetComponent<HarvesterDrivingActivity>();

            harvesterDrivingActivity.Harvester.transform.position = m_tFastTravelTarget.position;
            harvesterDrivingActivity.Harvester.ForcedStop();

            harvesterDrivingActivity.Harvester.UseFuel(m_fFastTravelFuelUsage);
            harvesterDrivingActivity.Harvester.transform.forward = m_tFastTravelTarget.forward;
        }

        // Followers are laid out behind the player in rows 3 units apart, with sideways offsets 0,
        // 0, -6 and +6 units, e.g. animals 0 to 3 are 3 units back and animals 4 to 7 are 6 units
        // back.
        float[] arrTrans = { 0f, 0f, -2f, 2f };
        float fDist = 3f;
        float fMulZ = -1f;
        int iTransX = 0;
        for (int i = 0; i < freeRoaming.Count; i++)
        {
            Vector3 possiblePlace = m_Player.transform.position + m_Player.transform.forward * fMulZ * fDist + m_Player.transform.right * arrTrans[iTransX] * fDist;

            // Each spot is dropped onto terrain by casting down from 10 units above it for up to
            // 30 units, then raised 0.3 above the closest hit.
            RaycastHit[] hitArray = Physics.RaycastAll(possiblePlace + Vector3.up * 10f, Vector3.down, _distReqToDiscover, Utils.ms_iLayerMask_Terrain);
            RaycastHit hit = Utils.GetClosestRaycastHit(ref hitArray);
            possiblePlace.y = hit.point.y + 0.3f;

            Vector3 vOldAnimalPos = freeRoaming[i].transform.position;
            // The type is compared exactly, so only AIHorseV2_0 itself is teleported through
            // MAnimal; every other type is moved directly.
            if (freeRoaming[i].GetType() != typeof(AIHorseV2_0))
            {
                freeRoaming[i].transform.position = possiblePlace;
                freeRoaming[i].transform.rotation = Quaternion.LookRotation(m_Player.transform.forward, Vector3.up);
            }
            else
            {
                freeRoaming[i].GetComponent<MAnimal>().Teleport(possiblePlace);
                freeRoaming[i].transform.rotation = Quaternion.LookRotation(m_Player.transform.forward, Vector3.up);
            }

            IJointConnector jointConnector = freeRoaming[i].GetComponent<IJointConnector>();
            if (jointConnector != null && jointConnector.IsConnected())
            {
                Vector3 vOffset = freeRoaming[i].transform.position - vOldAnimalPos;
                GameObject goConnected = jointConnector.GetConnected();
                goConnected.transform.position += vOffset;
            }

            if (jointConnector == null)
            {
                SpringJoint sj = freeRoaming[i].GetComponent<SpringJoint>();
                if (sj != null)
                {
                    if (sj.connectedBody != null)
                    {
                        Vector3 vOffset = freeRoaming[i].transform.position - vOldAnimalPos;
                        GameObject goConnectedBody = sj.connectedBody.gameObject;
                        goConnectedBody.transform.position += vOffset;
                    }
                }
            }

            iTransX++;
            if (iTransX >= arrTrans.Length)
            {
                iTransX = 0;
                fMulZ -= 1f;
            }

            // Path data is refreshed and the current path dropped because the animal has jumped.
            freeRoaming[i].GetComponent<CustomAIPath>().RefreshMaskGraph();
            freeRoaming[i].GetComponent<CustomAIPath>().NullPath();
        }

        WorldItemsManager.Instance.ResetPlayerPosition();
        CropManager.GetInstance().ForceCropPatchesRefresh();

        CameraController.Instance.CurrentCameraTarget.ForceFullTransition();
    }

    /// <summary>
    /// Walking speeds use the inventory movement multiplier as is; bike and animal clamp it to
    /// 0.4..1, e.g. 8 * 0.4 = 3.2 with a multiplier of 0.2; other modes use fixed speeds, and
    /// anything not listed, such as Tractor or Boat, uses the tractor speed.
    /// </summary>
    private float GetTravelSpeed(FastTravelMode mode)
    {
        if (mode == FastTravelMode.OnFoot)
        {
            return m_fSpeedOnFoot * m_Player.Inventory.GetMovementSpeedMul();
        }
        else if (mode == FastTravelMode.OnFootCarrying)
        {
            return m_fSpeedOnFootCarrying * m_Player.Inventory.GetMovementSpeedMul();
        }
        else if (mode == FastTravelMode.Bicycle)
        {
            return m_fSpeedOnBike * Mathf.Clamp(m_Player.Inventory.GetMovementSpeedMul(), 0.4f, 1f);
        }
        else if (mode == FastTravelMode.PlayerActivity)
        {
            return m_fSpeedOnHorseCart;
        }
        else if (mode == FastTravelMode.AnimalRide)
        {
            return m_fSpeedOnAnimal * Mathf.Clamp(m_Player.Inventory.GetMovementSpeedMul(), 0.4f, 1f);
        }
        else if (mode == FastTravelMode.Motorcycle)
        {
            return m_fSpeedOnMotorcycle;
        }
        else if (mode == FastTravelMode.Harvester)
        {
            return m_fSpeedOnHarvester;
        }
        else
        {
            return m_fSpeedOnTractor;
        }
    }

    public bool IsFastTravelling()
    {
        return m_bFastTravellingNow;
    }

    /// <summary>
    /// Reveals and records every hidden and fast-travel marker with no messages and no achievement
    /// check.
    /// </summary>
    public void Cheat_DiscoverAll()
    {
        foreach (RectTransform rt in m_rtHidden)
        {
            rt.gameObject.SetActive(true);
            AddToDiscoveredPoints(rt);
        }

        foreach (RectTransform rt in m_rtFastTravel)
        {
            rt.gameObject.SetActive(true);
            AddToDiscoveredPoints(rt);
        }
    }

    /// <summary>
    /// Searches hidden markers first, then fast-travel ones, and returns the first exact name
    /// match, so a name shared by both resolves to the hidden one.
    /// </summary>
    private RectTransform GetPointByName(string s)
    {
        foreach (RectTransform rt in m_rtHidden)
        {
            if (rt.name == s)
            {
                return rt;
            }
        }

        foreach (RectTransform rt in m_rtFastTravel)
        {
            if (rt.name == s)
            {
                return rt;
            }
        }

        return null;
    }

    public void SetMode(Mode m)
    {
        m_iMode = m;
        PlotAreaManager.Instance.Refresh();
    }

    /// <summary>
    /// Limited mode also hides the hints.
    /// </summary>
    public void SetLimitedMode(bool b)
    {
        m_bLimitedMode = b;

        m_Hints.SetActive(!b);
    }

    /// <summary>
    /// Cost text turns red when the player has less money than the cost.
    /// </summary>
    public void SetRecoveryCost(int iCost)
    {
        m_RecoveryCost.text = LocalizedTexts.Get("RecoveryCost") + " " + iCost;
        m_RecoveryCost.color = (Player.Instance.GetMoney >= iCost) ? Color.white : Color.red;
    }

    /// <summary>
    /// Texts are only looked up when shown, so the IDs may be empty when hiding.
    /// </summary>
    public void SetupGeneralInfo(bool bShow, string sTitleID, string sDescriptionID)
    {
        m_GeneralInfo.SetActive(bShow);
        if (bShow)
        {
            m_GeneralInfoTitle.text = LocalizedTexts.Get(sTitleID);
            m_GeneralInfoDesc.text = LocalizedTexts.Get(sDescriptionID);
        }
    }

    /// <summary>
    /// Discovers hidden markers by name from outside the map, with the same notification and
    /// loading rule as proximity discovery.
    /// </summary>
    public void OnMarkerDiscovered(string sMarkerName)
    {
        foreach (RectTransform rt in m_rtHidden)
        {
            if (!m_FoundPoints.Contains(rt) && rt.name == sMarkerName)
            {
                OnHiddenUncovered(rt);
            }
        }
    }

    /// <summary>
    /// Three slots: type None hides all; otherwise slots 0 up to the size's integer value are shown
    /// with the type's sprite, e.g. a size value of 1 shows slots 0 and 1 and hides slot 2.
    /// </summary>
    private void SetupFarmStatIcons(PlotArea.SizeOfFarm sizeOfFarm, PlotArea.IdleFarmType typeOfFarm)
    {
        int farmSizeInt = (int)sizeOfFarm;
        for (int i = 0; i < 3; i++)
        {
            if(typeOfFarm == PlotArea.IdleFarmType.None)
            {
                _farmSizeIcons[i].gameObject.SetActive(false);
                continue;
            }
            if(i <= farmSizeInt)
            {
                _farmSizeIcons[i].gameObject.SetActive(true);
                switch (typeOfFarm)
                {
                    case PlotArea.IdleFarmType.Tree:
                        _farmSizeIcons[i].sprite = _forestIcon;
                        break;
                    case PlotArea.IdleFarmType.Field:
                        _farmSizeIcons[i].sprite = _fieldIcon;
                        break;
                    case PlotArea.IdleFarmType.Farm:
                        _farmSizeIcons[i].sprite = _animalIcon;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                _farmSizeIcons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Null hides the panels. An area with an unlocked idle farm shows the idle farm panel instead
    /// of permissions. Otherwise each available permission row is set up, then gamepad navigation
    /// links are rebuilt over the visible rows and reset if the panel is focused.
    /// </summary>
    public void OnPlotAreaSelected(PlotArea pa)
    {
        if (pa != null)
        {
            if (pa.IdleFarmAvaible)
                SetupFarmStatIcons(pa.GetIdleFarmLogic.GetFarmSize, pa.GetIdleFarmLogic.GetFarmType);
            else
                SetupFarmStatIcons(PlotArea.SizeOfFarm.Small, PlotArea.IdleFarmType.None);

            if (pa.IdleFarmUnlocked)
            {
                m_SelectedArea.SetActive(false);
                _permissionsHint.SetActive(false);
                _idleFarmPanel.gameObject.SetActive(true);
                _idleFarmPanel.Setup(pa);
            }
            else
            {
                m_SelectedArea.SetActive(true);
                _permissionsHint.SetActive(true);
                _idleFarmPanel.gameObject.SetActive(false);
                m_ForestryPermission.SetActive(pa.ForestryAvailable);
                m_FarmingPermission.SetActive(pa.FarmingAvailable);
                m_BuildingPermission.SetActive(pa.BuildingAvailable);
                m_ElectricityPermission.SetActive(pa.ElectricityAvailable);
                _idleFarmPermission.SetActive(pa.IdleFarmAvaible);

                if (_idleFarmPermission.activeSelf)
                {
                    SetupPermission(_idleFarmPermission, m_iMode == Mode.MayorMap, pa.IdleFarmUnlocked, pa.IdleFarmPrice);
                }
                if (m_ForestryPermission.activeSelf)
                {
                    SetupPermission(m_ForestryPermission, m_iMode == Mode.MayorMap, pa.ForestryUnlocked, pa.ForestryPrice);
                }
                if (m_FarmingPermission.activeSelf)
                {
                    SetupPermission(m_FarmingPermission, m_iMode == Mode.MayorMap, pa.FarmingUnlocked, pa.FarmingPrice);
                }
                if (m_BuildingPermission.activeSelf)
                {
                    SetupPermission(m_BuildingPermission, m_iMode == Mode.MayorMap, pa.BuildingUnlocked, pa.BuildingPrice);
                }
                // In mayor mode an unlocked electricity row becomes a bill payment; otherwise it
                // is a normal permission, and an area cut off for late payment also triggers a
                // spoken line.
                if (m_ElectricityPermission.activeSelf)
                {
                    if (pa.ElectricityUnlocked && m_iMode == Mode.MayorMap)
                    {
                        SetupPayment(m_ElectricityPermission, pa.ElectricityUsed);
                    }
                    else
                    {
                        SetupPermission(m_ElectricityPermission, m_iMode == Mode.MayorMap, pa.ElectricityUnlocked, pa.ElectricityPrice);

                        if (pa.GetCutOffDueLatePayments)
                        {
                            Player.Instance.SpeakAbility.Speak("Permissions_ElectifyCutHere");
                        }
                    }
                }

                Transform uiPermissionsParent = m_ForestryPermission.transform.parent;
                m_cnSelectedPlot.RefreshElements();

                int iCount = 0;
                for (int a = 0; a < uiPermissionsParent.childCount; a++)
                {
                    // GetComponentInChildren with false skips inactive children, so hidden
                    // permission rows get no navigation links; each visible row links down and up
                    // to its neighbours and the first is marked as first.
                    ControllerNavigationElement cne = uiPermissionsParent.GetChild(a).GetComponentInChildren<ControllerNavigationElement>(false);
                    if (cne != null)
                    {
                        cne.m_bDeselectAllOnConfirm = false;

                        ControllerNavigationElement next = m_cnSelectedPlot.FindNextActiveElement(cne);
                        ControllerNavigationElement previous = m_cnSelectedPlot.FindPreviousActiveElement(cne);
                        if (next != null && next.gameObject.activeSelf)
                        {
                            cne.m_NextDown = next;
                        }
                        if (previous != null && previous.gameObject.activeSelf)
                        {
                            cne.m_NextUp = previous;
                        }

                        if (iCount == 0)
                        {
                            cne.m_bFirst = true;
                        }
                        iCount++;
                    }
                }

                if (m_cnSelectedPlot.enabled)
                {
                    m_cnSelectedPlot.ClearAllSelections();
                    m_cnSelectedPlot.OnActivated();
                }
            }
        }
        else
        {
            m_SelectedArea.SetActive(false);
            _idleFarmPanel.gameObject.SetActive(false);
            SetupFarmStatIcons(PlotArea.SizeOfFarm.Small, PlotArea.IdleFarmType.None);
        }
    }

    /// <summary>
    /// Icon color shows locked or unlocked; the Buy button and price show only in mayor mode for a
    /// locked permission, with the price red when unaffordable. Rows must have "Icon", "Buy" and
    /// "Value" children; "Pay" is optional and always hidden here.
    /// </summary>
    private void SetupPermission(GameObject uiPermission, bool bMayorMode, bool bUnlocked, int iBuyPrice)
    {
        Image permissionIcon = uiPermission.transform.Find("Icon").GetComponent<Image>();
        permissionIcon.color = (bUnlocked) ? m_cColorGood : m_cColorBad;

        uiPermission.transform.Find("Buy").gameObject.SetActive((bMayorMode && !bUnlocked));

        GameObject goValue = uiPermission.transform.Find("Value").gameObject;
        goValue.SetActive((bMayorMode && !bUnlocked));

        Transform payTransform = uiPermission.transform.Find("Pay");
        if (payTransform)
        {
            payTransform.gameObject.SetActive(false);
        }

        if (bMayorMode)
        {
            TextMeshProUGUI textValue = goValue.GetComponent<TextMeshProUGUI>();
            textValue.text = "" + iBuyPrice;

            bool bAffordable = Player.Instance.GetMoney >= iBuyPrice;
            textValue.color = (bAffordable) ? Color.white : Color.red;
        }
    }

    /// <summary>
    /// Shows the Pay button and the bill that the plot area manager computes from usage, in red
    /// when the player can't pay; without a "Pay" child only the icon and Buy change.
    /// </summary>
    private void SetupPayment(GameObject uiPermission, float fElectricityUsed)
    {
        Image permissionIcon = uiPermission.transform.Find("Icon").GetComponent<Image>();
        permissionIcon.color = m_cColorGood;

        uiPermission.transform.Find("Buy").gameObject.SetActive(false);

        Transform payTransform = uiPermission.transform.Find("Pay");
        if (payTransform)
        {
            payTransform.gameObject.SetActive(true);
            GameObject goValue = uiPermission.transform.Find("Value").gameObject;
            goValue.SetActive(true);

            int iBillForUsage = PlotAreaManager.Instance.GetElectricityBill(fElectricityUsed);
            TextMeshProUGUI textValue = goValue.GetComponent<TextMeshProUGUI>();
            textValue.text = "" + iBillForUsage;

            bool bPayable = Player.Instance.GetMoney >= iBillForUsage;
            textValue.color = (bPayable) ? Color.white : Color.red;
        }
    }

    /// <summary>
    /// The only way points enter the found list, keeping it free of duplicates.
    /// </summary>
    private void AddToDiscoveredPoints(RectTransform rt)
    {
        if (!m_FoundPoints.Contains(rt))
        {
            m_FoundPoints.Add(rt);
        }
    }

    /// <summary>
    /// Needs a selected area. On enough money it charges, unlocks, re-runs OnPlotAreaSelected to
    /// redraw the panel, refreshes icons and the manager, and speaks one of three lines, since
    /// Random.Range with ints excludes the upper bound of 4. The other permission buttons follow
    /// the same pattern.
    /// </summary>
    public void OnBuyPermissionForestry()
    {
        PlotArea pa = PlotAreaManager.Instance.Selected;
        if (Player.Instance.GetMoney >= pa.ForestryPrice)
        {
            m_Player.ChangeMoneyViaGameMechanic(-pa.ForestryPrice);
            pa.UnlockForestry();

            OnPlotAreaSelected(pa);

            RefreshPlotAreasIcons();
            PlotAreaManager.Instance.Refresh();

            Player.Instance.SpeakAbility.Speak("Mayor_PermissionGranted_" + UnityEngine.Random.Range(1, 4));
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Permissions_CantAfford");
        }
    }

    public void OnBuyPermissionFarming()
    {
        PlotArea pa = PlotAreaManager.Instance.Selected;
        if (Player.Instance.GetMoney >= pa.FarmingPrice)
        {
            m_Player.ChangeMoneyViaGameMechanic(-pa.FarmingPrice);
            pa.UnlockFarming();

            OnPlotAreaSelected(pa);

            RefreshPlotAreasIcons();
            PlotAreaManager.Instance.Refresh();

            Player.Instance.SpeakAbility.Speak("Mayor_PermissionGranted_" + UnityEngine.Random.Range(1, 4));
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Permissions_CantAfford");
        }
    }

    public void OnBuyPermissionBuilding()
    {
        PlotArea pa = PlotAreaManager.Instance.Selected;
        if (m_Player.GetMoney >= pa.BuildingPrice)
        {
            m_Player.ChangeMoneyViaGameMechanic(-pa.BuildingPrice);
            pa.UnlockBuilding();

            OnPlotAreaSelected(pa);

            RefreshPlotAreasIcons();
            PlotAreaManager.Instance.Refresh();

            Player.Instance.SpeakAbility.Speak("Mayor_PermissionGranted_" + UnityEngine.Random.Range(1, 4));
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Permissions_CantAfford");
        }
    }

    public void OnBuyPermissionElectricity()
    {
        PlotArea pa = PlotAreaManager.Instance.Selected;
        if (m_Player.GetMoney >= pa.ElectricityPrice)
        {
            m_Player.ChangeMoneyViaGameMechanic(-pa.ElectricityPrice);
            pa.UnlockElectricity();

            OnPlotAreaSelected(pa);

            RefreshPlotAreasIcons();
            PlotAreaManager.Instance.Refresh();

            Player.Instance.SpeakAbility.Speak("Mayor_PermissionGranted_" + UnityEngine.Random.Range(1, 4));
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Permissions_CantAfford");
        }
    }

    /// <summary>
    /// Refuses, with one line each, when any available permission is still locked, when a
    /// player-made building stands in the area, or when CheckOldBuilding returns true; only then is
    /// money checked. After a successful purchase the four permission flags are reset to locked.
    /// </summary>
    public void OnBuyPermissionIdleFarm()
    {
        PlotArea pa = PlotAreaManager.Instance.Selected;
        int buyPrice = pa.IdleFarmPrice;

        bool supportLogicsUnlocked = true;
        if (pa.ForestryAvailable)
        { 
            if(!pa.ForestryUnlocked)
            {
                supportLogicsUnlocked = false;
            }
        }
        if (pa.FarmingAvailable)
        { 
            if(!pa.FarmingUnlocked)
            {
                supportLogicsUnlocked = false;
            }
        }
        if (pa.BuildingAvailable)
        { 
            if(!pa.BuildingUnlocked)
            {
                supportLogicsUnlocked = false;
            }
        }
        if (pa.ElectricityAvailable)
        { 
            if(!pa.ElectricityUnlocked)
            {
                supportLogicsUnlocked = false;
            }
        }

        bool noBuildingsInsidePlot = true;
        foreach (BuildingAdministrator.BuildingInfo bi in BuildingAdministrator.Instance.GetBuildingsCreatedByPlayer)
        {
            Building building = bi.Building;
            if(PlotAreaManager.Instance.CheckForAreaAt(building.transform.position) == pa)
            {
                noBuildingsInsidePlot = false;
                break;
            }
        }

        bool noOldBuildingsOnPlot = pa.CheckOldBuilding();

        if(!supportLogicsUnlocked)
        {
            Player.Instance.SpeakAbility.Speak("Permissions_I_Have_To_Buy_Others_First");
            return;
        }
        if(!noBuildingsInsidePlot)
        {
            Player.Instance.SpeakAbility.Speak("Permissions_Need_Destroy_Building");
            return;
        }
        if(noOldBuildingsOnPlot)
        {
            Player.Instance.SpeakAbility.Speak("Permissions_Need_Destroy_Old_Building");
            return;
        }

        if (m_Player.GetMoney >= buyPrice)
        {
            m_Player.ChangeMoneyViaGameMechanic(-buyPrice);
            pa.UnlockIdleFarm();

            OnPlotAreaSelected(pa);

            RefreshPlotAreasIcons();
            PlotAreaManager.Instance.Refresh();

            Player.Instance.SpeakAbility.Speak("Mayor_PermissionGranted_" + UnityEngine.Random.Range(1, 4));
            QuestManager.Instance.OnQuestEvent(Quest.Event.PlotUpgraded);

            pa.SetBuildingUnlocked = false;
            pa.SetForestryUnlocked = false;
            pa.SetFarmingUnlocked = false;
            pa.SetElectricityUnlocked = false;
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Permissions_CantAfford");
        }
    }

    public void OnPayForElectricity()
    {
        PlotArea pa = PlotAreaManager.Instance.Selected;

        if (!PayElectricity(pa))
        {
            Player.Instance.SpeakAbility.Speak("Permissions_CantAfford");
        }
    }

    /// <summary>
    /// If the manager reports the bill as paid, the area is notified and true returned without
    /// charging. Otherwise the usage bill is charged when affordable and the panel refreshed; false
    /// means not enough money.
    /// </summary>
    public bool PayElectricity(PlotArea pa)
    {
        if (PlotAreaManager.Instance.IsElectricityBillPaid(pa))
        {
            pa.OnElectricityBillPaid();
            return true;
        }

        int iBillForUsage = PlotAreaManager.Instance.GetElectricityBill(pa.ElectricityUsed);

        if (m_Player.GetMoney >= iBillForUsage)
        {
            m_Player.ChangeMoneyViaGameMechanic(-iBillForUsage);
            pa.OnElectricityBillPaid();

            OnPlotAreaSelected(pa);

            RefreshPlotAreasIcons();
            PlotAreaManager.Instance.Refresh();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Icon sets use the player arrow's current scale times m_fPlotAreaIconsSizeMul and are visible
    /// only at zoom 6 or more.
    /// </summary>
    public void RefreshPlotAreasIcons()
    {
        for (int i = 0; i < m_tAreaIconSetsParent.childCount; i++)
        {
            RectTransform rtChild = m_tAreaIconSetsParent.GetChild(i).GetComponent<RectTransform>();

            rtChild.localScale = m_rtPlayer.localScale * m_fPlotAreaIconsSizeMul;
            rtChild.gameObject.SetActive(m_rtMapZoom.localScale.x >= 6f);

            rtChild.GetComponent<GUIPlotAreaSet>().Refresh();
        }
    }

    /// <summary>
    /// Returns the first marker within m_fCrosshairDetectionRadius of the crosshair, checked in
    /// order fast-travel, fixed, hidden, then recovery markers in recovery mode only; the first
    /// three groups must be in the found list.
    /// </summary>
    private RectTransform CheckForMarkerUsingCrosshair()
    {
        for (int i = 0; i < m_rtFastTravel.Length; i++)
        {
            if (m_FoundPoints.Contains(m_rtFastTravel[i]) && Vector3.Distance(m_rtFastTravel[i].position, m_rtCrosshair.position) < m_fCrosshairDetectionRadius)
            {
                return m_rtFastTravel[i];
            }
        }

        for (int i = 0; i < m_rtMarkers.Length; i++)
        {
            if (m_FoundPoints.Contains(m_rtMarkers[i]) && Vector3.Distance(m_rtMarkers[i].position, m_rtCrosshair.position) < m_fCrosshairDetectionRadius)
            {
                return m_rtMarkers[i];
            }
        }

        for (int i = 0; i < m_rtHidden.Length; i++)
        {
            if (m_FoundPoints.Contains(m_rtHidden[i]) && Vector3.Distance(m_rtHidden[i].position, m_rtCrosshair.position) < m_fCrosshairDetectionRadius)
            {
                return m_rtHidden[i];
            }
        }

        if (m_iMode == Mode.RecoveryMap)
        {
            for (int i = 0; i < _teklaMarkers.GetListOfMarkers.Count; i++)
            {
                if (Vector3.Distance(_teklaMarkers.GetListOfMarkers[i].position, m_rtCrosshair.position) < m_fCrosshairDetectionRadius)
                {
                    return _teklaMarkers.GetListOfMarkers[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Confirms in priority order: trip confirmation, recovery confirmation, focused legend, then a
    /// hovered marker, or else picks a plot area when no plot panel is focused. Ignored during a
    /// trip and, for the last two, in limited mode.
    /// </summary>
    private void OnGamepadConfirm()
    {
        if (m_bFastTravellingNow)
        {
            return;
        }

        if (m_FastTravelConfirmation.activeSelf)
        {
            OnConfirmFastTravel();
        }
        else if (m_RecoveryConfirmation.activeSelf)
        {
            OnConfirmRecovery();
        }
        else if (m_cnLegend.enabled)
        {
            _mapLegend.OnGamepadConfirm();
        }
        else if (!m_bLimitedMode)
        {
            if (m_Hovered != null)
            {
                OnMarkerClicked();
            }
            else if (!m_cnSelectedPlot.enabled && !m_cnIdleFarm.enabled)
            {
                PlotAreaManager.Instance.Pick();
            }
        }
    }

    /// <summary>
    /// Backs out one level at a time: focused legend, selected-plot panel, idle farm panel, trip
    /// confirmation, recovery confirmation, and finally closes the window. Ignored during a trip.
    /// </summary>
    private void OnCancel()
    {
        if (m_bFastTravellingNow)
        {
            return;
        }

        if (m_cnLegend.enabled)
        {
            m_cnLegend.OnDeactivated();
            m_cnLegend.ClearAllSelections();
            _mapLegend.ShowCancelHint(false);
        }
        else if (m_cnSelectedPlot.enabled)
        {
            m_cnSelectedPlot.OnDeactivated();
            m_cnSelectedPlot.ClearAllSelections();
            m_SelectedAreaCancelHint.SetActive(false);
        }
        else if (m_cnIdleFarm.enabled)
        {
            m_cnIdleFarm.OnDeactivated();
            m_cnIdleFarm.ClearAllSelections();
            m_SelectedAreaCancelHint.SetActive(false);
        }
        else if (m_FastTravelConfirmation.activeSelf)
        {
            OnCancelFastTravel();
        }
        else if (m_RecoveryConfirmation.activeSelf)
        {
            OnCancelRecovery();
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Focuses the legend unless a plot panel is focused, or in mayor mode where the legend is
    /// hidden.
    /// </summary>
    private void OnLeftBumper()
    {
        if (m_cnSelectedPlot.enabled || m_cnIdleFarm.enabled)
        {
            return;
        }

        if (!m_cnLegend.enabled)
        {
            if (m_iMode != Mode.MayorMap)
            {
                m_cnLegend.OnActivated();
                _mapLegend.ShowCancelHint(true);
            }
        }
    }

    /// <summary>
    /// Focuses the idle farm panel when it is shown, else the selected-area panel; does nothing
    /// while the legend is focused.
    /// </summary>
    private void OnRightBumper()
    {
        if (m_cnLegend.enabled)
        {
            return;
        }

        if (_idleFarmPanel.gameObject.activeSelf)
        {
            if (!m_cnIdleFarm.enabled)
            {
                m_cnIdleFarm.OnActivated();
            }
            m_SelectedAreaCancelHint.SetActive(true);
        }
        else if (m_SelectedArea.activeSelf && !m_cnSelectedPlot.enabled)
        {
            m_cnSelectedPlot.OnActivated();
            m_SelectedAreaCancelHint.SetActive(true);
        }
    }

    public void SetLocked(bool b)
    {
        m_bLocked = b;
    }

    public bool IsLocked()
    {
        return m_bLocked;
    }

    /// <summary>
    /// Set only through OnShowAreas; read by Open, Update and the X button toggle.
    /// </summary>
    public bool ShowAreas { get; private set; }
    public float FastTravelFuelUsage => m_fFastTravelFuelUsage;

    /// <summary>
    /// Defaults to (-1, -1) and is only stored here.
    /// </summary>
    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    #region ISaveManager implementation
    /// <summary>
    /// Joins found point names with ':', e.g. three points give "A:B:C"; an empty list gives an
    /// empty string.
    /// </summary>
    public string SaveInformation()
    {
        string sFoundPoints = "";
        for (int i = 0; i < m_FoundPoints.Count; i++)
        {
            sFoundPoints += m_FoundPoints[i].name;
            if (i < m_FoundPoints.Count - 1)
            {
                sFoundPoints += ":";
            }
        }

        return sFoundPoints;
    }

    /// <summary>
    /// Names not matching a hidden or fast-travel marker are skipped; matches are shown and
    /// recorded without messages, and the achievement check waits for PostLoad.
    /// </summary>
    public void LoadInformation(string info)
    {
        string[] arrFoundPointsNames = info.Split(':');
        foreach (string sFoundPointName in arrFoundPointsNames)
        {
            RectTransform rt = GetPointByName(sFoundPointName);
            if (rt)
            {
                rt.gameObject.SetActive(true);
                AddToDiscoveredPoints(rt);
            }
        }
    }

    public void PostLoad()
    {
        CheckExplorerAchievement();
    }
    #endregion
}
