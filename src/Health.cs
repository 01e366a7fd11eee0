/*
 * Tracks hit points and a life state, applying damage from scripted calls and from collisions with
 * colliders tagged "LethalCollider". Damage, healing and resets report the new HP to a
 * CheatDetectionManager found on the save manager and raise the matching event. Damage that brings
 * HP to zero sets the Dead state, after which further damage is ignored.
 */
using System;
using UnityEngine;

public class Health : MonoBehaviour
{
	public enum State
	{
		Default = 0,
		Dead = 1,
		Unconcious = 2,
		_MAX = 3
	}

	public enum DamageMode
	{
		Default = 0,
		Thermal = 1,
		Fall = 2,
		Hit = 3,
		External = 4,
		Hunger = 5,
		Thirst = 6,
		Cold = 7,
		Sickness = 8,
		Liver = 9,
		OldAge = 10,
		_MAX = 11
	}

	private State m_iState;

	[SerializeField]
	private float m_fMaxHP = 100f;

	[SerializeField]
	private float m_fFallVelocitySafe = 5f;

	[SerializeField]
	private float m_fFallVelocityDead = 10f;

	[SerializeField]
	private float m_fHitVelocitySafe = 7f;

	[SerializeField]
	private float m_fHitVelocityDead = 14f;

	[SerializeField]
	private bool m_bLogger;

	private float m_fHP = 100f;

	private CheatDetectionManager _cheatDetectionManager;

	protected DamageMode m_iLastDamageMode;

	public float HP => m_fHP;

	public Action OnDeathEvent { get; set; }

	public Action OnDamageEvent { get; set; }

	public Action OnHealEvent { get; set; }

	public Action OnResetEvent { get; set; }

	public Action OnRefresh { get; set; }

	protected virtual void Start()
	{
		_cheatDetectionManager = SaveFileManager.Instance.GetComponent<CheatDetectionManager>();
		ResetHp();
		// A positive floor keeps the GetHPRatio divisor above zero.
		if (m_fMaxHP <= 0f)
		{
			m_fMaxHP = 0.0001f;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (!(collision.collider.tag != "LethalCollider"))
		{
			Vector3 relativeVelocity = collision.relativeVelocity;
			float verticalSpeed = Mathf.Abs(relativeVelocity.y);
			// Damage scales linearly between the safe and dead speeds; a 7.5 m/s vertical impact
			// gives (7.5 - 5) / (10 - 5) = 0.5, which is half of max HP. At 10 m/s or more, the
			// damage is all of max HP.
			float fallDamageFraction = Mathf.Clamp01((verticalSpeed - m_fFallVelocitySafe) / (m_fFallVelocityDead - m_fFallVelocitySafe));
			if (fallDamageFraction > 0f)
			{
				DealDamage(DamageMode.Fall, fallDamageFraction * m_fMaxHP);
				if (m_bLogger)
				{
					Debug.Log("vertical vel was: " + verticalSpeed + " m/s");
				}
			}
			// Horizontal speed is checked separately, so one collision can deal both fall and hit
			// damage; for example, 10.5 m/s gives (10.5 - 7) / 7 = 0.5.
			relativeVelocity.y = 0f;
			float horizontalSpeed = relativeVelocity.magnitude;
			float hitDamageFraction = Mathf.Clamp01((horizontalSpeed - m_fHitVelocitySafe) / (m_fHitVelocityDead - m_fHitVelocitySafe));
			if (hitDamageFraction > 0f)
			{
				DealDamage(DamageMode.Hit, hitDamageFraction * m_fMaxHP);
				if (m_bLogger)
				{
					Debug.Log("horizontal vel was: " + horizontalSpeed + " m/s");
				}
			}
		}
	}

	public void ResetHp()
	{
		m_fHP = m_fMaxHP;
		if (_cheatDetectionManager != null)
		{
			_cheatDetectionManager.SetHP(m_fHP);
		}
		OnResetEvent?.Invoke();
	}

	public void SetHPFromSave(float health)
	{
		// Loading sets HP directly, with no clamp, no events and no report.
		m_fHP = health;
	}

	public virtual void DealDamage(DamageMode mode, float fAmount)
	{
		if (!IsDead())
		{
			if (m_bLogger)
			{
				Debug.Log(base.name + " damage (" + mode + "): " + fAmount + ")");
			}
			m_iLastDamageMode = mode;
			m_fHP -= fAmount;
			if (m_fHP <= 0f)
			{
				m_fHP = 0f;
				// Death is raised before the damage event, so damage listeners already see the
				// Dead state.
				OnDeath();
			}
			_cheatDetectionManager.SetHP(m_fHP);
			OnDamageEvent?.Invoke();
		}
	}

	public virtual void Heal(float value)
	{
		// Healing is clamped to m_fMaxHP.
		m_fHP = Mathf.Clamp(m_fHP + value, 0f, m_fMaxHP);
		_cheatDetectionManager.SetHP(m_fHP);
		OnHealEvent?.Invoke();
	}

	protected virtual void OnDeath()
	{
		Debug.Log(base.name + " is dead");
		m_iState = State.Dead;
		OnDeathEvent?.Invoke();
	}

	public float GetMaxHP()
	{
		return m_fMaxHP;
	}

	public float GetHPRatio()
	{
		return m_fHP / m_fMaxHP;
	}

	public bool IsState(State s)
	{
		return m_iState == s;
	}

	public bool IsDead()
	{
		return m_iState == State.Dead;
	}

	public bool IsDisabled()
	{
		// Being dead or unconscious both count as disabled.
		if (!IsDead())
		{
			return IsState(State.Unconcious);
		}
		return true;
	}
}
