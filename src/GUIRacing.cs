/*
 * Race screen overlay with several parts: a fade from the fader's colour, countdown and GO
 * banners, win and loss banners, and a drag-race distance marker. It also has a pre-race info
 * panel that the player accepts or declines. Update only counts timers down and fades alpha, while
 * the public Set and On methods called from race code restart those timers. ShowRaceInfo stores
 * the race and fills the panel. OnRaceAccepted checks that race against the player before handing
 * it to RaceManager.PrepareRace. While the panel is open, gamepad A accepts and B declines.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIRacing : GUIWindow
{
    [SerializeField]
    private Image m_Fader;

    [SerializeField]
    private GameObject m_Countdown;

    [SerializeField]
    private Text m_CountdownValue;

    [SerializeField]
    private GameObject m_Go;

    [SerializeField]
    private CanvasGroup m_GoGroup;

    [SerializeField]
    private CanvasGroup m_PlayerWonGroup;

    [SerializeField]
    private CanvasGroup m_PlayerLostGroup;

    [SerializeField]
    private Text m_GoText;

    [SerializeField]
    private Text m_PlayerWonText;

    [SerializeField]
    private Text m_PlayerLostText;

    [SerializeField]
    private Text m_PlayerTimeText;

    [SerializeField]
    private GameObject m_DragRaceUI;

    [SerializeField]
    private RectTransform m_DragRaceGateRelDistMarker;

    [SerializeField]
    private GameObject m_RaceInfo;

    [SerializeField]
    private TextMeshProUGUI m_Description;

    [SerializeField]
    private TextMeshProUGUI m_Cooldown;

    [SerializeField]
    private TextMeshProUGUI m_EntryFee;

    [SerializeField]
    private TextMeshProUGUI m_Reward;

    [SerializeField]
    private TextMeshProUGUI m_Additionally;

    [SerializeField]
    private GameObject[] m_ItemRewards;
    
    [SerializeField]
    private GameObject m_OpponentCheating;

    [SerializeField]
    private TextMeshProUGUI m_Stimpacks;

    private Color m_cFadeColor = Color.black;
    /// <summary>
    /// The fade timers start above zero, so right after loading Update fades the fader out and
    /// drives both result banners down to zero alpha.
    /// </summary>
    private float m_fFadeTimer = 2.0f;
    private float m_fPlayerWonFade = 4.0f;
    private float m_fPlayerLostFade = 4.0f;
    
    private Race m_Race;

    public static GUIRacing Instance;

    void Awake()
    {
        Instance = this;
        // Keeps the fader's own colour; only its alpha changes afterwards.
        m_cFadeColor = m_Fader.color;
    }

    void Update()
    {
        // Fade
        if(m_fFadeTimer > 0.0f)
        {
            m_fFadeTimer -= Time.deltaTime;
            // Clamping makes the 2 s timer hold full black for the first second and then fade
            // linearly; for example, 0.5 s left gives alpha 0.5.
            m_cFadeColor.a = Mathf.Clamp01(m_fFadeTimer);
            m_Fader.color = m_cFadeColor;

            if(m_fFadeTimer <= 0.0f)
            {
                m_Fader.gameObject.SetActive(false);
            }
        }

        // GO
        if( m_GoGroup.alpha > 0.0f)
        {
            // GO fades over about one second after SetGo(true).
            m_GoGroup.alpha -= Time.deltaTime;
        }

        // Player won
        if(m_fPlayerWonFade > 0.0f)
        {
            m_fPlayerWonFade -= Time.deltaTime;
            // Same shape as the fader: with 4 s, the banner stays full for 3 s and fades during
            // the last second.
            m_PlayerWonGroup.alpha = Mathf.Clamp01(m_fPlayerWonFade);
        }

        if(m_fPlayerLostFade > 0.0f)
        {
            m_fPlayerLostFade -= Time.deltaTime;
            m_PlayerLostGroup.alpha = Mathf.Clamp01(m_fPlayerLostFade);
        }

        if(ControllerSupport.Instance.IsActive() && m_RaceInfo.activeSelf)
        {
            if(ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_A))
            {
                OnRaceAccepted();
            }
            if(ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_B))
            {
                OnRaceDeclined();
            }
        }
    }

    public void InitFade()
    {
        m_fFadeTimer = 2.0f;
        m_cFadeColor.a = 1.0f;
        m_Fader.color = m_cFadeColor;
        m_Fader.gameObject.SetActive(true);

        SetCountdown(false, 0);
        SetGo(false);

        m_PlayerWonText.text = LocalizedTexts.Get("Race_Won");
        m_PlayerLostText.text = LocalizedTexts.Get("Race_Lost");
        m_GoText.text = LocalizedTexts.Get("Race_GO");
    }

    public void SetCountdown(bool b, int iSeconds)
    {
        m_Countdown.SetActive(b);
        m_CountdownValue.text = "" + iSeconds;
    }

    public void SetGo(bool b)
    {
        m_Go.SetActive(b);
        m_GoGroup.alpha = b ? 1.0f : 0.0f;
    }

    public void SetDragRace(bool s)
    {
        m_DragRaceUI.SetActive(s);
    }

    public void SetDragRaceDistMarker(bool s, float fDistNorm)
    {
        m_DragRaceGateRelDistMarker.gameObject.SetActive(s);
        // Moves the marker down from its anchor by up to 230 units; fDistNorm 0.5 puts it 115
        // units down.
        m_DragRaceGateRelDistMarker.anchoredPosition = Vector2.down * fDistNorm * 230.0f;
    }

    public void OnPlayerWon(float fRaceTime)
    {
        m_fPlayerWonFade = 4.0f;
        m_PlayerWonGroup.alpha = 1.0f;
        m_PlayerWonGroup.gameObject.SetActive(true);
        m_PlayerTimeText.text =  Utils.TimeToStringMilisecs(fRaceTime);
    }

    public void OnPlayerLost()
    {
        m_fPlayerLostFade = 4.0f;
        m_PlayerLostGroup.alpha = 1.0f;
        m_PlayerLostGroup.gameObject.SetActive(true);
    }

    public void OnRaceAccepted()
    {
        // The opponent is fetched on every accept, before any of the checks below run.
        AINPC opponent = NPCDelayedBuffer.Instance.GetNPCByName(m_Race.GetNPCName, true).GetComponent<AINPC>();
        // Checks run in order and only the first failing one is spoken; on any failure the panel
        // stays open.
        if(!m_Race.IsPlayerPrepared())
        {
            // Player has not enough stimpacks
            Player.Instance.SpeakAbility.Speak(m_Race.NotReadyTextID);
        }
        else if(m_Race.IsCooldown())
        {
            // Race is cooldown, cannot compete anymore today
            Player.Instance.SpeakAbility.Speak("Racing_Cooldown");
        }
        else if(Player.Instance.GetMoney < m_Race.EntryFee)
        {
            // Player has not enough entry fee
            Player.Instance.SpeakAbility.Speak("Racing_EntryFee");
        }
        else if(!opponent.gameObject.activeSelf)
        {
            // Racer is not activated
            Player.Instance.SpeakAbility.Speak("NPC_Is_Not_Avaiable");
        }
        else
        {
            // All conditions are ok, start race preparing
            m_RaceInfo.SetActive(false);
            RaceManager.Instance.PrepareRace(m_Race);
        }

        // Runs whether or not the race was started.
        if(ControllerSupport.Instance)
            ControllerSupport.Instance.Lock(0.25f);
    }

    public void OnRaceDeclined()
    {
        GUIManager.Instance.GUINPCInteraction.ShowMain(true);
        m_RaceInfo.SetActive(false);

        if(ControllerSupport.Instance)
            ControllerSupport.Instance.Lock(0.25f);
    }

    public void ShowRaceInfo(Race r)
    {
        // Stored before the null test, so passing null both forgets the race and closes the panel.
        m_Race = r;

        if(r == null)
        {
            m_RaceInfo.SetActive(false);
            return;
        }

        // A panel that is already open is not refilled, even though m_Race now points to the new
        // race.
        if(m_RaceInfo.activeSelf)
            return;

        m_RaceInfo.SetActive(true);
        
        m_OpponentCheating.SetActive(r.IsOpponentCheating());
        m_Stimpacks.text = "" + r.GetCheatingItemCount();

        m_Description.text = LocalizedTexts.Get(r.DescriptionTextID);

        if(r.IsCooldown())
        {
            m_Cooldown.enabled = true;
            // Uses the singular Day whenever CooldownDays is at most 1; a value of 3 produces the
            // localized text, then 3, then Days.
            m_Cooldown.text = LocalizedTexts.Get("RaceInfo_Cooldown") + " " + r.CooldownDays + " " 
                                + LocalizedTexts.Get(r.CooldownDays > 1 ? "Days" : "Day") + ".";
        }
        else
        {
            m_Cooldown.enabled = false;
        }

        m_EntryFee.text = "" + r.EntryFee;
        m_Reward.text = "" + r.MoneyReward;

        // Every reward slot is hidden first, then the first ItemRewardsCount are shown. That count
        // must not exceed m_ItemRewards.Length, and each slot needs children named Amount and
        // Icon.
        foreach(GameObject o in m_ItemRewards)
            o.SetActive(false);

        if(r.HasItemRewards())
        {
            m_Additionally.enabled = true;

            for(int i = 0; i < r.ItemRewardsCount; i++)
            {
                var ingr = r.GetItemReward(i);

                m_ItemRewards[i].SetActive(true);

                TextMeshProUGUI amountLabel = m_ItemRewards[i].transform.Find("Amount").GetComponent<TextMeshProUGUI>();
                // The amount is truncated, so 2.7 shows as 2.
                amountLabel.text = "" + (int)ingr._fAmount;

                m_ItemRewards[i].transform.Find("Icon").GetComponent<Image>().sprite = ingr._itemData.Icon;
            }
        }
        else
        {
            m_Additionally.enabled = false;
        }

        ControllerSupport.Instance.Lock(0.25f);
    }
}
