/*
 * Provides a developer cheat window whose buttons teleport the player, change player state, toggle
 * rendering and camera features, force weather, add money, complete quests and spawn items,
 * vehicles or caught fish. The first Open collects the children of the "FastTravelPoints" scene
 * object and then builds four button lists from inspector data; later opens reuse those buttons.
 * Each button holds a closure that calls the matching private method or game singleton when
 * clicked. Opening frees the cursor, and closing locks it again only when no other GUI window is
 * still open.
 */
using DigitalRuby.WeatherMaker;
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class CheatManager : GUIWindow
{
    [SerializeField] private SaveFileManager _saveFileManager;
    [SerializeField] private CameraProfile _customCameraProfile;

    [SerializeField] private GUIGenericButton _genericButtonPrefab;
    [SerializeField] private Transform _content;
    [SerializeField] private BarnManager _barn;
    [SerializeField] private BuildingManager _outHouse;


    [SerializeField] GameObject m_ItemButtonPrefab;
    [SerializeField] Transform m_ItemsContent;

    [SerializeField] Transform m_VehiclesContent;

    [SerializeField] Transform m_FishContent;

    [SerializeField] ItemData[] m_ItemsToSpawn;
    [SerializeField] ItemData[] m_VehiclesToSpawn;
    [SerializeField] ItemData[] m_FishToCatch;

    [SerializeField] private Renderer m_SkySphereRenderer;
    [SerializeField] private WeatherMakerFullScreenCloudsScript m_Clouds;
    [SerializeField] private WeatherMakerSkyManagerScript m_SkyManager;
    [SerializeField] private NGSS_FrustumShadows m_NGSS_FrustumShadows;
    [SerializeField] private NGSS_Directional m_NGSS_Directional;

    /// <summary>
    /// Set at the end of InstantiateButtons, so Open builds the lists and fills _fastTravelPoints
    /// only once per instance.
    /// </summary>
    private bool _buttonsInstantiated;
    /// <summary>
    /// Looked up by name after the buttons are built; it stays null if the scene has no such
    /// object, and ToggleVegetation then does nothing.
    /// </summary>
    private GameObject m_VegeStudio;

    List<FastTravelPoint> _fastTravelPoints = new List<FastTravelPoint>();

    /// <summary>
    /// Global damage multiplier that starts at 1; the "Easy fights" button raises it to 100 and
    /// nothing here resets it.
    /// </summary>
    public static float ms_fDamageMul = 1f;

    private void Update()
    {
        // The back-quote key only closes the window here; it does not open it.
        if(Input.GetKeyDown(KeyCode.BackQuote))
        {
            Close();
        }
    }
    public override void Open()
    {
        base.Open();

        if (!_buttonsInstantiated)
        {
            // Every child of this object must carry a FastTravelPoint component, because each is
            // added to the list as found, one button per child.
            GameObject fptsGo = GameObject.Find("FastTravelPoints");
            for (int i = 0; i < fptsGo.transform.childCount; i++)
            {
                _fastTravelPoints.Add(fptsGo.transform.GetChild(i).GetComponent<FastTravelPoint>());
            }

            InstantiateButtons();
            InstantiateItemButtons();
            InstantiateVehicleButtons();
            InstantiateFishButtons();
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    
    public override void Close()
    {
        base.Close();

        // If another GUI window is still open, the cursor stays free for that window.
        if (!GUIManager.Instance.IsAnyWindowOpened)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    void InstantiateButtons()
    {
        // Clears earlier generic buttons so that a rebuild, such as the one the time-speed button
        // triggers, does not produce duplicates.
        Utils.DestroyChildrenOf(_content, _content);

        for (int i = 0; i < _fastTravelPoints.Count; i++)
        {
            // Copied into a local so each closure keeps its own point rather than reading the loop
            // index when clicked.
            var ftp = _fastTravelPoints[i];
            string name = $"To: {ftp.LocationName}";
            System.Action action = () => { TeleportPlayerTo(ftp); };

            AddButton(name, action);
        }

        AddButton("Kill Kazek", () => { Player.Instance.Health.DealDamage(Health.DamageMode.Sickness, 2000); });
        AddButton("Tire Kazek", () => { Player.Instance.Physiology.ForceTired(); });
        AddButton("Balance temp", () => { Player.Instance.Physiology.ForceBalanced(); });
        AddButton("Put down fire", () => { if (_barn) _barn.ExtinguishFireAll(); });
        AddButton("Repair barn", () => { if (_barn) _barn.RepairAll(); });
        AddButton("Make plowing done", () => { FieldManager.GetInstance().CheatDone(); });
        AddButton("Get drunk or sober up", () => { Player.Instance.IsDrunk = !Player.Instance.IsDrunk; });
        // The label is read when the button is built, so the click handler rebuilds the whole list
        // to show the new "on"/"off" state; re-applying the current pass mode makes the changed
        // flag take effect.
        AddButton("Time Speed Mod " + (TimeController.Instance.ApplyNormalTimeSpeedModifier ? "off" : "on"), () => {
            TimeController.Instance.ApplyNormalTimeSpeedModifier = !TimeController.Instance.ApplyNormalTimeSpeedModifier;
            TimeController.Instance.SetTimePassMode(TimeController.Instance.TimePassMode);
            InstantiateButtons();
        });
        AddButton("Kill Timestop", KillTimeStop);
        AddButton("Toogle Free Camera", ToggleFreeCamera);
        AddButton("Toggle Shadows", ToggleShadows);
        AddButton("Toggle PP", TogglePostProcessing);
        AddButton("Toggle NGSS", ToggleNGSS);
        AddButton("Toggle Vegetation", ToggleVegetation);
        AddButton("Toggle Sky", ToggleSky);
        AddButton("Toggle Update Int", ToggleUpdateInterval);

        // Walks the weather enum from ClearSunny while its integer value is below 7, making one
        // button per value in that range.
        for (var weatherType = WeatherForecast.WeatherType.ClearSunny; (int)weatherType < 7; weatherType++)
        {
            // A for-loop variable is a single variable shared by all iterations, so without this
            // copy every weather button would use the value it held after the loop ended.
            var wtset = weatherType;
            AddButton($"{weatherType}", () => { WeatherForecast.Instance.ForceWeather(wtset, false); });
        }

        AddButton("Money +1000", AddLessMoney);
        AddButton("Money +10 000", AddMoney);
        AddButton("Toggle UI", ToggleUI);

        AddButton("DEBUG MODE", ToggleCameraControllerDebug);

        AddButton("Discover all", GUIManager.Instance.Map.Cheat_DiscoverAll);
        AddButton("Max All Relations", () => { 
            foreach (var ai in GameObject.FindObjectsOfType<AINPC>())
            {
                ai.SetPlayerRelations = 100;
            }
        });

        AddButton("Dev Pause", DevPause);
        AddButton("Toggle crops vis", CropManager.GetInstance().Test_ToggleGrowingRenderers);
        AddButton("Toggle crop shadows", CropManager.GetInstance().Test_ToggleCropsShadows);

        AddButton("Clean up farm", CleanUpFarm);

        AddButton("Easy fights", () => { ms_fDamageMul = 100f; });

        AddButton("Comp. romance quests", QuestManager.Instance.Cheat_CompleteAllRomanceQuests);
        AddButton("Comp. wedding quests", QuestManager.Instance.Cheat_CompleteAllWeddingQuests);
        AddButton("Launch wedding", QuestManager.Instance.Cheat_LaunchWeddingQuest);
        AddButton("Comp. main quest", QuestManager.Instance.Cheat_CompleteCurrentMainQuest);
        AddButton("Comp. harv quest", QuestManager.Instance.Cheat_CompletHarvesterQuest);
        AddButton("Launch meeting", QuestManager.Instance.Cheat_LaunchBrothersMeeting);

        AddButton("FIX IT", FixIt);

        AddButton("Cheats", () => {
            var animalsGUI = GUIManager.Instance.GUIAnimalsConsole;
            animalsGUI.gameObject.SetActive(!animalsGUI.gameObject.activeSelf);
        });

        _buttonsInstantiated = true;
        m_VegeStudio = GameObject.Find("VegetationStudioPro");
    }

    void InstantiateItemButtons()
    {
        Utils.DestroyChildrenOf(m_ItemsContent);

        foreach (ItemData item in m_ItemsToSpawn)
        {
            AddItemButton(item);
        }
    }

    void InstantiateVehicleButtons()
    {
        Utils.DestroyChildrenOf(m_VehiclesContent);

        foreach (ItemData vehicleItemData in m_VehiclesToSpawn)
        {
            AddVehicleButton(vehicleItemData);
        }
    }

    void InstantiateFishButtons()
    {
        Utils.DestroyChildrenOf(m_FishContent);

        foreach (ItemData vehicleItemData in m_FishToCatch)
        {
            AddFishButton(vehicleItemData);
        }
    }

    void AddButton(string name, System.Action action)
    {
        // Each generic button goes under _content, which InstantiateButtons clears before
        // rebuilding.
        var go = Instantiate(_genericButtonPrefab, _content);
        go.Initialize(name, action);
    }

    void AddItemButton(ItemData data)
    {
        GameObject go = Instantiate(m_ItemButtonPrefab, m_ItemsContent);
        go.name = data.name;
        Button button = go.GetComponent<Button>();
        // The item-button prefab needs a child named "Icon" with an Image component; otherwise
        // Find returns null and the next call throws.
        button.transform.Find("Icon").GetComponent<Image>().sprite = data.Icon;
        button.onClick.AddListener(() => SpawnItem(data));
    }

    void AddVehicleButton(ItemData data)
    {
        GameObject go = Instantiate(m_ItemButtonPrefab, m_VehiclesContent);
        go.name = data.name;
        Button button = go.GetComponent<Button>();
        button.transform.Find("Icon").GetComponent<Image>().sprite = data.Icon;
        button.onClick.AddListener(() => SpawnVehicle(data));
    }

    void AddFishButton(ItemData data)
    {
        GameObject go = Instantiate(m_ItemButtonPrefab, m_FishContent);
        go.name = data.name;
        Button button = go.GetComponent<Button>();
        button.transform.Find("Icon").GetComponent<Image>().sprite = data.Icon;
        button.onClick.AddListener(() => CatchFish(data));
    }

    /// <summary>
    /// Drops a new instance 1.3 units in front of the camera in the DROPPED state, so it lands in
    /// the world instead of in the inventory.
    /// </summary>
    void SpawnItem(ItemData data)
    {
        Item spawnedItem = Instantiate(data.ItemPrefab);
        spawnedItem.Initialize(Item.ItemState.DROPPED);
        spawnedItem.transform.position = CameraController.Instance.transform.position + CameraController.Instance.transform.forward * 1.3f;
    }

    void SpawnVehicle(ItemData data)
    {
        // Each entry of m_VehiclesToSpawn must have a VehicleTradeItem as its ItemPrefab; the
        // explicit cast throws for any other type.
        var veh = (VehicleTradeItem)data.ItemPrefab;
        var spawned = Instantiate(veh.VehicleSpawnPrefab);
        // Gives the spawned vehicle its prefab's name in place of Unity's "(Clone)" name, then
        // places it 4 units ahead of the camera under DynamicsHolder.
        spawned.name = veh.VehicleSpawnPrefab.name;
        spawned.transform.position = CameraController.Instance.transform.position + CameraController.Instance.transform.forward * 4f;
        spawned.transform.parent = DynamicsHolder.Instance.transform;
    }

    void CatchFish(ItemData data)
    {
        // Goes through the same three steps as a real catch: inventory, quest notification, and a
        // +1 on the on-screen item counter.
        Player.Instance.Inventory.AddItemToInventory(data);
        QuestManager.Instance.OnPlayerCaughtFish(data);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(data.Icon, 1, true);
    }

    void TeleportPlayerTo(FastTravelPoint ftPoint)
    {
        Player.Instance.transform.position = ftPoint.transform.position;
        // Forces the camera target to jump straight to the new position instead of moving there
        // gradually from the old one.
        CameraController.Instance.CurrentCameraTarget.ForceFullTransition();
    }

    void KillTimeStop()
    {
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
    }

    void ToggleFreeCamera()
    {
        // A disabled controller means free-fly mode is active, so the player is moved to the free
        // camera's position before control comes back to them.
        if (!CameraController.Instance.enabled)
        {
            Player.Instance.transform.position = CameraController.Instance.transform.position;
            CameraController.Instance.CurrentCameraTarget.ForceFullTransition();
        }
        CameraController.Instance.enabled = !CameraController.Instance.enabled;
        // FreeFlyCamera always ends up in the opposite state to the controller, so exactly one of
        // the two drives the camera.
        CameraController.Instance.GetComponent<FreeFlyCamera>().enabled = !CameraController.Instance.enabled;
        GUIManager.Instance.ShowPhysiologyUI(CameraController.Instance.enabled && SettingsGame.Instance.physiology);
    }

    void ToggleShadows()
    {
        // Only HardOnly switches to Disable; any other setting, soft shadows included, becomes
        // HardOnly on the first press.
        if (QualitySettings.shadows == ShadowQuality.HardOnly)
        {
            QualitySettings.shadows = ShadowQuality.Disable;
        }
        else
        {
            QualitySettings.shadows = ShadowQuality.HardOnly;
        }
    }

    void ToggleNGSS()
    {
        // Both components take the inverse of the frustum-shadow state, which brings them back
        // into step if they differed.
        m_NGSS_Directional.enabled = m_NGSS_FrustumShadows.enabled = !m_NGSS_FrustumShadows.enabled;
    }

    void TogglePostProcessing()
    {
        var postP = CameraController.Instance.GetComponent<PostProcessLayer>();
        postP.enabled = !postP.enabled;
    }

    void ToggleVegetation()
    {
        if(m_VegeStudio != null)
        {
            m_VegeStudio.SetActive(!m_VegeStudio.activeSelf);
        }
    }

    void ToggleSky()
    {
        m_SkySphereRenderer.enabled = !m_SkySphereRenderer.enabled;
        // The sky manager and clouds always follow the sky sphere's new state rather than flipping
        // on their own.
        m_SkyManager.enabled = m_Clouds.enabled = m_SkySphereRenderer.enabled;
    }

    void ToggleUpdateInterval()
    {
        var dayNight = WeatherMakerScript.Instance.GetComponentInChildren<WeatherMakerDayNightCycleManagerScript>();
        // Any positive interval becomes 0, and 0 or a negative value becomes 1.
        if (dayNight.DayNightProfile.UpdateInterval > 0)
        {
            dayNight.DayNightProfile.UpdateInterval = 0;
        } 
        else
        {
            dayNight.DayNightProfile.UpdateInterval = 1;
        }
    }

    void AddLessMoney()
    {
        Player.Instance.ChangeMoneyViaGameMechanic(1000);
    }

    void AddMoney()
    {
        Player.Instance.ChangeMoneyViaGameMechanic(10000);
    }

    void ToggleUI()
    {
        var versionFPSRef = GameObject.Find("VersionAndFPS").GetComponent<VersionPrinterWithFpsCounter>();
        // Every element below follows the inverse of the FPS counter's current state, so that
        // counter decides whether the UI gets hidden or shown.
        bool bactive = versionFPSRef.enabled;

        bactive = !bactive;
        // With the FPS setting off, bactive is always false, so every press hides the elements
        // below rather than toggling them.
        if (!SettingsGame.Instance.show_fps)
        {
            bactive = false;
        }

        versionFPSRef.enabled = bactive;

        var crosshairrRef = CameraController.Instance.transform.Find("Crosshair/Image").GetComponent<Image>();
        crosshairrRef.enabled = bactive;

        var guiRef = GUIManager.Instance;

        guiRef.transform.Find("Interactions").gameObject.SetActive(bactive);

        var dialogRef = guiRef.transform.Find("DialogPrinter/Text").GetComponent<Text>();
        dialogRef.enabled = bactive;

        // The physiology panel comes back only when the game setting also allows it.
        guiRef.transform.Find("GUIPhysiology&PlayersHealth").gameObject.SetActive(bactive && SettingsGame.Instance.physiology);

        var twitterRef = guiRef.GUITwitter;
        // This object flips on its own state and does not follow bactive.
        twitterRef.gameObject.SetActive(!twitterRef.gameObject.activeSelf);
    }

    void ToggleCameraControllerDebug()
    {
        CameraController.Instance.ShowDebug = !CameraController.Instance.ShowDebug;
        GUIInteractions.Instance.ShowDebug(CameraController.Instance.ShowDebug);
        GUIItemGrabber.Instance.ShowDebug(CameraController.Instance.ShowDebug);
    }


    public void DevPause()
    {
        // Works like ToggleFreeCamera but also freezes time: leaving free-fly restores timeScale
        // to 1, and entering it sets timeScale to 0.
        if (!CameraController.Instance.enabled)
        {
            Player.Instance.transform.position = CameraController.Instance.transform.position;
            CameraController.Instance.CurrentCameraTarget.ForceFullTransition();
            Time.timeScale = 1;
        }
        else
        {
            Time.timeScale = 0;
        }

        CameraController.Instance.enabled = !CameraController.Instance.enabled;
        CameraController.Instance.GetComponent<FreeFlyCamera>().enabled = !CameraController.Instance.enabled;
        GUIManager.Instance.ShowPhysiologyUI(CameraController.Instance.enabled && SettingsGame.Instance.physiology);
    }

    void CleanUpFarm()
    {
        FarmCleaningManager.Instance.Cheat_CleanTheFarm();
    }

    void FixIt()
    {
        // Looks the quest up by this exact name; if GetQuestByName returns null, the call throws.
        QuestManager.Instance.GetQuestByName("14_Treasure").SetCompleted(true);
    }
}
