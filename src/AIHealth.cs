/*
 * Tracks an animal or NPC's hit points, hunger and fatness, and switches it between healthy,
 * stunned and dead. Damage passes through DealDamage, which marks the body as hurt, lowers HP and
 * then either stuns it (immortal) or kills it. Game time drives the slow values: TimeController's
 * time-change callback advances hunger and fatness, and new time periods, sleep and enabling add
 * back HP for each 30 days elapsed. Start must run to subscribe to TimeController and hand this
 * component to the head, torso and legs parts.
 */
using System;
using UnityEngine;

public class AIHealth : MonoBehaviour, IOnPlayerSleepListener, ITimeHasChangedListener
{
	private TimeController _timeController;

	public enum HealthState
	{
		Healthy,
		Dead,
		Stunned
	}

	public enum Mode
	{
		HandToHandCombat,
		MeleeWeapon,
		AxeWeapon,
		Bullet,
		Explosive,
		WildAnimalStrike,
		VehicularStrike,
		Fall
	}

	public Action OnDead { get; set; }

	public HealthState StateHealth { get; protected set; }

	protected int _hp;

	[SerializeField]
	protected int _maxHP;

	[HideInInspector]
	public int _animalForestID = -1;

	private AIBasic _aiBasic;

	protected AnimalsManager _animalsManager;

	private float _timeLeftHurt;

	/// <summary>
	/// Seconds of Tick time that WasHurt stays set after a hit.
	/// </summary>
	private const float _timerHurt = 60f;

	[SerializeField]
	private bool _isImmortal;

	[Header("BodyParts")]
	[SerializeField]
	protected HeadAnimal _head;

	[SerializeField]
	protected TorsoAnimal _torso;

	[SerializeField]
	protected LegsAnimal _legs;

	[HideInInspector]
	public bool StopMakeFall;

	public int HP => _hp;

	public LegsAnimal Legs => _legs;

	public float Ratio => (float)_hp / (float)_maxHP;

	public bool WasHurt { get; private set; }

	public HeadAnimal GetHeadAnimal => _head;

	public TorsoAnimal GetTorso => _torso;

	public LegsAnimal GetLegs => _legs;

	public DateTime LastHPRegenTime { get; protected set; }

	[SerializeField]
	private float _maxHunger = 50f;

	private float _hunger;

	[HideInInspector]
	public bool UpdateHunger = true;

	/// <summary>
	/// Per-second hunger gain as a fraction of max hunger; with max 50 that is 0.0004 per second,
	/// about 1.44 per hour, so empty to full takes roughly 35 hours.
	/// </summary>
	public const float MultiOfHunger = 8E-06f;

	private const float _timerCheckHunger = 1f;

	public float MaxHunger => _maxHunger;

	/// <summary>
	/// With the default max of 50 the thresholds are hungry above 30, stuffed below 25, completely
	/// stuffed at 2.5 or less, and starving at 50.
	/// </summary>
	public float PointOfBeingHungry => _maxHunger * 0.6f;

	public float PointOfBeingStuffed => _maxHunger * 0.5f;

	public float PointOfBeingCompletelyStuffed => _maxHunger * 0.05f;

	public float SetHunger
	{
		set
		{
			_hunger = value;
		}
	}

	public float GetHunger => _hunger;

	public DateTime SetLastHungerCheck
	{
		set
		{
			LastHungerCheck = value;
		}
	}

	public DateTime LastHungerCheck { get; protected set; }

	public const float MaxFatness = 100f;

	private const float _multiOfFatness = 0.0003f;

	private float _fatness;

	public float SetFatness
	{
		set
		{
			_fatness = value;
		}
	}

	public float GetFatness => _fatness;

	private bool _invincible;

	[SerializeField]
	private bool _debugMode;

	public bool SetInvincible
	{
		set
		{
			this._invincible = value;
		}
	}

	protected void Awake()
	{
		_aiBasic = GetComponent<AIBasic>();
		// A nonzero HP, or a state other than Healthy, that is already set is left alone; only a
		// fresh healthy body is filled to max.
		if (StateHealth == HealthState.Healthy && _hp == 0)
		{
			SetHP(this._maxHP);
		}
	}

