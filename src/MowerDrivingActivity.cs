/*
 * Lets the player drive a horse-drawn mower. StartActivity binds the Mower under the target, its
 * MAnimal and health, hooks the controller up/down events and sets the vehicle animation. Each
 * Update then turns input into a speed step and smoothed steering, drives the animal, rebuilds the
 * on-screen interactions and checks for stop conditions and a fall. Getting off ends directly.
 * Jumping off or a fall hands the body to puppet physics, pushes it sideways and ends once it has
 * recovered. EndActivity reverses the start-up changes and destroys the component.
 */
using FLProject;
using MalbersAnimations;
using MalbersAnimations.Controller;
using RootMotion.Dynamics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MowerDrivingActivity : Activity
{
	private CartDrivingActivityPreset _activityPreset;

	private Player m_Player;

	private Mower m_Mower;

	private MAnimal m_MAnimal;

	private AnimalHealth m_AnimalHealth;

	/// <summary>
	/// Speed step from -1 (reverse) to 4, with 0 meaning stopped; OnSpeedChange clamps it, and
	/// UpdateDriving and Stop reset it to 0.
	/// </summary>
	private int m_iSpeedID;

	private float m_fSteering;

	/// <summary>
	/// Indexed by the speed step, but only steps 1 to 4 read it, so index 0 goes unused; slower
	/// steps steer harder.
	/// </summary>
	private float[] m_fSteeringMuls = new float[5] { 0f, 2f, 1.6f, 1.2f, 0.8f };

	/// <summary>
	/// Starts true and is cleared the first frame the animal is missing, so DisconnectHorse runs
	/// once.
	/// </summary>
	private bool m_bConnected;

	private List<Interaction> m_Interactions = new List<Interaction>();

	/// <summary>
	/// Set only by OnAccident; from then on Update skips input and driving, and Stop no longer
	/// calls the mower.
	/// </summary>
	private bool m_bAccident;

	private CameraProfile m_FallCameraProfile;

	private ControllerSupport m_CS;

	public Mower Mower => m_Mower;

	public MAnimal Horse => m_MAnimal;

	private void Update()
	{
		// After an accident the ejection coroutine alone drives the activity until it ends.
		if (!m_bAccident)
		{
			UpdateInput();
			UpdateDriving();
		}
	}

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		// Takes the preset stored for CartDrivingActivity rather than one for this type, and the
		// next cast needs it to be a CartDrivingActivityPreset.
		ActivityPreset = Player.Instance.ActivityPresetsByActivityType[typeof(CartDrivingActivity)];
		_activityPreset = (CartDrivingActivityPreset)ActivityPreset;
		if (_activityPreset.CustomCameraProfile)
		{
			CameraController.Instance.OverrideProfile(_activityPreset.CustomCameraProfile);
		}
		m_Player = Player.Instance;
		m_bConnected = true;
		m_CS = ControllerSupport.Instance;
		Mower mower = interaction.InteractionTarget.GetComponent<Mower>();
		if (mower != null)
		{
			m_Mower = mower;
			m_Mower.SetActive(true, base.transform);
			m_MAnimal = m_Mower.GetMAnimal();
			m_AnimalHealth = m_MAnimal.GetComponent<AnimalHealth>();
			m_FallCameraProfile = Resources.Load<CameraProfile>("CameraProfiles/RidingMower");
			m_Player.Inventory.HolsterEquippedItem();
			GUIManager.Instance.Inventory.LockSleepHere = true;
			GUIManager.Instance.Inventory.ShowEquippedSlot(false);
		}
		GetComponent<Footsteps>().enabled = false;
		// Both events feed OnSpeedChange; they are removed again in EndActivity.
		ControllerSupport.Instance.OnUpActionEvent += OnSpeedUp;
		ControllerSupport.Instance.OnDownActionEvent += OnSpeedDown;
		RefreshViewOnStart();
		Animator.SetInteger("VehicleControl", 5);
		FinalIkGrounder.enabled = false;
		// Ends only after all the setup above has run, so every undo step in EndActivity has a
		// matching change to reverse.
		if (m_Mower == null)
		{
			EndActivity();
		}
	}

	public override void EndActivity()
	{
		base.EndActivity();
		if (m_Mower != null)
		{
			m_Mower.SetActive(false, null);
		}
		CameraController.Instance.OverrideProfile(null);
		PuppetMaster.SwitchToDisabledMode();
		FinalIkInteractionSystem.ResumeAll();
		GUIInteractions.Instance.ClearInteractions("CartDriving 1");
		GUIManager.Instance.Inventory.LockSleepHere = false;
		GUIManager.Instance.Inventory.ShowEquippedSlot(true);
		GetComponent<Footsteps>().enabled = true;
		ControllerSupport.Instance.OnUpActionEvent -= OnSpeedUp;
		ControllerSupport.Instance.OnDownActionEvent -= OnSpeedDown;
		Animator.SetInteger("VehicleControl", 0);
		FinalIkGrounder.enabled = true;
		UnityEngine.Object.Destroy(this);
	}

	private void UpdateInput()
	{
		if (m_MAnimal)
		{
			// With a gamepad only steering is read here; speed steps arrive through the up/down
			// events hooked in StartActivity.
			if (m_CS.IsActive())
			{
				// Moves steering 1.4 × frame time of the way to the stick each frame, about 2% at
				// 0.016 s, so turning eases in over many frames.
				m_fSteering = Mathf.Lerp(m_fSteering, m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H), Time.smoothDeltaTime * 1.4f);
			}
			else
			{
				// A key press changes the step by one; holding the key does not repeat it.
				if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.MoveForward))
				{
					OnSpeedChange(1);
				}
				else if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.MoveBackwards))
				{
					OnSpeedChange(-1);
				}
				m_fSteering = Mathf.Lerp(m_fSteering, SettingsControls.Instance.GetHorizontalAxis(), Time.smoothDeltaTime * 1.4f);
			}
			if (m_iSpeedID > 0)
			{
				Vector3 direction = m_Mower.transform.forward;
				// Example at step 2 with steering 0.5: forward plus 0.5 × 1.6 = 0.8 of the right
				// vector, then normalized into a unit direction.
				direction += m_Mower.transform.right * m_fSteering * m_fSteeringMuls[m_iSpeedID];
				m_MAnimal.Move(direction.normalized);
			}
			else if (m_iSpeedID == -1)
			{
				// Reverse passes the steering as x and a fixed -1 as y, in world space.
				m_MAnimal.MoveWorld(new Vector2(m_fSteering, -1f));
			}
		}
		else
		{
			// Once the animal is gone the cart is stopped, and the horse is disconnected only the
			// first time.
			if (m_iSpeedID != 0)
			{
				Stop();
			}
			if (m_bConnected)
			{
				m_bConnected = false;
				m_Mower.DisconnectHorse();
			}
		}
		// The view can be changed whether or not an animal is attached.
		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.ChangeView))
		{
			ChangeView();
		}
	}

	private void UpdateDriving()
	{
		// The prompt list is rebuilt every frame so it follows the current speed, drunk state and
		// blade state.
		m_Interactions.Clear();
		// Stopped allows a normal exit; moving allows only a jump when drunk, otherwise the button
		// plays a refusal line.
		if (m_iSpeedID == 0)
		{
			m_Interactions.Add(new Interaction("GetOff", null, base.gameObject, OnGetOff));
		}
		else if (Player.Instance.IsDrunk)
		{
			m_Interactions.Add(new Interaction("JumpOff", null, base.gameObject, OnJumpOff));
		}
		else
		{
			m_Interactions.Add(new Interaction("GetOff", null, base.gameObject, WillNotGetOffMessage));
		}
		if (m_Mower.IsBladeActive())
		{
			m_Interactions.Add(new Interaction("BladeOff", null, base.gameObject, OnBladeOff));
		}
		else
		{
			m_Interactions.Add(new Interaction("BladeOn", null, base.gameObject, OnBladeOn));
		}
		if (m_Interactions.Count == 0)
		{
			GUIInteractions.Instance.ClearInteractions("Mower Driving 1");
		}
		else
		{
			GUIInteractions.Instance.SetInteractions(m_Interactions);
		}
		if (m_MAnimal)
		{
			// Drops one step if the player sobers up while at step 4.
			if (m_iSpeedID == 4 && !m_Player.IsDrunk)
			{
				SpeakAbility.Speak("Cart_TooSoberForSpeed");
				OnSpeedChange(-1);
			}
			if (m_iSpeedID > 0)
			{
				// Stops when the horse is too far or is facing away from the border direction
				// (negative dot product) while at the border.
				if (m_Mower.IsHorseTooFar())
				{
					m_iSpeedID = 0;
					m_MAnimal.StopMoving();
				}
				else if (Player.Instance.IsAtBorder() && Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0f)
				{
					m_iSpeedID = 0;
					m_MAnimal.StopMoving();
				}
			}
		}
		// Checked once; OnAccident sets m_bAccident, so later frames skip the whole update.
		if (!m_bAccident && m_Mower.IsFallenOver())
		{
			OnAccident();
		}
	}

	private void Stop()
	{
		// The step is reset even after an accident, where the mower itself is left alone.
		m_iSpeedID = 0;
		if (!m_bAccident)
		{
			m_Mower.Stop();
		}
	}

	private void OnBladeOff()
	{
		m_Mower.SetBladeOff();
	}

	private void OnBladeOn()
	{
		m_Mower.SetBladeOn();
	}

	private void OnGetOff()
	{
		// Stops first so the mower is halted before the player leaves it.
		Stop();
		m_Mower.OnPlayerGettingOff();
		EndActivity();
	}

	/// <summary>
	/// Serves both the drunk jump and a fall: stops, switches to the fall camera, clears prompts,
	/// and gives the body to the puppet physics that EjectPlayer then pushes.
	/// </summary>
	private void OnJumpOff()
	{
		Stop();
		m_Mower.OnPlayerJumpingOff();
		CameraController.Instance.OverrideProfile(m_FallCameraProfile);
		GUIInteractions.Instance.ClearInteractions("CartDriving 3");
		FinalIkInteractionSystem.StopAll();
		PuppetMaster.SwitchToActiveMode();
		PuppetBehaviour.SetState(BehaviourPuppet.State.Unpinned);
		Animator.SetTrigger("Reset");
		StartCoroutine(EjectPlayer());
	}

	private void WillNotGetOffMessage()
	{
		SpeakAbility.Speak("Too_sober_to_fight_3");
	}

	private void OnAccident()
	{
		Debug.Log("Cart accident");
		m_bAccident = true;
		GUIInteractions.Instance.ClearInteractions("CartDriving 4");
		OnJumpOff();
	}

	private IEnumerator EjectPlayer()
	{
		// Waits one physics step after the switch to puppet mode before applying force.
		yield return new WaitForFixedUpdate();
		Vector3 HorseVelocity = Vector3.zero;
		Vector3 MowerVelocity = Vector3.zero;
		HorseVelocity = m_Mower.GetVelocity();
		// Pushes to the mower's left, adding 1000 along -right to the mower velocity, and applies
		// it to every muscle.
		MowerVelocity = -m_Mower.transform.right * 1000f;
		foreach (Muscle muscle in PuppetMaster.muscles)
		{
			muscle.rigidbody.AddForce(HorseVelocity + MowerVelocity);
		}
		// Waits while the puppet is unpinned or getting up, then 1.5 s more before ending.
		while (PuppetBehaviour.state == BehaviourPuppet.State.Unpinned || PuppetBehaviour.state == BehaviourPuppet.State.GetUp)
		{
			yield return new WaitForFixedUpdate();
		}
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

	private void OnSpeedChange(int iDir)
	{
		// Ignores every change without an animal, and ignores increases while the horse is too
		// far.
		if (!m_MAnimal || (iDir > 0 && m_Mower != null && m_Mower.IsHorseTooFar()))
		{
			return;
		}
		// Example: step 4 plus 1 stays 4, step -1 minus 1 stays -1.
		m_iSpeedID = Mathf.Clamp(m_iSpeedID + iDir, -1, 4);
		// Each of these checks undoes the new step and returns early, so the animal's gear is left
		// unchanged.
		if (iDir > 0 && m_iSpeedID == 3 && m_AnimalHealth.IsStarving())
		{
			m_iSpeedID = 2;
			SpeakAbility.Speak("Cart_AnimalStarving");
			return;
		}
		if (iDir > 0 && m_iSpeedID == 4 && !Player.Instance.IsDrunk)
		{
			m_iSpeedID = 3;
			SpeakAbility.Speak("Cart_TooSoberForSpeed");
			return;
		}
		// Example: pressing up at step 1 with the blade running gives 2, which is set back to 1
		// with a warning.
		if (iDir > 0 && m_iSpeedID == 2 && m_Mower.IsBladeActive())
		{
			m_iSpeedID = 1;
			SpeakAbility.Speak("Mower_TooFastForActiveBlade");
			return;
		}
		if (iDir > 0)
		{
			// Asks for another gear only when the animal's own speed index has not passed the
			// step.
			if (m_MAnimal.CurrentSpeedIndex <= m_iSpeedID)
			{
				m_MAnimal.SpeedUp();
				SpeakAbility.Speak("Cart_SpeedUp", _activityPreset.RandomSpeedUpClip(), 1.2f, 1f);
			}
		}
		else if (iDir < 0)
		{
			// A decrease always calls SpeedDown, even when the clamp kept the step at -1.
			m_MAnimal.SpeedDown();
			SpeakAbility.Speak("Cart_SpeedDown", _activityPreset.RandomSpeedDownClip(), 1.2f, 1f);
		}
		if (m_iSpeedID == 0)
		{
			m_MAnimal.StopMoving();
		}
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
	/// Moves the mower to the target and shifts the horse by the same offset. It then turns the
	/// mower to the target's facing and places the horse straight ahead at its old distance. For
	/// example, a horse 3 m away ends up 3 m along the target's forward, facing the same way.
	/// </summary>
	public override void OnFastTravelTo(Transform tTarget)
	{
		base.OnFastTravelTo(tTarget);
		AIHorseV2_0 horse = Mower.Horse;
		Vector3 oldHorsePosition = horse.transform.position;
		Vector3 oldMowerPosition = Mower.transform.position;
		Mower.transform.position = tTarget.position;
		Vector3 mowerShift = Mower.transform.position - oldMowerPosition;
		horse.GetComponent<MAnimal>().Teleport(oldHorsePosition + mowerShift);
		Mower.transform.forward = tTarget.forward;
		Vector3 mowerToHorse = horse.transform.position - Mower.transform.position;
		horse.transform.position = Mower.transform.position + Mower.transform.forward * mowerToHorse.magnitude;
		horse.transform.forward = Mower.transform.forward;
	}
}
