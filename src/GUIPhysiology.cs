/*
 * Shows the hunger, hydration and energy bars and a full-screen blackout overlay carrying up to
 * three dream-hint lines. Start and Update set each bar to its value's 0..1 fraction of the
 * maximum. Update also shows or hides the bars when the physiology setting changes. While blacked
 * out or sleeping, the overlay fades to opaque and then the hints fade in one by one after their
 * delays. Otherwise the overlay and hints fade away. SetupDreamHints fills the hint texts and
 * delays this sequence reads, or sets m_iDreamHintID to 1000 to suppress hints.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class GUIPhysiology : MonoBehaviour
{
    [SerializeField]
    private GuiBar _hungerBar;
    [SerializeField]
    private GuiBar _hydrationBar;
    [SerializeField]
    private GuiBar _energyBar;

    [SerializeField]
    private RawImage m_BlackoutOverlay;
    [SerializeField]
    private TextMeshProUGUI[] m_DreamHints;

    private Physiology _physiology; 
    private bool _changeSetting = false;
    /// <summary>
    /// Index of the hint currently fading in. m_DreamHints.Length means all are shown, and 1000
    /// means no hints this time, which also skips the hint fade-out.
    /// </summary>
    private int m_iDreamHintID;
    private Color[] m_DreamHintColors;
    private float[] m_fDelays;

    /// <summary>
    /// Starts true, so if the setting starts false the first Update sees a change and hides the
    /// bars.
    /// </summary>
    private bool _oldPhysiologySetting = true;

    public Action OnFullBlackout { get; set; }

    private void Awake()
    {
        m_DreamHintColors = new Color[m_DreamHints.Length];

        m_fDelays = new float[m_DreamHints.Length];

        for (int i = 0; i < m_DreamHintColors.Length; i++)
        {
            // The chained assignment makes both the stored color and the label transparent white,
            // overriding any color set on the labels.
            m_DreamHintColors[i] = m_DreamHints[i].color = new Color(1f, 1f, 1f, 0f);
            m_fDelays[i] = 0f;
        }
    }
    private void Start()
    {
        _physiology = Player.Instance.Physiology;
        // InverseLerp gives a clamped fraction, so Hunger 30 of MaxHunger 120 fills the bar to
        // 0.25.
        _hungerBar.UpdateValue(Mathf.InverseLerp(0, _physiology.MaxHunger, _physiology.Hunger));
        _hydrationBar.UpdateValue(Mathf.InverseLerp(0, _physiology.MaxHydration, _physiology.Hydration));
        _energyBar.UpdateValue(Mathf.InverseLerp(0, _physiology.MaxEnergy, _physiology.Energy));
    }
    private void Update()
    {
        if (_oldPhysiologySetting != Settings.Instance.Game.physiology)
        {
            _oldPhysiologySetting = Settings.Instance.Game.physiology;
            _changeSetting = true;
        }

        if (Settings.Instance.Game.physiology)
        {
            // While the main menu is open this block is skipped, so bars and overlay freeze.
            // Control then falls through to the disable check below, which acts only when the
            // setting is off.
            if (!GUIManager.Instance || !GUIManager.Instance.MainMenu.IsOpened)
            {
                if (_changeSetting)
                {
                    EnableAllBars(true);

                    _changeSetting = false;
                }
                _hungerBar.UpdateValue(Mathf.InverseLerp(0, _physiology.MaxHunger, _physiology.Hunger));
                _hydrationBar.UpdateValue(Mathf.InverseLerp(0, _physiology.MaxHydration, _physiology.Hydration));
                _energyBar.UpdateValue(Mathf.InverseLerp(0, _physiology.MaxEnergy, _physiology.Energy));

                var _color = m_BlackoutOverlay.color;

                if (_physiology.IsBlackout || _physiology.IsSleeping)  //is fading out
                {
                    if (_color.a < 1.0f)    //fade out to max
                    {
                        // Scaled time at 1.5 per second, so the overlay goes from clear to opaque
                        // in about 0.67 s. The hints use unscaled time.
                        _color.a += Time.smoothDeltaTime * 1.5f;
                        if (_color.a >= 1)
                        {
                            _color.a = 1;
                            // Fires only on the frame alpha reaches 1, and only for blackout, not
                            // sleep. Later frames take the else branch, so it fires once per fade.
                            if (_physiology.IsBlackout)
                                OnFullBlackout?.Invoke();
                        }
                    }
                    else
                    {
                        // The hint sequence starts only once the overlay is fully opaque.
                        if (m_iDreamHintID < m_DreamHints.Length)
                        {
                            // A hint's delay counts down only while it is current. Hint 0 waits
                            // 0.5 s and fades in over about 0.67 s, then hint 1 waits 2.4 s before
                            // fading.
                            if (m_fDelays[m_iDreamHintID] > 0)
                            {
                                m_fDelays[m_iDreamHintID] -= Time.unscaledDeltaTime;
                            }
                            else
                            {
                                m_DreamHintColors[m_iDreamHintID].a += Time.unscaledDeltaTime * 1.5f;
                                // Advances only after alpha passes 1.0, so each hint finishes
                                // fully visible.
                                if(m_DreamHintColors[m_iDreamHintID].a > 1.0f)
                                {
                                    m_iDreamHintID++;
                                }
                                // Every label is rewritten from the stored colors each frame.
                                for (int i = 0; i < m_DreamHints.Length; i++)
                                {
                                    m_DreamHints[i].color = m_DreamHintColors[i];
                                }
                            }
                        }
                    }
                    if (!m_BlackoutOverlay.gameObject.activeSelf)
                        m_BlackoutOverlay.gameObject.SetActive(true);
                }
                else //is fading in
                {
                    // Fading the overlay out uses the same rate of 1.5 per second of scaled time.
                    _color.a -= Time.smoothDeltaTime * 1.5f;
                    if (_color.a <= 0)//Thats completely down
                    {
                        _color.a = 0;
                        // Runs once when the overlay is hidden. It resets every hint to
                        // transparent so the next blackout starts clean.
                        if (m_BlackoutOverlay.gameObject.activeSelf)
                        {
                            m_BlackoutOverlay.gameObject.SetActive(false);
                            for(int i = 0; i < m_DreamHints.Length; i++)
                            {
                                m_DreamHintColors[i].a = 0.0f;
                                m_DreamHints[i].color = m_DreamHintColors[i];
                            }
                        }
                    }
                    else
                    {
                        // While the overlay clears, hints fade at 2 per second, faster than the
                        // overlay. The 1000 sentinel skips this.
                        if(m_iDreamHintID < 1000)
                        {
                            for (int i = 0; i < m_DreamHints.Length; i++)
                            {
                                m_DreamHintColors[i].a -= Time.smoothDeltaTime * 2.0f;
                                m_DreamHints[i].color = m_DreamHintColors[i];
                            }
                        }
                    }
                }

                // Color is a struct, so the edited copy must be assigned back for the change to
                // show.
                m_BlackoutOverlay.color = _color;
                return;
            }
        }

        // Reached when physiology is off or the main menu is open; it hides the bars only after
        // the setting has flipped to off.
        if (_changeSetting && !Settings.Instance.Game.physiology)
        {
            EnableAllBars(false);
            _changeSetting = false;
        }
    }


    private void EnableAllBars(bool b)
    {
        _hungerBar.gameObject.SetActive(b);
        _hydrationBar.gameObject.SetActive(b);
        _energyBar.gameObject.SetActive(b);
    }

    /// <summary>
    /// Sets each bar separately; a later change of the physiology setting overrides this through
    /// EnableAllBars.
    /// </summary>
    public void EnableBars(bool hunger, bool hydration, bool energy)
    {
        _hungerBar.gameObject.SetActive(hunger);
        _hydrationBar.gameObject.SetActive(hydration);
        _energyBar.gameObject.SetActive(energy);
    }

    public void SetBlacknessVisible(bool s)
    {
        // Toggles only the RawImage component, so Update keeps fading its color and toggling its
        // GameObject.
        m_BlackoutOverlay.enabled = s;
    }

    public void SetupDreamHints(bool bLongEnoughToShow)
    {
        if(bLongEnoughToShow)
        {
            // Random.Range with ints excludes the upper bound, so the index runs 0..nHints-1.
            int nHints = LocalizedTexts.GetCount("DreamHint");
            int i = UnityEngine.Random.Range(0, nHints);
            string hintText = LocalizedTexts.Get("DreamHint_" + i);
            if(hintText.Contains("|"))
            {
                string[] parts = hintText.Split('|');
                // Needs exactly three parts. The loop indexes parts by label, so it expects no
                // more than three labels.
                if(parts.Length == 3)
                {
                    for(int iPart = 0; iPart < m_DreamHints.Length; iPart++)
                    {
                        m_DreamHints[iPart].text = parts[iPart];
                        m_DreamHintColors[iPart].a = 0;
                        m_DreamHints[iPart].color = m_DreamHintColors[iPart];
                        if(iPart == 0)
                        {
                            // The first line waits 0.5 s; each later one waits 2.4 s after the
                            // previous line is fully shown.
                            m_fDelays[iPart] = 0.5f;
                        }
                        else
                        {
                            m_fDelays[iPart] = 2.4f;
                        }
                    }
                    m_iDreamHintID = 0;
                }
                else
                {
                    Debug.LogError("DreamHint_" + i + " is invalid.");
                    // An invalid hint logs an error and suppresses hints for this blackout.
                    m_iDreamHintID = 1000;
                }
            }
            else
            {
                Debug.LogError("DreamHint_" + i + " is invalid.");
                m_iDreamHintID = 1000;
            }
        }
        else
        {
            // Too short to show hints: suppress them and clear any visible text.
            m_iDreamHintID = 1000;
            for (int i = 0; i < m_DreamHints.Length; i++)
            {
                m_DreamHintColors[i].a = 0.0f;
                m_DreamHints[i].color = m_DreamHintColors[i];
            }
        }
    }
}
