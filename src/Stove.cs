/*
 * Simulates a stove fire with three phases: cold, starting (lit and waiting for fuel within a time
 * window) and burning on fuel. Game-time callbacks count down the starting window or the burn time
 * and build up ash each burning hour; a full ash pit blocks lighting. Update fades the light,
 * particles, coal glow and fire audio towards the burning state through one fade value. Fire start
 * and end are reported through two optional callbacks, and the burning flag, timers, fade and ash
 * are saved as a colon-separated string.
 */
using UnityEngine;
using System;

public class Stove : MonoBehaviour, ITimeHasChangedListener {
    [SerializeField] private Renderer m_CoalsRenderer;
    [SerializeField] private Renderer[] m_CoalsRenderersEx;
    /// <summary>
    /// Parallel to m_CoalsRenderersEx: the material slot on each renderer that shows the coals.
    /// </summary>
    [SerializeField] private int[] m_CoalsRenderersExMatIDs;

    [SerializeField] private Light m_FireLight;
    [SerializeField] private ParticleSystem m_FireFX;
    [SerializeField] private AudioSource m_FireAudio;
    [SerializeField] private AudioSource m_GeneralAS;
    [SerializeField] private AudioClip[] m_MatchLightClips;

    [Tooltip("How long fire will wait for fuel to start burning (minutes)")]
    [SerializeField] private float m_fDefaultStartTime = 5f;

    [Tooltip("How much burn time will you get after adding one fuel unit (minutes)")]
    [SerializeField] private float m_fBurnTimePerFuelUnit = 15f;

    [Tooltip("Chance of starting the fire (%), 100 = always success")]
    [SerializeField] private int m_iChanceToStartFire = 30;

    [Tooltip("How much ash is generated per hour while burning. 100 is max.")]
    [SerializeField] private float m_fAshesPerBurnHour = 20f;

    [SerializeField] private float m_fFireLightMaxIntensity = 10f;

    [SerializeField] public ItemData AshItemData;

    [SerializeField] private Animator m_acMainDoors;
    [SerializeField] private Animator m_acAshDoors;

    /// <summary>
    /// The hash is computed once so that opening or closing the doors does not hash the parameter
    /// name on each call.
    /// </summary>
    private int _openBoolAnimator = Animator.StringToHash("Open");

    //fire
    private bool m_bBurning;
    private bool m_bStarting;
    private float m_fStartTime;
    private float m_fBurnTime;

    //temp - fire appear/disappear faded
    private float m_fFireFade;

    //coal material
    private Material m_CoalsMaterial;

    //ashes
    //how much of the available space now occupies the ash
    private float m_fAsh;
    /// <summary>
    /// Burning seconds gathered towards the next ash increment.
    /// </summary>
    private float m_fAshTime;

    public float GetBurnTime
    {
        get
        {
            return m_fBurnTime;
        }
    }

    public Action OnFireStartedEvent
    {
        get;
        set;
    }

    public Action OnFireEndedEvent
    {
        get;
        set;
    }

    // Use this for initialization
    void Start ()
    {
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        if(m_CoalsRenderer)
        {
            // The material is cloned so that changing the glow affects only this stove's coals,
            // not other objects that share the material.
            m_CoalsMaterial = new Material(m_CoalsRenderer.material);
            m_CoalsMaterial.name = "CoalsMat_Cloned";
            m_CoalsRenderer.sharedMaterial = m_CoalsMaterial;
        }
        else
        {
            //try multi renderers variant
            if(m_CoalsRenderersEx != null)
            {
                for(int i = 0; i < m_CoalsRenderersEx.Length; ++i)
                {
                    if(m_CoalsMaterial == null)
                    {
                        // Only the first renderer's material is cloned; every listed renderer then
                        // shares this single clone in its given slot.
                        m_CoalsMaterial = new Material(m_CoalsRenderersEx[i].sharedMaterials[m_CoalsRenderersExMatIDs[i]]);
                        m_CoalsMaterial.name = "CoalsMat_Cloned";
                    }
                    Material[] mats = m_CoalsRenderersEx[i].sharedMaterials;
                    mats[m_CoalsRenderersExMatIDs[i]] = m_CoalsMaterial;
                    // The materials array is reassigned as a whole, because Unity applies a
                    // changed array only through the setter.
                    m_CoalsRenderersEx[i].sharedMaterials = mats;
                }
            }
        }

        //set correct fire visuals
        RefreshVisuals();
    }

