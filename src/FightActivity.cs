/*
 * Runs a fist fight between the player and an NPC. StartActivity spawns a separate fighting model
 * for the player in front of the NPC and stops the NPC's AI, pathing and physics. It links the two
 * FightAnimatorEventHandler instances as opponents and parents the camera to a temporary point.
 * Update first eases the camera into place, then each frame reads player input and lets the NPC
 * act on a random timer. This goes on until the NPC's HP reaches zero or the player's handler
 * flags the end. EndActivity puts the camera, controllers, physics and AI back, removes the
 * fighting model and destroys this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using RootMotion.FinalIK;
using UnityEngine.UI;
using MilkShake;


public class FightActivity : Activity
{
    /// <summary>
    /// Phase driven by Update. It starts at cameraSetup, the enum's default value, and moves to
    /// fight once the camera lerp completes. CheckHPPlayerOponentUpdate then moves it to
    /// positiveStop or negativeStop.
    /// </summary>
    public enum ActivityState
    {
        cameraSetup,
        fight,
        positiveStop,//player win
        negativeStop//npc win

    }
    /// <summary>
    /// The NPC's guard, chosen in UpdateAI each time its decision timer runs out and then turned
    /// into a block call or StopBlock.
    /// </summary>
    public enum NPCStateDef
    {
        left,//block left fist
        right,//block right fist
        both,//block both hands
        none,
    }
    private ActivityState _activityState;
    private GameObject _NPCGameobject { get; set; }
    private GameObject _kazekFightingModel;
    private Rigidbody _NPCRigidbody { get; set; }
    private AINPC _AINPC { get; set; }
    private AIHealth _AIHealth { get; set; }
    private CustomAIPath _NPCcustomAIPath { get; set; }

    //animation stuff
    private Animator _NPCAnimator { get; set; }
    private RuntimeAnimatorController _NPCFightController { get; set; }
    private RuntimeAnimatorController _NPCDefaultController { get; set; }

    public NPCStateDef NPCdef = NPCStateDef.none;

    private FightAnimatorEventHandler _NPCFightEventHandler { get; set; }
    private float _timeLeftNPCDecision { get; set; }//to not change actions every frame for NPC

    private FightAnimatorEventHandler _playerFightEventHandler { get; set; }

    private GUIFight _guiFight { get; set; }

    Transform _cameraOldParent;

    private CameraController _cameraController { get; set; }
    private GameObject _cameraPoint { get; set; }
    private Vector3 _cameraStartPos { get; set; }
    private Vector3 _cameraEndPos { get; set; }

    private Quaternion _cameraStartRot { get; set; }
    private Quaternion _cameraEndRot { get; set; }

    /// <summary>
    /// Camera move progress from the start pose to the end pose, clamped to 0..1. Reaching exactly
    /// 1 ends cameraSetup.
    /// </summary>
    private float _lerpCamera { get; set; } = 0f;


    Shaker _shaker;
    ShakePreset _punchShakerPreset;
    ShakePreset _punchSmallPreset;

    private GUIInteractions _guiInteractions { get; set; }


    /// <summary>
    /// Set only when the NPC's HP reaches zero. EndActivity uses it to choose between knocking the
    /// NPC down with the quest and achievement hooks, or only making its body non-kinematic again.
    /// </summary>
    bool _success = false;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        GUIManager.Instance.CloseAllWindows();

        // GetNPComponents is called only inside this block, and the lines after the block use the
        // fields it fills, so the activity relies on a FightActivityPreset here.
        if (ActivityPreset is FightActivityPreset fightPreset)
        {
            GameObject prefKazekFightingModel = fightPreset.KazekFightingModel;
            _kazekFightingModel = Instantiate(prefKazekFightingModel);
            GetNPComponents(interaction, fightPreset);

            if (_AINPC.GetFightPlace() != null)
            {
                // A point half a unit behind the fight place along its forward direction.
                Vector3 fightPlacePos = _AINPC.GetFightPlace().transform.position - (_AINPC.GetFightPlace().transform.forward * 0.5f);

                // The ray starts at height 1000 and goes down 2000 units against terrain only, so
                // the NPC is set on the ground under that point whatever its height, then raised
                // by FightPlaceHeightOffset.
                fightPlacePos.y = 1000f;
                Ray ray = new Ray(fightPlacePos, Vector3.down);
                int layerMask = Utils.ms_iLayerMask_Terrain;
                if (Physics.Raycast(ray, out RaycastHit hitInfo, 2000f, layerMask))
                {
                    fightPlacePos = hitInfo.point;
                    fightPlacePos.y += _AINPC.FightPlaceHeightOffset;
                    _NPCGameobject.transform.position = fightPlacePos;
                    _NPCGameobject.transform.forward = _AINPC.GetFightPlace().forward;
                }
                else
                {
                    Debug.LogError("Fight activity,Cant find position for NPC");
                }

            }

            Vector3 kazekInitPos = _NPCGameobject.transform.position;

            // The player model goes one unit in front of the NPC. It looks at the NPC's position
            // taken at the model's own height, so it only turns about the vertical axis and never
            // tilts.
            _kazekFightingModel.transform.position = _NPCGameobject.transform.position + _NPCGameobject.transform.forward;
            kazekInitPos.y = _kazekFightingModel.transform.position.y;
            _kazekFightingModel.transform.LookAt(kazekInitPos);


            _playerFightEventHandler = _kazekFightingModel.GetComponent<FightAnimatorEventHandler>();
            // positiveStop unlocks an achievement when this counter is still zero, so it is reset
            // at the start of each fight.
            _playerFightEventHandler.ResetFlawlessCounter();


            _playerFightEventHandler.BreakGlassAudioClip = fightPreset.BreakGlass;

            _NPCGameobject.GetComponent<NPCLookAtPlayer>().enabled = false;

            Player.Instance.Clothing.ApplyToExternalModel(_kazekFightingModel);

            // The NPC's AI, pathing and falling are switched off and its body is made kinematic.
            // EndActivity turns the AI, pathing and falling back on.
            _AINPC.enabled = false;
            _AIHealth.StopMakeFall = true;
            _NPCcustomAIPath.enabled = false;

            _NPCRigidbody.isKinematic = true;

            _NPCFightEventHandler.AINPC = _AINPC;
            _NPCFightEventHandler.SetFlawlessCounter = 9999;

            _NPCFightEventHandler.ClipsPunchSuccess = fightPreset.SuccessPunch;
            _NPCFightEventHandler.ClipsPunchFail = fightPreset.FailPunch;

            _playerFightEventHandler.ClipsPunchSuccess = fightPreset.SuccessPunch;
            _playerFightEventHandler.ClipsPunchFail = fightPreset.FailPunch;

            _playerFightEventHandler.FailStamina = fightPreset.NoStamina;
        }

        // Each handler gets the other side's health component and the other handler as opponent,
        // plus a reference back to this activity.
        _NPCFightEventHandler.Health = Player.Instance.GetComponent<Health>();
        _playerFightEventHandler.AiHealth = _NPCGameobject.GetComponent<AIHealth>();

        _NPCFightEventHandler.Oponent = _playerFightEventHandler;
        _NPCFightEventHandler.SetFightActivity = this;

        _playerFightEventHandler.Oponent = _NPCFightEventHandler;
        _playerFightEventHandler.SetFightActivity = this;

        // Turns the player's own body toward the NPC. EndActivity later moves it to where the
        // fighting model stood.
        transform.LookAt(_NPCGameobject.transform);



        //camera setup
        _cameraController = CameraController.Instance;

        // The camera point copies the fighting model's position and rotation, so the camera
        // offsets below are local to the player model. The old parent is kept so EndActivity can
        // put the camera back.
        _cameraPoint = new GameObject("Camera point");
        _cameraOldParent = _cameraController.transform.parent;
        _cameraPoint.transform.position = _kazekFightingModel.transform.position;
        _cameraPoint.transform.rotation = _kazekFightingModel.transform.rotation;

        _shaker = _cameraController.GetComponent<Shaker>();
        _punchShakerPreset = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("PunchFight");
        _punchSmallPreset = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("PunchFightSmall");

        _cameraController.transform.SetParent(_cameraPoint.transform);

        // Start and end poses of the camera in the camera point's local space. Update lerps
        // between them during cameraSetup.
        _cameraStartPos = new Vector3(0.247f, 1.500f, -0.900f);
        _cameraStartRot = Quaternion.Euler(1.528f, 2.810f, 0f);

        _cameraEndPos = new Vector3(1.066f, 1.481f, -0.073f);
        _cameraEndRot = Quaternion.Euler(3.553f, -66.306f, 0);

        _guiFight = GUIManager.Instance.GUIFight;
        _guiFight.MakeBlackIn(false);

        // Freezes the player's physics and input movement for the fight; EndActivity releases
        // both.
        Rigidbody.isKinematic = true;
        this.InputBasedMovementController.ForceStopMovement = true;

        // Swaps in the fight controller. GetNPComponents saved the default one so EndActivity can
        // restore it.
        _NPCAnimator.runtimeAnimatorController = _NPCFightController;

        // Called only after both characters have been placed and turned above.
        _NPCFightEventHandler.SetStartPosRot();
        _playerFightEventHandler.SetStartPosRot();

        UpdateStaminaGUI();

        _AINPC.OnRelationsEvent(AINPC.RelationsEvent.PlayerStartedFight);

        {
            string sentiment = "Fight_Started_";
            // The integer Range excludes its upper bound, so the index is 1 to 4, e.g.
            // "Fight_Started_3".
            int randomIndex = UnityEngine.Random.Range(1, 5);
            sentiment += randomIndex;

            Player.Instance.SpeakAbility.Speak(sentiment);
        }

        Player.Instance.Inventory.HolsterEquippedItem();

        _guiInteractions = GUIInteractions.Instance;

        _guiInteractions.SetupLMBAction("Fist_Left");
        _guiInteractions.SetupRMBAction("Fist_Right");
        _guiInteractions.SetupSpaceAction("Block");
        _guiInteractions.SetupAllIcons(false);
        _guiInteractions.ShowLMBAction(true);
        _guiInteractions.ShowRMBAction(true);
        _guiInteractions.ShowSpaceAction(true);

        // The fight prompts are set up first and the whole interactions object is then hidden.
        // EndActivity clears the icons and shows it again.
        _guiInteractions.gameObject.SetActive(false);

        AnalyticsManager.PushCustomEvent("Fight", new Dictionary<string, object>()
        {
            {  "NameOfNPC", _AINPC.gameObject.name}
        });
    }

    private void Update()
    {
        switch (_activityState)
        {
            case ActivityState.cameraSetup:

                // The step grows with the distance left from the camera's current local position
                // to the end pose, so the move slows as it closes in. For example, 1.16 units left
                // at 60 fps gives 1.16 × 0.0167 × 6 ≈ 0.116. The 0.01 floor stops late steps from
                // stalling, so after the clamp _lerpCamera reaches exactly 1.
                float distance = Vector3.Distance(_cameraController.transform.localPosition, _cameraEndPos);
                float deltaLerp = (Time.deltaTime * distance) * 6f;
                deltaLerp = Mathf.Clamp(deltaLerp, 0.01f, float.MaxValue);
                _lerpCamera += (deltaLerp);
                _lerpCamera = Mathf.Clamp(_lerpCamera, 0f, 1f);
                _cameraController.transform.localPosition = Vector3.Lerp(_cameraStartPos, _cameraEndPos, _lerpCamera);
                _cameraController.transform.localRotation = Quaternion.Lerp(_cameraStartRot, _cameraEndRot, _lerpCamera);

                // The equality works because the clamp returns exactly 1. The shaker's offsets
                // take the final pose, and only then are both handlers enabled and the fight
                // begins.
                if (_lerpCamera == 1f)
                {
                    _shaker.SetOffsetPosition = _cameraController.transform.localPosition;
                    _shaker.SetOffsetRotation = _cameraController.transform.localRotation.eulerAngles;

                    _activityState = ActivityState.fight;
                    _NPCFightEventHandler.enabled = true;
                    _playerFightEventHandler.enabled = true;
                }
                break;

            case ActivityState.fight:
                //get player input,only left or right hand can be blocked or attacks
                bool pressLeft = Input.GetMouseButtonDown(0) || ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_LT);
                bool pressRight = Input.GetMouseButtonDown(1) || ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_RT);
                // Attacks fire only on the frame a button goes down, but block uses the held
                // state, so a block lasts while the key or bumper is held.
                bool pressBoth = Input.GetKey(KeyCode.Space) || ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_LB);


                // Counts down the NPC's decision time; UpdateAI acts only when it drops to zero or
                // below.
                _timeLeftNPCDecision -= Time.deltaTime;

                UpdateStaminaGUI();

                // A held block takes priority and attack presses are ignored while it is held.
                // Otherwise any block is dropped every frame, and if both mouse buttons go down in
                // the same frame only the left attack is tried.
                if (pressBoth)
                {
                    _playerFightEventHandler.TryBlockBothHands();
                }
                else
                {
                    _playerFightEventHandler.StopBlock();
                    if (pressLeft)
                    {
                        _playerFightEventHandler.TryLeftAttack();
                    }
                    else if (pressRight)
                    {
                        _playerFightEventHandler.TryRightAttack();
                    }
                }

                // AI

                CheckHPPlayerOponentUpdate();
                UpdateAI();
                break;

            case ActivityState.positiveStop:
                // The player stops reacting during the finisher. The activity ends only once the
                // handler's EndActivity flag turns true.
                _playerFightEventHandler.DontReact = true;
                if (_playerFightEventHandler.EndActivity)
                {
                    if(_playerFightEventHandler.GetFlawlessCounter == 0)
                    {
                        AchievementsManager.Instance.UnlockAchievement(AchievementNames.CantTouchThis);
                    }
                    EndActivity();
                }

                break;

            case ActivityState.negativeStop:
                // A loss ends on the frame after CheckHPPlayerOponentUpdate switched the state.
                EndActivity();
                break;
        }
    }

    public void HitByNPCShakeCamera()
    {
        _shaker.Shake(_punchShakerPreset);
    }


    public void HitByPlayerShakeCamera()
    {
        _shaker.Shake(_punchSmallPreset);
    }


    #region AI_fight

    /// <summary>
    /// Runs once per decision timer of 1 to 3 seconds. With stamina above 30, a roll of 0 to 3
    /// chooses defence only on 0, a 1 in 4 chance, but an NPC with 4 or more HP always attacks.
    /// Defence picks a both, left or right guard with equal odds. An attack picks the left or right
    /// fist and clears the guard. With stamina at 30 or below the guard is cleared and nothing else
    /// happens.
    /// </summary>
    private void UpdateAI()
    {


        if (_timeLeftNPCDecision > 0f)
        {
            return;
        }
        ResetTimerAINPC();

        if (_NPCFightEventHandler.Stamina > 30f)
        {
            int attackOrDefend = UnityEngine.Random.Range(0, 4);
            if (_NPCGameobject.GetComponent<AIHealth>().HP >= 4)
            {
                attackOrDefend = 1;
            }

            if (attackOrDefend == 0)
            {
                int randomNum = UnityEngine.Random.Range(0, 3);
                switch (randomNum)
                {
                    case 0:
                        NPCdef = NPCStateDef.both;
                        break;
                    case 1:
                        NPCdef = NPCStateDef.left;
                        break;
                    case 2:
                        NPCdef = NPCStateDef.right;
                        break;
                }
            }
            else
            {
                int randomNum = UnityEngine.Random.Range(0, 2);
                NPCdef = NPCStateDef.none;
                switch (randomNum)
                {
                    case 0:
                        _NPCFightEventHandler.TryLeftAttack();
                        break;
                    case 1:
                        _NPCFightEventHandler.TryRightAttack();
                        break;
                };

            }
        }
        else
        {
            NPCdef = NPCStateDef.none;
        }






        // Applies the guard chosen above, so after an attack or at low stamina NPCdef is none and
        // StopBlock is called.
        switch (NPCdef)
        {
            case NPCStateDef.both:
                _NPCFightEventHandler.TryBlockBothHands();
                break;
            case NPCStateDef.left:
                _NPCFightEventHandler.TryBlockLeft();
                break;
            case NPCStateDef.right:
                _NPCFightEventHandler.TryBlockRight();
                break;
            case NPCStateDef.none:
                _NPCFightEventHandler.StopBlock();
                break;
        }
    }
    /// <summary>
    /// Caches the NPC's components from the interaction target. The event handler is taken from the
    /// AINPC's Animator object, and the current controller is saved so EndActivity can restore it.
    /// </summary>
    private void GetNPComponents(Interaction interaction, FightActivityPreset fightPreset)
    {
        _NPCGameobject = interaction.InteractionTarget;
        _AINPC = _NPCGameobject.GetComponent<AINPC>();
        _AIHealth = _NPCGameobject.GetComponent<AIHealth>();
        _NPCcustomAIPath = _NPCGameobject.GetComponent<CustomAIPath>();

        _NPCAnimator = _AINPC.Animator;
        _NPCFightEventHandler = _NPCAnimator.gameObject.GetComponent<FightAnimatorEventHandler>();
        _NPCDefaultController = _NPCAnimator.runtimeAnimatorController;
        _NPCFightController = fightPreset.NPCFightAnimatorController;

        _NPCRigidbody = _NPCGameobject.GetComponent<Rigidbody>();

    }
    /// <summary>
    /// A win is checked first: HP exactly 0 sets _success, switches to positiveStop and starts the
    /// player's finisher. Otherwise a flagged end on the player's handler means a loss. The player
    /// is forced to sleep, loses up to 100 money (60 becomes 0, 250 becomes 150), is marked beaten,
    /// and the state becomes negativeStop.
    /// </summary>
    private void CheckHPPlayerOponentUpdate()
    {
        if(_NPCGameobject.GetComponent<AIHealth>().HP == 0)
        {
            _success = true;
            _activityState = ActivityState.positiveStop;
            _playerFightEventHandler.FinisherMove();
            _NPCFightEventHandler.ResetAttackTriggers();
            _playerFightEventHandler.ResetAttackTriggers();
        }
        else
        {
            if (_playerFightEventHandler.EndActivity)
            {
                Debug.Log("Stun player");
                Player player = Player.Instance;
                player.Physiology.ForceSleepHereAndNow();

                if (player.GetMoney >= 100)
                {
                    player.ChangeMoneyViaGameMechanic(-100);
                }
                else if (Player.Instance.GetMoney > 0)
                {
                    player.ChangeMoneyViaGameMechanic(-player.GetMoney);
                }

                player.Physiology.IsBeaten = true;
                _activityState = ActivityState.negativeStop;
            }
        }
    }
    private void UpdateStaminaGUI()
    {
        float stamina = _playerFightEventHandler.Stamina;
        // Stamina on a 0–100 scale is shown as a fraction, e.g. 45 fills the bar to 0.45.
        _guiFight.SetValue(stamina / 100f);
    }
    /// <summary>
    /// Undoes StartActivity's setup and then destroys this component as the last step.
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();
        //remove camera shake scripts
        _shaker.enabled = false;


        _guiInteractions.SetupAllIcons(false);
        _guiInteractions.gameObject.SetActive(true);
        _AINPC.enabled = true;

        // The camera must be reparented before Destroy(_cameraPoint), otherwise it would be
        // destroyed along with its parent.
        _cameraController.transform.SetParent(_cameraOldParent);
        Destroy(_cameraPoint);

        _NPCAnimator.runtimeAnimatorController = _NPCDefaultController;
        Rigidbody.isKinematic = false;
        this.InputBasedMovementController.ForceStopMovement = false;
        _NPCGameobject.GetComponent<NPCLookAtPlayer>().enabled = true;

        _guiFight.MakeBlackIn(true);

        _NPCFightEventHandler.enabled = false;
        _NPCcustomAIPath.enabled = true;
        _AIHealth.StopMakeFall = false;

        // The player's body is moved 0.3 units above where the fighting model stood, read before
        // the model is destroyed below.
        transform.position = Vector3.up * 0.3f + _kazekFightingModel.transform.position;
        WorldItemsManager.Instance.ResetPlayerPosition();
        Player.Instance.Clothing.DetroyExternalModels();

        Destroy(_kazekFightingModel);

        // On a win the NPC is knocked down, a name match can unlock an achievement, and the quest
        // system is told the NPC's name.
        if (_success)
        {
            _AINPC.MakeFall();

            if (_AINPC.name.Contains("Tekla"))
            {
                AchievementsManager.Instance.UnlockAchievement(AchievementNames.WitchHunt);
            }

            QuestManager.Instance.OnPlayerWonFight(_AINPC.name);
        }
        else
        {
            // On a loss the NPC's body becomes non-kinematic again.
            _NPCRigidbody.isKinematic = false;
        }
        Destroy(this);
    }
    private void ResetTimerAINPC()
    {
        // The float Range gives a decision delay of 1 to 3 seconds, both ends included.
        _timeLeftNPCDecision = UnityEngine.Random.Range(1f, 3f);
    }
    #endregion

}
