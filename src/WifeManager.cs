/*
 * Runs the player's wife NPC against game time. During work hours near the house it hides her;
 * outside them it shows her at a random spot. At night it puts her in the nearest bed, and it
 * completes her activated tasks in round-robin order. TimeHasChanged drives all of this, passing
 * the game-time delta into countdowns for repositioning, task rounds and relation decay. The
 * number of tasks done per round grows with relations. Beds register through AddBed and RemoveBed,
 * and the wife's name, iterators, timers and task flags are saved and loaded as one delimited
 * string.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine.Serialization;

public class WifeManager : MonoBehaviour, ITimeHasChangedListener,IOnPlayerSleepListener,ISaveManager
{
    public static WifeManager Instance;

    /// <summary>
    /// Countdowns in game seconds, since UpdateBehaviour receives the delta from
    /// TimeController.DeltaTimeSpan.
    /// </summary>
    private const float _changePositionTimer = 2000;
    private const float _completeNewTaskTimer = 3000;
    private const float _lowerRelationTimer = 4500;
    
    /// <summary>
    /// Starts at -1 so the first daytime update near the house moves her at once.
    /// </summary>
    private float _changePositonTimeLeft = -1;
    private float _completeTaskTimeLeft = _completeNewTaskTimer;
    private float _lowerRelationTimeLeft = _lowerRelationTimer;
    /// <summary>
    /// Index of the last completed task, -1 until one is done; saved and loaded with the rest of
    /// the state.
    /// </summary>
    private int _lastTaskDoneIterator = -1;
    /// <summary>
    /// Array position where the next task round starts. It carries over between rounds, so tasks
    /// take turns.
    /// </summary>
    private int _taskIterator;
    

    private bool _setupDone;
    
    private AINPC _currentWife;
    [Header("Wifes positions")]
    [SerializeField] private Transform _positionsWifeOutside;
    [SerializeField] private Transform _positionsWifeInside;

    
    private List<Bed> m_Beds = new List<Bed>();
    private Transform _placeToSleep;
    
    [Header("Storage")]
    [SerializeField] private Item _storage;
    [SerializeField] private Item _chestInHome;

    public Item GetStorage => _storage;
    public Item GetChestInHome => _chestInHome;

    public AINPC GetCurrentWife => _currentWife;

    public int GetLastTaskDoneIterator => _lastTaskDoneIterator;
    public bool IsWifeAtWork => _isWifeAtWork;

    private NPCDelayedBuffer _npcDelayedBuffer;

    private GUITwitter _guiTwitter;
    

    private bool _isPlayerSleeping;

    /// <summary>
    /// True from 07:00 through 20:59, since only the hour is compared.
    /// </summary>
    private bool _isWifeAtWork
    {
        get
        {
            int currhour = TimeController.Instance.CurrentDate.Hour;
            return currhour >= 7 && currhour <= 20;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Waits one frame at a time until the NPC buffer singleton exists, then subscribes to time.
    /// This order keeps TimeHasChanged from running before _npcDelayedBuffer and _guiTwitter are
    /// set.
    /// </summary>
    private IEnumerator Start()
    {
        while (_npcDelayedBuffer == null)
        {
            yield return null;
            _npcDelayedBuffer = NPCDelayedBuffer.Instance;
            _guiTwitter = GUIManager.Instance.GUITwitter;
        }
        _setupDone = true;
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    private string _nameOfNPCFromBuffer;
    public void MakeCurrentWife(AINPC ai)
    {
        _currentWife = ai;
        // SaveInformation writes this name, and LoadInformation uses it to find the NPC again.
        _nameOfNPCFromBuffer = _npcDelayedBuffer.GetNPCNameByAI(ai);
        Debug.Log("Current wife name: " + _nameOfNPCFromBuffer);
    }
    
    /// <summary>
    /// Picks a random child of the inside group at hours 22 and 23, and of the outside group
    /// otherwise. It also returns whether the player seems to be looking at that point.
    /// </summary>
    private (Vector3, bool) RandomisePositionForWife()
    {
        (Vector3, bool) position = (Vector3.zero, false);
        
        if (TimeController.Instance.CurrentDate.Hour > 21)
        {
            int random = UnityEngine.Random.Range(0, _positionsWifeInside.transform.childCount);
            Transform randomPosition = _positionsWifeInside.GetChild(random);
            position = (randomPosition.position, IsPlayerLookingAtPos(randomPosition.position));
        }
        else
        {
            int random = UnityEngine.Random.Range(0, _positionsWifeOutside.transform.childCount);
            Transform randomPosition = _positionsWifeOutside.GetChild(random);
            position = (randomPosition.position, IsPlayerLookingAtPos(randomPosition.position));
        }
        return position;
    }

    private bool IsPlayerLookingAtPos(Vector3 pos)
    {
        Transform playerTransform = CameraController.Instance.transform;
        float distance = Vector3.Distance(playerTransform.position, pos);
        Vector3 direction = pos - playerTransform.position;
        direction.Normalize();
        // The point counts as seen when it is in front of the camera (positive dot product, within
        // 90° of forward), closer than 40 units, and the player is not asleep.
        return Vector3.Dot(direction, playerTransform.forward) > 0f && distance < 40 && !_isPlayerSleeping;
    }

    private bool IsWifeCloseToHouse()
    {
        return Vector3.Distance(AnimalsManager.Instance.HomePosition.position, _currentWife.transform.position) < 50;
    }

    private bool IsWifeSleeping()
    {
        int currTime = TimeController.Instance.CurrentDate.Hour;
        return currTime > 23 || currTime < 5;
    }
    
    /// <summary>
    /// Does nothing without a wife. Task, sleep and position behaviour run only while she is within
    /// 50 units of the home position.
    /// </summary>
    public void TimeHasChanged(DateTime currentDateTime)
    {
        if (_disableTime)
        {
            return;
        }
        if(_currentWife)
        {
            bool closeToHouse = IsWifeCloseToHouse();
            if (_isWifeAtWork)
            {
                // She leaves only once she is near the house. The message appears only if she was
                // still visible, so it shows once per departure.
                if (closeToHouse)
                {
                    if (_currentWife.gameObject.activeSelf)
                    {
                        _guiTwitter.ShowLocalizedMessage("Wife_Went_Work", "Wife_Task");
                    }
                    _currentWife.gameObject.SetActive(false);
                }
            }
            else
            {
                // On the first off-work tick after she was hidden, she reappears at a random spot
                // even if the player is looking.
                if (!_currentWife.gameObject.activeSelf)
                {
                    _guiTwitter.ShowLocalizedMessage("Wife_Back_From_Work", "Wife_Task");
                    RefreshWifePosition(true);
                }
                
                TimeSpan deltaTime = TimeController.Instance.DeltaTimeSpan;
                float seconds = (float) deltaTime.TotalSeconds;
                if (closeToHouse)
                {
                    UpdateBehaviour(seconds);
                }
            }
        }
    }

    [SerializeField] private bool _disableTime = false;

    private void UpdateBehaviour(float seconds)
    {
        if (_currentWife == null || _currentWife.AvaibleState.Count == 0)
        {
            return;
        }
        
        // At night she is snapped into the nearest usable bed. With no usable bed, and if WakeUp
        // reports true, she is placed at a random spot instead.
        if (IsWifeSleeping())
        {
            RefreshSleepPlace();
            if (_placeToSleep != null)
            {
                // The distance is measured to the bed's own transform. Once she is within 1 unit,
                // she is left alone instead of being snapped again every tick.
                if (m_fClosestBedDistance > 1.0f)
                {
                    _currentWife.transform.position = _placeToSleep.position;
                    _currentWife.transform.rotation = _placeToSleep.rotation;
                    _currentWife.GoSleep();
                }
            }
            else
            {
                if (_currentWife.WakeUp())
                {
                    RefreshWifePosition(true);
                }
            }
        }
        else
        {
            if (_currentWife.WakeUp())
            {
                RefreshWifePosition(true);
            }
            _changePositonTimeLeft -= seconds;
            // Repositioning waits for the countdown to expire and is skipped while she is hidden.
            if (_changePositonTimeLeft < 0 && _currentWife.gameObject.activeSelf)
            {
                RefreshWifePosition();
            }
            UpdateTask(seconds);
            UpdateRelations(seconds);
        }
    }

    private float m_fClosestBedDistance;

    private void RefreshSleepPlace()
    {
        // Starting value for the search; a bed farther than this is never chosen.
        float minDistance = 1000000;
        Bed currentBestPlace = null;
        float disData;
        for (int i = 0; i < m_Beds.Count; i++)
        {
            // Destroyed beds still in the list compare as false and are skipped.
            if (!m_Beds[i]) {continue; }
            disData = Vector3.Distance(m_Beds[i].transform.position, _currentWife.transform.position);
            if( disData < minDistance)
            {
                currentBestPlace = m_Beds[i];
                minDistance = disData;
                // Updated only when a closer bed is found, so with no beds the earlier distance
                // stays.
                m_fClosestBedDistance = disData;
            }
        }

        // The nearest bed is used only if it is active. An inactive nearest bed leaves her with no
        // place, even if another active bed exists.
        if (currentBestPlace && currentBestPlace.gameObject.activeInHierarchy)
        {
            
            _placeToSleep = currentBestPlace.PlaceToSleepForWife;
        }
        else
        {
            
            _placeToSleep = null;
        }
    }
    
    /// <summary>
    /// Task rounds can run only during hour 6 (morning tasks) or hour 23 (evening tasks).
    /// </summary>
    private bool IsTimeToWork()
    {
        return IsMorning() || IsEvening();
    }

    private bool IsMorning()
    {
        return TimeController.Instance.CurrentDate.Hour == 6;
    }

    private bool IsEvening()
    {
        return TimeController.Instance.CurrentDate.Hour == 23;
    }


    /// <summary>
    /// Maps relations -100..100 to 0..1, then to a share of the task count, rounded up. For
    /// example, relations 0 with 5 tasks gives Lerp 2.5, so 3 tasks. Mathf.Lerp clamps, so values
    /// outside that range give 0 or all tasks.
    /// </summary>
    private int GetMaxTasksToDoCount()
    {
        float relationCount = (_currentWife.PlayerRelations + 100f) / 200f; 
        return Mathf.CeilToInt(Mathf.Lerp(0, _currentWife.GetTasksForWife.Length, relationCount));
    }

    /// <summary>
    /// With bCheckTime false, every activated task counts, whether morning or evening.
    /// </summary>
    private int GetActivatedTasksCount(bool bMorning, bool bCheckTime)
    {
        int iActivatedTaskCount = 0;
        for (int i = 0; i < _currentWife.GetTasksForWife.Length; i++)
        {
            TaskWife task = _currentWife.GetTasksForWife[i];
            if (task.GetIsTaskActivated)
            {
                if (task.IsMorning() == bMorning || !bCheckTime)
                {
                    iActivatedTaskCount++;
                }
            }
        }

        return iActivatedTaskCount;
    }

    /// <summary>
    /// Walks forward from _taskIterator, wrapping to the start, and spends one unit of budget per
    /// activated task. For example, with 4 activated tasks, iterator 2 and budget 2, it checks 2
    /// then 3, so only those IDs return true. Unlike UpdateTask, it counts tasks of either time of
    /// day.
    /// </summary>
    public bool WillTaskBeDoneNow(int iTaskID)
    {
        int iMaxTasks = GetMaxTasksToDoCount();
        int iMaxActivatedTasks = GetActivatedTasksCount(true, false);

        if (iMaxTasks > iMaxActivatedTasks)
        {
            iMaxTasks = iMaxActivatedTasks;
        }

        int iTasksChecked = 0;
        while (iMaxTasks > 0)
        {
            int checkTask = _taskIterator + iTasksChecked;
            if (checkTask >= _currentWife.GetTasksForWife.Length)
            {
                checkTask = checkTask - _currentWife.GetTasksForWife.Length;
            }
            if (_currentWife.GetTasksForWife[checkTask].GetIsTaskActivated)
            {
                if (checkTask == iTaskID)
                {
                    return true;
                }
                iMaxTasks--;
            }

            iTasksChecked++;
            // Stops after one full lap plus one step, so the loop ends even if budget remains.
            if (iTasksChecked > _currentWife.GetTasksForWife.Length)
            {
                break;
            }
        }
        return false;
    }

    private void UpdateTask(float seconds)
    {
        _completeTaskTimeLeft -= seconds;
        // When the countdown expires it restarts. The round runs only if that moment falls in a
        // work hour; an expiry at other hours passes with no tasks done.
        if (_completeTaskTimeLeft < 0)
        {
            _completeTaskTimeLeft = _completeNewTaskTimer;
            if (IsTimeToWork())
            {
                bool bNoPossibleTasks = true;
                foreach (TaskWife task in _currentWife.GetTasksForWife)
                {
                    if (task.GetIsTaskActivated)
                    {
                        bNoPossibleTasks = false;
                        break;
                    }
                }

                if (!bNoPossibleTasks && !IsRelationsTooLowForTasks())
                {
                    bool bMorning = IsMorning();
                    int iMaxTasksToDo = GetMaxTasksToDoCount();
                    // Capping to the count for this time of day means the loop below always finds
                    // enough matching tasks and ends.
                    int iMaxAviableTasks = GetActivatedTasksCount(bMorning, true);

                    if (iMaxTasksToDo > iMaxAviableTasks)
                    {
                        iMaxTasksToDo = iMaxAviableTasks;
                    }

                    while (iMaxTasksToDo > 0)
                    {
                        TaskWife task = _currentWife.GetTasksForWife[_taskIterator];
                        if (task.GetIsTaskActivated && task.IsMorning() == bMorning)
                        {
                            task.CompleteTask();
                            task.Notify();
                            _lastTaskDoneIterator = _taskIterator;
                            iMaxTasksToDo--;
                        }

                        // The iterator moves past every checked task and wraps to 0, so the next
                        // round continues after the last task done.
                        _taskIterator++;
                        if (_taskIterator >= _currentWife.GetTasksForWife.Length)
                        {
                            _taskIterator = 0;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The countdown runs only while relations are above Neutral; at or below Neutral it keeps its
    /// remaining value.
    /// </summary>
    private void UpdateRelations(float seconds)
    {
        // Only relations above Neutral decay, by 2 each interval, so decay stops once the level
        // drops to Neutral.
        if (_currentWife.GetPlayerRelationsLevel() > AINPC.PlayerRelationsLevel.Neutral)
        {
            _lowerRelationTimeLeft -= seconds;
            if (_lowerRelationTimeLeft < 0)
            {
                _lowerRelationTimeLeft = _lowerRelationTimer;
                _currentWife.ChangePlayerRelations(-2);
            }
        }
    }

    /// <summary>
    /// Tasks stop only below Neutral; Neutral itself still allows them.
    /// </summary>
    public bool IsRelationsTooLowForTasks()
    {
        return _currentWife.GetPlayerRelationsLevel() < AINPC.PlayerRelationsLevel.Neutral;
    }

    public bool IsRelationsExcellent()
    {
        return _currentWife.GetPlayerRelationsLevel() >= AINPC.PlayerRelationsLevel.Cordial;
    }

    /// <summary>
    /// Always shows her and resets the countdown. She is moved only when the player would not see
    /// the jump or ignorePlayerLooking is set; the animator, path and idle state are reset either
    /// way.
    /// </summary>
    private void RefreshWifePosition(bool ignorePlayerLooking = false)
    {
        _currentWife.gameObject.SetActive(true);
        (Vector3, bool) position = RandomisePositionForWife();
        if (!position.Item2 || ignorePlayerLooking)
        {
            _currentWife.transform.position = position.Item1;
            _currentWife.SpecialState = AINPC.SpecialStates.ForceIdleState;
        }
        
        _changePositonTimeLeft = _changePositionTimer;
        _currentWife.GetComponent<Animator>().Rebind();
        _currentWife.GetComponent<CustomAIPath>().NullPath();
        _currentWife.ChangeToIdle(true);
    }

    public void OnSleep(bool bInBed)
    {
        _isPlayerSleeping = true;
    }

    public void OnGetUp()
    {
        _isPlayerSleeping = false;
    }

    public void OnSit()
    {
        
    }
    
    public (int,int) LoadedSeasonID { get ; set; } = (-1,-1);

    /// <summary>
    /// Duplicates are ignored, so a bed that registers twice is counted once.
    /// </summary>
    public void AddBed(Bed b)
    {
        if (!m_Beds.Contains(b))
        {
            m_Beds.Add(b);
        }
    }
    
    public void RemoveBed(Bed b)
    {
        m_Beds.Remove(b);
    }

    /// <summary>
    /// Separates the fixed fields from the task flags. LoadInformation splits on it, so it must not
    /// appear in an NPC name.
    /// </summary>
    private const string _tasksSplit = "<Tasks>";
    /// <summary>
    /// The format is
    /// name&amp;taskIterator&amp;lastDone&amp;completeTimer&amp;relationTimer&amp;positionTimer&lt;Tasks&gt;True&amp;False&amp;...
    /// With no wife, the null name and task list concatenate as empty text.
    /// </summary>
    public string SaveInformation()
    {
        string tasks = null;
        if (_currentWife != null)
        {
            foreach (var t in _currentWife.GetTasksForWife)
            {
                // Each flag is written as "True" or "False" followed by '&', so the list ends with
                // a trailing separator.
                tasks += t.GetIsTaskActivated.ToString() + "&";
            }
        }
        
        return _nameOfNPCFromBuffer + "&" + _taskIterator + "&" + _lastTaskDoneIterator + "&" + _completeTaskTimeLeft + "&" + _lowerRelationTimeLeft + "&" + _changePositonTimeLeft + _tasksSplit + tasks;
    }
    
    public void LoadInformation(string info)
    {
        string[] seperators = {_tasksSplit};
        string[] splitInfo = info.Split(seperators, StringSplitOptions.None);
        
        // Field order must match SaveInformation: index 0 is the name, and 1 to 5 are the
        // iterators and timers.
        string[] infoData = splitInfo[0].Split('&');
        
        // An empty name means no wife was saved, and all fields keep their current values.
        if (!string.IsNullOrEmpty(infoData[0]))
        {
            // The task loop below reads _currentWife, so after this call it must refer to the
            // loaded NPC.
            NPCDelayedBuffer.Instance.GetNPCByName(infoData[0], true).GetComponent<AINPC>().MakeWife();
            _taskIterator = Utils.GetInt(infoData[1]);
            _lastTaskDoneIterator = Utils.GetInt(infoData[2]);
            _completeTaskTimeLeft = Utils.GetFloat(infoData[3]);
            _lowerRelationTimeLeft = Utils.GetFloat(infoData[4]);
            _changePositonTimeLeft = Utils.GetFloat(infoData[5]);
            

            string[] splittedTasks = splitInfo[1].Split('&');
            
            for (int i = 0; i < splittedTasks.Length; i++)
            {
                // Stops at the empty entry left by the trailing '&', and at any entry beyond the
                // wife's task count.
                if (i > _currentWife.GetTasksForWife.Length - 1 || string.IsNullOrEmpty(splittedTasks[i]))
                {
                    break;
                }

                // bool.Parse accepts the "True" and "False" text that SaveInformation writes.
                _currentWife.GetTasksForWife[i].SetIsTaskActivated = bool.Parse(splittedTasks[i]);
            }
        }
    }

    public void PostLoad()
    {
    }
}
