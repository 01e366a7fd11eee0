/*
 * Player activity for steering a boat. StartActivity binds the player as the boat's driver, makes
 * its rigidbody dynamic with activity drag, turns off collision between player and boat, disables
 * footsteps and the grounder, and grips the boat with both IK hands. Each frame it offers Gather
 * when a water treasure is close enough, or only GetOffBoat otherwise. It also passes the steering
 * axes to the boat unless an item is equipped, and turns the camera by the boat's change in yaw.
 * FixedUpdate zeroes the boat's forces at the border when moving against the border direction.
 * EndActivity restores drag, collision, footsteps, animator and grounder, then destroys the
 * component.
 */
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sail boat yea
/// </summary>
public class SailBoatActivity : Activity
{
    public Boat GetBoat
    {
        get
        {
            return _boat;
        }
    }

    private Player _player;

    private PlacesBetterFishingManager _fishingManager;
    private Rigidbody           _rigidbody;
    private float               _xMovement;
    private float               _yMovement;
    private Boat                _boat;
    private CameraController    _cameraController;
    private float               _yRotFromLastFrame;
    private float               _yRotFromThisFrame;
    private Interaction _getOffBoat;
    private Interaction _takeTreasure;

    /// <summary>
    /// Index of the nearby treasure; -1 means none. It is refreshed every frame by
    /// UpdateInteractions and used by OnTakeTreasure.
    /// </summary>
    private int _treasureResult = -1;

    /// <summary>
    /// Full set shown when a treasure is near; the second list holds only GetOffBoat.
    /// </summary>
    private List<Interaction> _allInteractions = new List<Interaction>();
    private List<Interaction> _offBoatIneractions = new List<Interaction>();

    /// <summary>
    /// Both dictionaries are filled with Add in StartActivity, which throws on a duplicate key, so
    /// StartActivity runs once per component; EndActivity destroys the component.
    /// </summary>
    private Dictionary<Direction, Vector2> _directions = new Dictionary<Direction, Vector2>();
    private Dictionary<Direction, bool> _possibleDirections = new Dictionary<Direction, bool>();

    /// <summary>
    /// Input is read before UpdateAnimator so that the boat receives this frame's axes; the yaw is
    /// sampled after all updates.
    /// </summary>
    private void Update()
    {
        UpdateInteractions();
        UpdatePossibleDirections();
        UpdateInput();
        UpdateAnimator();

        _yRotFromThisFrame = _boat.transform.eulerAngles.y;
        UpdateCameraRotationY();
    }

