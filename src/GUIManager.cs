/*
 * Central registry and router for the game's UI windows, living on a single scene object. Awake
 * makes the object a singleton, collects window components from inspector fields and from its own
 * children, and puts them in one list; that list drives every "is any window open" query, the
 * close-all helpers and the per-window open and close notifications. Start finishes window setup,
 * hooks game, player-death and controller events, and picks the opening screen from the static
 * game mode. Update turns key presses into window toggles each frame, and the many Open methods
 * give gameplay objects one place to Init a window and show it, usually beside the inventory.
 * Cursor lock follows window state: opening a window frees the cursor, and closing the last one
 * locks it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FLProject;

public class GUIManager : MonoBehaviour
{
    public GUIMainMenu MainMenu

    {
        get
        {
            return this._mainMenu;
        }
    }
    public DatePrinter DatePrinter

    {
        get
        {
            return this._datePrinter;
        }
    }
    public GUIPauseMenu PauseMenu

    {
        get
        {
            return this._pauseMenu;
        }
    }
    

    public GUIThankYou ThankYou
    {
        get
        {
            return this._thankYou;
        }
    }
    

    public GUIInventory Inventory
    {
        get
        {
            return this._inventory;
        }
    }
    

    public GUIShop Shop
    {
        get
        {
            return this._guiShop;
        }
    }
    public GUISawmill Sawmill
    {
        get
        {
            return this._guiSawmill;
        }
    }
    public GUIAnimalTrader AnimalTrader
    {
        get
        {
            return this._guiAnimalTrader;
        }
    }
    public GUIVehicleTrader VehicleTrader
    {
        get
        {
            return this._guiVehicleTrader;
        }
    }
    public GUIProgressBar ProgressBar

    {
        get
        {
            return this._guiProgressBar;
        }
    }
    public GUIItemContextMenu GUIItemContextMenu

    {
        get
        {
            return this._gUIItemContextMenu;
        }
    }
    public GUIItemGrabber GUIItemGrabber

    {
        get
        {
            return this._gUIItemGrabber;
        }
    }
    public GUIAmountSlider GUIAmountSlider

    {
        get
        {
            return this._guiAmountSlider;
        }
    }
    public GUIContainerWindow GUIContainerWindow
    {
        get
        {
            return this._guiContainerWindow;
        }
    }
    public GUISleepWaitTimer GUISleepWaitWindow
    {
        get
        {
            return this._guiSleepWaitWindow;
        }
    }
    /// <summary>
    /// Looks up the GUIPhysiology component again on each read, from the object Awake stored. It
    /// still returns the component while ShowPhysiologyUI has that object deactivated.
    /// </summary>
    public GUIPhysiology GUIPhysiology

    {
        get
        {
            return this._guiPhysiologyAndHealth.GetComponent<GUIPhysiology>();
        }
    }
    public GUIGameOver GameOver
    {
        get
        {
            return this._guiGameOver;
        }
    }
    public GUIKitchen Kitchen

    {
        get
        {
            return this._guiKitchen;
        }
    }
    /// <summary>
    /// Unlike the other windows, this is an auto-property with a private setter. Awake fills it
    /// from the children, so it is null before Awake runs.
    /// </summary>
    public GUIFight GUIFight

    {
        get;
        private set;
    }
    public GUITrap Trap

    {
        get
        {
            return this._guiTrap;
        }
    }
    public GUISeeder GUISeeder

    {
        get
        {
            return this._guiSeeder;
        }
    }
    public GUIPutOnHatAnimal GUIPutOnHatAnimal

    {
        get
        {
            return this._guiPutOnHatAnimal;
        }
    }
    public GUIMap Map

    {
        get
        {
            return this._guiMap;
        }
    }
    public GUIPlayersHealth GUIPlayerHealth

    {
        get
        {
            return this._guiPlayerHealth;
        }
    }
    public GUISavesConsole GUISavesConsole

    {
        get
        {
            return this._guiSavesConsole;
        }
    }

    public GUIShowInfo GUIShowInfo

    {
        get
        {
            return this._guiShowInfo;
        }
    }
    public GUIQuestLog GUIQuestLog

    {
        get
        {
            return this._guiQuestLog;
        }
    }

    public GUIMineDisarming GUIMineDisarming

    {
        get
        {
            return this._guiMineDisarming;
        }
    }
    public GUINPCInteraction GUINPCInteraction

    {
        get
        {
            return this._guiNPCInteraction;
        }
    }
    public GUIAnimalsConsole GUIAnimalsConsole

    {
        get
        {
            return this._guiAnimalsConsole;
        }
    }
    public GUIAnimalsFoodContainer GUIAnimalFoodContainer

    {
        get
        {
            return this._guiAnimalFoodContainer;
        }
    }
   

    public GUIBuilding GUIBuilding

    {
        get
        {
            return this._guiBuilding;
        }
    }
    public GUIPlaceBuilding GUIPlaceBuilding

    {
        get
        {
            return this._guiPlaceBuilding;
        }
    }
    /// <summary>
    /// These are plain GameObjects from the inspector, not windows. They are not in the window
    /// list, so the close-all helpers and the open-window checks ignore them.
    /// </summary>
    public GameObject RedCrossDestroy

    {
        get
        {
            return this._redCrossDestroy;
        }
    }
    public GameObject ElectrycitySetup

    {
        get
        {
            return this._electrycitySetup;
        }
    }
    public GUIReqMaterials GUIReqMaterials

    {
        get
        {
            return this._guiReqMaterials;
        }
    }
    public GUIChooseCraftPortable GUIChooseCraftPortable

    {
        get
        {
            return this._guiChooseCraftPortable;
        }
    }
    public GUIRollCigarette GUIRollCigarette

    {
        get
        {
            return this._guiRollCigarette;
        }
    }
    public GUISmokeCIgarette GUISmokeCigarette

    {
        get
        {
            return this._guiSmokeCigarette;
        }
    }
    public GUIMarket GUIMarket

    {
        get
        {
            return this._guiMarket;
        }
    }
    public GUITakeContract GUITakeContract

    {
        get
        {
            return this._guiTakeContract;
        }
    }
    public GUIMarketInfoEQ GUIMarketInfoEQ

    {
        get
        {
            return this._guiMarketInfoEQ;
        }
    }
    public GUITeklaFind GUITeklaFind

    {
        get
        {
            return this._guiTeklaFind;
        }
    }
    public GUICrosshairGun GUICrosshairGun

    {
        get
        {
            return this._guiCrosshairGun;
        }
    }
    public GUITwitter GUITwitter

    {
        get
        {
            return this._guiTwitter;
        }
    }
    public GUIWife GUIWife

    {
        get
        {
            return this._guiWife;
        }
    }
    public GUIRoadHeart GUIRoadHeart

    {
        get
        {
            return this._guiRoadHeart;
        }
    }
    public GUIGramophone GUIGramophone

    {
        get
        {
            return this._guiGramophone;
        }
    }
    public GUIBuildingBomb GUIBuildingBomb

    {
        get
        {
            return this._guiBuildingBomb;
        }
    }
    public GUIMushroomFarm GUIMushroomFarm

    {
        get
        {
            return this._guiMushroomFarm;
        }
    }
    public GUIItemInfo GUIItemInfo

    {
        get
        {
            return this._guiItemInfo;
        }
    }
    public GUIThresher GUIThresher
    {
        get
        {
            return this._guiThresher;
        }
    }
    public GUIErrorNotifier GUIErrorNotifier

    {
        get
        {
            return this._guiErrorNotifier;
        }
    }
    public GUICustomMode GUICustomMode

    {
        get
        {
            return this._guiCustomMode;
        }
    }
    public GUICutscene GUICutscene

    {
        get
        {
            return this._guiCutScene;
        }
    }
    public GUIMainQuestLetters GUIMainQuestLetters

    {
        get
        {
            return this._guiMainQuestLetters;
        }
    }
    public GUIClothing GUIClothing

    {
        get
        {
            return this._guiClothing;
        }
    }
    public GUICart GUICart

    {
        get
        {
            return this._guiCart;
        }
    }
    public GUIBarOrderTray GUIBarOrderTray
    {
        get
        {
            return this._guiBarOrderTray;
        }
    }
    public GUIBarGuestBook GUIBarGuestBook
    {
        get
        {
            return this._guiBarGuestBook;
        }
    }
    public GUIBarMinigameSetup GUIBarMinigameSetup
    {
        get
        {
            return this._guiBarMinigameSetup;
        }
    }
    /// <summary>
    /// Seconds during which Escape is ignored. OnEscapePressed sets it to 0.5 and Update counts it
    /// down in unscaled time, so it still runs out while the time scale is zero. It can end
    /// slightly below zero, which the checks treat the same as zero.
    /// </summary>
    public float EscapeCooldown { get; set; }

    /// <summary>
    /// Relays fired by OnAnyWindowOpen and OnAnyWindowClose for any listed window.
    /// OnLastWindowCloseEvent fires only when a close leaves no listed window open.
    /// </summary>
    public Action OnAnyWindowOpenEvent { get; set; }
    public Action OnAnyWindowCloseEvent { get; set; }
    public Action OnLastWindowCloseEvent { get; set; }

    /// <summary>
    /// Scans the whole window list on each read. Windows not in the list, such as the item grabber
    /// or progress bar, never count.
    /// </summary>
    public bool IsAnyWindowOpened
    {
        get
        {
            return this._allWindows.Any((GUIWindow p) => p.IsOpened);
        }
    }
    /// <summary>
    /// Compares by reference against the inventory window, so having only the inventory open leaves
    /// this false.
    /// </summary>
    public bool IsAnyWindowButEQOpened
    {
        get
        {
            return this._allWindows.Any((GUIWindow p) => p.IsOpened && p != this.Inventory);
        }
    }
    public bool IsAnyWindowButPauseOpened

    {
        get
        {
            return this._allWindows.Any((GUIWindow p) => p.IsOpened && p != this._pauseMenu);
        }
    }

    /// <summary>
    /// Pause menu, fight, slaughter and main menu do not count here. With only those open,
    /// OnEscapePressed does nothing. Example: with slaughter and inventory open this gives true,
    /// because the inventory counts.
    /// </summary>
    public bool IsAnyClosableWindowOpened
    {
        get
        {
            return this._allWindows.Any((GUIWindow p) => p.IsOpened && p != this._pauseMenu && p != this.GUIFight && p != this._guiSlaughter && p != this._mainMenu);
        }
    }

    /// <summary>
    /// Singleton set in Awake. A second manager that wakes later destroys its own GameObject and
    /// leaves this reference on the first.
    /// </summary>
    public static GUIManager Instance { get; private set; }
    /// <summary>
    /// Windows wired in the inspector. The fields below without SerializeField are found among the
    /// children in Awake instead.
    /// </summary>
    [Header("Nested Windows")]
    [SerializeField]
    private GUIMainMenu _mainMenu;
    [SerializeField]
    private GUIPauseMenu _pauseMenu;
    [SerializeField]
    private GUIThankYou _thankYou;
    [SerializeField]
    private GUIInventory _inventory;
    /// <summary>
    /// Typed only as GUIWindow. Update also expects a CheatManager component on the same object for
    /// the Pause key.
    /// </summary>
    [SerializeField]
    private GUIWindow _cheats;
    [SerializeField]
    private GUIItemContextMenu _gUIItemContextMenu;
    [SerializeField]
    private GUIItemGrabber _gUIItemGrabber;
    [SerializeField]
    private GUIContainerWindow _guiContainerWindow;
    [SerializeField]
    private GUIPlayersHealth _guiPlayerHealth;
    [SerializeField]
    private GUISavesConsole _guiSavesConsole;
    [SerializeField]
    private GUIProgressBar _guiProgressBar;
    [SerializeField]
    private GUIShowInfo _guiShowInfo;

    [SerializeField]
    private GUIAnimalsFoodContainer _guiAnimalFoodContainer;
    [SerializeField]
    private GUIAnimalsConsole _guiAnimalsConsole;
    [SerializeField]
    private GUIBuilding _guiBuilding;
    [SerializeField]
    private GameObject _redCrossDestroy;
    [SerializeField]
    private GameObject _electrycitySetup;
    [SerializeField]
    private GUIPlaceBuilding _guiPlaceBuilding;
    [SerializeField]
    private GUIReqMaterials _guiReqMaterials;
    /// <summary>
    /// Holds the GameObject of the child GUIPhysiology, which ShowPhysiologyUI toggles as a whole.
    /// </summary>
    private GameObject _guiPhysiologyAndHealth;
    private DatePrinter _datePrinter;
    private GUISleepWaitTimer _guiSleepWaitWindow;
    private GUIAmountSlider _guiAmountSlider;
    private GUIGameOver _guiGameOver;
    private GUIKitchen _guiKitchen;
    private GUISlaughter _guiSlaughter;
    private GUIShop _guiShop;
    private GUIWorkshop _guiWorkshop;
    private GUISewingStation _guiSewingStation;
    private GUISawmill _guiSawmill;
    private GUIAnimalTrader _guiAnimalTrader;
    private GUIVehicleTrader _guiVehicleTrader;
    private GUITrap _guiTrap;
    private GUISeeder _guiSeeder;
    private GUIThresher _guiThresher;
    private GUIPutOnHatAnimal _guiPutOnHatAnimal;
    private GUIGiveNameAnimal _guiGiveNameAnimal;
    private GUIMap _guiMap;
    private GUIDistillery _guiDistillery;
    private GUIKnowledgeBase _guiKnowledgeBase;
    private GUIDemoLimit _guiDemoLimit;
    private GUIDemoInfo _guiDemoInfo;
    private GUIQuestLog _guiQuestLog;
    private GUIMineDisarming _guiMineDisarming;
    private GUINPCInteraction _guiNPCInteraction;
    private GUIChooseCraftPortable _guiChooseCraftPortable;
    private GUIRollCigarette _guiRollCigarette;
    private GUISmokeCIgarette _guiSmokeCigarette;
    private GUIMarket _guiMarket;
    private GUITakeContract _guiTakeContract;
    private GUIMarketInfoEQ _guiMarketInfoEQ;
    private GUITeklaFind _guiTeklaFind;
    private GUICrosshairGun _guiCrosshairGun;
    private GUITwitter _guiTwitter;
    private GUIWife _guiWife;
    private GUIRoadHeart _guiRoadHeart;
    private GUIGramophone _guiGramophone;
    private GUIBuildingBomb _guiBuildingBomb;
    private GUIMushroomFarm _guiMushroomFarm;
    private GUIItemInfo _guiItemInfo;
    private GUIErrorNotifier _guiErrorNotifier;
    private GUICutscene _guiCutScene;
    private GUICustomMode _guiCustomMode;
    private GUIMainQuestLetters _guiMainQuestLetters;
    private GUIClothing _guiClothing;
    private GUIOven _guiOven;
    private GUISignText _guiSignText;
    private GUICart _guiCart;
    private GUIBarOrderTray _guiBarOrderTray;
    private GUIBarFoodHeater _guiBarFoodHeater;
    private GUIBarGuestBook _guiBarGuestBook;
    private GUIBarMinigameSetup _guiBarMinigameSetup;

    private GUIAlcoholMaturing _guiAlcoholMaturing;
    /// <summary>
    /// Every window the manager tracks, built once in Awake. The open checks, the refresh and the
    /// close helpers all iterate it in this order.
    /// </summary>
    private List<GUIWindow> _allWindows;

    /// <summary>
    /// Awake runs before any Start, so scripts that read Instance in their own Start see the
    /// manager that survived the singleton check.
    /// </summary>
    private void Awake()
    {
        if (GUIManager.Instance == null)
        {
            GUIManager.Instance = this;
        }
        else if (GUIManager.Instance != this)
        {
            // A duplicate stops here, before any lookup or subscription, so its children are never
            // wired to the events.
            UnityEngine.Object.Destroy(base.gameObject);
            return;
        }
        // These two lookups pass no includeInactive flag, so GUIPhysiology and DatePrinter must
        // sit on active objects at Awake. If no active GUIPhysiology is found, reading .gameObject
        // throws.
        this._guiPhysiologyAndHealth = base.GetComponentInChildren<GUIPhysiology>().gameObject;
        this._datePrinter = base.GetComponentInChildren<DatePrinter>();
        // The true argument makes GetComponentInChildren also search inactive children, since most
        // windows start hidden. A window with no matching child is left null.
        this._guiSleepWaitWindow = base.GetComponentInChildren<GUISleepWaitTimer>(true);
        this._guiAmountSlider = base.GetComponentInChildren<GUIAmountSlider>(true);
        this._guiGameOver = base.GetComponentInChildren<GUIGameOver>(true);
        this._guiKitchen = base.GetComponentInChildren<GUIKitchen>(true);
        this._guiSlaughter = base.GetComponentInChildren<GUISlaughter>(true);
        this._guiShop = base.GetComponentInChildren<GUIShop>(true);
        this._guiWorkshop = base.GetComponentInChildren<GUIWorkshop>(true);
        this._guiSewingStation = base.GetComponentInChildren<GUISewingStation>(true);
        this._guiSawmill = base.GetComponentInChildren<GUISawmill>(true);
        this._guiAnimalTrader = base.GetComponentInChildren<GUIAnimalTrader>(true);
        this._guiVehicleTrader = base.GetComponentInChildren<GUIVehicleTrader>(true);
        this._guiDistillery = base.GetComponentInChildren<GUIDistillery>(true);
        this._guiKnowledgeBase = base.GetComponentInChildren<GUIKnowledgeBase>(true);
        this._guiTrap = base.GetComponentInChildren<GUITrap>(true);
        this._guiSeeder = base.GetComponentInChildren<GUISeeder>(true);
        this._guiThresher = base.GetComponentInChildren<GUIThresher>(true);
        this._guiMap = base.GetComponentInChildren<GUIMap>(true);
        this._guiDemoLimit = base.GetComponentInChildren<GUIDemoLimit>(true);
        this._guiDemoInfo = base.GetComponentInChildren<GUIDemoInfo>(true);
        this._guiQuestLog = base.GetComponentInChildren<GUIQuestLog>(true);
        this._guiMineDisarming = base.GetComponentInChildren<GUIMineDisarming>(true);
        this._guiNPCInteraction = base.GetComponentInChildren<GUINPCInteraction>(true);
        this.GUIFight = base.GetComponentInChildren<GUIFight>(true);
        this._guiPutOnHatAnimal = base.GetComponentInChildren<GUIPutOnHatAnimal>(true);
        this._guiGiveNameAnimal = base.GetComponentInChildren<GUIGiveNameAnimal>(true);
        this._guiChooseCraftPortable = base.GetComponentInChildren<GUIChooseCraftPortable>(true);
        this._guiRollCigarette = base.GetComponentInChildren<GUIRollCigarette>(true);
        this._guiSmokeCigarette = base.GetComponentInChildren<GUISmokeCIgarette>(true);
        this._guiMarket = base.GetComponentInChildren<GUIMarket>(true);
        this._guiTakeContract = base.GetComponentInChildren<GUITakeContract>(true);
        this._guiMarketInfoEQ = base.GetComponentInChildren<GUIMarketInfoEQ>(true);
        this._guiTeklaFind = base.GetComponentInChildren<GUITeklaFind>(true);
        this._guiCrosshairGun = base.GetComponentInChildren<GUICrosshairGun>(true);
        this._guiTwitter = base.GetComponentInChildren<GUITwitter>(true);
        this._guiWife = base.GetComponentInChildren<GUIWife>(true);
        this._guiRoadHeart = base.GetComponentInChildren<GUIRoadHeart>(true);
        this._guiGramophone = base.GetComponentInChildren<GUIGramophone>(true);
        this._guiBuildingBomb = base.GetComponentInChildren<GUIBuildingBomb>(true);
        this._guiMushroomFarm = base.GetComponentInChildren<GUIMushroomFarm>(true);
        this._guiItemInfo = base.GetComponentInChildren<GUIItemInfo>(true);
        this._guiErrorNotifier = base.GetComponentInChildren<GUIErrorNotifier>(true);
        this._guiCutScene = base.GetComponentInChildren<GUICutscene>(true);
        this._guiMainQuestLetters = base.GetComponentInChildren<GUIMainQuestLetters>(true);
        this._guiClothing = base.GetComponentInChildren<GUIClothing>(true);
        this._guiCustomMode = base.GetComponentInChildren<GUICustomMode>(true);
        this._guiOven = base.GetComponentInChildren<GUIOven>(true);
        this._guiSignText = base.GetComponentInChildren<GUISignText>(true);
        this._guiCart = base.GetComponentInChildren<GUICart>(true);
        this._guiBarOrderTray = base.GetComponentInChildren<GUIBarOrderTray>(true);
        this._guiBarFoodHeater = base.GetComponentInChildren<GUIBarFoodHeater>(true);
        this._guiBarGuestBook = base.GetComponentInChildren<GUIBarGuestBook>(true);
        this._guiBarMinigameSetup = base.GetComponentInChildren<GUIBarMinigameSetup>(true);
        this._guiAlcoholMaturing = base.GetComponentInChildren<GUIAlcoholMaturing>(true);

        // Only these entries take part in open checks, cursor handling and close-all. The item
        // grabber, progress bar, player health, required materials and the two GameObject fields
        // stay outside. Each entry must be non-null, because the loop below dereferences every
        // one.
        this._allWindows = new List<GUIWindow>
        {
            this._mainMenu,
            this._pauseMenu,
            this._cheats,
            this._thankYou,
            this._inventory,
            this.GUIItemContextMenu,
            this._guiContainerWindow,
            this._guiSleepWaitWindow,
            this._guiGameOver,
            this._guiKitchen,
            this._guiSlaughter,
            this._guiShop,
            this._guiSawmill,
            this._guiAnimalTrader,
            this._guiTrap,
            this._guiSeeder,
            this._guiThresher,
            this._guiMap,
            this._guiDistillery,
            this._guiKnowledgeBase,
            this._guiDemoLimit,
            this._guiSavesConsole,
            this._guiShowInfo,
            this._guiDemoInfo,
            this._guiAmountSlider,
            this.GUIFight,
            this._guiQuestLog,
            this._guiMineDisarming,
            this._guiWorkshop,
            this._guiNPCInteraction,
            this._guiAnimalFoodContainer,
            this._guiAnimalsConsole,
            this._guiBuilding,
            this._guiPlaceBuilding,
            this._guiPutOnHatAnimal,
            this._guiGiveNameAnimal,
            this._guiChooseCraftPortable,
            this._guiRollCigarette,
            this._guiSmokeCigarette,
            this._guiMarket,
            this._guiTakeContract,
            this._guiMarketInfoEQ,
            this._guiTeklaFind,
            this._guiCrosshairGun,
            this._guiTwitter,
            this._guiWife,
            this._guiRoadHeart,
            this._guiGramophone,
            this._guiBuildingBomb,
            this._guiMushroomFarm,
            this._guiItemInfo,
            this._guiVehicleTrader,
            this._guiErrorNotifier,
            this._guiCutScene,
            this._guiMainQuestLetters,
            this._guiCustomMode,
            this._guiClothing,
            this._guiSewingStation,
            this._guiOven,
            this._guiSignText,
            this._guiCart,
            this._guiBarOrderTray,
            this._guiBarFoodHeater,
            this._guiBarGuestBook,
            this._guiBarMinigameSetup,
            this._guiAlcoholMaturing
        };

        // From here on, every listed window reports its opening and closing to this manager.
        foreach (GUIWindow window in this._allWindows)
        {
            window.OnCloseEvent += this.OnAnyWindowClose;
            window.OnOpenEvent += this.OnAnyWindowOpen;
            // A window left open in the scene gets Init and then Close, so play starts with all
            // listed windows shut.
            if (window.IsOpened)
            {
                window.Init();
                window.Close();
            }
        }
    }

    /// <summary>
    /// Start runs after every Awake, so all windows already exist and are in the list when
    /// StartInit is called on each.
    /// </summary>
    private void Start()
    {
        foreach (GUIWindow window in this._allWindows)
        {
            window.StartInit();
        }
        // The Unity object bool check skips the game hooks when no GameManager is present. In that
        // case the player death hook and the delayed physiology hide are skipped too.
        if (GameManager.Instance)
        {
            GameManager.Instance.OnGamePaused += this.OnPause;
            GameManager.Instance.OnGameUnpaused += this.OnGameUnpaused;
            GameManager.Instance.OnMainMenu += this.OnMainMenu;
            GameManager.Instance.OnTutorialStarted += this.OnNewGameStarted;
            Player.Instance.GetComponent<PlayerHealth>().OnDeathEvent += this.OnPlayerDeath;
            // Invoke calls StartDelayed by name 0.2 seconds later.
            base.Invoke("StartDelayed", 0.2f);
        }
        // The static mode decides the first screen. Default shows the main menu with a free
        // cursor; the autostart modes go straight into play with a locked cursor. Any other mode
        // leaves both untouched.
        switch (GameManager.ms_iMode)
        {
            case GameManager.Mode.Default:
                this.OpenMainMenu();
                this.LockCursor(false);
                break;
            case GameManager.Mode.AutostartNewGame:
            case GameManager.Mode.AutostartTutorial:
            case GameManager.Mode.AutostartContinueFromSavegame:
            case GameManager.Mode.AutostartFromSelectedSavegame:
                this.LockCursor(true);
                break;
        }
        // Controller options input goes through the same Escape handling. This hook is added even
        // without a GameManager and removed in OnDestroy.
        ControllerSupport.Instance.OnOptionsActionEvent += this.OnEscapePressed;
    }

    /// <summary>
    /// Unsubscribing matches on target and method, so a new delegate built from the same method
    /// removes the one added in Start.
    /// </summary>
    private void OnDestroy()
    {
        ControllerSupport.Instance.OnOptionsActionEvent -= this.OnEscapePressed;
    }

    /// <summary>
    /// Per-frame input routing, where order matters. The cooldown ticks first so it keeps running
    /// during fast travel and death. The EQ close block comes before the inventory open block, so
    /// one press does only one thing.
    /// </summary>
    private void Update()
    {
        if (EscapeCooldown > 0f)
        {
            EscapeCooldown -= Time.unscaledDeltaTime;
        }

        // While the player is fast travelling or dead, no window key and no Escape is handled
        // here.
        if (this.Map.IsFastTravelling())
        {
            return;
        }
        if (Player.Instance.IsDead())
        {
            return;
        }
        // Example: EQ pressed with the map open ends any building activity, closes the map and
        // returns. The inventory check further down never sees this press, so the next EQ press is
        // the one that can open the inventory.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            BuildingActivity buildingActivity = Player.Instance.GetComponent<BuildingActivity>();
            if (buildingActivity)
            {
                buildingActivity.EndActivity();
            }
            if (this._guiMap.IsOpened)
            {
                this._guiMap.Close();
                return;
            }
            if (this._guiQuestLog.IsOpened)
            {
                this._guiQuestLog.Close();
                return;
            }
        }
        // Map acts as a toggle. When the map is open, CloseAllWindows shuts it along with anything
        // else. When it is closed, it opens in player-map mode only outside the Paused state,
        // after other windows are cleared.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Map) && !this._guiMap.IsLocked())
        {
            if (this._guiMap.IsOpened)
            {
                this.CloseAllWindows();
            }
            else if (GameManager.Instance.CurrentGameState != GameState.Paused)
            {
                this.CloseAllWindows();
                this._guiMap.SetMode(GUIMap.Mode.PlayerMap);
                this._guiMap.Open();
            }
        }
        // Build toggles the building window the same way. It is also blocked by the window's own
        // lock, by the inventory's LockSleepHere flag, and when the version data disables
        // building. Opening ends any running building activity first.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Build) && !this._guiBuilding.GetLocked && !this.Inventory.LockSleepHere && Version.Instance.GetVersionData.EnableBuildingSystem)
        {
            if (this._guiBuilding.IsOpened)
            {
                this.CloseAllWindows();
            }
            else if (GameManager.Instance.CurrentGameState != GameState.Paused)
            {
                BuildingActivity buildingActivity = Player.Instance.GetComponent<BuildingActivity>();
                if (buildingActivity)
                {
                    buildingActivity.EndActivity();
                }
                this.CloseAllWindows();
                this._guiBuilding.Open();
            }
        }
        // Journal toggles the quest log the same way, blocked while the quest manager reports
        // itself locked.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Journal) && !QuestManager.Instance.IsLocked())
        {
            if (this._guiQuestLog.IsOpened)
            {
                this.CloseAllWindows();
            }
            else if (GameManager.Instance.CurrentGameState != GameState.Paused)
            {
                this.CloseAllWindows();
                this._guiQuestLog.Open();
            }
        }
        // The inventory opens only when no listed window is open at all. EQ pressed over another
        // window does nothing here beyond ending building activity.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) && !this.Inventory.IsOpened && !this.IsAnyWindowOpened)
        {
            this._inventory.Open();
        }
        // Developer keys work only when the version data enables the console or when running in
        // the editor. The back quote only opens the cheats window; it never closes it.
        if (Version.Instance.GetVersionData.EnableDevConsole || Application.isEditor)
        {
            if (Input.GetKeyDown(KeyCode.BackQuote) && !this._cheats.IsOpened)
            {
                this._cheats.Open();
            }
            if (Input.GetKeyDown(KeyCode.Pause))
            {
                this._cheats.GetComponent<CheatManager>().DevPause();
            }
        }
        // Keyboard Escape and the controller options action share OnEscapePressed.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnEscapePressed();
        }
    }

    /// <summary>
    /// Called by name from the Invoke in Start. It passes false, and ShowPhysiologyUI hides the
    /// panel for false whatever the setting.
    /// </summary>
    private void StartDelayed()
    {
        this.ShowPhysiologyUI(false);
    }

    /// <summary>
    /// Calls Refresh only on windows that are open; closed ones are skipped.
    /// </summary>
    public void RefreshAllWindows()
    {
        foreach(var window in _allWindows)
        {
            if(window.IsOpened)
            {
                window.Refresh();
            }
        }
    }

    /// <summary>
    /// The game's physiology setting overrides the request. With physiology off, the panel stays
    /// hidden even when show is true.
    /// </summary>
    public void ShowPhysiologyUI(bool show)
    {
        Debug.Log("Show physio UI: " + show);
        bool showPanel = show;
        if (!Settings.Instance.Game.physiology)
        {
            showPanel = false;
        }
        this._guiPhysiologyAndHealth.SetActive(showPanel);
    }

    /// <summary>
    /// Closes everything, then opens the demo info window with SetContinue(false), the same three
    /// steps as OpenDemoLimitWindow below.
    /// </summary>
    public void OpenThankYouWindow()
    {
        this.CloseAllWindows();
        this._guiDemoInfo.Open();
        this._guiDemoInfo.SetContinue(false);
    }

    public void OpenDemoLimitWindow()
    {
        this.CloseAllWindows();
        this._guiDemoInfo.Open();
        this._guiDemoInfo.SetContinue(false);
    }

    /// <summary>
    /// Unlike the two methods above, this leaves the continue setting as the window already holds
    /// it.
    /// </summary>
    public void OpenDemoInfoWindow()
    {
        this.CloseAllWindows();
        this._guiDemoInfo.Open();
    }

    public void OpenSleepWaitWindow()
    {
        this._guiSleepWaitWindow.Open();
    }

    /// <summary>
    /// Setup runs before Open, so the slider shows the iMin to iMax range, item, cost and source
    /// container from its first frame.
    /// </summary>
    public void OpenAmountSlider(int iMin, int iMax, ItemData itemData, int cost, GUIContainerWindow sourceContainer)
    {
        this._guiAmountSlider.Setup(iMin, iMax, itemData, cost, sourceContainer);
        this._guiAmountSlider.Open();
    }

    /// <summary>
    /// The inventory opens first, then Init and Open. Nothing else is closed, so a window already
    /// open stays beside them.
    /// </summary>
    public void OpenKitchenWindow(Kitchen kitchen)
    {
        this._inventory.Open();
        this._guiKitchen.Init(kitchen);
        this._guiKitchen.Open();
    }

    /// <summary>
    /// Same steps as OpenKitchenWindow, passing the external kitchen to an Init overload.
    /// </summary>
    public void OpenKitchenExternalWindow(KitchenExternal kitchenEx)
    {
        this._inventory.Open();
        this._guiKitchen.Init(kitchenEx);
        this._guiKitchen.Open();
    }

    public void OpenOvenWindow(Oven oven)
    {
        this._inventory.Open();
        this._guiOven.Init(oven);
        this._guiOven.Open();
    }

    public void OpenSignTextWindow(SignText st)
    {
        this._guiSignText.Init(st);
        this._guiSignText.Open();
    }
    /// <summary>
    /// Here the window is set up and opened first, and the inventory after it. The trap, seeder,
    /// thresher, hat and food container methods follow the same order.
    /// </summary>
    public void OpenGramophoneWindow(Gramophone gramophone)
    {
        this._guiGramophone.Init(gramophone);
        this._guiGramophone.Open();
        this._inventory.Open();
    }

    public void OpenTrapWindow(Trap trap)
    {
        this._guiTrap.Init(trap);
        this._guiTrap.Open();
        this._inventory.Open();
    }

    public void OpenSeederWindow(Seeder seeder)
    {
        this._guiSeeder.Init(seeder);
        this._guiSeeder.Open();
        this._inventory.Open();
    }
    public void OpenThresherWindow(GameObject machine)
    {
        this._guiThresher.Init(machine);
        this._guiThresher.Open();
        this._inventory.Open();
    }
    public void OpenGUIHatWindow(AIAnimal2_0 ai)
    {
        this._guiPutOnHatAnimal.Init(ai);
        this._guiPutOnHatAnimal.Open();
        this._inventory.Open();
    }
    /// <summary>
    /// Naming an animal clears all other windows first and does not open the inventory.
    /// </summary>
    public void OpenGUIGiveNameAnimal(AIAnimal2_0 ai)
    {
        this.CloseAllWindows();
        this._guiGiveNameAnimal.Init(ai);
        this._guiGiveNameAnimal.Open();
    }

    public void OpenAnimalFoodContainer(AnimalFoodContainer container)
    {
        this._guiAnimalFoodContainer.Init(container);
        this._guiAnimalFoodContainer.Open();
        this._inventory.Open();
    }

    /// <summary>
    /// Opens the slaughter window without the inventory and without closing others.
    /// IsAnyClosableWindowOpened does not count it, so Escape alone leaves it open.
    /// </summary>
    public void OpenSlaughterWindow(SlaughterBench bench)
    {
        this._guiSlaughter.Init(bench);
        this._guiSlaughter.Open();
    }

    /// <summary>
    /// Clears windows and opens the inventory, then calls only Init on the shop window; no Open
    /// call on it follows here.
    /// </summary>
    public void OpenShopWindow(Shop shop)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiShop.Init(shop);
    }
    public void OpenCartWindow(IItemCarryingVehicle icv, Shop shop)
    {
        this._guiCart.Init(icv, shop);
        this._guiCart.Open();
    }
    public void OpenBarOrderTrayWindow(BarOrderTray tray)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiBarOrderTray.Init(tray);
        this._guiBarOrderTray.Open();
    }
    public void OpenBarFoodHeaterWindow(BarFoodHeater heater)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiBarFoodHeater.Init(heater);
        this._guiBarFoodHeater.Open();
    }
    public void OpenBarGuestBook()
    {
        this.CloseAllWindows();
        this._guiBarGuestBook.Open();
    }
    /// <summary>
    /// Clears windows, then calls only Init with the table and state; no Open call follows here.
    /// </summary>
    public void OpenBarMinigameSetup(FurnishingItem gameTable, BarMinigame.State state)
    {
        this.CloseAllWindows();
        this._guiBarMinigameSetup.Init(gameTable, state);
    }

    /// <summary>
    /// Sawmill, animal and vehicle traders each Init both the shared shop window and their own
    /// window with the same shop object. This happens after clearing other windows and opening the
    /// inventory.
    /// </summary>
    public void OpenSawmillWindow(SawmillShop sawmill)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiShop.Init(sawmill);
        this._guiSawmill.Init(sawmill);
    }

    public void OpenAnimalTraderWindow(AnimalShop animalShop)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiShop.Init(animalShop);
        this._guiAnimalTrader.Init(animalShop);
    }
    public void OpenVehicleTraderWindow(VehicleShop vehicleShop)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiShop.Init(vehicleShop);
        this._guiVehicleTrader.Init(vehicleShop);
    }
    

    /// <summary>
    /// Init comes before both Open calls, so the distillery is set up before the inventory shows.
    /// </summary>
    public void OpenDistilleryWindow(Distillery dist)
    {
        this._guiDistillery.Init(dist);
        this._inventory.Open();
        this._guiDistillery.Open();
    }
    public void OpenAlcoholMaturingWindow(AlcoholMaturingJug amj)
    {
        this._guiAlcoholMaturing.Init(amj);
        this._inventory.Open();
        this._guiAlcoholMaturing.Open();
    }
    /// <summary>
    /// Hands the NPC to the window's own OpenForNPC, without closing other windows here.
    /// </summary>
    public void OpenNPCInteractionsWindow(AINPC npc)
    {
        this._guiNPCInteraction.OpenForNPC(npc);
    }
    /// <summary>
    /// Workshop and sewing station follow the shop pattern: clear windows, open the inventory, then
    /// Init only.
    /// </summary>
    public void OpenWorkshopWindow(Workshop ws)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiWorkshop.Init(ws);
    }
    public void OpenSewingStationWindow(SewingStation ss)
    {
        this.CloseAllWindows();
        this._inventory.Open();
        this._guiSewingStation.Init(ss);
    }
    public void OpenInventoryWindow()
    {
        this._inventory.Open();
    }

    public void CloseInventoryWindow()
    {
        this._inventory.Close();
    }
    public void CloseAmountSlider()
    {
        this._guiAmountSlider.Close();
    }
    public void OpenMainMenu()
    {
        this._mainMenu.Open();
    }

    /// <summary>
    /// Settings are reached through the main menu window's OpenSettingsExternal, not through a
    /// window of their own.
    /// </summary>
    public void OpenPauseSettings()
    {
        this._mainMenu.OpenSettingsExternal();
    }

    /// <summary>
    /// Hooked to GameManager.OnGamePaused in Start.
    /// </summary>
    public void OnPause()
    {
        this._pauseMenu.Open();
    }

    /// <summary>
    /// Hooked to GameManager.OnTutorialStarted in Start.
    /// </summary>
    private void OnNewGameStarted()
    {
        this.LockCursor(true);
    }

    private void OnMainMenu()
    {
        this.LockCursor(false);
    }

    /// <summary>
    /// LockCursor(false) runs after CloseAllWindows, so any locking done while the windows close is
    /// overridden.
    /// </summary>
    private void OnPlayerDeath()
    {
        this.CloseAllWindows();
        this.LockCursor(false);
    }

    /// <summary>
    /// If the main menu is open on unpause, it is swapped for the pause menu. The cursor then locks
    /// only when no listed window remains open.
    /// </summary>
    private void OnGameUnpaused()
    {
        if (this._mainMenu.IsOpened)
        {
            this._mainMenu.Close();
            this._pauseMenu.Open();
        }
        this.LockCursor(!this.IsAnyWindowOpened);
    }

    /// <summary>
    /// The cursor is freed only when no active controller is present. ControllerSupport.Instance
    /// goes through the Unity null check, so a destroyed instance counts as absent.
    /// </summary>
    private void OnAnyWindowOpen()
    {
        if (OnAnyWindowOpenEvent != null)
        {
            OnAnyWindowOpenEvent();
        }
        if (!ControllerSupport.Instance || !ControllerSupport.Instance.IsActive())
        {
            this.LockCursor(false);
        }
    }

    /// <summary>
    /// IsAnyWindowOpened is checked after the relay. A listener that opens another window in
    /// response therefore keeps the cursor free and suppresses OnLastWindowCloseEvent.
    /// </summary>
    private void OnAnyWindowClose()
    {
        if (this.OnAnyWindowCloseEvent != null)
        {
            this.OnAnyWindowCloseEvent();
        }
        if (!this.IsAnyWindowOpened)
        {
            if (this.OnLastWindowCloseEvent != null)
            {
                this.OnLastWindowCloseEvent();
            }
            this.LockCursor(true);
        }
    }

    /// <summary>
    /// true hides the cursor and locks it to the centre of the view; false shows it and frees it.
    /// </summary>
    public void LockCursor(bool value)
    {
        if (value)
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            return;
        }
        else
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    /// <summary>
    /// Coroutine that closes the main menu after 0.5 seconds and reopens it one second later.
    /// WaitForSeconds uses scaled time, so with the time scale at zero it does not advance.
    /// </summary>
    private IEnumerator StupidMainMenuFix()
    {
        yield return new WaitForSeconds(0.5f);
        this.MainMenu.Close();
        yield return new WaitForSeconds(1f);
        this.MainMenu.Open();
        yield break;
    }

    /// <summary>
    /// Closes open windows in list order, main menu first. Windows outside the list, such as the
    /// item grabber, are untouched.
    /// </summary>
    public void CloseAllWindows()
    {
        foreach (GUIWindow guiwindow in this._allWindows)
        {
            if (guiwindow.IsOpened)
            {
                guiwindow.Close();
            }
        }
    }
    /// <summary>
    /// Same pass, but the pause menu stays open. Main menu, fight and slaughter do close here, even
    /// though IsAnyClosableWindowOpened ignores them.
    /// </summary>
    public void CloseAllWindowsExceptPause()
    {
        foreach (GUIWindow guiwindow in this._allWindows)
        {
            if (guiwindow.IsOpened && guiwindow != this._pauseMenu )
            {
                guiwindow.Close();
            }
        }
    }
    /// <summary>
    /// b drives the crosshair image on the camera, the interactions object and the physiology
    /// panel; bDialog drives only the dialog text. Children are found by path on each call, so each
    /// named child must exist, or the lookup returns null and the access throws.
    /// </summary>
    public void SetHUDVisible(bool b, bool bDialog)
    {
        CameraController.Instance.transform.Find("Crosshair/Image").GetComponent<Image>().enabled = b;
        base.transform.Find("Interactions").gameObject.SetActive(b);
        base.transform.Find("DialogPrinter/Text").GetComponent<Text>().enabled = bDialog;
        base.transform.Find("GUIPhysiology&PlayersHealth").gameObject.SetActive(b);
    }

    private void OnEscapePressed()
    {
        // Either cooldown blocks Escape, and so does death below.
        if (EscapeCooldown > 0f || GameManager.Instance.EscapeCooldown > 0f)
        {
            return;
        }
        if (Player.Instance.IsDead())
        {
            return;
        }

        // Example: with inventory and fight open this is true through the inventory, and the close
        // below shuts both while the pause menu stays.
        if (IsAnyClosableWindowOpened)
        {
            // Read before closing, because the close changes it. The 0.5 second cooldown is set
            // only when the main menu was not among the open windows, so a further Escape within
            // that half second is ignored.
            bool wasMenuMainOpened = _mainMenu.IsOpened;
            this.CloseAllWindowsExceptPause();
            if (!wasMenuMainOpened)
            {
                EscapeCooldown = 0.5f;
            }
        }
    }
}
