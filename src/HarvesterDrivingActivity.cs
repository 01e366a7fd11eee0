/*
 * Lets the player drive a harvester. StartActivity activates the vehicle with the player's
 * transform and shows its dashboard. It also holsters the held item, locks sleeping, turns off
 * footsteps and the grounder, and makes the harvester's colliders ignore the player's. Each Update
 * passes gamepad or keyboard input to the Harvester, refreshes the Get off prompt and dashboard,
 * and dismounts once submersion reaches 0.3. EndActivity reverses these settings and destroys the
 * component; OnGetOff brakes and deactivates the vehicle before calling it.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class HarvesterDrivingActivity : Activity
{
	private HarvesterDrivingActivityPreset _activityPreset;

	private Player m_Player;

	private Harvester m_Harvester;

	private GUIHarvester m_HarvesterUI;

	private SettingsControls m_Controls;

	private Collider[] _harvesterColls;

	private int m_apTurning = Animator.StringToHash("VehicleTurning");

	private ControllerSupport m_CS;

	public Harvester Harvester => m_Harvester;

	private void Update()
	{
		UpdateInput();
		UpdateInteractions();
		RefreshUI();
		if (m_Harvester.GetSubmersion() >= 0.3f)
		{
			OnGetOff();
		}
	}

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		// The preset is cast only when one is assigned, and stays null otherwise.
		_activityPreset = ((ActivityPreset == null) ? null : ((HarvesterDrivingActivityPreset)ActivityPreset));
		m_Player = Player.Instance;
		m_CS = ControllerSupport.Instance;
		m_Harvester = interaction.InteractionTarget.GetComponent<Harvester>();
		m_Harvester.SetActive(true, base.transform);
		m_HarvesterUI = GUIHarvester.Instance;
		m_HarvesterUI.Show(true);
		RefreshUI();
		m_Player.Inventory.HolsterEquippedItem();
		GUIManager.Instance.Inventory.LockSleepHere = true;
		GUIManager.Instance.Inventory.ShowEquippedSlot(false);
		QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterDriven);
		m_Controls = SettingsControls.Instance;
		GetComponent<Footsteps>().enabled = false;
		_harvesterColls = m_Harvester.GetComponentsInChildren<Collider>();
		// These ignore pairs are undone in EndActivity for each collider that still exists.
		foreach (Collider ignored in _harvesterColls)
		{
			Physics.IgnoreCollision(ignored, base.Collider);
		}
		RefreshViewOnStart();
		Animator.SetInteger("VehicleControl", 3);
		FinalIkGrounder.enabled = false;
		FullBodyBipedIK fullBodyIK = GetComponent<FullBodyBipedIK>();
		fullBodyIK.solver.chain[1].bendConstraint.weight = 1f;
		fullBodyIK.solver.chain[2].bendConstraint.weight = 1f;
	}

	public override void EndActivity()
	{
		base.EndActivity();
		m_Harvester.SetActive(false, null);
		CameraController.Instance.OverrideProfile(null);
		PuppetMaster.SwitchToDisabledMode();
		FinalIkInteractionSystem.ResumeAll();
		GUIInteractions.Instance.ClearInteractions("RidingHarv 1");
		if (GUIHarvester.Instance)
		{
			GUIHarvester.Instance.Show(false);
		}
		if (GUIManager.Instance.Inventory)
		{
			GUIManager.Instance.Inventory.LockSleepHere = false;
			GUIManager.Instance.Inventory.ShowEquippedSlot(true);
		}
		// The Unity null check skips destroyed colliders before collisions are restored.
		for (int i = 0; i < _harvesterColls.Length; i++)
		{
			if (_harvesterColls[i])
			{
				Physics.IgnoreCollision(_harvesterColls[i], base.Collider, ignore: false);
			}
		}
		if (GUIFarmingMachine.Instance)
		{
			GUIFarmingMachine.Instance.Clear();
		}
		GetComponent<Footsteps>().enabled = true;
		Animator.SetInteger("VehicleControl", 0);
		FinalIkGrounder.enabled = true;
		Object.Destroy(this);
	}

	private void UpdateInput()
	{
		// A gamepad uses the left stick and the combined triggers; otherwise the keyboard axes
		// from SettingsControls are used.
		if (m_CS.IsActive())
		{
			m_Harvester.SetSteering(m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H));
			m_Harvester.SetThrottleBrake(m_CS.GetAxis(ControllerSupport.Axis.Gamepad_Triggers));
		}
		else
		{
			m_Harvester.SetSteering(m_Controls.GetHorizontalAxis());
			m_Harvester.SetThrottleBrake(m_Controls.GetVerticalAxis());
		}
		if (m_Controls.IsInputActionDown(SettingsControls.InputAction.GearUp))
		{
			m_Harvester.OnGearUp();
		}
		if (m_Controls.IsInputActionDown(SettingsControls.InputAction.GearDown))
		{
			m_Harvester.OnGearDown();
		}
		if (m_Controls.IsInputActionDown(SettingsControls.InputAction.TractorCommand1))
		{
			m_Harvester.ToggleHeader();
		}
		if (m_Controls.IsInputActionDown(SettingsControls.InputAction.TractorCommand2))
		{
			m_Harvester.TogglePress();
		}
		if (m_Controls.IsInputActionDown(SettingsControls.InputAction.ToggleLights))
		{
			m_Harvester.ToggleLights();
		}
		if (m_Controls.IsInputActionDown(SettingsControls.InputAction.ChangeView))
		{
			ChangeView();
		}
		// At the map border this overrides the input throttle with full brake when a negative dot
		// product shows movement against the border direction. In gear it tests the facing
		// direction, with gear 0 the velocity direction; facing exactly opposite gives -1.
		if (m_Player.IsAtBorder())
		{
			if (m_Harvester.GetGear() != 0)
			{
				if (Vector3.Dot(m_Harvester.transform.forward, m_Player.GetBorderDir()) < 0f)
				{
					m_Harvester.SetThrottleBrake(-1f);
				}
			}
			else if (Vector3.Dot(m_Harvester.GetRB.velocity.normalized, m_Player.GetBorderDir()) < 0f)
			{
				m_Harvester.SetThrottleBrake(-1f);
			}
		}
		Animator.SetBool(m_apTurning, m_Harvester.IsTurningNow());
	}

	private void UpdateInteractions()
	{
		// Set again every frame so the Get off prompt stays current.
		GUIInteractions.Instance.SetInteraction(new Interaction("GetOff", null, base.gameObject, OnGetOff));
	}

	private void RefreshUI()
	{
		m_HarvesterUI.SetSpeedValue(m_Harvester.GetVelocityValKMH());
		m_HarvesterUI.SetFuelValue(m_Harvester.GetFuel());
		m_HarvesterUI.SetStringValue(m_Harvester.GetStringSupply());
		m_HarvesterUI.SetGearValue(m_Harvester.GetGear());
		m_HarvesterUI.SetExternalCommands(m_Harvester.GetExternalCommands());
		// Three processed-grain slots are copied to the dashboard on each refresh.
		for (int i = 0; i < 3; i++)
		{
			m_HarvesterUI.SetProcessedGrains(i, m_Harvester.GetProcessedIcon(i), m_Harvester.GetProcessedValue(i));
		}
	}

	private void OnGetOff()
	{
		// Full brake before the harvester is deactivated and the player released.
		m_Harvester.SetThrottleBrake(-1f);
		m_Harvester.SetActive(false, null);
		m_Harvester.OnPlayerGettingOff();
		EndActivity();
	}

	/// <summary>
	/// Fast travel is allowed while driving, and IsCustomFastTravel reports false.
	/// </summary>
	public override bool CanFastTravelNow()
	{
		return true;
	}

	public override bool IsCustomFastTravel()
	{
		return false;
	}
}
