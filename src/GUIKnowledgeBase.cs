/*
 * Shows a knowledge base window of help topics loaded from the "KnowledgeBase" resources folder,
 * listed as a vertical column of buttons with the Welcome entry first and the rest ordered by
 * localized title. Topics open either from the list or through TryToShowTopic, which opens a topic
 * only the first time and only when the player has not opted out and no save is loading. A
 * successful open freezes time with a time scale of 0, and Close sets it back to 1. The IDs of
 * topics already shown go into a list that SaveInformation joins with ':' and LoadInformation
 * splits back apart. Game pause events fade the window out and back in through the canvas group
 * alpha in Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Linq;

public class GUIKnowledgeBase : GUIWindow, ISaveManager, IReloadLanguageListener
{
    /// <summary>
    /// Set only by the first Init call; an instance whose Init runs after that skips all of its
    /// setup.
    /// </summary>
    public static GUIKnowledgeBase Instance;
    
    [SerializeField] private TutorialLayoutSlides m_SlideLayout = null;
    [SerializeField] private RectTransform m_rtSubjectListContents = null;
    [SerializeField] private GameObject m_ListButtonPrefab = null;

    [SerializeField] private Michsky.UI.Dark.SwitchManager m_SwitchManager;
    [SerializeField] private ScrollRect m_ScrollRect = null;
    [SerializeField] private RectTransform m_rtContent = null;

    private bool m_bStopShowing = false;

    private CanvasGroup m_Group;
    private bool m_bHide = false;

    private ControllerNavigation m_CN = null;
    /// <summary>
    /// Topic IDs shown at least once. ShowTopic skips duplicates, but LoadInformation appends
    /// without that check.
    /// </summary>
    private List<string> m_sTopicsShown = new List<string>();
    /// <summary>
    /// Last topic opened; ReloadLanguage rebuilds it in the new language, and an empty string means
    /// none has been opened yet.
    /// </summary>
    private string m_sTopicID = "";

    private GameObject m_SelectedOnList = null;
    private Transform m_tTempChild = null;

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    private void Awake()
    {
        m_CN = GetComponent<ControllerNavigation>();
    }

    private void Start()
    {
        GameManager.Instance.OnGamePaused += Hide;
        GameManager.Instance.OnGameUnpaused += Show;
        LocalizedTexts.RegisterListener(this);
    }

    private void Update()
    {
        // Escape closes the window; Update only runs while it is open, and Close always resets
        // the time scale to 1.
        if (Input.GetKeyDown(KeyCode.Escape))
            Close();

        // Alpha moves by 2 per unscaled second, so a full fade takes about half a second even
        // while the time scale is 0. At 60 fps each frame changes it by about 0.033.
        if (m_Group != null)
        {
            if (m_bHide)
            {
                if (m_Group.alpha > 0)
                    m_Group.alpha -= Time.unscaledDeltaTime * 2f;
            }
            else
            {
                if (m_Group.alpha < 1)
                    m_Group.alpha += Time.unscaledDeltaTime * 2f;
            }
        }

        if (ControllerSupport.Instance.IsActive())
        {
            UpdateInput_Controller();
        }
    }

    private void OnDestroy()
    {
        LocalizedTexts.UnregisterListener(this);
    }

    public override void Init()
    {
        base.Init();

        if (Instance == null)
        {
            Instance = this;

            m_Group = GetComponent<CanvasGroup>();
            // Starts invisible; once opened, Update fades it in because m_bHide is false.
            m_Group.alpha = 0f;

            InitAllTopics();

            // Stored as 1 or 0 because PlayerPrefs has no bool type; a missing key keeps the
            // default of false.
            if (PlayerPrefs.HasKey("KnowledgeBase_StopShowing"))
                m_bStopShowing = (PlayerPrefs.GetInt("KnowledgeBase_StopShowing") == 1) ? true : false;

            m_SwitchManager.isOn = m_bStopShowing;
        }
    }

    private void InitAllTopics()
    {
        var height = m_ListButtonPrefab.GetComponent<RectTransform>().rect.height;
        var datas = Resources.LoadAll<KnowledgeBaseData>("KnowledgeBase");
        // SortDatas writes into the same array and returns it, so the loop below sees Welcome at
        // index 0 followed by the titles in order.
        datas = SortDatas(ref datas);

        var prevNav = (ControllerNavigationElement)null;
        for (int i = 0; i < datas.Length; i++)
        {
            var data = datas[i];
            var newButton = Instantiate(m_ListButtonPrefab);
            // The asset name is both the topic ID passed to ShowTopic and the prefix of the
            // "_Title" localization key.
            newButton.name = data.name;
            newButton.transform.SetParent(m_rtSubjectListContents, false);
            // Each button sits one prefab height below the previous one; with a 40-unit prefab,
            // the third button is at y = -80.
            newButton.transform.localPosition = (Vector3.down * i) * height;

            foreach (var tmp in newButton.GetComponentsInChildren<TextMeshProUGUI>())
            {
                tmp.text = LocalizedTexts.Get(data.name + "_Title");
            }

            var btn = newButton.GetComponent<Button>();
            var sTopic = data.name;
            btn.onClick.AddListener(() => { OnTopicSelectedFromList(sTopic); });

            // Buttons are chained up and down for controller navigation, and the first one is
            // marked as the entry point.
            var nav = newButton.AddComponent<ControllerNavigationElement>();
            nav.m_bFirst = i == 0;
            nav.m_bDeselectAllOnConfirm = false;

            if (prevNav)
            {
                prevNav.m_NextDown = nav;
                nav.m_NextUp = prevNav;
            }

            prevNav = nav;
        }

        // Sizes the scroll content to fit every button; 10 topics at 40 units gives 400.
        m_rtSubjectListContents.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height * datas.Length); 
    }

    public void OnTopicSelectedFromList(string sTopicID)
    {
        // Choosing from the list skips the opt-out and already-shown checks that TryToShowTopic
        // applies.
        ShowTopic(sTopicID, false);
    }

    public void TryToShowTopic(string sTopicID)
    {
        // Together these checks let through only a topic never shown before, and only while the
        // opt-out switch is off.
        bool bAlreadyShown = HasShownTopic(sTopicID);
        if (m_bStopShowing  && !bAlreadyShown)
            return;

        if (bAlreadyShown)
            return;

        // Automatic topics are suppressed during a save load; if there is no SaveFileManager
        // instance, this check does not block.
        if (SaveFileManager.Instance && SaveFileManager.IsLoading)
            return;

        ShowTopic(sTopicID, true);
    }

    public void ShowTopic(string sTopicID, bool bFadeIn)
    {
        Debug.Log("GUIKnowledgeBase.ShowTopic(" + sTopicID + ")");

        // The topic counts as shown even if the slide layout fails to initialize it.
        if (!m_sTopicsShown.Contains(sTopicID))
            m_sTopicsShown.Add(sTopicID);

        if (m_SlideLayout.Init(sTopicID))
        {
            // Automatic shows restart the fade from 0; picking from the list while the window is
            // open keeps the current alpha.
            if (bFadeIn)
                m_Group.alpha = 0f;

            Open();
            m_bHide = false;
            // Update reads unscaledDeltaTime, so the fade keeps running while time is frozen here.
            Time.timeScale = 0f;
            m_sTopicID = sTopicID;
            if (!m_CN.enabled)
                m_CN.OnActivated();
        }

        // Keeps the switch in step with the saved opt-out flag each time a topic is requested.
        m_SwitchManager.isOn = m_bStopShowing;
    }

    public void StopShowingAnything(bool b)
    {
        m_bStopShowing = b;
        // Written to PlayerPrefs immediately, so the choice persists even if the game is not
        // saved.
        PlayerPrefs.SetInt("KnowledgeBase_StopShowing", (m_bStopShowing) ? 1 : 0);
    }

    public bool HasShownTopic(string sTopicID)
    {
        return (m_sTopicsShown.Contains(sTopicID)) ? true : false;
    }

    public override void Close()
    {
        base.Close();
        if (m_Group != null)
            m_Group.alpha = 0;
        // If the game is paused, it is unpaused so closing the window resumes play.
        if(GameManager.Instance != null && GameManager.Instance.CurrentGameState == GameState.Paused)
            GameManager.Instance.PauseGame(false);
        Time.timeScale = 1f;
        if(m_CN)
            m_CN.OnDeactivated();
    }

    private void Hide()
    {
        // Ignored while the window is closed; ShowTopic resets m_bHide to false whenever it opens.
        if (IsOpened)
            m_bHide = true;
    }

    private void Show()
    {
        if (IsOpened)
            m_bHide = false;
    }

    /// <summary>
    /// Picks out the asset whose name contains "Welcome", bubble-sorts the rest by localized title,
    /// then writes Welcome at index 0 and the sorted topics after it. This needs exactly one such
    /// asset so that the others fill indices 1 to Length-1.
    /// </summary>
    private KnowledgeBaseData[] SortDatas(ref KnowledgeBaseData[] datas)
    {
        KnowledgeBaseData welcome = null;
        var list = new List<KnowledgeBaseData>();
        for (int i = 0; i < datas.Length; i++)
        {
            if (datas[i].name.Contains("Welcome"))
                welcome = datas[i];
            else
                list.Add(datas[i]);
        }

        // Passes repeat until one makes no swap. For titles C, A, B, pass one gives A, C, B and
        // then A, B, C, and pass two finds nothing to swap.
        bool complete = false;
        while (!complete)
        {
            complete = true;
            for (int i = 0; i < list.Count - 1; i++)
            {
                var compareNext = LocalizedTexts.Get(list[i + 1].name + "_Title");
                var compareThis = LocalizedTexts.Get(list[i].name + "_Title");
                if (compareNext.CompareTo(compareThis) < 0)
                {
                    var temp = list[i];
                    list[i] = list[i+1];
                    list[i + 1] = temp;
                    complete = false;
                }
            }
        }

        datas[0] = welcome;
        for (int i = 0; i < list.Count; i++)
        {
            datas[i + 1] = list[i];
        }

        return datas;
    }

    public void ReloadLanguage()
    {
        // Titles and their sort order depend on the language, so the list is destroyed and built
        // again.
        Utils.DestroyChildrenOf(m_rtSubjectListContents, null);
        InitAllTopics();

        if(m_sTopicID != "")
            m_SlideLayout.Init(m_sTopicID);
    }



    void UpdateInput_Controller()
    {     
        // On a gamepad, X flips the opt-out switch and B closes the window.
        if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_X))
        {
            m_SwitchManager.AnimateSwitch();
        }
        if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_B))
        {
            Close();
        }

        UpdateScrollToSelected(m_ScrollRect);
    }

    /// <summary>
    /// Maps the selected entry's index i among n children to a vertical position of 1 - i/n, where
    /// 1 is the top. The third of 10 children (i = 2) gives 0.8. If no child matches the selection
    /// or its parent, the index stays 0 and the list scrolls to the top.
    /// </summary>
    void UpdateScrollToSelected(ScrollRect scrollRect)
    {
        m_SelectedOnList = EventSystem.current.currentSelectedGameObject;
        if (m_SelectedOnList == null)
            return;

        var posScore = 0;
        for (int i = 0; i < m_rtContent.childCount; i++)
        {
            m_tTempChild = m_rtContent.GetChild(i);
            if (m_tTempChild == m_SelectedOnList.transform || m_tTempChild == m_SelectedOnList.transform.parent)
            {
                posScore = i;
                break;
            }
        }
        var normalizedPos = 1f - Mathf.Clamp01((float)posScore / (float)m_rtContent.childCount);
        scrollRect.normalizedPosition = Vector2.up * normalizedPos;
    }

    public string SaveInformation()
    {
        // ["A", "B"] becomes "A:B"; an empty list gives an empty string.
        var retString = "";
        for (int i = 0; i < m_sTopicsShown.Count; i++)
        {
            retString += m_sTopicsShown[i];
            if (i < m_sTopicsShown.Count - 1)
                retString += ":";
        }
        return retString;
    }

    public void LoadInformation(string info)
    {
        // A single topic has no colon, so it is added whole; an empty string adds nothing.
        if (info.Contains(":"))
        {
            var topics = info.Split(':');
            for (int i = 0; i < topics.Length; i++)
            {
                m_sTopicsShown.Add(topics[i]);
            }
        }
        else
        {
            if (info.Length > 0)
                m_sTopicsShown.Add(info);
        }
    }

    public void PostLoad()
    {
        
    }
}