    void OnDestroy()
    {
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }
	
	// Update is called once per frame
	void Update ()
    {
        // While starting, the fade is held, so the visuals only grow once fuel has turned the fire
        // to burning.
        if (!IsStarting())
        {
            if (IsBurning())
            {
                #region full fade after starting
                //fading visuals
                if (m_fFireFade < 1)
                {
                    // At 0.05 per second a full fade in or out takes about 20 seconds.
                    m_fFireFade += Time.smoothDeltaTime * 0.05f;
                    if (m_fFireFade > 1)
                    {
                        m_fFireFade = 1;
                    }
                    RefreshVisuals();
                }
                #endregion
            }
            else
            {
                #region fade out after extinguish
                if (m_fFireFade > 0)
                {
                    m_fFireFade -= Time.smoothDeltaTime * 0.05f;
                    if (m_fFireFade < 0)
                    {
                        m_fFireFade = 0;
                    }
                    RefreshVisuals();
                }
                #endregion
            }
        }
    }

    public void TimeHasChanged(DateTime currentDateTime)
    {
        if(IsBurning() || IsStarting())
        {
            TimeSpan deltaTime = TimeController.Instance.DeltaTimeSpan;
            float fNextTimeDeltaSeconds = (float)deltaTime.TotalSeconds;

            if (IsBurning())
            {
                m_fBurnTime -= fNextTimeDeltaSeconds;
                // Burn time goes by game time, so large time skips can use up all the fuel in one
                // step.
                if (m_fBurnTime <= 0)
                {
                    OnExtinguished();
                }
                //produce ashes
                m_fAshTime += fNextTimeDeltaSeconds;
                // Ash rises only in whole-hour steps, and any seconds past 3600 are dropped. At 20
                // per hour, 5 burning hours reach the full level of 100.
                if (m_fAshTime >= 60f * 60f)
                {
                    m_fAshTime = 0;
                    m_fAsh += m_fAshesPerBurnHour;
                }
            }
            else if (IsStarting())
            {
                m_fStartTime -= fNextTimeDeltaSeconds;
                // If no fuel arrives before the starting window ends, the fire goes out.
                if (m_fStartTime <= 0)
                {
                    OnExtinguished();
                }
            }
        }
    }

    public void OnStarted()
    {
        m_bStarting = true;
        // The window is configured in minutes and kept in seconds; 5 minutes become 300.
        m_fStartTime = m_fDefaultStartTime * 60f; //in minutes
        m_fBurnTime = 0;

        if (OnFireStartedEvent != null)
        {
            OnFireStartedEvent();
        }
    }

    /// <summary>
    /// The state is reset before the ended callback runs, so listeners see a cold stove. The fade
    /// is left alone so that Update can fade the visuals out.
    /// </summary>
    private void OnExtinguished()
    {
        m_bBurning = false;
        m_fBurnTime = 0;
        m_bStarting = false;
        m_fStartTime = 0;

        if (OnFireEndedEvent != null)
        {
            OnFireEndedEvent();
        }
    }

    public void RefreshVisuals()
    {
        if (m_FireLight != null)
        {
            m_FireLight.intensity = m_fFireFade * m_fFireLightMaxIntensity;
        }

        if (m_FireFX != null)
        {
            ParticleSystem.EmissionModule emission = m_FireFX.emission;
            // At full fade, particles are emitted at 2 per second, and emission is switched off at
            // zero.
            emission.rateOverTime = m_fFireFade * 2f;
            emission.enabled = m_fFireFade > 0f;
        }

        if (m_CoalsMaterial != null)
        {
            m_CoalsMaterial.SetColor("_EmissionColor", Color.white * m_fFireFade);
        }

        if(m_FireAudio != null)
        {
            m_FireAudio.volume = m_fFireFade;
            m_FireAudio.enabled = m_fFireFade > 0f;
        }
    }

