/*
 * Carries a ladder and lets the player stand it up. Starting makes the ladder kinematic with its
 * box collider off. It also instantiates the ladder's detector prefab under a new helper object,
 * offset and rotated -90° about z, and prepares one "Set up Ladder" interaction. FixedUpdate moves
 * the helper onto the player, LateUpdate snaps the ladder to the detector, and Update places the
 * put point on terrain ahead, offering setup only while the detector reports no collision. Setting
 * up places the ladder at that ground point, re-enables its collider and pushes it upward before
 * ending.
 */
using System.Collections.Generic;
using UnityEngine;

public class TakeLadderActivity : Activity
{
    private List<Interaction> listOfInteractions = new List<Interaction>();
    private Vector3 _positionLadder = Vector3.zero;
    private GameObject _posRotReference, _pointPutLadder;
    private LadderColliderDetection _ladderColliderDetection;
    private Ladder _ladder;
    private Interaction _setupLadderInteraction;
    private float _power;
    private const float _timerToTalk = 2f;
    private float _timeLeftToTalk;
    private float _timeLeftCheckPut = 0.0f;
    private const float _timerCheckPut = 0.4f;
    private float _timeLeftCheckSetup = 0.0f;
    private const float _timerCheckSetup = 0.4f;
    public bool _canPutLadder = false;
    private Transform _helperTrans;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _ladder = interaction.InteractionTarget.GetComponent<Ladder>();
        _ladder.SetClimbing = false;
        _ladder.GetComponent<Rigidbody>().isKinematic = true;
        _ladder.GetComponent<BoxCollider>().enabled = false;
        // Upward push used in SetUpLadder; for example, a 10-mass ladder gets 600.
        _power = _ladder.GetComponent<Rigidbody>().mass * 60f;
        _posRotReference = Instantiate(_ladder.LadderDetectorPrefab);
        _pointPutLadder = _posRotReference.transform.Find("PointPutLadder").gameObject;
        // The trigger sits under the put point, so moving _pointPutLadder each frame moves the
        // collision test with it.
        _ladderColliderDetection = _pointPutLadder.transform.Find("PointChechkingTrigger")
                                                 .GetComponent<LadderColliderDetection>();
        // Tells the detector which ladder it is checking placement for.
        _ladderColliderDetection.GameObjectToSetup = _ladder.gameObject;

        GameObject oHelper = new GameObject("LadderActivityHelper");
        _helperTrans = oHelper.transform;
        _posRotReference.transform.parent = _helperTrans;
        // In the helper's space, which tracks the player, the carried ladder sits 2.8 to the left,
        // 0.8 up and 0.6 forward, laid on its side by the -90° roll.
        _posRotReference.transform.localPosition = new Vector3(-2.8f, 0.8f, 0.6f);
        _posRotReference.transform.localEulerAngles = new Vector3(0, 0, -90);

        // Created once and re-added to the GUI list on frames when placement is clear.
        _setupLadderInteraction = new Interaction("Set up Ladder", GetType(), _ladder.gameObject,
                                                  delegate () { SetUpLadder(); });
    }

    private void Update()
    {
        _timeLeftCheckPut   -= Time.deltaTime;
        _timeLeftCheckSetup -= Time.deltaTime;

        InteractionsManagment();

        SetPointPutLadder();
    }

    private void FixedUpdate()
    {
        // The helper follows the player in physics steps. LateUpdate then copies the detector's
        // pose onto the ladder after the frame's other updates.
        _helperTrans.position = transform.position;
        _helperTrans.rotation = transform.rotation;
    }

    private void LateUpdate()
    {
        _ladder.transform.position = _posRotReference.transform.position;
        _ladder.transform.rotation = _posRotReference.transform.rotation;
    }

    private void SetUpLadder()
    {
        // Uses the point from the most recent SetPointPutLadder, either the terrain hit or the
        // raised fallback, lifted 0.1 so it does not start inside the ground.
        _ladder.transform.position =  _positionLadder;
        _ladder.transform.position += Vector3.up * 0.1f;
        _ladder.transform.rotation = transform.rotation;
        _ladder.transform.forward = transform.forward;
        // After facing the player's forward, the ladder is tipped 5° about world right.
        _ladder.transform.Rotate(Vector3.right, 5f);   // Leaning a bit forward
        _ladder.GetComponent<BoxCollider>().enabled = true;
        _ladder.GetComponent<BoxCollider>().isTrigger = false;
        _ladder.SetIsColliding = false;
        _ladder.SetGoCollision = true;
        _ladder.ResetTimerCollision();
        // AlignToground and the upward force come before EndActivity, which is where the rigidbody
        // stops being kinematic.
        _ladder.AlignToground();
        _ladder.GetComponent<Rigidbody>().AddForce(_ladder.transform.up * _power);
        EndActivity();
    }

    private void SetPointPutLadder()
    {
        _canPutLadder = true;

        // Starts 0.8 ahead of the player and 1 unit up, then casts straight down against the
        // Terrain layer only. For a player at y = 0 the ray starts at y = 1. If nothing is hit,
        // the raised point is kept.
        _positionLadder  = transform.position + transform.forward * 0.8f;
        _positionLadder[1] += 1f;

        LayerMask mask = LayerMask.GetMask("Terrain");
        RaycastHit hit;
        if (Physics.Raycast(new Ray(_positionLadder, Vector3.down), out hit, Mathf.Infinity, mask))
        {
            _positionLadder = hit.point;
        }

        _pointPutLadder.transform.position = _positionLadder +  Vector3.up * 0.1f;
        // Up and forward are set separately, so the detector stays upright and faces the player's
        // forward.
        _pointPutLadder.transform.up       = Vector3.up;
        _pointPutLadder.transform.forward  = transform.forward;
    }

    private void InteractionsManagment()
    {
        listOfInteractions.Clear();

        // The setup option exists only while the detector is clear. Otherwise, pressing the
        // default interaction makes the player complain, at most once per two seconds.
        if (_ladderColliderDetection.IsNotColliding)
        {
            listOfInteractions.Add(_setupLadderInteraction);
        }
        else
        {
            _timeLeftCheckSetup = _timerCheckSetup;

            if (Input.GetButtonDown("InteractionsDefault") && _timeLeftToTalk < 0.0f)
            {
                GetComponent<SpeakAbility>().Speak("Ladder_CannotPut");
                _timeLeftToTalk = _timerToTalk;
            }
        }

        // Counts down every frame, so after a complaint the next one needs at least _timerToTalk
        // seconds.
        _timeLeftToTalk -= Time.deltaTime;

        GUIInteractions.Instance.SetInteractions(listOfInteractions);
    }

    public override void EndActivity()
    {
        base.EndActivity();
        _ladder.SetClimbing = false;
        // The collider is re-enabled here as well, so ending by any route leaves the ladder
        // collidable.
        _ladder.GetComponent<BoxCollider>().enabled = true;

        _ladder.GetComponent<Rigidbody>().isKinematic = false;
        
        // Destroying the helper also removes the detector instance parented under it.
        Destroy(_helperTrans.gameObject);
        Destroy(this);
    }
    
    public override bool CanFastTravelNow()
    {
        return true;
    }
}
