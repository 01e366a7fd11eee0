/*
 * Each frame, reads what the camera aims at and, when that is an unrepaired BuildingRepairElement,
 * may make the player speak a hint line. UpdateList fills up to five text rows with each
 * requirement's localised item name and Amount, and hides the unused rows. Awake registers the
 * static Instance and collects the rows, and Start caches the player and BarnManager that Update
 * relies on.
 */
using UnityEngine;
using UnityEngine.UI;

public class RepairBuildingUI : MonoBehaviour
{
    public static RepairBuildingUI Instance;

    GameObject _lookingAt;
    GameObject _player;
    BarnManager _barnManager;

    float _timeLeftToTalk;
    const float _timerTalk = 5f;
    /// <summary>
    /// Five fixed rows, so only an element's first five requirements are shown.
    /// </summary>
    GameObject[] _requiments = new GameObject[5];
    private void Awake()
    {
        Instance = this;

        for (int i = 0; i < _requiments.Length; i++)
        {
            _requiments[i] = transform.Find("Requiments").GetChild(i).gameObject;
        }

        // The first child starts hidden.
        gameObject.transform.GetChild(0).gameObject.SetActive(false);
    }

    private void Start()
    {
        _player = Player.Instance.gameObject;
        _barnManager = BarnManager.Instance;
    }

    private void Update()
    {
        _lookingAt = CameraController.Instance.AimedAt;
        PlayerSpeakUpdate();
    }

    public void UpdateList()
    {
        BuildingRepairElement repairElement = null;
        if (_lookingAt)
        {
            if (_lookingAt.GetComponent<BuildingRepairElement>())
            {
                repairElement = _lookingAt.GetComponent<BuildingRepairElement>();
                for (int i = 0; i < _requiments.Length; i++)
                {
                    if (i < repairElement.Requiments.Length)
                    {
                        _requiments[i].SetActive(true);
                        _requiments[i].GetComponent<Text>().text = repairElement.Requiments[i].Item.NameLocalized + "  " +
                                                                   repairElement.Requiments[i].Amount;
                    }
                    else
                    {
                        _requiments[i].SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only while the player holds no hammer. A burning Flameable target without a bucket
    /// gives the water-bucket line and returns; otherwise, on Day2, the hammer line is given.
    /// Targets without Flameable give no line.
    /// </summary>
    void PlayerSpeakUpdate()
    {
        string[] texts = {"Require_WaterBucket", "Require_Hammer"};
        if (!_player.GetComponent<HammerHoldingBehaviour>())
        {
            if (_lookingAt)
            {
                if (_lookingAt.GetComponent<BuildingRepairElement>())
                {
                    if (!_lookingAt.GetComponent<BuildingRepairElement>().Repaired)
                    {
                        if (_lookingAt.GetComponent<Flameable>())
                        {
                            if (_lookingAt.GetComponent<Flameable>().IsOnFire)
                            {
                                if (!_player.GetComponent<BucketWaterHoldingBehaviour>())
                                {
                                    SpeakAblityUpdate(texts[0]);
                                    return;
                                }
                            }

                            if (_barnManager.dayState == BarnManager.DayState.Day2)
                            {
                                SpeakAblityUpdate(texts[1]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The timer counts down only while a line is wanted. It starts at 0, so the first call can
    /// speak at once, and after that a line comes every 5 seconds.
    /// </summary>
    void SpeakAblityUpdate(string t)
    {
        _timeLeftToTalk -= Time.deltaTime;
        if (_timeLeftToTalk < 0)
        {
            _player.GetComponent<SpeakAbility>().Speak(t);
            _timeLeftToTalk = _timerTalk;
        }
    }
}