    private void FixedUpdate()
    {
        // A zero velocity normalizes to zero, which gives a dot of 0 and leaves forces untouched;
        // only a velocity pointing against the direction GetBorderDir returns zeroes them.
        if (_player.IsAtBorder())
        {
            Vector3 dir = _player.GetBorderDir();

            if (Vector3.Dot(_rigidbody.velocity.normalized, dir) < 0)
                _boat.ZeroForces();
        }
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        // Each vector is a diagonal of unit length, with components of about ±0.707.
        Vector2 NE = new Vector2(1, 1).normalized;
        Vector2 SE = new Vector2(-1, 1).normalized;
        Vector2 NW = new Vector2(1, -1).normalized;
        Vector2 SW = new Vector2(-1, -1).normalized;

        _directions.Add(Direction.NorthEast, NE);
        _directions.Add(Direction.SouthEast, SE);
        _directions.Add(Direction.NorthWest, NW);
        _directions.Add(Direction.SouthWest, SW);

        _possibleDirections.Add(Direction.NorthEast, false);
        _possibleDirections.Add(Direction.SouthEast, false);
        _possibleDirections.Add(Direction.NorthWest, false);
        _possibleDirections.Add(Direction.SouthWest, false);


        _boat = interaction.InteractionTarget.GetComponent<Boat>();
        _boat.SetupDriver();
        _rigidbody = _boat.GetComponent<Rigidbody>();
        _rigidbody.isKinematic = false;
        _boat.SetDragForActivity();
        _cameraController = CameraController.Instance;
        _yRotFromThisFrame = _boat.transform.eulerAngles.y;
        _yRotFromLastFrame = _yRotFromThisFrame;
        _player = GetComponent<Player>();
        // Stops the player's collider from colliding with the boat it rides; this is switched back
        // in EndActivity.
        Physics.IgnoreCollision(Collider, _boat.GetComponent<Collider>(), true);
        GUIManager.Instance.Inventory.LockSleepHere = true;
        GetComponent<Footsteps>().enabled = false;

        // GetOffBoat appears in both lists, and Gather only in the full list.
        _getOffBoat = new Interaction("GetOffBoat", null, gameObject, OnGetOff);
        _takeTreasure = new Interaction("Gather", gameObject, OnTakeTreasure);
        _offBoatIneractions.Add(_getOffBoat);
        _allInteractions.Add(_getOffBoat);
        _allInteractions.Add(_takeTreasure);

        _fishingManager = PlacesBetterFishingManager.Instance;
        RefreshViewOnStart();
        // VehicleControl stays at 8 while sailing and is set back to 0 in EndActivity.
        Animator.SetInteger("VehicleControl", 8);
        FinalIkGrounder.enabled = false;
        FullBodyBipedIK fbbIK = GetComponent<FullBodyBipedIK>();
        // Turns off the bend constraints on chains 1 and 2 and fully weights chains 3 and 4, then
        // attaches both hands to the boat's InteractionObject.
        fbbIK.solver.chain[1].bendConstraint.weight = 0;
        fbbIK.solver.chain[2].bendConstraint.weight = 0;
        fbbIK.solver.chain[3].bendConstraint.weight = 1;
        fbbIK.solver.chain[4].bendConstraint.weight = 1;
        InteractionObject io = _boat.GetComponent<InteractionObject>();
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftHand, io, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.RightHand, io, true);
    }

    public override bool CanFastTravelNow()
    {
        return true;
    }

    /// <summary>
    /// Adds only this frame's change in yaw; a boat turning from 90 to 95 degrees rotates the
    /// camera by 5.
    /// </summary>
    private void UpdateCameraRotationY()
    {
        float rotationToAdd = _yRotFromThisFrame - _yRotFromLastFrame;

        _cameraController.AddRotation(0, rotationToAdd);

        _yRotFromLastFrame = _yRotFromThisFrame;
    }

    private void UpdateAnimator()
    {
        _boat.SetupAxisForXAndY(_xMovement, _yMovement);
    }

    private void UpdateInput()
    {
        // While an item is equipped the boat gets zero axes, and the player speaks a line on every
        // frame that steering input is non-zero.
        if (Inventory.EquippedItem)
        {
            _xMovement = 0;
            _yMovement = 0;

            if(SettingsControls.Instance.GetHorizontalAxis() != 0 || SettingsControls.Instance.GetVerticalAxis() != 0)
                Player.Instance.SpeakAbility.Speak("Cant_Move_With_Item");
        }
        else
        {
            _xMovement = SettingsControls.Instance.GetHorizontalAxis();
            _yMovement = SettingsControls.Instance.GetVerticalAxis();
        }


        // Goes through the override below, which blocks the change while an ItemHoldingBehaviour
        // is present.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.ChangeView))
            ChangeView();
    }


    private void UpdateInteractions()
    {
        Vector3 pos = _boat.transform.position;
        Vector2 posBoat = new Vector2(pos.x, pos.z);

        // A non-negative result is the index of a nearby treasure, and it decides which
        // interaction list is shown.
        _treasureResult = _fishingManager.IsWaterRandomTreasureIsCloseEnough(posBoat);

        if (_treasureResult >= 0)
            GUIInteractions.Instance.ForceSetInteractions(_allInteractions);
        else
            GUIInteractions.Instance.ForceSetInteractions(_offBoatIneractions);
    }

    private void UpdatePossibleDirections()
    {

    }

    private void OnGetOff()
    {
        // If the boat refuses to release the driver, the player stays aboard and the activity
        // continues.
        if (!_boat.GettingOffDriver())
            return;

        // Submersion is checked at once, because the player may be leaving the boat into water.
        Player.Instance.GetComponent<SubmersionChecker>().ForceCheckNow();
        EndActivity();
    }

    private void OnTakeTreasure()
    {
        // Items are granted and the treasure is deactivated only when GetTreasureByIndex gives
        // true for the stored index.
        if (_fishingManager.GetTreasureByIndex(_treasureResult))
        {
            _fishingManager.GetItemsFromTreasure();
            _fishingManager.SetTreasureAsInactive(_treasureResult);
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();
        FinalIkInteractionSystem.StopAll();
        _boat.SetNormalDrag();
        _boat.SetupAxisForXAndY(0, 0);
        CameraController.Instance.OverrideProfile(null);
        Physics.IgnoreCollision(Collider, _boat.GetComponent<Collider>(), false);
        GUIManager.Instance.Inventory.LockSleepHere = false;
        GetComponent<Footsteps>().enabled = true;
        Animator.SetInteger("VehicleControl", 0);
        FinalIkGrounder.enabled = true;
        // Destroy is deferred to the end of the frame, so the restore calls above run on a live
        // component.
        Destroy(this);
    }

    protected override void ChangeView()
    {
        // No view change at all while the player holds an item.
        if (Player.Instance.GetComponent<ItemHoldingBehaviour>() != null)
            return;

        base.ChangeView();

        // The seat is rotated whenever the new camera mode is anything other than first person.
        _boat.RotateSeat(CameraController.Instance.GetCameraMode() != CameraController.CameraMode.FirstPerson);
    }

    public enum Direction
    {
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest
    }
}
