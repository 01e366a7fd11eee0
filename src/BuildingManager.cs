/*
 * Tracks whether a building's registered repair elements are all repaired and switches it between
 * a construction state and a completed state. Elements register through ConnectChildren.
 * CheckRepairState recomputes the state from them, and RefreshState applies it, firing
 * OnBuildingStarted when a repaired element is first seen and OnBuilt on completion. Coroutines
 * hold _setupIsDone false for some frames, so calls to CheckRepairState made meanwhile are ignored
 * and one check runs at the end. _repaired records whether the completion side effects were
 * applied, so RefreshState can undo them if the building returns to construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingManager : MonoBehaviour
{
  [SerializeField] private List<Door> _doors = new List<Door>();
  [SerializeField]
  private List<Collider> _infoColliderToMakeTrigger = new List<Collider>();
  [SerializeField]
  private List<GameObject> _objectsToActivateAfterBuildingEnd = new List<GameObject>();
  [SerializeField]
  private List<GameObject> _objectsToDeactivateAfterBuildingEnd = new List<GameObject>();
  [SerializeField]
  private List<GameObject> _collsForDoorsChangeLayer = new List<GameObject>();
  [SerializeField]
  private GameObject _construction;
  [SerializeField]
  private GameObject _completed;
  [SerializeField]
  private bool m_bInitDoorsAfterBuildingEnd;
  public Action OnBuilt { get; set; }
  public Action OnBuildingStarted { get; set; }
  public bool WasLoadedBySaveFile { get; set; } = false;
  /// <summary>
  /// Starts true so checks work before any delay coroutine has run.
  /// </summary>
  private bool _setupIsDone { get; set; } = true;
  private bool _repaired;
  public bool Repaired => _repaired;

  public bool SetRepaired
  {
    set => _repaired = value;
  }

  private bool _started;
  private List<BuildingRepairElement> _buildingRepairElements = new List<BuildingRepairElement>();
  [SerializeField]
  protected List<BuildingRepairElement> _buildingRepairElementsToDestroy = new List<BuildingRepairElement>();
  public List<BuildingRepairElement> GetBuildingRepairElements => _buildingRepairElements;
  private State _stateOfBuilding;
  [SerializeField] private bool _shed4, _garage;

  private enum State
  {
    Construction,
    Completed,
  }

  private void InitDoors()
  {
    foreach (var t in _doors)
      t.RecalculateJoint();
  }

  private void Start()
  {
    // Doors set to initialize after completion get their joints recalculated in RefreshState's
    // Completed branch instead.
    if (!m_bInitDoorsAfterBuildingEnd)
      InitDoors();
    // A building loaded from a save file skips the destroy list and the setup delay that comes
    // with it.
    if (!WasLoadedBySaveFile)
      ApplyBuildingRepairElementsToDestroy();
  }

  public void ConnectChildren(BuildingRepairElement element)
  {
    _buildingRepairElements.Add(element);
  }

  public void CheckRepairState()
  {
    if (!_setupIsDone)
      return;
    CheckRepair();
    RefreshState();
  }

  private void CheckRepair()
  {
    var allRepaired = true;
    // Only the first repaired element found sets _started and fires OnBuildingStarted. _started
    // stays set until RepairBuilding or DestroyCompletly clears it, so the event fires once per
    // cycle.
    if (!_started)
      foreach (var buildingRepairElement in _buildingRepairElements)
      {
        if (!buildingRepairElement.Repaired)
          continue;
        _started = true;
        OnBuildingStarted?.Invoke();
        break;
      }

    // An empty element list leaves allRepaired true, so a building with no registered elements counts
    // as completed.
    foreach (var buildingRepairElement in _buildingRepairElements)
    {
      if (buildingRepairElement.Repaired)
        continue;
      allRepaired = false;
      break;
    }

    if (allRepaired)
    {
      _stateOfBuilding = State.Completed;
      return;
    }

    _stateOfBuilding = State.Construction;
  }

  private void RefreshState()
  {
    // Construction always shows the construction model, but reverses the completion effects only
    // if they were applied, that is, when _repaired is still true.
    switch (_stateOfBuilding)
    {
      case State.Construction:
        SetComplete(false);
        if (!_repaired)
          break;
        foreach (var door in _doors)
          door.ArtificialClose();
        foreach (var collider in _infoColliderToMakeTrigger)
          collider.isTrigger = false;
        foreach (var toActivateAfterBuildingEnd in _objectsToActivateAfterBuildingEnd)
          toActivateAfterBuildingEnd.SetActive(false);
        foreach (var doorsChangeLayer in _collsForDoorsChangeLayer)
          doorsChangeLayer.gameObject.layer = 0;

        _repaired = false;
        break;

      case State.Completed:
        // Completion effects, events and achievements run only on the transition into Completed.
        // Later checks while completed only call SetComplete(true).
        if (!_repaired)
        {
          foreach (var door in _doors)
          {
            door.RepairDoor();
            door.ArtificialClose();
          }

          foreach (var collider in _infoColliderToMakeTrigger)
            collider.isTrigger = true;
          foreach (var toActivateAfterBuildingEnd in _objectsToActivateAfterBuildingEnd)
            toActivateAfterBuildingEnd.SetActive(true);
          foreach (var toDeactivateAfterBuildingEnd in _objectsToDeactivateAfterBuildingEnd)
            toDeactivateAfterBuildingEnd.SetActive(false);
          foreach (var doorsChangeLayer in _collsForDoorsChangeLayer)
            doorsChangeLayer.layer = 10;

          if (m_bInitDoorsAfterBuildingEnd)
            InitDoors();

          // Set before the events are invoked, so a handler that calls back into CheckRepairState
          // does not re-enter this block.
          _repaired = true;
          BuildingAdministrator.Instance.OnBuild?.Invoke(gameObject);
          OnBuilt?.Invoke();
          if (_shed4 && AchievementsManager.Instance)
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.AlmostHouseBuilder);
          if (_garage && AchievementCounter.Instance)
            AchievementCounter.Instance.CheckRealMan("Garage");
        }

        SetComplete(true);
        break;
    }
  }

  public void RepairBuilding()
  {
    // An already repaired building is left alone. Otherwise the flags are cleared, every element
    // gets RepairAll(false), and the state is rechecked.
    if (GetComponent<BuildingManager>().Repaired)
      return;

    _started = false;
    _repaired = false;
    foreach (var buildingRepairElement in _buildingRepairElements)
      buildingRepairElement.RepairAll(false);
    CheckRepairState();
  }

  public void DestroyObjectCompletelyWithDelay()
  {
    StartCoroutine(DestroyCompletly());
  }

  public void ApplyBuildingRepairElementsToDestroy()
  {
    // The 10-frame delay blocks repair checks while the listed elements destroy themselves, then
    // runs a single check.
    StartCoroutine(SetupDoneDelay(10));
    foreach (var buildingRepairElement in _buildingRepairElementsToDestroy)
      buildingRepairElement.ArtificialDestroyCompleteWithDelay();
  }

  private IEnumerator SetupDoneDelay(int inDelay)
  {
    _setupIsDone = false;
    // Each yield return 0 waits one frame, so inDelay 10 suppresses checks for 10 frames.
    for (var i = 0; i < inDelay; i++)
      yield return 0;
    _setupIsDone = true;
    CheckRepairState();
  }

  private IEnumerator DestroyCompletly()
  {
    // Checks stay blocked through both two-frame waits: first the construction model is shown,
    // then after two frames every element is destroyed, and after two more frames one recheck
    // runs.
    _setupIsDone = false;
    SetComplete(false);
    for (int i = 0; i < 2; i++)
      yield return 0;
    _started = false;
    foreach (var buildingRepairElement in _buildingRepairElements)
      buildingRepairElement.ArtificialBuidlingCompletelyDestroy();
    for (int i = 0; i < 2; i++)
      yield return 0;
    _setupIsDone = true;
    CheckRepairState();
  }

  private void SetComplete(bool complete)
  {
    // If either model reference is missing, neither model is toggled.
    if (_completed == null || _construction == null)
      return;
    _completed.SetActive(complete);
    _construction.SetActive(!complete);
  }

  public void RefreshNullBuildingElements()
  {
    StartCoroutine(NullRefreshDelay());
  }

  private IEnumerator NullRefreshDelay()
  {
    // Waits two frames before every element refreshes, then rechecks the state from the refreshed
    // elements.
    for (int i = 0; i < 2; i++)
      yield return 0;
    foreach (var buildingRepairElement in _buildingRepairElements)
      buildingRepairElement.RefreshElements();
    CheckRepairState();
  }
}
