/*
 * Sets up the scene when a day begins: on enable it resets the player to a start transform,
 * rebuilds their inventory and the house storage from inspector lists, places the pig, and locks
 * movement and camera rotation. The lock lasts until DatePrinter raises its fade-out event, which
 * OnDateFadeoutComplete handles by unlocking; OnDisable removes that handler again. Subclasses
 * extend the virtual hooks. The outline helpers track at most one Outline component at a time.
 */
using UnityEngine;

/// <summary>
/// Describes some conditions, for given day.
/// Init player's position, items, specify general state of farm etc.
/// </summary>
public class DayDirector : MonoBehaviour
{
    [Header("Shared references")]

    [Header("Player")]
    [SerializeField] protected Transform playerStartingPosition;


    /// <summary>
    /// Added to the player's inventory after it has been cleared, so the player starts the day with
    /// exactly these items.
    /// </summary>
    [SerializeField] protected Ingredient[] m_ItemsToEQ;


    [Header("House storage room contents")]
    [SerializeField] protected Item m_HouseStorage;
    [SerializeField] protected Ingredient[] m_ItemsToStorage;
    [SerializeField] protected Item _fridge;

    protected Player player;
    protected SpeakAbility playerSpeakAbility;
    [SerializeField] protected Plow _plow;

    [Header("Pig")]
    [SerializeField] protected AIFluffy _aiFluffy;
    [SerializeField] protected Transform pigStartingPosition;

    [Header("Barn")]
    [SerializeField] protected BarnManager barn;

    [Header("Interactive objects")]
    [SerializeField] protected Bed bed;
    [Header("Gui")]
    protected GUIObjectives _guiObjectives;

    protected Outline m_Outline;

    public System.Action OnDayStarted { get; set; }
    public System.Action OnDayEnded { get; set; }

    public Item GetFridge => _fridge;
    public AIFluffy AIFluffy => _aiFluffy;
    public Plow Plow => _plow;
    public BarnManager Barn => barn;
    public Bed Bed => bed;

    protected virtual void OnEnable()
    {
        player = Player.Instance;

        CameraController.Instance.enabled = true;
        TutorialManager.Instance?.ClearConditionQueue();
        GUIInteractions.Instance?.UnHideInteractions();
        playerSpeakAbility = Player.Instance.SpeakAbility;

        player.ResetPlayer(playerStartingPosition.position, playerStartingPosition.rotation);
        // Clearing comes before the item loop so that items left from an earlier day do not add to
        // the starting set.
        player.Inventory.Clear(true);

        _fridge.ReturnInteraction = false;

        foreach (var item in m_ItemsToEQ)
        {
            player.Inventory.AddItemsToInventory(item);
        }

        // The container is created on demand so that the Clear and add calls below always have one
        // to work on.
        if (m_HouseStorage.ItemContainer == null)
        {
            m_HouseStorage.GenerateContainer();
        }

        m_HouseStorage.ItemContainer.Clear();

        foreach (var item in m_ItemsToStorage)
        {
            // The float amount is truncated by the cast, so 2.7 stores 2 items and any amount
            // below 1 stores none.
            m_HouseStorage.ItemContainer.AddItemsFromData(item._itemData, (int)item._fAmount);
        }

        player.Physiology.ChangeMode(PhysiologyMode.normal);
        CameraController.Instance.Set(player.transform);

        _aiFluffy.transform.position = pigStartingPosition.position;
        _aiFluffy.transform.rotation = pigStartingPosition.rotation;
        _aiFluffy.Day3Special(false);

        _guiObjectives = GUIObjectives.Instance;

        barn.TurnTrophies(true);
        LockPlayerMovement(true);
        // OnDisable removes this subscription, so re-enabling the director never leaves two
        // handlers on the event.
        DatePrinter.Instance.OnFadeOoutComplete += OnDateFadeoutComplete;
    }

    protected virtual void OnDisable()
    {
        // The Unity null check skips the unsubscribe when DatePrinter has already been destroyed,
        // for example during scene teardown.
        if (DatePrinter.Instance)
        {
            DatePrinter.Instance.OnFadeOoutComplete -= OnDateFadeoutComplete;
        }
    }

    protected void LockPlayerMovement(bool b)
    {
        // Movement input is enabled only when the player is not locked, and camera rotation is
        // locked with it.
        player.GetComponent<InputBasedMovementController>().enabled = !b;
        CameraController.Instance.SetRotationLock(b);
    }

    protected virtual void OnDateFadeoutComplete()
    {
        Debug.Log($"{name} OnDateFadeoutComplete");
        LockPlayerMovement(false);
    }
    public void ClearOutline()
    {
        if (m_Outline != null)
        {
            // Destroys the Outline component itself, including one that was already on the object
            // before AddOutline reused it.
            Destroy(m_Outline);
            m_Outline = null;
        }
    }

    public void AddOutline(GameObject go)
    {
        // The previous outline is removed first, so only one object is highlighted at a time.
        ClearOutline();

        m_Outline = go.GetComponent<Outline>();
        if (m_Outline == null)
        {
            m_Outline = go.AddComponent<Outline>();
        }
        if (m_Outline != null)
        {
            m_Outline.SetPerma = true;
            m_Outline.OutlineColor = new Color(0, 0.6f, 0);
            m_Outline.OutlineWidth = 10;
            // Together with SetPerma, this keeps the green 10-width outline until ClearOutline or
            // the next AddOutline call removes it.
            m_Outline.CancelAutoDestruct();
        }
    }
}
