/*
 * Activity for rolling a cigarette at a portable crafting station. StartActivity spawns the
 * preset's content under the target, places it on the table top, and moves the camera above the
 * station. It also freezes player movement, makes the target's rigidbody kinematic and locks the
 * other GUI. Each frame it offers a Cancel interaction and ends on Escape. EndActivity lifts the
 * movement and GUI locks, closes the rolling GUI, destroys the content and this component, and
 * then puts the player back into CraftingProtableActivity on the same target.
 */
using UnityEngine;

public class RollCigaretteActivity : Activity
{

    private CraftingStationPortable _craftingStationPortable;

    private CameraController _cameraController;

    private GameObject _target;

    private CigaretteRollContentActivity _content;

    private Rigidbody _rb;

    private InputBasedMovementController _input;

    /// <summary>
    /// Height in units that the camera is raised above the target's position.
    /// </summary>
    private const float hightForCamera = 0.8f;

    private Vector3 _craftingStationPos;


    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _cameraController = CameraController.Instance;
        _target = interaction.InteractionTarget;
        _craftingStationPortable = _target.GetComponent<CraftingStationPortable>();
        _rb = _target.GetComponent<Rigidbody>();
        _input = GetComponent<InputBasedMovementController>();

        // The content prefab comes from the RollingCigarettePreset and is parented to the target
        // so that it moves with the station.
        if (ActivityPreset is RollingCigarettePreset)
            _content = Instantiate((ActivityPreset as RollingCigarettePreset).Content, _target.transform).GetComponent<CigaretteRollContentActivity>();

        _craftingStationPos = _craftingStationPortable.transform.position;
        // Camera goes 0.8 up and 0.2 back along the target's forward; a target at (0,1,0) facing
        // +z gives a camera at (0,1.8,-0.2).
        _cameraController.transform.position = _target.transform.position + (Vector3.up * hightForCamera) - (_target.transform.forward * 0.2f);
        _content.transform.position = _craftingStationPos + new Vector3(0f, _craftingStationPortable.HeightOfTable, 0f);
        _content.ResetToStart();

        _input.ForceStopMovement = true;
        _rb.isKinematic = true;
        LockAllOtherGUI(true);
    }

    private void Update()
    {
        // Set again on every frame so that the Cancel entry stays shown while rolling.
        GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", GetType(), gameObject, new System.Action(EndActivity)));

        if (Input.GetKeyDown(KeyCode.Escape))
            EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();

        LockAllOtherGUI(false);
        _input.ForceStopMovement = false;

        Player player = Player.Instance;

        GUIManager.Instance.GUIRollCigarette.Close();
        GUIInteractions.Instance.SetupAllIcons(false);

        if (_content)
            Destroy(_content.gameObject);
        

        // Unity defers Destroy to the end of the frame, so the activity switch below still runs on
        // this component.
        Destroy(this);

        player.ForceSetActivity(typeof(CraftingProtableActivity), _target);
    }
}