    public void ExtinguishNow()
    {
        OnExtinguished();
        // Unlike OnExtinguished, this drops the visuals at once instead of fading them.
        m_fFireFade = 0;
        RefreshVisuals();
    }

    public bool TryToStartFire()
    {
        m_GeneralAS.PlayOneShot(m_MatchLightClips[UnityEngine.Random.Range(0, m_MatchLightClips.Length)]);

        // The chance is rolled after the match sound has played, so every attempt is heard even
        // when it fails.
        if (Utils.Chance(m_iChanceToStartFire))
        {
            OnStarted();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fuel is accepted only while starting or burning; it moves a starting fire to burning. 2
    /// units at 15 minutes each add 1800 seconds.
    /// </summary>
    public void AddFuel(float fAmount)
    {
        if (CanAddFuel())
        {
            m_bStarting = false;
            m_bBurning = true;
            m_fBurnTime += fAmount * m_fBurnTimePerFuelUnit * 60f; //in minutes
        }
    }

    public void RemoveAsh()
    {
        m_fAsh = 0;
    }

    public string GetBurnStats()
    {
        if (IsBurning())
        {
            return LocalizedTexts.Get("Stove_Burning") + "\n" + Utils.TimeToStringHM(m_fBurnTime);
        }
        else
        {
            if (IsStarting())
            {
                return LocalizedTexts.Get("Stove_Starting") + "\n" + Utils.TimeToStringHM(m_fStartTime);
            }
            else
            {
                return LocalizedTexts.Get("Stove_Cold");
            }
        }
    }

    public void SetMainDoorOpen(bool bOpen)
    {
        if(m_acMainDoors)
        {
            m_acMainDoors.SetBool(_openBoolAnimator, bOpen);
        }
    }

    public void SetAshDoorOpen(bool bOpen)
    {
        if(m_acAshDoors)
        {
            m_acAshDoors.SetBool(_openBoolAnimator, bOpen);
        }
    }

    public float GetTemperature()
    {
        return 20;
    }

    public float GetFirelightIntensityNorm()
    {
        // Scales the intensity by 0.1, so with the default maximum of 10 full brightness maps to
        // 1.
        return m_FireLight.intensity * 0.1f;
    }

    public bool CanStart()
    {
        // Lighting needs a cold stove with the ash level below 100.
        return !IsFullOfAsh() && !IsStarting() && !IsBurning();
    }

    public bool CanAddFuel()
    {
        return IsStarting() || IsBurning();
    }

    public bool IsStarting()
    {
        return m_bStarting;
    }

    public bool IsBurning()
    {
        return m_bBurning;
    }

    public bool IsFullOfAsh()
    {
        return m_fAsh >= 100;
    }

    public string GetSaveData()
    {
        string data = "";

        // Format: burning flag 1 or 0, burn time, fade, ash level and ash timer, separated by
        // colons; the starting flag and its timer are not written.
        data += (m_bBurning ? "1" : "0") + ":";
        data += m_fBurnTime + ":";
        data += m_fFireFade + ":";
        data += m_fAsh + ":";
        data += m_fAshTime;

        return data;
    }

    public void SetupFromData(string sData)
    {
        // Fields are read by position in the order GetSaveData writes them.
        string[] split = sData.Split(':');

        m_bBurning = split[0] == "1";
        m_fBurnTime = Utils.GetFloat(split[1]);
        m_fFireFade = Utils.GetFloat(split[2]);
        m_fAsh = Utils.GetFloat(split[3]);
        m_fAshTime = Utils.GetFloat(split[4]);
    }

}
