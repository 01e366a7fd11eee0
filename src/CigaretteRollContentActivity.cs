/*
 * Runs the cigarette-rolling minigame as a per-frame state machine. Each frame a camera ray
 * outlines the tobacco-tagged object in view, and the current state reacts to a click or the
 * gamepad use button on that object. The player picks the sheets and then the tobacco, waits
 * through a short timer, then moves the cigarette with vertical input while a holder value swings
 * back and forth; both values are fed to the rolling GUI. When the GUI reports an end, success
 * adds a cigarette, removes one tobacco and tightens a combo multiplier, failure resets the combo,
 * and play returns to picking a sheet.
 */
using UnityEngine;

public class CigaretteRollContentActivity : MonoBehaviour {

    /// <summary>
    /// The loop runs PutSheet, PutTabacco, RollIn, Roll and back to PutSheet; Start, Success and
    /// Fail have no branch in ChangeState or ActionDependOnState.
    /// </summary>
    public enum StateOfRolling {

        Start,
        PutSheet,
        PutTabacco,
        RollIn,
        Roll,
        Success,
        Fail

    };

    [SerializeField]
    GameObject _singleSheet;
    [SerializeField]
    GameObject _cigarette;
    [SerializeField]
    GameObject _smallTabacco;

    [SerializeField]
    AudioSource _audioSource;
    [Header("Audio Clips")]
    [SerializeField]
    AudioClip _sheetSound;
    [SerializeField]
    AudioClip _tabaccoSound;
    [SerializeField]
    AudioClip _cigaretteSound;
    [SerializeField]
    AudioClip _successSound;


    RollCigaretteActivity _rollActivity;

    Inventory _inventory;
    ItemData _tabaccoItemData;
    ItemData _cigaretteItemData;

    GUIRollCigarette _guiRollCigarette;
    Transform _cameraTransform;
    GameObject _currentOutline;
    Vector3 _startPosCigarette;
    /// <summary>
    /// Counts down in RollIn and Roll; it is always reloaded from _timerToRollIn scaled by the
    /// combo multiplier.
    /// </summary>
    float _timeLeftToRollIn;
    const float _timerToRollIn = 1.0f;
    float _cigaretteLerp = 0f;
    float _holderLerp = 0f;
    /// <summary>
    /// Zeroed when Roll begins and raised by 1.7 per second up to 1, so the holder eases in over
    /// about 0.6 s.
    /// </summary>
    float _acceleration = 1f;
    /// <summary>
    /// Sign flips each time the holder reaches 0 or 1, and the sign carries over into the next
    /// round.
    /// </summary>
    float _holderSpeed = 0.3f;

    int _successCounter;

    /// <summary>
    /// Is 1 after a fail, drops by 0.1 per success and is clamped to [0.3, 1]. For example, after
    /// three successes it is 0.7, so the tobacco wait is 0.7 s and the holder speed factor (2 -
    /// 0.7) is 1.3.
    /// </summary>
    float _comboMulti = 1f;


    void Start() {

        // _currentState starts at its default Start, so this switch to PutSheet is not skipped; it
        // hides the sheet, tobacco and cigarette and sets up the "Choose" prompt.
        ResetToStart();

        _cameraTransform = CameraController.Instance.transform;
        _guiRollCigarette = GUIManager.Instance.GUIRollCigarette;
        _guiRollCigarette.SetMode(GUIRollCigarette.Mode.Roll);

        // Anchor for the Roll lerp, captured before the cigarette is ever moved.
        _startPosCigarette = _cigarette.transform.position;
        _tabaccoItemData = SaveFileManager.Instance.GetItemDataByString("Tabacco");
        _cigaretteItemData = SaveFileManager.Instance.GetItemDataByString("Cigarette");

        _inventory = Player.Instance.Inventory;
        _rollActivity = Player.Instance.GetComponent<RollCigaretteActivity>();
    }



    void Update() {


        // The outline is refreshed first so that the state logic acts on the object under the
        // crosshair this frame.
        RayCheckCurrentOutline();
        ActionDependOnState();

    }




    StateOfRolling _currentState;

