/*
 * Lets the player drive a horse-drawn manure spreader. StartActivity binds the spreader, its horse
 * and the horse's health, the camera, the reins and the controller events. Update then turns input
 * into a speed step and smoothed steering for the horse, and it rebuilds the interaction prompts.
 * The speed step in m_iSpeedID is shared by input, automatic stops and prompt choice. A fall or a
 * drunk jump-off hands the body to the puppet physics, and a coroutine ends the activity once the
 * puppet has got up; EndActivity reverses the setup and destroys the component.
 */
using System.Collections;
using System.Collections.Generic;
using MalbersAnimations.Controller;
using UnityEngine;
using RootMotion.Dynamics;
using RootMotion.FinalIK;

public class ManureSpreaderHorseDrivingActivity : Activity
{
	#region PARAMATERS

	/// <summary>
	/// Steering multiplier indexed by the forward speed step, so index 0 is never read: at step 1
	/// the sideways part is doubled, at step 4 it is scaled by 0.8, which turns the horse less at
	/// higher speeds.
	/// </summary>
	float[] m_fSteeringMuls = new float[]{ 0f, 2f, 1.6f, 1.2f, 0.8f}; // from 1, to 4

	#endregion

	#region PROGRAMMING

	private CartDrivingActivityPreset _activityPreset;

	Player m_Player;
	ManureSpreader m_Spreader;
	MAnimal m_MAnimal;
	AnimalHealth m_AnimalHealth;

	/// <summary>
	/// OnSpeedChange clamps this to -1..4: -1 is reverse, 0 is stopped and 1 to 4 are forward
	/// speeds.
	/// </summary>
	int m_iSpeedID = 0;
	float m_fSteering = 0f;
	/// <summary>
	/// Cleared the first time the horse is found missing, so DisconnectHorse runs only once.
	/// </summary>
	bool m_bConnected = false;
	/// <summary>
	/// Once set, it stays set until EndActivity destroys the component.
	/// </summary>
	bool m_bAccident = false;
	
	CameraProfile m_FallCameraProfile;
	ControllerSupport m_CS;

