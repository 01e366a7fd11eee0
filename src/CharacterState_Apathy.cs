/*
 * Cold-driven apathy condition. While inactive, time at or below the trigger temperature fills a
 * cold timer, which drains twice as fast when warmer; reaching the set hours starts the condition.
 * While active, it slows movement through a speed modifier and lowers the carry-weight multiplier.
 * Either enough warm time or enough morale from items and morale events ends it. While active it
 * also randomly makes the player complain or sigh. Its timers and morale are appended to the base
 * save record.
 */
using System;
using UnityEngine;

public class CharacterState_Apathy : CharacterState
{
    [SerializeField] private float m_fBodyTemperatureToTrigger = -100;
    [SerializeField] private float m_fHoursColdToStart = 0.5f;
    [SerializeField] private float m_fBodyTemperatureToHeal = -50;
    [SerializeField] private float m_fItemMoraleToHeal = 25;
    [SerializeField] private float m_fHoursWarmToHeal = 1;
    [SerializeField] private float m_fMovementSpeedMul = 0.9f;
    [SerializeField] private float m_fMaxCarryWeightMul = 0.8f;

    [SerializeField] private AudioClip[] m_acSighs;

    private Physiology m_Physiology;
    float m_fColdTimer = 0;
    float m_fHealTimer = 0;
    float m_fMoraleAdded = 0;

    public override void Start()
    {
        base.Start();
        m_Physiology = Player.Instance.Physiology;
        m_Physiology.OnItemConsumed += OnItemConsumed;
        m_Physiology.OnMoraleConsumed += OnMoraleConsumed;
    }

    public override void TimeHasChanged(DateTime date)
    {
        // Sleep pauses everything, including the base class's active-time count.
        if (m_Physiology.IsSleeping)
        {
            return;
        }
        TimeSpan tsSpan = TimeController.Instance.DeltaTimeSpan;
        float fSeconds = (float)tsSpan.TotalSeconds;
        base.TimeHasChanged(date);
        if (IsActive)
        {
            // The heal timer is not reduced while cold, so separate warm spells add up: two
            // half-hour spells meet a one-hour requirement.
            if(m_Physiology.BodyTemperature >= m_fBodyTemperatureToHeal)
            {
                m_fHealTimer += fSeconds;
                if(m_fHealTimer >= m_fHoursWarmToHeal*3600f)
                {
                    OnEnded();
                    m_fHealTimer = 0;
                }
            }
            if(m_Physiology.CanComplain())
            {
                // An even chance of a spoken complaint or a random sigh clip; the integer Range
                // excludes its upper bound, so any clip index can be picked.
                if(Utils.Chance(50))
                {
                    m_Physiology.Complain("Apathy", UnityEngine.Random.Range(60f, 80f), 5);
                }
                else
                {
                    Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acSighs[UnityEngine.Random.Range(0, m_acSighs.Length)]);
                }                
            }            
        }
        else
        {            
            if (m_Physiology.BodyTemperature <= m_fBodyTemperatureToTrigger)
            {
                m_fColdTimer += fSeconds;
                if(m_fColdTimer >= m_fHoursColdToStart * 3600f)
                {
                    OnStarted();
                }
            }
            else
            {
                // Example with the 0.5-hour default: 20 cold minutes followed by 10 warm minutes
                // empties the timer.
                m_fColdTimer -= fSeconds*2;
                if(m_fColdTimer < 0)
                {
                    m_fColdTimer = 0;
                }
            }
        }
    }

    public override void OnStarted()
    {
        if (IsActive)
        {
            return;
        }
        base.OnStarted();

        // Resetting here makes healing start fresh and counts only morale gained after onset, even
        // though OnMoraleConsumed also adds while inactive.
        m_fColdTimer = m_fHealTimer = 0;
        m_fMoraleAdded = 0;
        // The state's GameObject is the modifier key, so OnEnded removes this exact entry.
        Player.Instance.GetComponent<InputBasedMovementController>().AddSpeedModifier(gameObject, m_fMovementSpeedMul);
        Player.Instance.Inventory.ApathyMul = m_fMaxCarryWeightMul;
    }

    public override void OnEnded()
    {
        if (!IsActive)
        {
            return;
        }
        base.OnEnded();
        Player.Instance.GetComponent<InputBasedMovementController>().RemoveSpeedModifier(gameObject);
        Player.Instance.Inventory.ApathyMul = 1f;
    }

    /// <summary>
    /// Effects on movement and inventory are not saved, so they are reapplied after loading when
    /// the state was active.
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();
        if (IsActive)
        {
            Player.Instance.GetComponent<InputBasedMovementController>().AddSpeedModifier(gameObject, m_fMovementSpeedMul);
            Player.Instance.Inventory.ApathyMul = m_fMaxCarryWeightMul;
        }
    }

    /// <summary>
    /// An item's morale goes through the same counter as a direct morale event.
    /// </summary>
    public void OnItemConsumed(Item item)
    {
        ItemData data = item.ItemData;
        OnMoraleConsumed(data.Morale);
    }

    public void OnMoraleConsumed(float morale)
    {
        m_fMoraleAdded += morale;
        if(m_fMoraleAdded >= m_fItemMoraleToHeal)
        {
            OnEnded();
        }
    }

    public override string GetSaveData()
    {
        // Fields 3 to 5 follow the base record, for example "Apathy:1:120:0:600:10".
        return base.GetSaveData() + ":" + m_fColdTimer + ":" + m_fHealTimer + ":" + m_fMoraleAdded;
    }

    public override void SetupFromData(string[] data)
    {
        base.SetupFromData(data);
        m_fColdTimer = Utils.GetFloat(data[3]);
        m_fHealTimer = Utils.GetFloat(data[4]);
        m_fMoraleAdded = Utils.GetFloat(data[5]);
    }
}