    /// <summary>
    /// A repeated state is ignored, so each state's setup runs only on a real transition.
    /// </summary>
    void ChangeState(StateOfRolling newState) {

        if (_currentState == newState)
            return;

        switch (newState) {

            case StateOfRolling.PutSheet:
                _cigarette.SetActive(false);
                _smallTabacco.SetActive(false);
                _singleSheet.SetActive(false);

                GUIInteractions.Instance.SetupLMBAction("Choose");
                GUIInteractions.Instance.ShowLMBAction(true);
                GUIInteractions.Instance.ShowMoveAndUpAction(false);
                break;

            case StateOfRolling.PutTabacco:

                _singleSheet.SetActive(true);

                break;

            case StateOfRolling.RollIn:

                GUIInteractions.Instance.ShowLMBAction(false);
                GUIInteractions.Instance.ShowMoveAndUpAction(true);
                GUIInteractions.Instance.SetupMoveUpDownAction("Roll");

                _smallTabacco.SetActive(true);
                break;

            case StateOfRolling.Roll:

                _cigarette.SetActive(true);
                _singleSheet.SetActive(false);
                _smallTabacco.SetActive(false);

                _guiRollCigarette.Open();

                Cursor.visible = false;

                break;

        }

        _currentState = newState;

    }

    public void ResetToStart() {
        ChangeState(StateOfRolling.PutSheet);
    }


    /// <summary>
    /// A 2 m ray from the camera, ignoring triggers, moves the Outline component onto a
    /// "Tabacco"-tagged object it hits; hitting anything else, or nothing, removes the outline.
    /// </summary>
    void RayCheckCurrentOutline() {

        RaycastHit hit;
        if (Physics.Raycast(new Ray(_cameraTransform.position, _cameraTransform.forward), out hit, 2f, -1, QueryTriggerInteraction.Ignore)) {

            GameObject thisBy = hit.collider.gameObject;

            if (thisBy.tag == "Tabacco") {

                if (_currentOutline != null) {

                    // Looking at the same object keeps its Outline, so a second one is not added
                    // every frame.
                    if (thisBy != _currentOutline) {

                        Destroy(_currentOutline.GetComponent<Outline>());

                        _currentOutline = thisBy;

                        _currentOutline.AddComponent<Outline>();
                    }

                }

                else {

                    _currentOutline = thisBy;
                    _currentOutline.AddComponent<Outline>();

                }

            }

            else {

                if (_currentOutline != null) {

                    Destroy(_currentOutline.GetComponent<Outline>());

                    _currentOutline = null;

                }

            }

        }

        else {

            if (_currentOutline != null) {

                Destroy(_currentOutline.GetComponent<Outline>());
                _currentOutline = null;

            }

        }

    }
    void ActionDependOnState() {

        // A left click counts as the press, or the use-item action when a controller is active.
        bool btnDown = Input.GetMouseButtonDown(0);

        if(ControllerSupport.Instance.IsActive() && SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem)) {
            btnDown = true;
        }
        switch (_currentState) {

            case StateOfRolling.PutSheet:

                // Without at least one tobacco, the player says so and the activity is ended.
                if(!_inventory.Contains(_tabaccoItemData, 1f)) {

                    Player.Instance.SpeakAbility.Speak("No_tabacco");
                    _rollActivity.EndActivity();
                }

                if (_currentOutline == null)
                    break;

                // The sheet must be chosen first; clicking the tobacco in this state only prompts
                // the player.
                if (_currentOutline.transform.name == "SheetsActivity" & btnDown == true) {


                    ChangeState(StateOfRolling.PutTabacco);
                    PlayWithRandomPitch(_sheetSound);

                }

                else if (_currentOutline.transform.name == "TabaccoActivity" & btnDown == true) {

                    Player.Instance.SpeakAbility.Speak("First_Sheet");
                }

                break;

            case StateOfRolling.PutTabacco:

                if (_currentOutline == null)
                    break;

                if (_currentOutline.transform.name == "TabaccoActivity" & btnDown == true) {

                    ChangeState(StateOfRolling.RollIn);
                    // The wait before rolling is 1 s times the combo, e.g. 0.8 s at a combo of
                    // 0.8.
                    _timeLeftToRollIn = _timerToRollIn * _comboMulti;

                    PlayWithRandomPitch(_tabaccoSound);

                }

                break;

            case StateOfRolling.RollIn:

                _timeLeftToRollIn -= Time.deltaTime;

                if (_timeLeftToRollIn < 0) {

                    ChangeState(StateOfRolling.Roll);
                    _cigaretteLerp = 0f;
                    _holderLerp = 0f;
                    // Roll then waits another 0.7 of that before input and the holder start, e.g.
                    // 0.7 s at a combo of 1.
                    _timeLeftToRollIn = _timerToRollIn * 0.7f * _comboMulti;


                    // Turns the camera to face the cigarette so the rolling view centres on it.
                    Quaternion rotCam = Quaternion.LookRotation((_cigarette.transform.position - _cameraTransform.position).normalized);
                    CameraController.Instance.SetRotation(rotCam.eulerAngles.x, rotCam.eulerAngles.y);

                    PlayWithRandomPitch(_cigaretteSound);

                    _acceleration = 0;

                }

                break;

            case StateOfRolling.Roll:

                _timeLeftToRollIn -= Time.deltaTime;
                float axisCigaretteVert = 0f;


                // Until this delay runs out, input stays zero and the holder stands still, though
                // the GUI is still updated below.
                if (_timeLeftToRollIn < 0) {



                    _acceleration += Time.deltaTime * 1.7f;
                    _acceleration = Mathf.Clamp01(_acceleration);

                    if (ControllerSupport.Instance.IsActive()) {
                        // On a gamepad the two vertical sticks are summed, negated and scaled by
                        // 0.02. Mouse input is Mouse Y times aim sensitivity times 0.02, plus the
                        // Vertical axis times 0.015.
                        axisCigaretteVert = -(ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_V) + ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_R_V)) * 0.02f; 
                    }
                    else {
                        axisCigaretteVert = Input.GetAxis("Mouse Y") * Settings.Instance.Controls.aim_sensitivity * 0.02f + (Input.GetAxis("Vertical") * 0.015f);
                    }

