/*
 * Simulates the player's alcohol addiction. Drinks reported by Physiology raise the alcohol level
 * and the intensity, and they reset the need to drink. Each TimeController tick then removes
 * alcohol, grows the need, and damages or heals the liver depending on the remaining alcohol.
 * Start subscribes to both events, and disabling the component only makes ticks return early. When
 * intensity drops to zero the addiction counts as healed, so OnHealed fires and a quest event is
 * raised.
 */
using System;
using UnityEngine;

public class Alcoholism : MonoBehaviour
{
    [Header("Overall intensity from 0 to 100")]
    [SerializeField] private float m_fIntensity = 50; 

    [Header("Alcohol removal by body per hour.")]
    [SerializeField] private float m_fAlcoholRemovalPerHour = 10;
    [Header("Need to drink increase by intensity")]
    [SerializeField] private AnimationCurve m_cNeedToDrinkOverIntensity;
    [Header("At what alcohol level does liver damage start.")]
    [SerializeField] private AnimationCurve m_cLiverDamageOveralcoholLevel;

    [Header("How fast liver heals if NO alcohol is present (per hour).")]
    [SerializeField] private float m_fLiverHealPerHour = 1;
    [Header("How fast intensity decreases if NO alcohol is present (per hour).")]
    [SerializeField] private float m_fSoberIntensityDecreasePerHour = 1;

    private float m_fAlcoholLevel;
    private float m_fNeedToDrink;
    private float m_fLiverDamage;
    private Player m_Player;
    private Physiology m_Physiology;

    public Action OnHealed { get; set; }

    void Start()
    {
        if(TimeController.Instance)
        {
            TimeController.Instance.OnTimeChanged += OnTimeChanged;
        }
        m_Player = Player.Instance;
        m_Physiology = m_Player.GetComponent<Physiology>();
        m_Physiology.OnItemConsumed += OnItemConsumed;
    }

    private void OnDisable()
    {
        // Clears the flag so other systems do not keep seeing liver damage while ticks are
        // ignored.
        LiverDamageNow = false;
    }

    private void OnTimeChanged(TimeSpan deltaTimeSpan)
    {
        if (!enabled)
        {
            return;
        }
        // If physiology or alcoholism is switched off in settings, the component disables itself,
        // and every later tick stops at the enabled check above.
        if(!SettingsGame.Instance.physiology 
            || !SettingsGame.Instance.alcoholism )
        {
            enabled = false;
            return;
        }

        // Immortality wipes damage and need on every tick but does not return, so the alcohol
        // level and intensity still change below.
        if(CustomModeManager.Instance.GetImmortality)
        {
            LiverDamageNow = false;
            m_fLiverDamage = 0;
            m_fNeedToDrink = 0;
        }

        // A healed addiction does nothing more until a drink raises intensity again, so the healed
        // event below fires only on the tick that crosses zero.
        if(m_fIntensity <= 0)
        {
            return;
        }
        // Spans of three or more whole days are skipped entirely, and so are negative spans below.
        if (deltaTimeSpan.Days > 2)
        {
            return;
        }

        if (m_Physiology.IsSleeping)
        {
            return;
        }

        float fSeconds = (float)deltaTimeSpan.TotalSeconds;
        if (fSeconds < 0f)
        {
            return;
        }
        // Example: a 1800-second tick at 10 per hour removes 5 points.
        float fRemovedAlcohol = fSeconds / 3600f * m_fAlcoholRemovalPerHour;       
        m_fAlcoholLevel -= fRemovedAlcohol;
        m_fAlcoholLevel = Mathf.Clamp(m_fAlcoholLevel, 0f, 100f);

        // Need grows at the curve's per-hour rate for the current intensity, reduced by the
        // alcohol present: at alcohol 50 it grows at half rate, and at 100 it does not grow.
        m_fNeedToDrink += fSeconds/3600f * m_cNeedToDrinkOverIntensity.Evaluate(m_fIntensity) * (1f - m_fAlcoholLevel / 100f);
        m_fNeedToDrink = Mathf.Clamp(m_fNeedToDrink, 0f, 100f);

        // A positive curve value means the current alcohol level harms the liver by that many
        // points per hour.
        float fDamageMul = m_cLiverDamageOveralcoholLevel.Evaluate(m_fAlcoholLevel);
        if (fDamageMul > 0.0f)
        {
            m_fLiverDamage += fSeconds / 3600f * fDamageMul;
            LiverDamageNow = true;
        }
        else
        {
            //healing
            if (m_fAlcoholLevel <= 0)
            {
                // Healing needs the alcohol to be fully gone; a positive level below the damage
                // threshold neither damages nor heals.
                m_fLiverDamage -= fSeconds / 3600f * m_fLiverHealPerHour;
                m_fIntensity -= fSeconds / 3600f * m_fSoberIntensityDecreasePerHour;
                LiverDamageNow = false;
                if (m_fIntensity <= 0f)
                {
                    Debug.Log("----------------- Alcoholism healed!!! -----------------");
                    OnHealed?.Invoke();
                    QuestManager.Instance.OnQuestEvent(Quest.Event.AlcoholismHealed);
                }
            }
            else
            {
                LiverDamageNow = false;
            }
        }       
        // Clamping after the branch lets healing overshoot below zero before it is cut back.
        m_fLiverDamage = Mathf.Clamp(m_fLiverDamage, 0f, 100f);
        m_fIntensity = Mathf.Clamp(m_fIntensity, 0f, 100f);
    }

    private void OnItemConsumed(Item item)
    {
        if(!SettingsGame.Instance.physiology)
        {
            return;
        }
        float fAlcohol = item.ItemData.NutritionValues.Alkohol;
        if (fAlcohol > 0)
        {
            // Alcohol is not capped here; the next tick clamps it to 100. Intensity rises by a
            // tenth of the alcohol, so a drink with 20 alcohol adds 2.
            m_fAlcoholLevel += fAlcohol;
            m_fIntensity += fAlcohol * 0.1f;
            m_fNeedToDrink = 0;
        }
    }

    /// <summary>
    /// Values are stored unclamped; the next processed tick clamps alcohol, need, damage and
    /// intensity.
    /// </summary>
    public void ForceSetup(float fIntensity, float fAlcoholLevel, float fNeedToDrink, float fLiverDamage )
    {
        m_fIntensity = fIntensity;
        m_fAlcoholLevel = fAlcoholLevel;
        m_fNeedToDrink = fNeedToDrink;
        m_fLiverDamage = fLiverDamage;
    }

    public void Reset()
    {
        // Restores intensity 50 and zeroes the rest, but leaves LiverDamageNow unchanged.
        ForceSetup(50, 0, 0, 0);
    }

    public float Intensity
    {
        get
        {
            return m_fIntensity;
        }
    }

    public float AlcoholLevel
    {
        get
        {
            return m_fAlcoholLevel;
        }
    }

    public float NeedToDrink
    {
        get
        {
            return m_fNeedToDrink;
        }
    }

    public float LiverDamage
    {
        get
        {
            return m_fLiverDamage;
        }
    }

    public bool LiverDamageNow
    {
        get;
        private set;
    }

    /// <summary>
    /// True both after healing and after ForceSetup with intensity zero or below.
    /// </summary>
    public bool IsHealed
    {
        get
        {
            return m_fIntensity <= 0f;
        }
    }

    public void ForceLiverDamage(float fAmount)
    {
        m_fLiverDamage = fAmount;
    }
}