	private void Update()
	{
		// After an accident, input and driving are skipped and the ejection coroutine alone ends
		// the activity.
		if (m_bAccident)
			return;
		UpdateInput();
		UpdateDriving();
	}

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);

		// The cart driving preset is reused for the camera profile and the speed-change clips.
		ActivityPreset = Player.Instance.ActivityPresetsByActivityType[typeof(CartDrivingActivity)];
		_activityPreset = (CartDrivingActivityPreset)ActivityPreset;

		if (_activityPreset.CustomCameraProfile)
		{
			CameraController.Instance.OverrideProfile(_activityPreset.CustomCameraProfile);
		}

		m_Player = Player.Instance;
		m_bConnected = true;
		m_CS = ControllerSupport.Instance;
		ManureSpreader spreader = interaction.InteractionTarget.GetComponent<ManureSpreader>();
		if (spreader != null)
		{
			m_Spreader = spreader;
			m_Spreader.SetActive(true, this.transform);
			m_MAnimal = m_Spreader.GetMAnimal();
			m_AnimalHealth = m_MAnimal.GetComponent<AnimalHealth>();
			m_FallCameraProfile = Resources.Load<CameraProfile>("CameraProfiles/RidingMower");

			m_Player.Inventory.HolsterEquippedItem();
			GUIManager.Instance.Inventory.LockSleepHere = true;
			GUIManager.Instance.Inventory.ShowEquippedSlot(false);

			m_Spreader.SetupReins(
				m_MAnimal.transform.FindTransform("Reins_Bn_Head_L"), 
				m_MAnimal.transform.FindTransform("Reins_Bn_Head_R"));
		}

		// The controller up and down actions step the speed and are unsubscribed in EndActivity.
		ControllerSupport.Instance.OnUpActionEvent += OnSpeedUp;
		ControllerSupport.Instance.OnDownActionEvent += OnSpeedDown;

		RefreshViewOnStart();
		Animator.SetInteger("VehicleControl", 4); // Riding
		FinalIkGrounder.enabled = false;
		FullBodyBipedIK fbbik = GetComponent<FullBodyBipedIK>();
		fbbik.solver.chain[1].bendConstraint.weight = 0f;
		fbbik.solver.chain[2].bendConstraint.weight = 0f;

		if (m_Spreader == null)
			EndActivity();
	}

	public override void EndActivity()
	{
		base.EndActivity();

		m_Spreader.SetActive(false, null);
		CameraController.Instance.OverrideProfile(null);
		PuppetMaster.SwitchToDisabledMode();
		FinalIkInteractionSystem.ResumeAll();
		GUIInteractions.Instance.ClearInteractions("CartDriving 1");
		GUIManager.Instance.Inventory.LockSleepHere = false;
		GUIManager.Instance.Inventory.ShowEquippedSlot(true);

		ControllerSupport.Instance.OnUpActionEvent -= OnSpeedUp;
		ControllerSupport.Instance.OnDownActionEvent -= OnSpeedDown;

		Animator.SetInteger("VehicleControl", 0);
		FinalIkGrounder.enabled = true;
		Destroy(this);
	}

	void UpdateInput()
	{
		if (m_MAnimal)
		{
			if (m_CS.IsActive())
			{
				// Steering eases toward the stick axis at 1.4 times the smoothed frame time, so at
				// 60 fps it closes about 2.3% of the gap each frame.
				m_fSteering = Mathf.Lerp(m_fSteering, m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H), Time.smoothDeltaTime * 1.4f);
			}
			else
			{
				// Each key press moves the speed by exactly one step.
				if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.MoveForward))
					OnSpeedChange(1);
				else if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.MoveBackwards))
					OnSpeedChange(-1);
				m_fSteering = Mathf.Lerp(m_fSteering, SettingsControls.Instance.GetHorizontalAxis(), Time.smoothDeltaTime * 1.4f);
			}


			if (m_iSpeedID > 0)
			{
				// Forward steering adds the spreader's right vector scaled by steering and
				// multiplier; for example, steering 0.5 at step 1 gives forward plus right times
				// 1, which is normalised to a 45-degree heading.
				Vector3 vMove = m_Spreader.transform.forward;
				vMove += m_Spreader.transform.right * m_fSteering * m_fSteeringMuls[m_iSpeedID];
				m_MAnimal.Move(vMove.normalized);
			}
			else if (m_iSpeedID == -1) 
			{
				// Reverse sends a world-space input of steering and -1 rather than a direction
				// relative to the spreader.
				m_MAnimal.MoveWorld(new Vector2(m_fSteering, -1f));
			}
		}
		else
		{
			// With no horse, the speed is zeroed and the horse is disconnected once.
			if (m_iSpeedID != 0)
				Stop();

			if (m_bConnected)
			{
				m_bConnected = false;
				m_Spreader.DisconnectHorse();
			}
		}

		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.ChangeView))
			ChangeView();
	}

	protected override void ChangeView()
	{
		base.ChangeView();
		// Reins are shown in every camera mode except first person.
		m_Spreader.ShowReins(CameraController.Instance.GetCameraMode() != CameraController.CameraMode.FirstPerson);
	}

	List<Interaction> m_Interactions = new List<Interaction>();
	void UpdateDriving()
	{
		// Interactions
		m_Interactions.Clear();
		// Getting off is offered only when stopped; while moving, a drunk player can jump off, and
		// a sober one only hears a refusal.
		if (m_iSpeedID == 0)
			m_Interactions.Add(new Interaction("GetOff", null, this.gameObject, OnGetOff));
		else if (Player.Instance.IsDrunk)
			m_Interactions.Add(new Interaction("JumpOff", null, this.gameObject, OnJumpOff));
		else
			m_Interactions.Add(new Interaction("GetOff", null, this.gameObject, WillNotGetOffMessage));

		if (m_Spreader.IsSpreaderDown())
			m_Interactions.Add(new Interaction("SpreadingOff", null, this.gameObject, OnSpreaderOff));
		else
			m_Interactions.Add(new Interaction("SpreadingOn", null, this.gameObject, OnSpreaderOn));

		if (m_Interactions.Count == 0)
			GUIInteractions.Instance.ClearInteractions("Mower Driving 1");
		else
			GUIInteractions.Instance.SetInteractions(m_Interactions);

		// Automatic stopping
		if (m_MAnimal)
		{
			// Step 4 holds only while the player is drunk; sobering up drops it one step.
			if (m_iSpeedID == 4 && !m_Player.IsDrunk)
			{
				SpeakAbility.Speak("Cart_TooSoberForSpeed");
				OnSpeedChange(-1);
			}
			if (m_iSpeedID > 0)
			{
				// Forward motion halts when the horse is too far from the spreader, or when the
				// player is at the border and the horse faces against the direction from
				// GetBorderDir (dot product below zero).
				if (m_Spreader.IsHorseTooFar())
				{
					m_iSpeedID = 0;
					m_MAnimal.StopMoving();
				}
				else if (Player.Instance.IsAtBorder() && 
					Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0f)
				{
					m_iSpeedID = 0;
					m_MAnimal.StopMoving();
				}
			}
		}

		// Accidents
		if (!m_bAccident && m_Spreader.IsFallenOver())
			OnAccident();
	}

	public ManureSpreader Spreader 
	{
		get { return m_Spreader; }
	}

	public MAnimal Horse 
	{
		get { return m_MAnimal; }
	}

	void Stop()
	{
		// The spreader is told to stop only when there was no accident.
		m_iSpeedID = 0;
		
		if (!m_bAccident)
			m_Spreader.Stop();
	}

	void OnSpreaderOff()
	{
		m_Spreader.SetSpreaderDown(false);
	}

	void OnSpreaderOn()
	{
		m_Spreader.SetSpreaderDown(true);
	}

	void OnGetOff()
	{
		Stop();
		m_Spreader.OnPlayerGettingOff();
		EndActivity();
	}

	void OnJumpOff()
	{
		Stop();
		m_Spreader.OnPlayerJumpingOff();
		// Switches to the fall camera and an unpinned, active puppet so the body goes limp before
		// EjectPlayer pushes it.
		CameraController.Instance.OverrideProfile(m_FallCameraProfile);
		GUIInteractions.Instance.ClearInteractions("CartDriving 3");

		FinalIkInteractionSystem.StopAll();
		PuppetMaster.SwitchToActiveMode();
		PuppetBehaviour.SetState(BehaviourPuppet.State.Unpinned);
		Animator.SetTrigger("Reset");
		StartCoroutine(EjectPlayer());
	}

	void WillNotGetOffMessage()
	{
		SpeakAbility.Speak("Too_sober_to_fight_3");
	}

	void OnAccident()
	{
		Debug.Log("Cart accident");
		// Set before OnJumpOff so that Stop skips the spreader and Update stops driving.
		m_bAccident = true;
		GUIInteractions.Instance.ClearInteractions("CartDriving 4");
		OnJumpOff();
	}

	IEnumerator EjectPlayer()
	{
		yield return new WaitForFixedUpdate();
		Vector3 horseVelocity = Vector3.zero;
		Vector3 cartDir = Vector3.zero;
		horseVelocity = m_Spreader.GetVelocity();
		// Each muscle gets the spreader's velocity plus a push of 1000 along the spreader's left
		// side.
		cartDir = -m_Spreader.transform.right * 1000f;

		for (int i = 0; i < PuppetMaster.muscles.Length; i++)
			PuppetMaster.muscles[i].rigidbody.AddForce(horseVelocity + cartDir, ForceMode.Force);

		// Waits until the puppet leaves both Unpinned and GetUp, then 1.5 s more before ending.
		while (PuppetBehaviour.state == BehaviourPuppet.State.Unpinned || 
			PuppetBehaviour.state == BehaviourPuppet.State.GetUp)
			yield return new WaitForFixedUpdate();

		yield return new WaitForSeconds(1.5f);
		EndActivity();
	}

	private void OnSpeedUp()
	{
		OnSpeedChange(1);
	}
	private void OnSpeedDown()
	{
		OnSpeedChange(-1);
	}
	void OnSpeedChange(int iDir)
	{
		// Without a horse, nothing changes; speed-ups are also refused while the horse is too far.
		if (!m_MAnimal) return;
		if (iDir > 0 && m_Spreader != null && m_Spreader.IsHorseTooFar())
			return;

		// After clamping, each cap undoes the step and returns before any horse call: 2 to 3 while
		// starving goes back to 2, 3 to 4 while sober goes back to 3, and 1 to 2 with the spreader
		// down goes back to 1.
		m_iSpeedID = Mathf.Clamp(m_iSpeedID + iDir, -1, 4);
		if (iDir > 0 && m_iSpeedID == 3 && m_AnimalHealth.IsStarving())
		{
			m_iSpeedID = 2;
			SpeakAbility.Speak("Cart_AnimalStarving");
			return;
		}
		else if (iDir > 0 && m_iSpeedID == 4 && !Player.Instance.IsDrunk)
		{
			m_iSpeedID = 3;
			SpeakAbility.Speak("Cart_TooSoberForSpeed");
			return;
		}
		else if (iDir > 0 && m_iSpeedID == 2 && m_Spreader.IsSpreaderDown())
		{
			m_iSpeedID = 1;
			SpeakAbility.Speak("General_TooFastForActive");
			return;
		}

		if (iDir > 0)
		{
			// The horse speeds up only if its own speed index is not above the new step.
			if (m_MAnimal.CurrentSpeedIndex <= m_iSpeedID)
			{
				m_MAnimal.SpeedUp();
				SpeakAbility.Speak("Cart_SpeedUp", _activityPreset.RandomSpeedUpClip(), 1.2f, 1f);
			}
		}
		else if (iDir < 0)
		{
			m_MAnimal.SpeedDown();
			SpeakAbility.Speak("Cart_SpeedDown", _activityPreset.RandomSpeedDownClip(), 1.2f, 1f);
		}

		// Reaching step 0 from either direction stops the horse outright.
		if (m_iSpeedID == 0)
			m_MAnimal.StopMoving();
	}

    public override bool CanFastTravelNow()
    {
        return true;
    }

    public override bool IsCustomFastTravel()
    {
        return true;
    }

    /// <summary>
    /// Moves the spreader to the target and the horse by the same offset, then turns both to the
    /// target's forward. The horse is placed straight ahead at its old distance, so a horse 3 m
    /// away ends 3 m ahead.
    /// </summary>
    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        Transform t = Spreader.Horse.transform;
        Vector3 startPos = t.position;
        Vector3 startTrailingPos = Spreader.transform.position;

        Spreader.transform.position = tTarget.position;
        Vector3 offsetTrailing = Spreader.transform.position - startTrailingPos;
        t.GetComponent<MAnimal>().Teleport(startPos + offsetTrailing);
        Spreader.transform.forward = tTarget.forward;

        Vector3 offsetHorse = t.transform.position - Spreader.transform.position;
        t.transform.position = Spreader.transform.position + Spreader.transform.forward * offsetHorse.magnitude;
        t.transform.forward = Spreader.transform.forward;
    }

    #endregion
}
