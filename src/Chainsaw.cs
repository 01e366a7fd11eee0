/*
 * Models a fuel-powered chopping tool built on Axe. The owner calls Use on every frame the tool is
 * held down and StopUse on every frame it is not. Use adds up frame time and fires an axe chop
 * once per strike interval, burning a fixed amount of fuel per strike. SetRunning and
 * SetChainVersion switch the engine audio, the smoke and the chain models, while Tick crossfades
 * the idle and high-rev loops from the running and in-use flags. Fuel comes from the player's
 * backpack through an interaction offered only while the item is not equipped, and blade alignment
 * and fuel are saved as one delimited string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Chainsaw : Axe
{
	[SerializeField] ItemData m_FuelItemData = null;
	[SerializeField] private AudioClip m_acFuelTransferSound = null;
	[SerializeField] private AudioClip m_acStartSound = null;
	[SerializeField] private AudioClip m_acAlignmentSound = null;
	[SerializeField] private GameObject m_AdditionalColliders = null;


	[Header("Chainsaw")]
	[SerializeField] private float m_fStrikeInterval = 0.3f;
	[SerializeField] private float m_fMaxFuelCapacity = 10f;
	/// <summary>
	/// Fuel is subtracted once per strike, not once per frame: at 0.02, a full tank of 10 lasts 500
	/// strikes, about 150 seconds of continuous use at the 0.3 s interval.
	/// </summary>
	[SerializeField] private float m_fFuelUsagePerStrike = 0.02f;
	[SerializeField] private ParticleSystem m_psSmoke = null;
	[SerializeField] private ParticleSystem m_psWoodChips = null;
	[SerializeField] private Transform[] m_RotatingTips = null;
	[SerializeField] private GameObject m_ChainBlurred = null;
	[SerializeField] private GameObject m_ChainStopped = null;
	[SerializeField] private AudioSource m_asIdle = null;
	[SerializeField] private AudioSource m_asHigh = null;
	/// <summary>
	/// Tick samples both curves with the same 0..1 rev blend: this curve sets the high loop's
	/// volume and the second sets the idle loop's volume.
	/// </summary>
	[SerializeField] private AnimationCurve m_CrossVolumeCurve = null;
	[SerializeField] private AnimationCurve m_CrossVolumeCurve2 = null;

	private float m_fFuel = 0;
	private bool m_bRunning = false;
	private bool m_bVerticalBlade = true;
	private bool m_bInUseNow = false;
	private float m_fUseTimer = 0;
	/// <summary>
	/// Tick moves both values toward their targets at 2 per second, so a full fade takes half a
	/// second.
	/// </summary>
	private float m_fOverallVolume = 0;
	private float m_fRPMCross = 0;


	private float _useItemLerp = 0;
	private const float _lerpSpeedUseItem = 2f;

	public override Type ItemHoldingBehaviourType => typeof(ChainsawHoldingBehaviour);
	public override void GetInteractions(List<Interaction> list)
	{
		// Only a dropped chainsaw offers refuelling and the base interactions; while it is
		// equipped, nothing is added.
		if (IsEquipped() == false)
		{
			// Interactions that can be done on dropped item by player
			list.Add(new Interaction("AddFuel", null, this.gameObject, AddFuelFromPlayer));
			base.GetInteractions(list);
		}
	}

	public override void Tick()
    {
        base.Tick();

		// The idle loop plays only after SetRunning(true), so the volumes stop updating once the
		// engine stops, and SetRunning(false) cuts the sound instead of fading it.
		if (m_asIdle.isPlaying)
		{
			float fLerpSpeed = Time.deltaTime * 2;
			m_fOverallVolume = Mathf.MoveTowards(m_fOverallVolume, m_bRunning ? 1 : 0, fLerpSpeed);
			m_fRPMCross = Mathf.MoveTowards(m_fRPMCross, m_bInUseNow ? 1 : 0, fLerpSpeed);

			float fVolumeH = m_CrossVolumeCurve .Evaluate(m_fRPMCross);
			float fVolumeL = m_CrossVolumeCurve2.Evaluate(m_fRPMCross);
			m_asIdle.volume = fVolumeL * m_fOverallVolume;
			m_asHigh.volume = fVolumeH * m_fOverallVolume;
			// At rest the idle pitch is 1 and the high pitch 0.8; at full revs they reach 1.3 and
			// 1. For example, a blend of 0.5 gives 1.15 and 0.9.
			m_asIdle.pitch = Mathf.Lerp(1, 1.3f, m_fRPMCross);
			m_asHigh.pitch = Mathf.Lerp(0.8f, 1, m_fRPMCross);
		}
	}

	public override void OnEquipped()
	{
		base.OnEquipped();

		m_AdditionalColliders.SetActive(false);
		RefreshSpaceAction();
		SetChainVersion(false);

		// Equipping starts the engine only if there is fuel; with an empty tank the player just
		// speaks a line, and Use keeps the engine stopped.
		if (m_fFuel > 0)
		{
			SetRunning(true);
			Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acStartSound);
		}
		else
		{
			Player.Instance.SpeakAbility.Speak("Chainsaw_NoFuel");
		}

		RefreshFuelInfo();
		m_fUseTimer = 0;
	}

	protected override void InitializeEquipped()
	{
		base.InitializeEquipped();
		RefreshSpaceAction();
		RefreshFuelInfo();
	}

	protected override void InitializeDropped()
	{
		base.InitializeDropped();

		m_AdditionalColliders.SetActive(true);
		SetRunning(false);
		GUIInteractions.Instance.ShowSpaceAction(false);
	}

	protected override void InitializeStored()
	{
		base.InitializeStored();
		SetRunning(false);

		RefreshFuelInfo();
		GUIInteractions.Instance.ShowSpaceAction(false);
	}

	public override void Use()
    {
		if (HasFuel() == false)
		{
			SetRunning(false);
			StopUse();
			return;
		}

		m_bInUseNow = true;
		_lastTimeUsed = Time.time;
		_useItemLerp += Time.deltaTime * _lerpSpeedUseItem;
        _useItemLerp = Mathf.Clamp01(_useItemLerp);
        Animator.SetFloat(_ACUseItemTriggerAnimator, _useItemLerp);
        

        SetChainVersion(true);

		m_fUseTimer += Time.deltaTime;
		// The leftover time past the interval is discarded when a strike fires, not carried over
		// to the next strike.
		if (m_fUseTimer > m_fStrikeInterval)
		{
			m_fUseTimer = 0;
			// The flag is cleared before the chop, so afterwards it shows only whether this strike
			// set it; the wood chip emission below then follows it until the next strike.
			ShouldUseDamage = false;
			OnAxeChop(false, m_bVerticalBlade ? ChopDirection.Vertical : ChopDirection.Horizontal);

			if (ShouldUseDamage) OnDamagingUsage();

			m_fFuel -= m_fFuelUsagePerStrike;
			// Fuel can drop below zero by up to one strike's usage, because HasFuel only checks
			// for greater than zero.
			if (HasFuel() == false) SetRunning(false);
			RefreshFuelInfo();
		}

		var em = m_psWoodChips.emission;
		em.enabled = ShouldUseDamage;
		if (ShouldUseDamage && m_psWoodChips.isPlaying == false) m_psWoodChips.Play();

		em = m_psSmoke.emission;
		em.rateOverTime = 10;
    }

    /// <summary>
    /// Call this every frame the item is not used to let it do its slow down
    /// </summary>
    public void StopUse() {
        _useItemLerp -= Time.deltaTime * _lerpSpeedUseItem;
        _useItemLerp = Mathf.Clamp01(_useItemLerp);
        Animator.SetFloat(_ACUseItemTriggerAnimator, _useItemLerp);
		ShouldUseDamage = false;
		m_bInUseNow = false;
		var em = m_psWoodChips.emission;
		em.enabled = false;
		if (m_psWoodChips.isPlaying) m_psWoodChips.Stop();

		em = m_psSmoke.emission;
		em.rateOverTime = 3;

		SetChainVersion(false);
	}

	private void RefreshFuelInfo()
	{
		// The percentage is rounded up, so any fuel left shows at least 1%. For example, 2.35 of
		// 10 gives 23.5, displayed as " (24%)".
		StatsForUI = " (" + Mathf.CeilToInt((m_fFuel / m_fMaxFuelCapacity) * 100) + "%)";
	}

	public void AddFuelFromPlayer()
	{
		if (m_fFuel >= m_fMaxFuelCapacity)
		{
			Player.Instance.SpeakAbility.Speak("Tractor_FuelTankFull");
			return;
		}

		Inventory plInventory = Player.Instance.Inventory;

		int iFuelInInventory = plInventory.GetNumberOfItemsInBackpack(m_FuelItemData);

		if (iFuelInInventory <= 0)
		{
			Player.Instance.SpeakAbility.Speak("Tractor_PlayerHasNoFuelOnHim");
			return;
		}

		// The missing room is counted in whole units, with current fuel rounded up: fuel of 7.3
		// out of 10 gives 10 - 8 = 2, so at most 2 items are taken.
		int iCurrentFuelMissing = (int)m_fMaxFuelCapacity - Mathf.CeilToInt(m_fFuel);
		// At most five fuel items move per interaction, and never more than the backpack holds.
		int iMaxCanAdd = Mathf.Min(5, iCurrentFuelMissing);
		int iCanAccumulate = Mathf.Min(iFuelInInventory, iMaxCanAdd);

		m_fFuel += iCanAccumulate;
		plInventory.RemoveItem(m_FuelItemData, iCanAccumulate);
		InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_FuelItemData.Icon, iCanAccumulate, false);

		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);
	}

	public void SwitchBladeAlignment()
	{
		m_bVerticalBlade = !m_bVerticalBlade;

		Vector3 vNewAlign = m_bVerticalBlade ? new Vector3(-180, 0, 0) : new Vector3(-180, 0, -90);
		for (int i = 0; i < m_RotatingTips.Length; i++)
		{
			m_RotatingTips[i].localEulerAngles = vNewAlign;
		}

		RefreshSpaceAction();
		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acAlignmentSound);
	}

	private void RefreshSpaceAction()
	{
		GUIInteractions.Instance.ShowSpaceAction(true);
		// The prompt names the alignment the player can switch to, which is the opposite of the
		// current one.
		if (m_bVerticalBlade) GUIInteractions.Instance.SetupSpaceAction("BladeToHorizontal");
		else GUIInteractions.Instance.SetupSpaceAction("BladeToVertical");
	}


	private void SetRunning(bool b)
	{
		m_bRunning = b;
		var em = m_psSmoke.emission;
		em.enabled = b;

		if (b)
		{
			m_psSmoke.Play();
			m_asIdle.Play();
			m_asHigh.Play();

		}
		else
		{
			m_psSmoke.Stop();
			m_asHigh.Stop();
			m_asIdle.Stop();
			ShouldUseDamage = false;
			SetChainVersion(false);
		}
	}

	private void SetChainVersion(bool bBlurred)
	{
		m_ChainBlurred.SetActive(bBlurred);
		m_ChainStopped.SetActive(!bBlurred);
	}

	public bool HasFuel()
	{
		return m_fFuel > 0;
	}

	public override string GiveAdditionalInfoSave()
	{
		// The bool, the <CS> marker, then the fuel amount, for example "True<CS>7.5".
		return m_bVerticalBlade + "<CS>" + m_fFuel;
	}

	public override string[] ReadAdditionaInfoFromSave(string info)
	{
		if (info.Contains("<CS>"))
		{
			string[] sInfo = info.Split(new string[] { "<CS>" }, StringSplitOptions.None);
			m_bVerticalBlade = bool.Parse(sInfo[0]);
			m_fFuel = Utils.GetFloat(sInfo[1]);

			//Reverse and do it again
			m_bVerticalBlade = !m_bVerticalBlade;
			SwitchBladeAlignment();
		}

		RefreshFuelInfo();
		return null;
	}
}
