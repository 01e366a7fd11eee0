/*
 * Sets up a fixed close-up of a portable crafting station for mass-making cigarettes.
 * StartActivity spawns the preset's content on the table, parks and aims the camera, halts
 * movement and locks other GUI. Cancel or Escape runs EndActivity, which reverts this and returns
 * to the portable crafting activity on the same target.
 */
using UnityEngine;

public class MassMakeCigaretteActivity : Activity
{
	#region PARAMATERS

	#endregion

	#region PROGRAMMING
	
	CraftingStationPortable _craftingStationPortable;
	CameraController _cameraController;
	GameObject _target;
	MassMakeCigaretteContentActivity _content;
	Rigidbody _rb;
	InputBasedMovementController _input;
	Vector3 _craftingStationPos;

	public override void StartActivity(Interaction interaction)
    {
		base.StartActivity(interaction);

		_cameraController = CameraController.Instance;
		_target = interaction.InteractionTarget;
		if (ActivityPreset is MassMakeCigarettePreset preset)
        {
            _content = Instantiate(preset.Content, _target.transform).GetComponent<MassMakeCigaretteContentActivity>();
        }
		_craftingStationPortable = _target.GetComponent<CraftingStationPortable>();
		_craftingStationPos = _craftingStationPortable.transform.position;

		// The camera sits 0.8 up, 0.2 behind and 0.1 right of the target; disabling the controller
		// keeps it there.
		_cameraController.transform.position = _target.transform.position + Vector3.up * 0.8f
			- _target.transform.forward * 0.2f + _target.transform.right * 0.1f;
		_cameraController.enabled = false;

		// The content rests on the station at the table's height.
		_content.transform.position = _craftingStationPos + 
			new Vector3(0f, _craftingStationPortable.HeightOfTable, 0f);
		_cameraController.transform.LookAt(_content.transform.position + Vector3.up * 0.1f);

		_rb = _target.GetComponent<Rigidbody>();
		_input = GetComponent<InputBasedMovementController>();
		
		_input.ForceStopMovement = true;
		_rb.isKinematic = true;

		LockAllOtherGUI(true);
	}

	void Update()
	{
		// The Cancel prompt is re-posted every frame.
		GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", GetType(), gameObject, EndActivity));

		if (Input.GetKeyDown(KeyCode.Escape))
			EndActivity();
	}

	public override void EndActivity()
	{
		base.EndActivity();

		LockAllOtherGUI(false);
		_input.ForceStopMovement = false;
		_cameraController.enabled = true;

		Player player = Player.Instance;
		GUIManager.Instance.GUIRollCigarette.Close();
		GUIInteractions.Instance.SetupAllIcons(false);
		if (_content)
			Destroy(_content.gameObject);
		Destroy(this);
		// Runs after Destroy(this) is requested, handing the same target to the crafting activity.
		player.ForceSetActivity(typeof(CraftingProtableActivity), _target);
	}

	#endregion
}
