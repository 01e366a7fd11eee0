/*
 * Simulates the player's hunger, hydration, energy, healing and body temperature, advancing them
 * from game-time spans that TimeController.OnTimeChanged delivers. TryToInit makes the
 * subscriptions from Start or OnEnable, and OnDisable removes them; a flag prevents subscribing
 * twice. Trigger callbacks track heated zones, which replace the ambient temperature, and burning
 * objects, which deal thermal damage every frame. Consumed items change the stats and drunkenness.
 * Sleep, blackout and complaint cooldowns gate speech and damage, and force methods or SetMax set
 * values directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class Physiology : MonoBehaviour
{
	[SerializeField] private int StartAge = 30;
	/// <summary>
	/// With default consumption, a full 60000 hunger lasts 30 awake days at 2000 per day, 6
	/// hydration lasts 3 days at 2 per day, and 36 energy lasts 1.5 days at 24 per day.
	/// </summary>
	[SerializeField] private float _maxHunger = 60000.0f;
	[SerializeField] private float _maxHydration = 6.0f;
	[SerializeField] private float _maxEnergy = 36.0f;

	[Header("Usage")]

		[SerializeField] private float _hungerCosumptionPerDay = 2000.0f;
		[SerializeField] private float _waterConsumptionPerDay = 2.0f;
		[SerializeField] private float _energyConsumptionPerDay = 24.0f;

	[Header("Sleeping")]

		[SerializeField] private float _energyRegainPerDayOfSleeping = 72.0f;
		/// <summary>
		/// Scales only hunger and thirst drain while sleeping: 0.2 makes a day asleep cost a fifth
		/// of an awake day.
		/// </summary>
		[SerializeField] private float _cosumptionPerDaySleepingMultiplier = 0.2f;
		/// <summary>
		/// Healed per day of sleep, whether or not the character is in bed.
		/// </summary>
		[SerializeField] private float _hpRegainPerDayOfSleeping = 20.0f;

	[Header("Body temperature")]
	[Tooltip("Body temperature param change over temperature")]
	[SerializeField] private AnimationCurve m_cTemperatureInfluence;
	/// <summary>
	/// Used as the starting and balanced temperature on Awake, SetMax and ForceBalanced; the update
	/// loop itself relaxes toward the -1..1 band, not toward this value.
	/// </summary>
	[SerializeField] private float _neutralBodyTemperature;

	[Header("Damage and others")]

		[SerializeField] private float _starvationDamagePerDay = 50.0f;
		[SerializeField] private float _dehydrationDamagePerDay = 100.0f;

		/// <summary>
		/// Energy at or below this starts blackout episodes and makes IsTooTiredToTravel true.
		/// </summary>
		[SerializeField] private float m_fMinEnergyToBlackout = 20.0f;

	/// <summary>
	/// Rates, per temperature step, that pull BodyTemperature back toward the -1..1 band.
	/// </summary>
	[SerializeField] private float m_fSelfCooling = 30.0f;
	[SerializeField] private float m_fSelfHeating = 40.0f;

	public static bool ms_bOldAgeEnabled;

	public float Hunger { get; private set; }
	public float Hydration { get; private set; }
	public float Energy { get; private set; }
	/// <summary>
	/// Write-only alias that lets outside code set BodyTemperature, whose own setter is private.
	/// </summary>
	public float SetBodyTemperature { set { BodyTemperature = value; } }
	public float BodyTemperature { get; private set; }
	public int Age { get; set; }
	public bool IsBeaten { get; set; }

	public float MaxHunger { get { return _maxHunger; } }
	public float MaxHydration { get { return _maxHydration; } }
	public float MaxEnergy { get { return _maxEnergy; } }

	public Action OnStarvationDeath { get; set; }
	public Action OnDehydrationDeath { get; set; }
	public Action OnForcedSleep { get; set; }
	public Action<Item> OnItemConsumed { get; set; }

	public Action<float> OnMoraleConsumed;

	/// <summary>
	/// Const fields resolve at compile time, so referring to _secondsInHour declared below is fine;
	/// the value is 86400.
	/// </summary>
	private const float _secondsInDay = 24 * _secondsInHour;
	private const float _secondsInHour = 3600;

	private PhysiologyMode _mode;
	private Health _health;
	private List<HeatedZone> _heatZones = new List<HeatedZone>();
	private List<Flameable> _flameAbles = new List<Flameable>();
	private bool _isSleeping;
	private bool _inBed;
	private float _sleepDuration;
	private DateTime _dateOfSleepStart;
	/// <summary>
	/// When true, the next OnTimeChanged tick is discarded so values just set by SetMax are not
	/// reduced straight away.
	/// </summary>
	private bool _holdTimeUpdate = false;

	/// <summary>
	/// m_bBlackout is the energy-driven blackout toggled in UpdateEnergy, while m_bFakeBlackout is
	/// set from outside and also suppresses hunger and thirst damage.
	/// </summary>
	private bool m_bBlackout = false;
	private bool m_bFakeBlackout = false;
	private float m_fBlackoutCooldown = 0.0f;
	private float m_fBlackoutDuration = 0.0f;

	/// <summary>
	/// Seconds until the next spoken complaint; it counts down in Update and gates CanComplain.
	/// </summary>
	private float m_fComplaintCooldown = 0.0f;

	private SubmersionChecker m_SubmersionChecker;
	private Clothing m_Clothing;
	private CharacterState_SleepDepravation m_CS_SleepDepravation;

	public bool IsSleeping { get { return _isSleeping; } }
	public bool IsSleepingInBed { get { return _isSleeping && _inBed; } }
	public bool IsStarving { get { return Hunger <= 0; } }
	public bool IsDyingOfThirst { get { return Hydration <= 0; } }
	public bool IsBlackout { get { return m_bBlackout || m_bFakeBlackout; } }
	public bool IsTooTiredToTravel { get { return Energy <= m_fMinEnergyToBlackout; } }

	private SpeakAbility m_SA;

	[SerializeField] private AudioClip[] m_TooTiredSounds;

	//subscription control
	private bool m_bConnectedTC = false;

	private void Awake()
	{
		// This flag is static, so any instance that wakes resets it for all instances.
		ms_bOldAgeEnabled = false;
		_isSleeping = false;

		Hunger = MaxHunger;
		Energy = MaxEnergy;
		Hydration = MaxHydration;
		BodyTemperature = _neutralBodyTemperature;
		Age = StartAge;

		_health = GetComponent<Health>();
		_holdTimeUpdate = false;

		m_SA = GetComponent<SpeakAbility>();

		m_SubmersionChecker = GetComponent<SubmersionChecker>();
		m_Clothing = GetComponent<Clothing>();
	}

	void Start()
	{
		// Start retries the subscription in case TimeController.Instance did not yet exist when
		// OnEnable ran.
		TryToInit();
	}

	private void Update()
	{
		if (m_fComplaintCooldown > 0.0f)
		{
			// The complaint cooldown uses real frame time, unlike the stats, which use game-time
			// spans.
			m_fComplaintCooldown -= Time.deltaTime;
		}

		UpdateDamageFromFlameAble();
	}

	private void UpdateDamageFromFlameAble()
	{
		//update list
		for (int i = _flameAbles.Count - 1; i >= 0; --i)
		{
			// Iterating backwards means removing an extinguished entry does not skip the next one.
			Flameable flameable = _flameAbles[i];

			if (!flameable.IsOnFire)
			{
				_flameAbles.Remove(flameable);
			}
		}

		// The loop breaks after the first entry, so damage is 10 per second whenever at least one
		// burning object is tracked, however many there are.
		foreach (var flameable in _flameAbles)
		{
			_health.DealDamage(Health.DamageMode.Thermal, 10.0f * Time.deltaTime);
			break;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		HeatedZone zone = other.GetComponent<HeatedZone>();
		// A collider carrying a HeatedZone is never checked for Flameable, even when that zone is
		// already listed.
		if (zone != null && !_heatZones.Contains(zone))
		{
			_heatZones.Add(zone);
		}
		else
		{
			Flameable f = other.GetComponent<Flameable>();
			// Only objects already burning on entry are tracked; one that catches fire while
			// inside is not added.
			if (f != null && f.IsOnFire)
			{
				if (!_flameAbles.Contains(f))
				{
					_flameAbles.Add(f);
				}
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		HeatedZone zone = other.GetComponent<HeatedZone>();
		if (zone != null)
		{
			_heatZones.Remove(zone);
		}
		else
		{
			Flameable f = other.GetComponent<Flameable>();
			if (f != null)
			{
				_flameAbles.Remove(f);
			}
		}
	}

	private void OnGUI()
	{
		// Debug readout of body temperature, shown only when the version data is not a build.
		if (Version.Instance.GetVersionData.isBuild == false)
		{
			GUI.Label(new Rect(200, 300, 300, 100), "Body temp: " + (int)BodyTemperature);
		}
	}

	private void OnEnable()
	{
		TryToInit();
	}

	private void OnDisable()
	{
		// Clearing m_bConnectedTC lets TryToInit subscribe again on the next OnEnable.
		if(TimeController.Instance)
		{
			TimeController.Instance.OnTimeChanged -= OnTimeChanged;
			m_bConnectedTC = false;

			TimeController.Instance.OnNewYear -= OnNewYear;
			
			TimeController.Instance.OnNewTimePeriod -= RefreshBeaten;
		}
	}

	private void TryToInit()
	{
		// The flag stops handlers being added twice when both Start and OnEnable run this; if no
		// TimeController exists at either point, nothing subscribes.
		if(m_bConnectedTC == false && TimeController.Instance)
		{
			TimeController.Instance.OnTimeChanged += OnTimeChanged;
			m_bConnectedTC = true;

			TimeController.Instance.OnNewYear += OnNewYear;
			
			TimeController.Instance.OnNewTimePeriod += RefreshBeaten;
			
			// Cached here and read in UpdateEnergy, so the energy path relies on this subscription
			// having run.
			m_CS_SleepDepravation = KazioStates.Instance.GetKazioStateByType<CharacterState_SleepDepravation>();
		}
	}
	
	/// <summary>
	/// Refills every stat and neutralizes temperature, then makes the next time tick skip so the
	/// refill is not consumed at once.
	/// </summary>
	internal void SetMax()
	{
		Hunger = MaxHunger;
		Energy = MaxEnergy;
		Hydration = MaxHydration;
		BodyTemperature = _neutralBodyTemperature;
		_holdTimeUpdate = true;
	}

	public void Consume(Item item)
	{
		// Cigarettes skip nutrition entirely: they start a smoking activity when the player has no
		// current activity and are otherwise ignored, and OnItemConsumed is not raised for them.
		if (item.ItemData.Name == "Cigarette")
		{
			if (Player.Instance.CurrentActivity == null)
			{
				Player.Instance.ForceSetActivity(typeof(SmokeCigaretteSoloActivity), gameObject);
			}
			else
			{
				//ignored
			}
		}
		else
		{
			// Raised before any stat changes, so listeners see the values from before consumption.
			OnItemConsumed?.Invoke(item);
		
			var n = item.ItemData.NutritionValues;
			// Hunger acts as a fullness meter: food energy raises it, and zero means starving.
			Hunger += n.Energy;
			Hunger = Mathf.Clamp(Hunger, 0.0f, MaxHunger);

			Hydration += n.Hydration;
			Hydration = Mathf.Clamp(Hydration, 0.0f, MaxHydration);

			// Rest from food is ignored while sleep deprivation is active.
			if (KazioStates.Instance.GetKazioStateByType<CharacterState_SleepDepravation>().IsActive == false)
			{
				Energy += n.Rest;
				Energy = Mathf.Clamp(Energy, 0, MaxEnergy);
			}

			if (n.Alkohol > 0.0f)
			{
				// Alcohol counts in hundredths of a drunk level, so 50 adds 0.5; negative values
				// sober up but are not added to the alcohol sum.
				GetComponent<Player>().AddDrunkLevel(n.Alkohol / 100.0f);
				SendInfoAnalytics.Instance.AddToAlcoholSum((int)n.Alkohol);
			}
			else if (n.Alkohol < 0.0f)
			{
				GetComponent<Player>().AddDrunkLevel(n.Alkohol / 100.0f);
			}

			// Heating applies only to a body below zero and cooling only to one above zero. A
			// large value can still overshoot: -5 plus heating 20 gives 15.
			if (item.ItemData.Heating > 0.0f)
			{
				if (BodyTemperature < 0.0f)
				{
					BodyTemperature += item.ItemData.Heating;
					BodyTemperature = Mathf.Clamp(BodyTemperature, -100.0f, 100.0f);
				}
			}
			else if(item.ItemData.Heating < 0.0f)
			{
				if (BodyTemperature > 0.0f)
				{
					BodyTemperature += item.ItemData.Heating;
					BodyTemperature = Mathf.Clamp(BodyTemperature, -100.0f, 100.0f);
				}
			}

			// The ConsumableItem hook runs last, after all stat changes.
			var consumableItem = item.GetComponent<ConsumableItem>();

			if (consumableItem != null)
			{
				consumableItem.OnConsumed();
			}
		}
	}

	public void ConsumeMorale(float morale)
	{
		OnMoraleConsumed?.Invoke(morale);
	}

	/// <summary>
	/// Only removes heat; a cold body is left unchanged.
	/// </summary>
	public void CoolToNeutral()
	{
		if (BodyTemperature > 0.0f)
		{
			BodyTemperature = 0.0f;
		}
	}

	public void AddHydration(float fAdd)
	{
		Hydration += fAdd;
		Hydration = Mathf.Clamp(Hydration, 0.0f, MaxHydration);
	}

	public void ChangeMode(PhysiologyMode mode)
	{
		_mode = mode;
	}

	private void OnTimeChanged(TimeSpan deltaTimeSpan)
	{
		// Consumes the skip flag set by SetMax, so exactly one tick is dropped.
		if (_holdTimeUpdate)
		{
			_holdTimeUpdate = false;
			return;
		}
		//if physiology option is disabled, we do not simulate hunger and thirst
		if (!Settings.Instance.Game.physiology)
		{
			return;
		}
		if (GameManager.Instance && GameManager.Instance.CurrentGameState != GameState.playing)
		{
			return;
		}

		// In tutorial mode the stats are frozen and character states reset on each tick, except
		// while a save is loading.
		if (_mode == PhysiologyMode.tutorial && !SaveFileManager.IsLoading)
		{
			KazioStates.Instance.ResetAll();
			return;
		}

		// Each update reads IsSleeping, so the sleep state at tick time decides drain rates,
		// energy regain and healing alike.
		UpdateHunger(deltaTimeSpan);
		UpdateThirst(deltaTimeSpan);
		UpdateEnergy(deltaTimeSpan);
		UpdateHP(deltaTimeSpan);
		UpdateBodyTemperature(deltaTimeSpan);
	}

	private void OnNewYear()
	{
		Age += 1;
		Debug.Log("Kasimir is now " + Age + " years old.");
	}

	private void UpdateHunger(TimeSpan deltaTimeSpan)
	{
		// Immortality pins Hunger to 100 and skips damage and drain.
		if(CustomModeManager.Instance.GetImmortality)
		{
			ForceHunger(100.0f);
			return;
		}
		//if no hunger - damage
		if (Hunger == 0.0f && !IsSleeping && !m_bFakeBlackout)
		{
			// Damage applies only at exactly zero, which the clamp produces; 50 per day over a
			// 3600-second tick deals 50/86400*3600, about 2.08.
			float damagePerSecond = _starvationDamagePerDay / _secondsInDay;
			_health.DealDamage(Health.DamageMode.Hunger, (float)deltaTimeSpan.TotalSeconds * damagePerSecond);
		}

		float multiplierHunger = 1.0f;
		if (IsSleeping)
		{
			multiplierHunger = _cosumptionPerDaySleepingMultiplier;
		}

		//reduce hunger
		float hungerPerSecond = _hungerCosumptionPerDay / _secondsInDay * multiplierHunger;
		// Awake at 2000 per day, a 3600-second tick removes about 83.3; asleep at multiplier 0.2
		// it removes about 16.7.
		Hunger -= (float)deltaTimeSpan.TotalSeconds * hungerPerSecond;
		Hunger = Mathf.Clamp(Hunger, 0.0f, MaxHunger);

		// The chance is 100 minus the truncated Hydration, so Hydration 2.5 gives 98. The cooldown
		// lerps from 15 at zero Hunger to 45 at Hunger 50.
		if (Hunger < 25 && CanComplain())
		{
			if (Utils.Chance(100 - (int)Hydration))
			{
				Complain("Hungry", Mathf.Lerp(15.0f, 45.0f, Hunger / 50.0f), 3);
			}
		}
	}

	/// <summary>
	/// Public so callers can apply extra thirst; fMultiplier scales only the drain, not the damage.
	/// </summary>
	public void UpdateThirst(TimeSpan deltaTimeSpan, float fMultiplier = 1.0f)
	{
		if(CustomModeManager.Instance.GetImmortality)
		{
			ForceHydration(100.0f);
			return;
		}
		//if no water - damage
		if (Hydration == 0.0f && !IsSleeping && !m_bFakeBlackout)
		{
			float damagePerSecond = _dehydrationDamagePerDay / _secondsInDay;
			_health.DealDamage(Health.DamageMode.Thirst, (float)deltaTimeSpan.TotalSeconds * damagePerSecond);
		}

		float multiplierHydration = 1.0f;
		if (IsSleeping)
		{
			multiplierHydration = _cosumptionPerDaySleepingMultiplier;
		}

		//reduce hydration
		float waterPerSecond = _waterConsumptionPerDay / _secondsInDay * multiplierHydration * fMultiplier;
		Hydration -= (float)deltaTimeSpan.TotalSeconds * waterPerSecond;
		Hydration = Mathf.Clamp(Hydration, 0.0f, MaxHydration);

		// Compares a percentage of MaxHydration, so with a max of 6, complaints start below 1.5.
		if (Hydration / MaxHydration * 100.0f < 25 && CanComplain())
		{
			if (Utils.Chance(100 - (int)Hydration))
			{
				// The lerp uses Hydration/50, so below 1.5 hydration the cooldown stays between 15
				// and about 15.9.
				Complain("Thirsty", Mathf.Lerp(15.0f, 45.0f, Hydration / 50.0f), 3);
			}
		}
	}

	private void UpdateEnergy(TimeSpan deltaTimeSpan)
	{
		if(CustomModeManager.Instance.GetImmortality)
		{
			ForceEnergy(100.0f);
			return;
		}
		if (IsSleeping)
		{
			// Only sleeping in bed regains energy, 72 per day, so a full 36 takes half a day;
			// sleeping elsewhere neither drains nor regains energy.
			if (_inBed)
			{
				float energyPerSecond = _energyRegainPerDayOfSleeping / _secondsInDay;
				Energy += (float)deltaTimeSpan.TotalSeconds * energyPerSecond;
				Energy = Mathf.Clamp(Energy, 0.0f, MaxEnergy);

				m_bBlackout = false;
			}
			// Any sleep resets the achievement counter and returns early, skipping the blackout
			// logic below.
			AchievementCounter.Instance.ResetTimeDidntSleep();
			return;
		}
		else
		{
			float energyPerSecond = _energyConsumptionPerDay / _secondsInDay;
			if (m_CS_SleepDepravation.IsActive)
			{
				energyPerSecond *= m_CS_SleepDepravation.EnergyUsageMul;
			}

			Energy -= (float)deltaTimeSpan.TotalSeconds * energyPerSecond;
			Energy = Mathf.Clamp(Energy, 0, MaxEnergy);
		}

		// The blackout timers subtract Time.deltaTime only when a time tick arrives, so their pace
		// depends on how often OnTimeChanged fires.
		if (!GUIManager.Instance.Map.IsFastTravelling())
		{
			if (Energy <= m_fMinEnergyToBlackout)
			{
				if (m_bBlackout)
				{
					m_fBlackoutDuration -= Time.deltaTime;
					if (m_fBlackoutDuration <= 0.0f)
					{
						m_bBlackout = false;
						// After a blackout ends, a cooldown of 10 to 30 must elapse and complaints
						// pause for 5 before another blackout can start.
						m_fBlackoutCooldown = UnityEngine.Random.Range(10.0f, 30.0f);
						m_fComplaintCooldown = 5.0f;
					}
				}
				else
				{
					if (m_fBlackoutCooldown <= 0.0f && CanComplain())
					{
						// Starting a blackout requires CanComplain. The very high complaint
						// cooldown keeps other complaints silent until the blackout ends and
						// resets it to 5.
						m_bBlackout = true;
						m_fBlackoutDuration = UnityEngine.Random.Range(0.5f, 1.0f);

						// Integer Random.Range excludes its upper bound, so the line keys run
						// TooTired_1 to TooTired_3, and m_TooTiredSounds needs at least one clip.
						m_SA.Speak("TooTired_" + UnityEngine.Random.Range(1, 4), m_TooTiredSounds[UnityEngine.Random.Range(0, m_TooTiredSounds.Length)]);
						m_fComplaintCooldown = 10000.0f;
					}
					else
					{
						// The cooldown also drains while CanComplain is false, so being silenced
						// does not extend it.
						m_fBlackoutCooldown -= Time.deltaTime;
					}
				}
			}
		}
	}

	private void UpdateHP(TimeSpan deltaTimeSpan)
	{
		if(CustomModeManager.Instance.GetImmortality)
		{
			_health.Heal(100.0f);
			return;
		}
		// Heals only while sleeping, anywhere: 20 per day is about 0.83 per hour.
		if (IsSleeping)
		{
			float hpPerSecond = _hpRegainPerDayOfSleeping / _secondsInDay;
			_health.Heal((float)deltaTimeSpan.TotalSeconds * hpPerSecond);
		}
	}

	private void UpdateBodyTemperature(TimeSpan deltaTimeSpan)
	{
		if(CustomModeManager.Instance.GetImmortality)
		{
			BodyTemperature = 0.0f;
			return;
		}
		float envTemp = EnviroManager.Instance.CurrentTemperature;
		float tempHeatZone = CalculateHeatZoneTemp();
		// -500 from CalculateHeatZoneTemp marks that there are no zones; any average above -400
		// replaces the ambient temperature.
		if (tempHeatZone > -400.0f)
		{
			envTemp = tempHeatZone;
		}

		// The curve maps the temperature to a warming or cooling push; pushes within ±0.2 are
		// treated as neutral.
		float envEnergy = m_cTemperatureInfluence.Evaluate(envTemp);
		float fInsulation = m_Clothing.GetInsulationNorm();

		// One game hour counts as 100 steps, so a 36-second tick gives 1.
		float timeBodyTempMul = (float)deltaTimeSpan.TotalSeconds / (_secondsInHour / 100.0f);

		// Insulation lets heat in and weakens self-cooling; with insulation 0.5, push 2 and one
		// step, temperature rises by 1, and above 1 it then drops by 0.5*30 = 15.
		if (envEnergy > 0.2f)
		{
			BodyTemperature += fInsulation * envEnergy * timeBodyTempMul;

			if (BodyTemperature > 1.0f)
			{
				BodyTemperature -= (1.0f - fInsulation) * timeBodyTempMul * m_fSelfCooling;
			}
		}
		else if (envEnergy < -0.2f)
		{
			// In the cold, insulation blocks the chill and strengthens self-heating below -1.
			BodyTemperature += (1.0f - fInsulation) * envEnergy * timeBodyTempMul;

			if (BodyTemperature < -1.0f)
			{
				BodyTemperature += fInsulation * timeBodyTempMul * m_fSelfHeating;
			}
		}
		else
		{
			// In neutral surroundings, temperature relaxes toward the -1..1 band at the full
			// self-cooling or self-heating rate.
			if (BodyTemperature > 1.0f)
			{
				BodyTemperature -= timeBodyTempMul * m_fSelfCooling;
			}
			else if (BodyTemperature < -1)
			{
				BodyTemperature += timeBodyTempMul * m_fSelfHeating;
			}
		}

		BodyTemperature = Mathf.Clamp(BodyTemperature, -100.0f, 100.0f);
	}

	/// <summary>
	/// Returns the plain average of all tracked heated zones, so zones at 20 and 40 give 30, or
	/// -500 as a marker when there are none.
	/// </summary>
	private float CalculateHeatZoneTemp()
	{
		float fRetTemp = 0.0f;

		int iCount = _heatZones.Count;

		if(iCount == 0)
		{
			fRetTemp = -500.0f;
		}
		else
		{
			foreach(var z in _heatZones)
			{
				fRetTemp += z.CurrentTemperature;
			}
			fRetTemp /= iCount;
		}

		return fRetTemp;
	}
	
	private void RefreshBeaten()
	{
		// The beaten state clears at each new time period, except while a save loads, which keeps
		// the loaded value.
		if (SaveFileManager.IsLoading == false)
		{
			IsBeaten = false;
		}
	}

	public void ForceSleepHereAndNow()
	{
		Debug.Log("Force sleep here and now");
		// Sleeping outside a bed heals and slows hunger and thirst, but does not regain energy.
		SetSleeping(true, false);
		GetComponent<Player>().ForceSetActivity(typeof(ForcedSleepingActivity), null);

		//setup sleeping hints
		GUIManager.Instance.GUIPhysiology.SetupDreamHints(false);
	}

	
	public void Complain(string sReason, float fCooldown, int iRandomTextCount = 3)
	{
		// The cooldown varies by ±20%, so 30 becomes 24 to 36; the key suffix runs from 1 to
		// iRandomTextCount because the integer upper bound is exclusive.
		m_fComplaintCooldown = fCooldown * UnityEngine.Random.Range(0.8f, 1.2f);

		m_SA.Speak(sReason + "_" + UnityEngine.Random.Range(1, iRandomTextCount + 1));
	}

	// ************************ FORCE METHODS ************************
	public void ForceTired()
	{
		Energy = 0.0f;
	}

	public void ForceBalanced()
	{
		BodyTemperature = _neutralBodyTemperature;
	}

	public void ForceHungry()
	{
		Hunger = 0.0f;
	}

	public void ForceThirsty()
	{
		Hydration = 0.0f;
	}

	public void ForceCollapse()
	{
		Energy = 0.0f;
	}

	public void ForceCold()
	{
		BodyTemperature = -100.0f;
	}

	/// <summary>
	/// Force setters do not clamp, so values outside 0..max persist until a normal update clamps
	/// them.
	/// </summary>
	public void ForceHunger(float f)
	{
		Hunger = f;
	}

	public void ForceEnergy(float f)
	{
		Energy = f;
	}

	public void ForceHydration(float f)
	{
		Hydration = f;
	}

	/// <summary>
	/// Waking always sets a blackout cooldown of 10 to 20, so a tired player does not black out at
	/// once.
	/// </summary>
	public void SetSleeping(bool b, bool bInBed)
	{
		_isSleeping = b;
		_inBed = bInBed;
		
		if(b == false)
		{
			m_fBlackoutCooldown = UnityEngine.Random.Range(10.0f, 20.0f);
		}
	}

	/// <summary>
	/// Uses the same source selection as UpdateBodyTemperature: the heated-zone average when any
	/// zone is tracked, otherwise the ambient temperature.
	/// </summary>
	public float GetCurrentEnviromentTemperature()
	{
		float envTemp = EnviroManager.Instance.CurrentTemperature;
		float tempHeatZone = CalculateHeatZoneTemp();
		if (tempHeatZone > -400.0f)
		{
			envTemp = tempHeatZone;
		}

		return envTemp;
	}

	public bool CanComplain()
	{
		// A complaint needs the cooldown to have elapsed, the character awake, neither blackout
		// active, no GUI window open and health not disabled.
		return (m_fComplaintCooldown <= 0.0f && IsSleeping == false && !IsBlackout && !GUIManager.Instance.IsAnyWindowOpened && !_health.IsDisabled());
	}

	public bool CanRun()
	{
		// Running needs only energy above zero, not above the blackout threshold.
		return (Energy > 0.0f);
	}

	public void SetFakeBlackout(bool b)
	{
		m_bFakeBlackout = b;
	}
}
