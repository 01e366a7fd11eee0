/*
 * Tracks whether the barn's flammable objects and doors reach a goal state during a day-based
 * sequence, and raises an event when they do. Awake publishes the component as a static Instance.
 * OnDayStarted stores the day and starts checks. Day1 starts three repeating polls: burning,
 * extinguishing and doors. Day2 starts a coroutine that waits a few frames and then begins polling
 * for repair only if something is still unrepaired. Each poll cancels its own repeating invoke
 * once its condition holds and fires its event exactly once. The bulk methods act on every object
 * in FlameAbleObjects through its Flameable or BuildingRepairElement component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BarnManager : MonoBehaviour
{
    public enum DayState
    {
        Day1,
        Day2,
        Day3,
        Day4,
        Day5,
        Day6,
        Nothing
    }

    #region Events

    public System.Action OnBurnt;
    public System.Action OnExtinguished;
    public System.Action OnOpened;
    public System.Action OnAllRepaired;

    #endregion
    /// <summary>
    /// Assigned in Awake, so it is only usable after this object has awoken; with several instances
    /// the last one to wake is kept.
    /// </summary>
    public static BarnManager Instance;
    public DayState dayState = DayState.Nothing;
    [SerializeField] private Door[] _allDoorsInBarn;
    /// <summary>
    /// ExtinguishFireAll skips null entries and entries without a Flameable; the other loops call
    /// the component directly on each entry.
    /// </summary>
    public List<GameObject> FlameAbleObjects = new List<GameObject>();
    /// <summary>
    /// Doors is what CheckDoors polls, while ResetBarn closes the separate serialized
    /// _allDoorsInBarn array.
    /// </summary>
    public List<Door> Doors = new List<Door>();
    [SerializeField] private bool _isAllBurnded = false;
    [SerializeField] private bool _isAllExtinguished = false;
    [SerializeField] private bool _isDoorOpen = false;
    private bool _wasRepaired = false;
    private bool isDayChanged;

    public bool IsAllBurned { get => _isAllBurnded; }
    public bool IsAllExtinguished { get => _isAllExtinguished; }
    public bool IsDoorOpen { get => _isDoorOpen; }
    public GameObject Trophies { get; private set; }

    public GameObject wall;
    private void Awake()
    {
        Instance = this;
    }

    public void ExtinguishFireAll()
    {
        foreach (var i in FlameAbleObjects)
        {
            if (i != null)
            {
                Flameable flameable = i.GetComponent<Flameable>();
                if (flameable != null)
                {
                    flameable.ExtinguishTheFire();
                }
            }
        }
    }

    public void DamageAll()
    {
        foreach (var i in FlameAbleObjects)
        {
            i.GetComponent<BuildingRepairElement>().ArtificialBuildingDestroy();
        }
    }

    public void SetOnFireAll()
    {
        foreach (var i in FlameAbleObjects)
        {
            i.GetComponent<Flameable>().SetOnFire();
        }
    }

    public void RepairAll()
    {
        foreach (var i in FlameAbleObjects)
        {
            i.GetComponent<BuildingRepairElement>().RepairAll(false);
        }
    }

    /// <summary>
    /// Closes every barn door, then puts out fires before repairing.
    /// </summary>
    public void ResetBarn()
    {
        foreach (var i in _allDoorsInBarn)
        {
            i.ArtificialClose();
        }
        ExtinguishFireAll();
        RepairAll();
    }

    /// <summary>
    /// The barn counts as burnt only when every element reports CompletelyDestroyed. An empty list
    /// passes on the first tick. On success it stops its own polling, puts out any remaining fire
    /// and raises OnBurnt.
    /// </summary>
    private void CheckBurning()
    {
        bool isCompletlyBurned = true;
        foreach (var i in FlameAbleObjects)
        {
            if (!i.GetComponent<BuildingRepairElement>().CompletelyDestroyed)
            {
                isCompletlyBurned = false;
                break;
            }
        }

        _isAllBurnded = isCompletlyBurned;
        if (_isAllBurnded)
        {
            CancelInvoke(nameof(CheckBurning));
            ExtinguishFireAll();
            OnBurnt?.Invoke();
        }
    }
    /// <summary>
    /// The barn counts as extinguished only when no Flameable reports IsOnFire; an empty list
    /// passes immediately.
    /// </summary>
    private void CheckExtinguishe()
    {
        bool isCompletlyBurned = true;
        foreach (var i in FlameAbleObjects)
        {
            if (i.GetComponent<Flameable>().IsOnFire)
            {
                isCompletlyBurned = false;
                break;
            }
        }

        _isAllExtinguished = isCompletlyBurned;
        if (_isAllExtinguished)
        {
            CancelInvoke(nameof(CheckExtinguishe));
            OnExtinguished?.Invoke();
        }
    }
    /// <summary>
    /// Succeeds as soon as one door is Open or Break. With an empty Doors list it stays false and
    /// keeps polling every second.
    /// </summary>
    private void CheckDoors()
    {
        bool isAnyDoorOpen = false;
        foreach (var i in Doors)
        {
            if (i.StateDoors == Door.State.Open || i.StateDoors == Door.State.Break)
            {
                isAnyDoorOpen = true;
                break;
            }
        }
        _isDoorOpen = isAnyDoorOpen;
        if (_isDoorOpen)
        {
            CancelInvoke(nameof(CheckDoors));
            OnOpened?.Invoke();
        }
    }
    /// <summary>
    /// Polls Repaired on every element; on success it stops polling and raises OnAllRepaired once.
    /// </summary>
    private void CheckRepair()
    {
        bool isAllRepair = true;
        foreach (var i in FlameAbleObjects)
        {
            if (!i.GetComponent<BuildingRepairElement>().Repaired)
            {
                isAllRepair = false;
                break;
            }
        }

        if (isAllRepair)
        {
            Debug.Log("CancelRepairCheck");
            CancelInvoke(nameof(CheckRepair));
            OnAllRepaired?.Invoke();
        }
    }

    /// <summary>
    /// For Day1, the door poll first runs 5 s after the call and then every 1 s, while the burn and
    /// extinguish polls start at 40 s. Other days only record dayState, apart from Day2's repair
    /// coroutine.
    /// </summary>
    public void OnDayStarted(DayState ds)
    {
        Debug.Log("BarnManager.OnDayStarted(" + ds + ")");
        dayState = ds;
        switch (dayState)
        {
            case DayState.Day1:
                InvokeRepeating(nameof(CheckBurning), 40f, 1f);
                InvokeRepeating(nameof(CheckExtinguishe), 40f, 1f);
                InvokeRepeating(nameof(CheckDoors), 5f, 1f);
                break;
            case DayState.Day2:
                StartCoroutine(CheckAllRepairedDelay());
                break;
        }
    }

    /// <summary>
    /// Each yield return null resumes on the next frame, so the Repaired read happens ten frames
    /// later. If everything is already repaired, no polling starts and OnAllRepaired is not raised.
    /// </summary>
    private IEnumerator CheckAllRepairedDelay()
    {
        for(int i = 0; i < 10; i++)
        {
            yield return null;
        }

        _wasRepaired = false;
        bool isAllRepair = true;
        foreach (var i in FlameAbleObjects)
        {
            if (!i.GetComponent<BuildingRepairElement>().Repaired)
            {
                isAllRepair = false;
                break;
            }
        }

        _wasRepaired = isAllRepair;

        if (!_wasRepaired)
        {
            InvokeRepeating(nameof(CheckRepair), 20f, 1f);
        }
    }

    /// <summary>
    /// TurnTrophies does nothing until an object has been connected here.
    /// </summary>
    public void ConnectTrophies(GameObject go)
    {
        Trophies = go;
    }
    public void TurnTrophies(bool b)
    {
        if (Trophies != null)
        {
            Trophies.SetActive(b);
        }
    }

    /// <summary>
    /// Waits 20 seconds of scaled time, then damages every flammable object.
    /// </summary>
    private IEnumerator Fire()
    {
        yield return new WaitForSeconds(20f);
        DamageAll();
    }
}
