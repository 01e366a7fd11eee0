using UnityEngine;

/// <summary>
/// Drag variant: pressing sprint close to each gate gives the player's animal a timed forward push,
/// and a UI marker shows how near the gate is.
/// </summary>
public class RaceAnimalDrag : RaceAnimal
{
	#region Private Fields
	private Rigidbody m_AnimalRB;

	private GUIRacing m_GUI;
	[SerializeField] private float m_fGateCheckDistance = 4f;
	/// <summary>
	/// 0.5 means a press exactly on the gate scores 100%, 0.25 units off scores 50%, and 0.5 or
	/// more scores 0.
	/// </summary>
	[SerializeField] private float m_fPerfectionWindow = 0.5f;	// the input is considered "perfect" inside this range of the gate position

	[SerializeField] private float m_fMaxBoostTime = 2f;
	[SerializeField] private float m_fBoostForce = 300f;

	private Vector3 m_vToTargetGate = Vector3.zero;
	private RaceGate m_TargetGate;
	private float m_fToTargetProj;
	private int m_iPlayersTargetGateID;
	private float m_fMarkerPauseTimer;
	private float m_fBoostTimer;
	#endregion

	#region Public Methods
	public override void Update()
	{
		base.Update();

		if (m_iMode == Mode.Underway)
		{
			UpdateProperGating();

			// update boost timer
			if (m_fBoostTimer > 0f)
				m_fBoostTimer -= Time.deltaTime;
		}
	}

	private void FixedUpdate()
	{
		// assist animal in moving forward
		if (m_iMode == Mode.Underway)
		{
			// apply boost
			if (m_fBoostTimer > 0f)
			{
				// The push holds full force until the last second of the boost, then fades out.
				// For example, with 0.4 s left it is 300 * 0.4 = 120.
				m_AnimalRB.AddForce(m_AnimalRB.transform.forward * m_fBoostForce * Mathf.Clamp01(m_fBoostTimer));
			}
		}
	}


	public override void SetupDrivers()
	{
		base.SetupDrivers();

		m_NPC.transform.localPosition = m_vRiderLocalPos;
		
		m_iPlayersTargetGateID = 0;
		m_fBoostTimer = m_fMarkerPauseTimer = 0f;
		
		m_AnimalRB = m_ClosestPlayerAnimal.GetComponent<Rigidbody>();

		// activate drag UI markers
		m_GUI = GUIRacing.Instance;
		m_GUI.SetDragRace(true);
		m_GUI.SetDragRaceDistMarker(false, 0f);
	}


	public override void OnFinished()
	{
		base.OnFinished();
		
		// deactivate drag UI markers
		m_GUI.SetDragRace(false);
	}


	public override void OnPlayerWon()
	{
		base.OnPlayerWon();

		// achievement
		float fAnimalSteroids = m_AnimalRB.GetComponent<AIAnimal2_0>().GetDoseOfSteroids;
		// The achievement needs a steroid dose of 2 or less on the player's animal.
		if (fAnimalSteroids <= 2f)
		{
			AchievementsManager.Instance.UnlockAchievement(AchievementNames.BullWhisperer);
		}
	}


	public override void OnRestored()
	{
		base.OnRestored();

		m_AnimalRB = null;
		
		// deactivate drag UI markers
		m_GUI.SetDragRace(false);
		m_GUI = null;
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Tracks the player's next gate using its distance along the gate's forward axis, flattened to
	/// the ground plane. Negative values are before the gate and positive values are past it.
	/// </summary>
	private void UpdateProperGating()
	{
		// check if target gate is within range
		if (m_iPlayersTargetGateID >= m_Gates.Length)
		{
			m_GUI.SetDragRaceDistMarker(false, 0f);
			return;
		}

		// Right after a sprint press, marker updates and further presses are held off for 0.5 s.
		if (m_fMarkerPauseTimer > 0f)
		{
			m_fMarkerPauseTimer -= Time.deltaTime;
			return;
		}

		m_TargetGate = m_Gates[m_iPlayersTargetGateID];

		// calculate the distance w.r.t. the forward vector
		m_vToTargetGate = m_ClosestPlayerAnimal.transform.position - m_TargetGate.transform.position;
		m_vToTargetGate.y = 0f;
		m_fToTargetProj = Vector3.Dot(
			m_TargetGate.transform.forward,
			m_vToTargetGate.normalized) * m_vToTargetGate.magnitude;
		
		// if the distance w.r.t. the forward vector is within the range of the gate (parameter)
		if (m_fToTargetProj <= 0f && m_fToTargetProj >= -m_fGateCheckDistance)
		{
			// The marker goes from 1 at 4 units before the gate down to 0 at the gate itself.
			m_GUI.SetDragRaceDistMarker(true, -m_fToTargetProj / m_fGateCheckDistance);
		}
		else if (m_fToTargetProj > 0f)
		{
			// once past the gate by more than half a unit, proceed to the next target
			if (m_fToTargetProj > 0.5f)
			{
				++m_iPlayersTargetGateID;
				m_GUI.SetDragRaceDistMarker(false, 0f);
			}
			else
			{
				// this means, when exactly on the gate position, that the marker will be at 100% - this is desirable in my opinion
				m_GUI.SetDragRaceDistMarker(true,
					-Mathf.Clamp(m_fToTargetProj, 0f, 0.5f)
					/ m_fGateCheckDistance);
			}
		}
		else
		{
			m_GUI.SetDragRaceDistMarker(false, 0f);
		}

		// check if close to gate & doing proper sprinting
		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Sprint))
		{
			OnSprint();
		}
	}

	private void OnSprint()
	{
		// Blocks repeat presses. Otherwise holding or spamming sprint could refresh the boost
		// every frame.
		m_fMarkerPauseTimer = 0.5f;

		// Measured on both sides of the gate. For example, 0.1 units off with a 0.5 window gives
		// 0.8, which counts as perfect, and a 2 s maximum boost then lasts 1.6 s.
		float fPerfection = Mathf.Clamp01(1f - Mathf.Abs(m_fToTargetProj) / m_fPerfectionWindow);
		Debug.Log("DRAG RACE PERFECTION: " + (int)(fPerfection * 100f) + "%");

		if (fPerfection > 0f)
		{
			m_fBoostTimer = fPerfection * m_fMaxBoostTime;

			if (fPerfection >= 0.8f)	// super STIMLUS
			{
				// Random.Range with integer bounds excludes the upper bound, so clip numbers 1 to
				// 3 are chosen.
				Player.Instance.SpeakAbility.Speak("DragRace_Perfect_" + Random.Range(1, 4));
			}
			else
			{
				Player.Instance.SpeakAbility.Speak("DragRace_Good_" + Random.Range(1, 4));
			}
		}
		else
		{
			Player.Instance.SpeakAbility.Speak("DragRace_TooSlow_" + Random.Range(1, 4));
		}
	}
	#endregion
}
