/*
 * Shows a day or message card over a black screen and then fades both away, as a state machine
 * advanced in Update. A call to PrintDay, AutoFadeOut or Print picks a card, resets the timers and
 * starts DateIn. DateIn fades the card in, Idle holds it for m_fStayTime, and DateOut fades it out
 * and raises OnFadeOoutStarted. BlackOut then fades the black screen and raises OnFadeOoutComplete
 * before ending in None. Until the first of those calls, m_iDayID stays -1 and Update does
 * nothing.
 */
using TMPro;
using UnityEngine;

public class DatePrinter : MonoBehaviour
{

    public enum Phase {DateIn, Idle, DateOut, BlackOut, None}

    public static DatePrinter Instance;

    int m_iDayID = -1;
    /// <summary>
    /// Defaults to DateIn, the first enum value, so IsFading reports true before any card has been
    /// printed.
    /// </summary>
    public Phase m_iPhase;

    float m_fDateFade;
    float m_fBlackFade = 1f;

    [SerializeField]
    float m_fStayTime = 2f;

    float m_fIdleTimer;


    [SerializeField]
    CanvasGroup[] m_Dates;
    [SerializeField]
    CanvasGroup m_BlackScreen;

    public System.Action OnFadeOoutComplete { get; set; }
    public System.Action OnFadeOoutStarted { get; set; }

    void Awake()
    {

        Instance = this;

        foreach (CanvasGroup cg in m_Dates)
        {
            cg.gameObject.SetActive(false);
        }
    }

    void Update()
    {

        if (m_iDayID == -1)
            return;

        float timeDelta = Time.smoothDeltaTime;
        // Clamping the step to 0.1 stops a long frame from skipping most of the fade-in or the
        // hold time.
        if (timeDelta > 0.1f)
            timeDelta = 0.1f;


        switch (m_iPhase)
        {

            default:
                break;

            case Phase.DateIn:

                // The fade starts at -0.5, so with clamped alpha the card stays invisible for
                // about half a second and is fully shown after about 1.5 seconds.
                m_fDateFade += timeDelta;

                if (m_fDateFade >= 1f)
                {
                    m_fDateFade = 1f;
                    m_iPhase = Phase.Idle;
                }

                m_Dates[m_iDayID].alpha = Mathf.Clamp01(m_fDateFade);

                break;

            case Phase.Idle:

                m_fIdleTimer += timeDelta;

                if (m_fIdleTimer >= m_fStayTime)
                {
                    m_iPhase = Phase.DateOut;
                }

                break;

            case Phase.DateOut:

                m_fDateFade -= Time.smoothDeltaTime;


                if (m_fDateFade <= 0f)
                {
                    m_fDateFade = 0f;
                    m_iPhase = Phase.BlackOut;

                    if (OnFadeOoutStarted != null)
                        OnFadeOoutStarted();
                }

                m_Dates[m_iDayID].alpha = m_fDateFade;



                break;

            case Phase.BlackOut:

                m_fBlackFade -= Time.smoothDeltaTime;

                if (m_fBlackFade <= 0f)
                {
                    m_fBlackFade = 0f;
                    m_iPhase = Phase.None;

                    if (OnFadeOoutComplete != null)
                        OnFadeOoutComplete();
                }

                m_BlackScreen.alpha = m_fBlackFade;

                break;
        }
    }

    /// <summary>
    /// dayIndex indexes m_Dates directly, so it must be between 0 and m_Dates.Length - 1.
    /// </summary>
    public void PrintDay(int dayIndex)
    {
        Debug.Log("DatePrinter: " + dayIndex);

        m_iDayID = dayIndex;
        m_iPhase = Phase.DateIn;
        m_fIdleTimer = 0f;
        m_fDateFade = -0.5f;
        m_fBlackFade = 1f;

        m_Dates[m_iDayID].gameObject.SetActive(true);

        m_Dates[m_iDayID].alpha = 0f;
        // The black screen is set fully opaque so the card shows on black until BlackOut fades it.
        m_BlackScreen.alpha = 1f;
    }

    public void AutoFadeOut()
    {
        // Reuses the last card in m_Dates, the same one Print writes text into.
        m_iDayID = m_Dates.Length - 1;
        m_iPhase = Phase.DateIn;
        m_fIdleTimer = 0f;
        m_fDateFade = -0.5f;
        m_fBlackFade = 1f;

        m_Dates[m_iDayID].gameObject.SetActive(true);

        m_Dates[m_iDayID].alpha = 0f;
        m_BlackScreen.alpha = 1f;
    }

    public void Print(string sText)
    {
        m_iDayID = m_Dates.Length - 1;
        m_iPhase = Phase.DateIn;
        m_fIdleTimer = 0f;
        m_fDateFade = -0.5f;
        m_fBlackFade = 1f;

        m_Dates[m_iDayID].gameObject.SetActive(true);

        m_Dates[m_iDayID].alpha = 0f;
        // The text goes into the first TextMeshProUGUI found under the last card.
        m_Dates[m_iDayID].GetComponentInChildren<TextMeshProUGUI>().text = sText;
        m_BlackScreen.alpha = 1f;
    }


    public bool IsFading()
    {
        return (m_iPhase != Phase.None);
    }
}