	/// <summary>
	/// Runs before Start on first enable, so LastHPRegenTime may still be its default; the huge
	/// elapsed span then hits the 9999-step clamp and fills HP.
	/// </summary>
	private void OnEnable()
	{
		CheckRegenHP();
		AIHealthManager.Instance.AddToBase(this);
	}

	private void OnDisable()
	{
		// Clears the forest slot so a re-enabled body is not counted in its old one.
		_animalForestID = -1;
		AIHealthManager.Instance.RemoveFromBase(this);
	}

	protected void Start()
	{
		SetupBodyParts();
		_animalsManager = AnimalsManager.Instance;
		LastHPRegenTime = TimeController.Instance.CurrentDate;
		_timeController = TimeController.Instance;
		// Registered here and removed in OnDestroy; time-change events reach TimeHasChanged and so
		// hunger.
		_timeController.OnNewTimePeriod += CheckRegenHP;
		_timeController.SubscribeTimeHasChangedListener(this);
	}

	/// <summary>
	/// Returns true while the hurt timer is still running and clears WasHurt once it passes zero.
	/// </summary>
	public bool Tick(float delta)
	{
		_timeLeftHurt -= delta;
		if (_timeLeftHurt < 0f)
		{
			WasHurt = false;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns true only for the hit that kills. An invincible body ignores the hit entirely, but
	/// Hurt runs before the dead or stunned check, so hits on a dead or stunned body still refresh
	/// the hurt timer without changing HP.
	/// </summary>
	public bool DealDamage(int damage, Mode mode, bool bByPlayer)
	{
		if (_invincible)
		{
			return false;
		}
		Hurt();
		if (StateHealth == HealthState.Dead || StateHealth == HealthState.Stunned)
		{
			return false;
		}
		ChangeHP(-damage);
		if (HP <= 0)
		{
			if (_isImmortal)
			{
				Stun(mode, bByPlayer);
			}
			else
			{
				// Killing a body whose object name contains "Bear" with an axe unlocks an
				// achievement.
				if (mode == Mode.AxeWeapon && base.transform.name.Contains("Bear"))
				{
					AchievementsManager.Instance.UnlockAchievement(AchievementNames.NotSoTough);
				}
				Kill();
				return true;
			}
		}
		return false;
	}

	public void Stun(Mode mode, bool bByPlayer)
	{
		SetHP(0);
		StateHealth = HealthState.Stunned;
		if (!StopMakeFall)
		{
			GetComponent<AINPC>().MakeFall();
		}
		// Hand-to-hand knockouts do not count against the player's relations; any other
		// player-caused stun does.
		if (bByPlayer && mode != Mode.HandToHandCombat)
		{
			GetComponent<AINPC>().OnRelationsEvent(AINPC.RelationsEvent.PlayerKilledMe);
		}
	}

	private void Hurt()
	{
		WasHurt = true;
		// The hurt flag lasts 60 seconds of Tick time after the last hit.
		_timeLeftHurt = _timerHurt;
		AIHealthManager.Instance.AddToBase(this);
	}

	private void OnDestroy()
	{
		// Skipped while quitting, since the managers may already be gone.
		if (QuitManager.GetIsApplicationQuitting)
		{
			return;
		}
		AIHealthManager.Instance.RemoveFromBase(this);
		// If Start never ran, the cached controller is null and the singleton is used to
		// unsubscribe.
		if (_timeController != null)
		{
			_timeController.OnNewTimePeriod -= CheckRegenHP;
			_timeController.UnsubscribeTimeHasChangedListener(this);
		}
		else
		{
			TimeController timeController = TimeController.Instance;
			timeController.OnNewTimePeriod -= CheckRegenHP;
			timeController.UnsubscribeTimeHasChangedListener(this);
		}
	}

	public void MakeBarelyHealthy()
	{
		SetHP(1);
		StateHealth = HealthState.Healthy;
		LastHPRegenTime = TimeController.Instance.CurrentDate;
	}

	public void SetLastHPRegen(DateTime lastHPRegen)
	{
		LastHPRegenTime = lastHPRegen;
	}

	public void Kill()
	{
		// Listeners run before the state changes, so they still see the previous HealthState.
		if (OnDead != null)
		{
			OnDead();
		}
		UpdateHunger = false;
		// Keeps the world pose while moving the body under DynamicsHolder.
		base.transform.SetParent(DynamicsHolder.Instance.transform, true);
		SetHP(0);
		StateHealth = HealthState.Dead;
		PhysicMaterial physicMaterial = Resources.Load<PhysicMaterial>("Physics/AnimalPhysics/AnimalStay");
		_head.SetPhysicMaterial(physicMaterial);
		_torso.SetPhysicMaterial(physicMaterial);
		_legs.SetPhysicMaterial(physicMaterial);
		AnimalDead animalDead = GetComponent<AnimalDead>();
		if (animalDead != null)
		{
			// Makes the carcass offer harvest, lift and pick interactions.
			animalDead.Activate();
		}
		if (_aiBasic is AIAnimal2_0)
		{
			AIAnimal2_0 animal = _aiBasic as AIAnimal2_0;
			if (animal.AnimalPlace != null)
			{
				animal.AnimalPlace.AnimalDeadCallback();
			}
			animal.DropHat();
		}
	}

	public float GetNormalizedHunger()
	{
		return Mathf.Clamp01(_hunger / MaxHunger);
	}

	public bool IsCompletelyStuffed()
	{
		return _hunger <= PointOfBeingCompletelyStuffed;
	}

	public bool IsStuffed()
	{
		return IsStuffed(_hunger, PointOfBeingStuffed);
	}

	public static bool IsStuffed(float hunger, float pointOfBeingStuffed)
	{
		return hunger < pointOfBeingStuffed;
	}

	public bool IsHungry()
	{
		return IsHungry(_hunger, PointOfBeingHungry);
	}

	public static bool IsHungry(float hunger, float pointOfBeingHungry)
	{
		return hunger > pointOfBeingHungry;
	}

	public bool IsStarving()
	{
		return IsStarving(_hunger, MaxHunger);
	}

	public static bool IsStarving(float hunger, float maxHunger)
	{
		return hunger >= maxHunger;
	}

	public void ReduceHungerToZero()
	{
		_hunger = 0f;
		if (_timeController == null)
		{
			_timeController = TimeController.Instance;
		}
		LastHungerCheck = _timeController.CurrentDate;
	}

	public void ReduceHunger(float reduce)
	{
		_hunger -= reduce;
		_hunger = Mathf.Clamp(_hunger, 0f, MaxHunger);
	}

	public void ForceMaxHunger()
	{
		_hunger = MaxHunger;
		if (_timeController == null)
		{
			_timeController = TimeController.Instance;
		}
		LastHungerCheck = _timeController.CurrentDate;
	}

	public void RefreshLastHungerCheckWithCurrentDate()
	{
		LastHungerCheck = TimeController.Instance.CurrentDate;
	}

	public bool IsFat()
	{
		if (_fatness > 30f)
		{
			return true;
		}
		return false;
	}

	public void SetAllColl(bool b)
	{
		_head.GetComponent<Collider>().enabled = b;
		_legs.GetComponent<Collider>().enabled = b;
		_torso.GetComponent<Collider>().enabled = b;
	}

	public void SetHeadAndTorsoColl(bool b)
	{
		_head.GetComponent<Collider>().enabled = b;
		_torso.GetComponent<Collider>().enabled = b;
	}

	public void ResetHealth()
	{
		SetHP(_maxHP);
		_hunger = 0f;
	}

	/// <summary>
	/// Result is clamped to 0..max HP, as in ChangeHP; a negative change heals nothing below zero.
	/// </summary>
	public void SetHP(int hp)
	{
		_hp = hp;
		_hp = Mathf.Clamp(_hp, 0, _maxHP);
	}

	public void ChangeHP(int change)
	{
		_hp += change;
		_hp = Mathf.Clamp(_hp, 0, _maxHP);
	}

	protected void AsChest()
	{
		base.gameObject.GetComponent<Item>().enabled = true;
	}

	/// <summary>
	/// Called from Start, after the parts' Awake has cached their Collider. Dead bodies get the
	/// AnimalStay material on every part; living ones get AnimalGo on head and torso, while the
	/// legs get null, the collider's default.
	/// </summary>
	protected void SetupBodyParts()
	{
		if (StateHealth == HealthState.Dead)
		{
			PhysicMaterial pm = Resources.Load<PhysicMaterial>("Physics/AnimalPhysics/AnimalStay");
			if (_head)
			{
				_head.SetAnimalHealth(this, pm);
			}
			if (_legs)
			{
				_legs.SetAnimalHealth(this, pm);
			}
			if (_torso)
			{
				_torso.SetAnimalHealth(this, pm);
			}
		}
		else
		{
			PhysicMaterial physicMaterial = Resources.Load<PhysicMaterial>("Physics/AnimalPhysics/AnimalGo");
			if (_head)
			{
				_head.SetAnimalHealth(this, physicMaterial);
			}
			if (_legs)
			{
				_legs.SetAnimalHealth(this, null);
			}
			if (_torso)
			{
				_torso.SetAnimalHealth(this, physicMaterial);
			}
		}
	}

	public void OnSleep(bool bInBed)
	{
		CheckRegenHP();
	}

	private void CheckRegenHP()
	{
		if (TimeController.Instance != null)
		{
			// Worked example: 65 days since the last regen gives 2.17, rounding to 2 steps and +8
			// HP; 20 days gives 0.67, one step and +4 HP.
			int regenSteps = Mathf.RoundToInt((float)((TimeController.Instance.CurrentDate - LastHPRegenTime).TotalDays / 30.0));
			regenSteps = Mathf.Clamp(regenSteps, 0, 9999);
			ChangeHP(regenSteps * 4);
			if (_isImmortal && _hp >= _maxHP)
			{
				GetComponent<AINPC>()?.SetBeaten(false);
			}
			// The timestamp moves only when at least one step was applied, so short spans
			// accumulate; the remainder of a span that did regen is not carried over.
			if (regenSteps > 0)
			{
				LastHPRegenTime = TimeController.Instance.CurrentDate;
			}
		}
	}

	public void OnGetUp()
	{
	}

	public void OnSit()
	{
	}

	public void TimeHasChanged(DateTime currentDateTime)
	{
		// Uses the controller's own delta rather than the passed date, so hunger advances by the
		// span since the previous change.
		TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		float seconds = (float)deltaTimeSpan.TotalSeconds;
		HungerTimeHasChanged(seconds);
	}

	private void HungerTimeHasChanged(float seconds)
	{
		if (_debugMode)
		{
			_aiBasic.DebugAnimalState.UpdateHunger(_hunger);
		}
		if (UpdateHunger)
		{
			_hunger = CalculateHunger(_hunger, seconds, _maxHunger, _aiBasic.IsFromGroundEater());
			_fatness = CalculateFatness(_fatness, seconds, _hunger, _maxHunger, PointOfBeingStuffed);
		}
	}

	public static float CalculateHunger(float hunger, float seconds, float maxHunger, bool bFromGroundEater)
	{
		float newHunger = hunger;
		if (bFromGroundEater)
		{
			TimePeriodPreset.Season periodSeason = TimeController.Instance.CurrentTimePeriod.PeriodSeason;
			// Ground eaters get hungry at 30% of the normal rate in winter and summer.
			newHunger += seconds * MultiOfHunger * maxHunger * ((periodSeason == TimePeriodPreset.Season.WINTER || periodSeason == TimePeriodPreset.Season.SUMMER) ? 0.3f : 1f);
		}
		else
		{
			newHunger += seconds * MultiOfHunger * maxHunger;
		}
		newHunger = Mathf.Clamp(newHunger, 0f, maxHunger);
		return newHunger;
	}

	public static float CalculateFatness(float fatness, float seconds, float hunger, float maxHunger, float pointOfBeingStuffed)
	{
		float newFatness = fatness;
		// Stuffed bodies gain 0.0003 fatness per second, about 1.08 per hour; starving ones lose
		// twice that; in between fatness holds. IsFat turns true above 30 of the 100 maximum.
		if (IsStuffed(hunger, pointOfBeingStuffed))
		{
			newFatness += seconds * _multiOfFatness;
		}
		else if (IsStarving(hunger, maxHunger))
		{
			newFatness -= seconds * _multiOfFatness * 2f;
		}
		newFatness = Mathf.Clamp(newFatness, 0f, MaxFatness);
		return newFatness;
	}
}
