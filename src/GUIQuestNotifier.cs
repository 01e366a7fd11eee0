/*
 * Shows one quest or text notification at a time on a canvas group and queues the rest.
 * OnQuestChanged and OnMessage only add to lists. When idle, Update takes the first queued quest
 * before any message, then fills the labels and plays a sound through the Show methods. It then
 * fades the group in, holds it for m_fStayTime seconds, fades it out and deactivates it. A quest's
 * kind is read only when it reaches the head of the list, so a quest that changes again while
 * waiting is shown in its latest state.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GUIQuestNotifier : MonoBehaviour
{
    enum State
    {
        Idle,
        FadingIn,
        Staying,
        FadingOut
    };

    [SerializeField]
    private CanvasGroup m_Group;

    [SerializeField]
    private TextMeshProUGUI m_Label;

    [SerializeField]
    private TextMeshProUGUI m_QuestTitle;

    [SerializeField]
    private float m_fStayTime = 3.0f;

    [SerializeField]
    private GameObject m_HintJournal;

    [SerializeField]
    private AudioClip m_acCompleted;

    [SerializeField]
    private AudioClip m_acCanceled;

    [SerializeField]
    private AudioClip m_acStarted;

    /// <summary>
    /// Pending quests, each held at most once (see OnQuestChanged); this list is emptied before any
    /// entry of m_sMessages is shown.
    /// </summary>
    private List<Quest> m_QuestQueue = new List<Quest>();
    private List<string> m_sMessages = new List<string>();

    private State m_iState;
    private float m_fTimer;

    /// <summary>
    /// Set in Awake, so it refers to the notifier that woke most recently.
    /// </summary>
    public static GUIQuestNotifier Instance;

    private AudioSource m_AS;

    void Awake()
    {
        Instance = this;

        m_iState = State.Idle;
        // The started, completed and failed sounds play through this component, so the object
        // needs an AudioSource.
        m_AS = GetComponent<AudioSource>();
    }

    void Start()
    {
        // Starts hidden, because ForceAlpha also deactivates the group object when alpha is 0.
        ForceAlpha(0.0f);
    }

    // Update is called once per frame
    void Update()
    {
        switch (m_iState)
        {
            case State.Idle:
                Quest newQuest;
                if (m_QuestQueue.Count > 0)
                {
                    newQuest = m_QuestQueue[0];
                    // Completed takes priority over new, and any quest that is neither is
                    // announced as failed.
                    if (newQuest.IsCompleted())
                    {
                        ShowCompleted(newQuest);
                    }
                    else if (newQuest.IsNew())
                    {
                        ShowStarted(newQuest);
                    }
                    else
                    {
                        ShowFailed(newQuest);
                    }

                    m_QuestQueue.RemoveAt(0);
                }
                else if (m_sMessages.Count > 0)
                {
                    string newMsg = m_sMessages[0];
                    Show(newMsg);
                    m_sMessages.RemoveAt(0);
                }
                break;

            case State.FadingIn:
                // Fades in at 4 alpha per second, so about 0.25 s from 0. smoothDeltaTime follows
                // Time.timeScale, unlike the stay timer.
                m_Group.alpha += Time.smoothDeltaTime * 4.0f;
                if (m_Group.alpha >= 1.0f)
                {
                    m_Group.alpha = 1.0f;
                    m_iState = State.Staying;
                }
                break;

            case State.Staying:
                // Uses unscaled time, so the hold lasts m_fStayTime real seconds (3 by default)
                // even when the game is slowed or paused.
                m_fTimer += Time.unscaledDeltaTime;
                if (m_fTimer >= m_fStayTime)
                {
                    m_iState = State.FadingOut;
                }
                break;

            case State.FadingOut:
                // Fades out at 1 alpha per second, so about one second from full.
                m_Group.alpha -= Time.smoothDeltaTime;
                if (m_Group.alpha <= 0.0f)
                {
                    m_Group.alpha = 0.0f;
                    // The next Show reactivates the group, undoing this.
                    m_Group.gameObject.SetActive(false);
                    m_iState = State.Idle;
                }
                break;
        }
    }

    public void OnQuestChanged(Quest q)
    {
        // A quest that is already waiting is not added twice; messages get no such check.
        if (!m_QuestQueue.Contains(q))
            m_QuestQueue.Add(q);
    }

    public void OnMessage(string sMsg)
    {
        m_sMessages.Add(sMsg);
    }

    void ShowStarted(Quest q)
    {
        m_Label.text = LocalizedTexts.Get("QuestStarted");
        m_AS.PlayOneShot(m_acStarted);
        Show(q);
    }

    void ShowCompleted(Quest q)
    {
        m_Label.text = LocalizedTexts.Get("QuestCompleted");
        
        m_AS.PlayOneShot(m_acCompleted);
        Show(q);
    }

    void ShowFailed(Quest q)
    {
        m_Label.text = LocalizedTexts.Get("QuestFailed");
        
        m_AS.PlayOneShot(m_acCanceled);
        Show(q);
    }

    public void Show(Quest q)
    {
        // m_Label is left as the caller set it, so calling this directly keeps the previous label.
        // The title is looked up under the quest name plus _Title.
        m_QuestTitle.text = LocalizedTexts.Get(q.name + "_Title");

        // The journal hint appears only for quests that are still new.
        m_HintJournal.SetActive(q.IsNew());

        // Restarts the fade-in from the current alpha and resets the hold timer, so a call made in
        // another state cuts the current notification short.
        m_iState = State.FadingIn;
        m_fTimer = 0.0f;

        m_Group.gameObject.SetActive(true);
    }

    public void Show(string sMsg)
    {
        // A plain message clears the label and puts its text in the title field.
        m_Label.text = "";
        m_QuestTitle.text = sMsg;

        m_HintJournal.SetActive(false);

        m_iState = State.FadingIn;
        m_fTimer = 0.0f;

        m_Group.gameObject.SetActive(true);
    }

    public void ForceAlpha(float fAlpha)
    {
        m_Group.alpha = fAlpha;
        // Alpha 0 hides the object entirely; any positive value shows it.
        m_Group.gameObject.SetActive(m_Group.alpha > 0.0f);
    }

    public bool IsReady()
    {
        // True only while idle. Queued items are not counted, so this can be true just before the
        // next Update starts showing one.
        return m_iState == State.Idle;
    }
}
