/*
 * Controls one animal pen: it offers a take-in or take-out interaction, sends animals between the
 * pen and the player's led group, and sets the door's ReturnInteractions flag every frame. The
 * straw level is shown by swapping the floor material. It rises when a StrawCut object enters the
 * zone and falls by one each time period while an animal is assigned. Save data holds only the
 * animal's SaveID. PostLoad runs half a second after loading, resolves that ID back to an animal
 * and settles cases where two pens claim the same one.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class AnimalPen : MonoBehaviour, IInteractive, ISaveObject, IZoneTarget
{
    public enum State
    {
        Open,
        Close,
        Opening,
        Closing
    }

    #region Variables

    [SerializeField]
    private NavmeshCut _navMeshCut;
    [SerializeField]
    private CustomPathNoAStar _customPath;

    [SerializeField]
    private Transform _returnPoint;
    [SerializeField]
    private Transform _stayPoint;

    [SerializeField]
    private AIAnimal2_0 _aiAnimal;

    [SerializeField]
    private CheckCollision _checkColl;

    [SerializeField]
    private PlaceToSleep _placeToSleep;

    private State _stateOfAnimalPen = State.Close;
    private Collider _collider;

    private CharacterState_LeadingHorse _leadingHorseState;
    private Door _door;

    [SerializeField]
    private Renderer m_StrawFloor;
    [SerializeField]
    private Material[] m_StrawFloorMats;

    /// <summary>
    /// When false, Update keeps the door's ReturnInteractions off whatever the animal is doing.
    /// </summary>
    private bool _returDoorInteractions = true;

    #endregion

    #region Properties

    public bool IsEmpty => _aiAnimal == null;
    public AIAnimal2_0 SetAIAnimal { set => _aiAnimal = value; }

    public PlaceToSleep GetPlaceToSleep => _placeToSleep;

    public Transform ReturnPoint => _returnPoint;
    public Transform StayPoint => _stayPoint;
    public CustomPathNoAStar GetCustomPath => _customPath;
    public int StrawLevel { get; set; }
    public Interaction GetTakeOutAnimal => _takeOutAnimal;

    private Interaction _takeOutAnimal { get; set; }
    private Interaction _takeInAnimal { get; set; }
    private CustomTimer _timerCloseDoor { get; set; }

    public int SaveID { get; set; }
    public int SetAnimalID { set => _idOfAnimal = value; }
    /// <summary>
    /// -1 means no animal is recorded; the value comes from save data or SetAnimalID and is
    /// consumed in PostLoad.
    /// </summary>
    private int _idOfAnimal { get; set; } = -1;
    public int GetIdOfAnimal => _idOfAnimal;
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    #endregion

    #region Methods monobehaviour

    private void Awake()
    {
        _collider = GetComponent<Collider>();
        _takeOutAnimal = new Interaction("Take_Out_Animal", this.gameObject, TakeOutAnimal);
        _takeInAnimal = new Interaction("Take_In_Animal", this.gameObject, TakeInAnimal);
        _timerCloseDoor = CustomTimer.CreateTimer("EndOpenTimer", this.transform);
        _timerCloseDoor.SetTimer(10, Close, true);
        _door = GetComponent<Door>();
        // Gives the sleep spot a back-reference to this pen; _placeToSleep must be assigned in the
        // inspector or Awake throws.
        _placeToSleep.SetAnimalPen = this;
    }

    private void Start()
    {
        // GetInteractions reads this state's Animals list, so it must not run before Start.
        _leadingHorseState = KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>();
        RefreshStraw();

        TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
    }

    private void Update()
    {
        // Door interactions are returned only when the pen has no animal or its animal is inside;
        // they stay off while the animal is out, or after DoorReturnInteraction(false).
        if (_returDoorInteractions)
        {
            if (_aiAnimal)
            {
                if (_aiAnimal.GetIsAnimalInAnimalPen)
                {
                    _door.ReturnInteractions = true;
                }
                else
                {
                    _door.ReturnInteractions = false;
                }
            }
            else
            {
                _door.ReturnInteractions = true;
            }
        }
        else
        {
            _door.ReturnInteractions = false;
        }
    }

    #endregion

    #region PublicMethods

    public void GetInteractions(List<Interaction> list)
    {
        if (!enabled) return;
        // Take-out is offered when an animal is assigned; otherwise take-in is offered only if the
        // player leads at least one animal. A disabled component offers nothing.
        if (_aiAnimal)
        {
            list.Add(_takeOutAnimal);
        }
        else if (_leadingHorseState.Animals.Count > 0)
        {
            list.Add(_takeInAnimal);
        }
    }

    public void NullAnimal()
    {
        _aiAnimal = null;
    }

    public bool CheckNothingInBox()
    {
        Collider[] cols = _checkColl.DetectColl();
        if (CheckCollision(cols)) return false;
        return true;
    }

    #endregion

    #region Take Out and Take In animal methods

    private void TakeOutAnimal()
    {
        Open();
        _aiAnimal?.GoOutAnimalPen();
        if (_door.StateDoors == Door.State.Close)
            _door.OpenDoorPlayer();
    }

    public void ArtificalClose()
    {
        if (_door)
            _door.ArtificialClose();
    }

    public void DoorReturnInteraction(bool interaction)
    {
        _returDoorInteractions = interaction;
    }

    private void TakeInAnimal()
    {
        // The space check runs before any change, so a blocked pen leaves the player's led animals
        // and the door untouched.
        Collider[] cols = _checkColl.DetectColl();
        if (CheckCollision(cols))
        {
            Player.Instance.SpeakAbility.Speak("No_Space_For_Animal");
            return;
        }
        Open();
        // Always takes the first led animal.
        _aiAnimal = _leadingHorseState.Animals[0];
        _aiAnimal.GoToAnimalPen(this, false);
        if (_door.StateDoors == Door.State.Close)
            _door.OpenDoorPlayer();
    }

    #endregion

    #region Open and Close
    private void Open()
    {
        _stateOfAnimalPen = State.Opening;
    }

    private void Close()
    {
        _stateOfAnimalPen = State.Closing;
    }
    #endregion

    public void SetArtificialAnimal(AIAnimal2_0 ai)
    {
        ai.GoToAnimalPen(this, false);
        ai.transform.position = _stayPoint.position;
        _aiAnimal = ai;
    }

    #region checkCollision methods
    /// <summary>
    /// Doors and trigger colliders do not count as obstacles; any other collider blocks the pen,
    /// and each collider checked is logged.
    /// </summary>
    private bool CheckCollision(Collider[] testList)
    {
        foreach (Collider item in testList)
        {
            Debug.Log("Collision name: " + item.transform.name);
            if (!item.GetComponent<Door>() && !item.isTrigger)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region AnimalStraw methods

    private void RefreshStraw()
    {
        if (m_StrawFloor)
        {
            // The level is clamped to 0..material count. Level N uses material N-1, and level 0
            // hides the floor. Example: with 3 materials, level 5 becomes 3 and shows
            // m_StrawFloorMats[2].
            StrawLevel = Mathf.Clamp(StrawLevel, 0, m_StrawFloorMats.Length);
            if (StrawLevel == 0)
            {
                m_StrawFloor.gameObject.SetActive(false);
            }
            else
            {
                m_StrawFloor.gameObject.SetActive(true);
                m_StrawFloor.sharedMaterial = m_StrawFloorMats[StrawLevel - 1];
            }
        }
    }

    #endregion

    #region SaveObject methods

    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    /// <summary>
    /// Saves the assigned animal's SaveID as text, or null when the pen is empty.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        if (_aiAnimal)
        {
            return _aiAnimal.SaveID.ToString();
        }
        return null;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        // Only stores the ID; the animal is looked up later in PostLoad, and non-numeric info
        // throws here.
        _idOfAnimal = int.Parse(info);
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public void DelayedPostLoad()
    {
        // PostLoad is invoked by name after 0.5 s of scaled time.
        Invoke(nameof(PostLoad), 0.5f);
    }

    public void PostLoad()
    {

        SaveFileManager saveFileManager = SaveFileManager.Instance;
        if (_idOfAnimal != -1)
        {
            // A missing animal or a chicken is rejected and the stored ID cleared, so no animal is
            // sent to this pen.
            AIAnimal2_0 ans = saveFileManager.GetSaveObjectByID(_idOfAnimal) as AIAnimal2_0;
            if(ans == null)
            {
                _idOfAnimal = -1;
                Debug.LogError("AnimalPen: animal is null, but I will still try to continue loading");
            }else if(ans.GetType() == typeof(AIChickenV2))
            {
                _idOfAnimal = -1;
                Debug.LogError("AnimalPen: animal is Chicken...");
            }
            else
            {
                // If another pen already loaded this animal, every pen with the same ID, this one
                // included, clears its animal reference, and then this pen sends the animal to
                // itself.
                if (saveFileManager.AnimalsInPenAlreadyLoaded.Contains(_idOfAnimal))
                {
                    Debug.LogError($"AnimalPen: checking other animalPens with id: {_idOfAnimal} bcs it was already loaded");
                    AnimalPen[] pens = FindObjectsOfType<AnimalPen>();
                    foreach (AnimalPen item in pens)
                    {
                        if(item.GetIdOfAnimal == _idOfAnimal)
                        {
                            item.NullAnimal();
                        }
                    }
                }
                else
                {
                    saveFileManager.AnimalsInPenAlreadyLoaded.Add(_idOfAnimal);
                }
                ans.GoToAnimalPen(this, true);
            }
        }
        RefreshStraw();
    }

    #endregion

    #region IZoneTarget methods

    public void OnZoneEntered(GameObject zone, GameObject who)
    {
        if (who.name.Contains("StrawCut"))
        {
            // Example: with 3 materials and level 3, the level stays 3, but the StrawCut object is
            // still destroyed.
            StrawLevel++;
            if (StrawLevel > m_StrawFloorMats.Length)
            {
                StrawLevel = m_StrawFloorMats.Length;
            }
            RefreshStraw();
            Destroy(who);
        }
    }

    public void OnZoneLeft(GameObject zone, GameObject who)
    {
    }

    #endregion

    #region Events methods

    private void OnNewTimePeriod()
    {
        // Only pens with an assigned animal lose straw, by one level per period and never below 0.
        if (_aiAnimal)
        {
            StrawLevel--;
            if(StrawLevel < 0)
            {
                StrawLevel = 0;
            }
            RefreshStraw();
        }
    }

    private void OnDestroy()
    {
        // The guard covers a TimeController that has already been destroyed during teardown.
        if(TimeController.Instance) TimeController.Instance.OnNewTimePeriod -= OnNewTimePeriod;
    }

    #endregion
}
