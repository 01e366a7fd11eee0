/*
 * Runs liver pain, active while the Alcoholism component reports damage happening now. While
 * active it may whine, with a chance from a curve over liver damage and a tier picked by the
 * damage level. It ends when damage stops or the component is disabled. Once liver damage reaches
 * 100 it deals a large liver damage hit. GetInfo shows liver health as 100 minus damage.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_LiverPain : CharacterState
{
	[SerializeField]
	private AnimationCurve m_cChanceToWhine;
	private Alcoholism m_Alcoholism;
	private Physiology m_Physiology;
	private PlayerHealth m_Health;
	private SpeakAbility m_SA;
	public override void Start()
	{
		base.Start();
		m_Alcoholism = Player.Instance.GetComponent<Alcoholism>();
		m_Physiology = Player.Instance.Physiology;
		m_Health = Player.Instance.Health;
		m_SA = Player.Instance.GetComponent<SpeakAbility>();
	}
	public override void TimeHasChanged(DateTime date)
	{
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (m_Physiology.CanComplain())
			{
				// Truncated to an int for both the curve lookup and the tier choice.
				int liverDamage = (int)m_Alcoholism.LiverDamage;
				if (Utils.Chance((int)m_cChanceToWhine.Evaluate(liverDamage)))
				{
					string input = "LiverPain_";
					// Tiers: 30 or less is Mild, 31 to 60 is Average, above 60 is Acute; e.g. 45
					// gives "LiverPain_Average".
					input = ((liverDamage > 30) ? ((liverDamage > 60) ? (input + "Acute") : (input + "Average")) : (input + "Mild"));
					m_Physiology.Complain(input, UnityEngine.Random.Range(90f, 150f), 3);
				}
			}
			if (!m_Alcoholism.LiverDamageNow || !m_Alcoholism.enabled)
			{
				OnEnded();
			}
			// This check still runs in the same call even if the state was just ended above.
			if (m_Alcoholism.LiverDamage >= 100f && !m_Health.IsDead())
			{
				m_Health.DealDamage(Health.DamageMode.Liver, 1000f);
			}
		}
		else if (m_Alcoholism.LiverDamageNow)
		{
			OnStarted();
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
		}
	}
	public override string GetInfo()
	{
		// E.g. damage 37.5 gives 62.5, truncated to "62%".
		return LocalizedTexts.Get("LiverHealth") + ": " + (int)(100f - m_Alcoholism.LiverDamage) + "%";
	}
}