                    // A lower combo speeds the holder up. At a combo of 1 it moves 0.3 per second
                    // once accelerated, so one sweep takes about 3.3 s; at 0.3 it moves 0.51 per
                    // second.
                    _holderLerp += Time.deltaTime * _holderSpeed * _acceleration * (2f - _comboMulti);

                }

                _holderLerp = Mathf.Clamp01(_holderLerp);


                _cigaretteLerp += axisCigaretteVert * Time.deltaTime * 60f;
                // The clamped range [0, 1] maps to 0 to 0.1 units along this object's forward from
                // the start position.
                _cigaretteLerp = Mathf.Clamp01(_cigaretteLerp);

                _cigarette.transform.position = Vector3.Lerp(_startPosCigarette, _startPosCigarette + transform.forward * 0.1f, _cigaretteLerp);

                //Don't rotate cigarette when it touches sheet
                if (_cigaretteLerp != 0f && _cigaretteLerp != 1f) {

                    _cigarette.transform.Rotate(new Vector3(axisCigaretteVert * 250f, 0f, 0f), Space.Self);
                }


                // The clamp above makes exactly 0 or 1 reachable, so hitting either end reverses
                // the holder.
                if (_holderLerp == 1f || _holderLerp == 0f) {
                    _holderSpeed = -_holderSpeed;
                }

                // The GUI decides the outcome and this code applies it; in both cases the combo is
                // clamped, the GUI closed, the cigarette hidden and play returned to PutSheet.
                if (_guiRollCigarette.End) {

                    if (_guiRollCigarette.FailEnd) {

                        Player.Instance.SpeakAbility.Speak("Cigarette_fail");
                        _comboMulti = 1f;
                        _successCounter = 0;

                    }

                    else if (_guiRollCigarette.Success) {

                        _inventory.AddItemsToInventory(_cigaretteItemData, 1);
                        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(_cigaretteItemData.Icon, 1, true);
                        QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerProducedItem, _cigaretteItemData.name);

                        _comboMulti -= 0.1f;
                        PlayWithRandomPitch(_successSound);

                        //Substract tabacco
                        _inventory.RemoveItem(_tabaccoItemData, 1);

                        _successCounter++;

                        // The achievement fires when the run of successes without a fail reaches
                        // exactly five.
                        if (_successCounter == 5) {
                            AchievementsManager.Instance.UnlockAchievement(AchievementNames.KeepRollin);
                        }

                    }

                    _comboMulti = Mathf.Clamp(_comboMulti, 0.3f, 1f);
                    _guiRollCigarette.Close();

                    _cigarette.SetActive(false);
                    ChangeState(StateOfRolling.PutSheet);

                }


                // The GUI gets these values every Roll frame, including during the initial delay.
                _guiRollCigarette.SetHolderLerp(_holderLerp);
                _guiRollCigarette.SetComboMulti(_comboMulti);
                _guiRollCigarette.SetCigaretteLerp(_cigaretteLerp);

                break;

        }


    }

    /// <summary>
    /// A pitch of -10 means a random pitch between 0.9 and 1.1; any other value is used as given.
    /// </summary>
    void PlayWithRandomPitch(AudioClip clip, float pitch = -10f) {

        if (pitch == -10f)
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
        else
            _audioSource.pitch = pitch;

        _audioSource.PlayOneShot(clip);

    }



}
