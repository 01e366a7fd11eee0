/*
 * Shows a quest log window with a detail panel for the selected quest and the player's date, time,
 * money, age and morality. Its scrolling list holds rows for started top-level quests, each
 * followed by its started or completed sub-quests when expanded, then rows for completed top-level
 * quests. Refresh destroys and rebuilds every row, so the selection is kept as a Quest and its new
 * row is looked up again after each rebuild. Mouse clicks, hovering and gamepad navigation all
 * lead to OnQuestClicked, which marks the row and redraws the detail panel. Open subscribes to the
 * gamepad confirm and cancel events, and Close removes them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIQuestLog : GUIWindow {
    [SerializeField]
    GameObject m_QuestLogLinePrefab;
    [SerializeField]
    RectTransform m_rtListContent;
    [SerializeField]
    GameObject m_Info;
    [SerializeField]
    TextMeshProUGUI m_InfoDescription;
    [SerializeField]
    TextMeshProUGUI m_Date;
    [SerializeField]
    TextMeshProUGUI m_Time;
    [SerializeField]
    TextMeshProUGUI m_Money;
    [SerializeField]
    TextMeshProUGUI m_Age;
    [SerializeField]
    RectTransform m_rtMoralityMarker;
    [SerializeField]
    GameObject m_ShowOnMap;
    [SerializeField]
    GameObject m_ShowHelp;
    [SerializeField]
    GameObject m_Expand;
    [SerializeField]
    GameObject m_Collapse;
    [SerializeField]
    ScrollRect m_ScrollRect;

    QuestManager m_QM;
    /// <summary>
    /// Half the morality bar's width; RefreshPlayerStats overwrites it before it is used.
    /// </summary>
    float m_fMoralityBarWidth = 100.0f;
    /// <summary>
    /// Rows in creation order, which is also their child order under the list content and the
    /// gamepad navigation order.
    /// </summary>
    List<GUIQuestLogLine> m_Lines = new List<GUIQuestLogLine>();
    GUIQuestLogLine m_HoveredLine;
    Quest m_SelectedQuest;
    /// <summary>
    /// Scratch fields reused by UpdateScrollToSelected on each frame.
    /// </summary>
    GameObject m_SelectedOnList;
    Transform m_tTempChild;

    void Start() {
        m_QM = QuestManager.Instance;

        Refresh();
    }

    /// <summary>
    /// Does nothing while the game is paused. Otherwise it updates the hover state and the clock
    /// every frame, and with a gamepad active it handles the X and Y shortcuts and keeps the
    /// selected row scrolled into view.
    /// </summary>
    void Update() {
        if (GameManager.Instance.CurrentGameState == GameState.Paused) { 
            return; 
        }

        CheckForHoveredQuestLine();

        RefreshTime();

        if (ControllerSupport.Instance.IsActive()) {
            if (m_SelectedQuest != null) {
                if (ControllerSupport.Instance.IsButtonUp(ControllerSupport.Button.Gamepad_X)) {
                    OnShowOnMap();
                }
                if (ControllerSupport.Instance.IsButtonUp(ControllerSupport.Button.Gamepad_Y)) {
                    OnShowHelp();
                }

                UpdateScrollToSelected(m_ScrollRect);
            }
        }
    }

    /// <summary>
    /// Rebuilds every row from the quest manager, started quests first, then completed ones.
    /// Sub-quests are skipped at top level because they appear only under an expanded parent.
    /// Navigation links are set last because they need the final row list.
    /// </summary>
    public override void Refresh() {
        Clear();

        // Refresh can run from Open before Start has cached the manager.
        if (m_QM == null) {
            m_QM = QuestManager.Instance;
        }

        List<Quest> iQuests = new List<Quest>();
        m_QM.GetStartedQuests(ref iQuests);
        for (int i = 0; i < iQuests.Count; ++i) {
            if (!iQuests[i].IsSubQuest()) {
                AddMainQuestLine(iQuests[i]);
            }
        }

        // The same list is reused, so it is emptied before the completed quests are collected.
        iQuests.Clear();
        m_QM.GetCompletedQuests(ref iQuests);
        for (int i = 0; i < iQuests.Count; ++i) {
            if (!iQuests[i].IsSubQuest()) {
                AddCompletedQuestLine(iQuests[i]);
            }
        }

        SetupControllerNavigation();
    }

    public override void Open() {
        base.Open();

        Refresh();
        RefreshQuestInfo();
        RefreshPlayerStats();

        // A top-level quest that has since been completed loses the selection. Any other selected
        // quest has its new row reselected if it is listed; a sub-quest under a collapsed parent
        // has no row, so it stays selected without a highlight.
        if (m_SelectedQuest != null) {
            if (m_SelectedQuest.IsCompleted() && !m_SelectedQuest.IsSubQuest()) {
                m_SelectedQuest = null;
                ClearLineSelection();
                RefreshQuestInfo();
            }
            else {
                GUIQuestLogLine line = GetLineByQuest(m_SelectedQuest);
                if (line) {
                    OnQuestClicked(line);
                }
            }
        }

        nl.OnActivated();

        ControllerSupport.Instance.OnConfirmActionEvent += OnGamepadConfirm;
        ControllerSupport.Instance.OnCancelActionEvent += Close;
    }

    public override void Close() {
        base.Close();

        if (nl) {
            nl.ClearAllSelections();

            ControllerSupport.Instance.OnConfirmActionEvent -= OnGamepadConfirm;
            ControllerSupport.Instance.OnCancelActionEvent -= Close;
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the list is emptied at once so lookups no
    /// longer find the old rows.
    /// </summary>
    void Clear() {
        m_HoveredLine = null;

        for (int i = 0; i < m_Lines.Count; ++i) {
            Destroy(m_Lines[i].gameObject);
        }
        m_Lines.Clear();
    }

    /// <summary>
    /// The row is parented without keeping its world position, so it follows the list's layout. Its
    /// click and expand handlers capture this row, which is valid only until the next Refresh.
    /// </summary>
    void AddMainQuestLine(Quest quest) {
        GameObject goLine = Instantiate(m_QuestLogLinePrefab);
        goLine.name = quest.name;
        goLine.transform.SetParent(m_rtListContent, false);
        RectTransform rt = goLine.GetComponent<RectTransform>();

        GUIQuestLogLine qline = goLine.GetComponent<GUIQuestLogLine>();
        qline.Setup(quest, 0);
        m_Lines.Add(qline);

        goLine.GetComponent<Button>().onClick.AddListener(() => OnQuestClicked(qline));
        qline.ExpandButton.onClick.AddListener(() => OnQuestExpansionClicked(qline));

        // Only started or completed sub-quests are listed, recursively through AddSubQuestLine
        // starting at depth 1.
        if (quest.IsExpanded()) {
            for (int i = 0; i < quest.GetSubQuestCount(); ++i) {
                Quest subQuest = quest.GetSubQuest(i);
                if (subQuest.IsStarted() || subQuest.IsCompleted()) {
                    AddSubQuestLine(subQuest, quest, rt, 1);
                }
            }
        }
    }

    /// <summary>
    /// Completed rows get grey, non-expandable styling and never list sub-quests.
    /// </summary>
    void AddCompletedQuestLine(Quest quest) {
        GameObject goLine = Instantiate(m_QuestLogLinePrefab);
        goLine.name = quest.name;
        goLine.transform.SetParent(m_rtListContent, false);
        RectTransform rt = goLine.GetComponent<RectTransform>();

        GUIQuestLogLine qline = goLine.GetComponent<GUIQuestLogLine>();
        qline.SetupCompleted(quest);
        m_Lines.Add(qline);

        goLine.GetComponent<Button>().onClick.AddListener(() => OnQuestClicked(qline));
        qline.ExpandButton.onClick.AddListener(() => OnQuestExpansionClicked(qline));
    }

    /// <summary>
    /// Recurses through expanded sub-quests, adding one to the depth per level, so rows appear
    /// depth-first right after their parent.
    /// </summary>
    void AddSubQuestLine(Quest quest, Quest parentQuest, RectTransform parentRT, int iLevel) {
        GameObject goLine = Instantiate(m_QuestLogLinePrefab);
        goLine.name = quest.name;
        goLine.transform.SetParent(m_rtListContent, false);
        RectTransform rt = goLine.GetComponent<RectTransform>();

        GUIQuestLogLine qline = goLine.GetComponent<GUIQuestLogLine>();
        qline.Setup(quest, iLevel);
        m_Lines.Add(qline);

        goLine.GetComponent<Button>().onClick.AddListener(() => OnQuestClicked(qline));
        qline.ExpandButton.onClick.AddListener(() => OnQuestExpansionClicked(qline));

        if (quest.IsExpanded()) {
            for (int i = 0; i < quest.GetSubQuestCount(); ++i) {
                Quest subQuest = quest.GetSubQuest(i);
                if (subQuest.IsStarted() || subQuest.IsCompleted()) {
                    AddSubQuestLine(subQuest, quest, rt, iLevel + 1);
                }
            }
        }
    }

    /// <summary>
    /// Selection is exclusive: every row is cleared before this one is marked. The quest is stored
    /// rather than the row because rows are replaced on each Refresh.
    /// </summary>
    public void OnQuestClicked(GUIQuestLogLine line) {
        if (GameManager.Instance.CurrentGameState == GameState.Paused) { 
            return; 
        }

        ClearLineSelection();
        line.SetSelected(true);
        m_SelectedQuest = line.GetQuest();
        RefreshQuestInfo();

        nl.RefreshElements();
        nl.Select(line.GetComponent<ControllerNavigationElement>(), false);
    }

    /// <summary>
    /// Toggling expansion rebuilds the list and destroys the row passed in, so the quest is used to
    /// find its replacement and select it. A quest without sub-quests is only selected.
    /// </summary>
    public void OnQuestExpansionClicked(GUIQuestLogLine line) {
        if (GameManager.Instance.CurrentGameState == GameState.Paused) { 
            return; 
        }

        Quest quest = line.GetQuest();
        if (quest.GetSubQuestCount() > 0) {
            quest.SetNew(false);
            quest.ToggleExpansion();
            Refresh();
        }

        line = GetLineByQuest(quest);
        OnQuestClicked(line);
    }

    /// <summary>
    /// m_ShowOnMap is active only when RefreshQuestInfo found a map marker name for the selected
    /// quest.
    /// </summary>
    public void OnShowOnMap() { 
        if (GameManager.Instance.CurrentGameState == GameState.Paused) { 
            return; 
        }

        if (m_ShowOnMap.activeSelf) {
            Close();
            GUIManager.Instance.Map.ShowMarker(m_SelectedQuest.MapMarkerName);
        }
    }

    /// <summary>
    /// The window closes either way; the help topic opens only when the help button is shown and a
    /// quest is selected.
    /// </summary>
    public void OnShowHelp() {
        if (GameManager.Instance.CurrentGameState == GameState.Paused) { 
            return; 
        }

        if (m_ShowHelp.activeSelf && m_SelectedQuest != null) {
            Close();
            GUIKnowledgeBase.Instance.ShowTopic(m_SelectedQuest.HelpTopic.name, true);
        }
        else {
            Close();
        }
    }

    /// <summary>
    /// Acts only when the selected quest is collapsed, and OnCollapse handles the opposite case.
    /// Both reselect the quest's row afterwards because Refresh replaced it.
    /// </summary>
    public void OnExpand() {
        if (GameManager.Instance.CurrentGameState == GameState.Paused) { 
            return; 
        }

        if (m_SelectedQuest == null) {
            return;
        }
        if (m_SelectedQuest.IsExpanded()) {
            return;
        }
        if (m_SelectedQuest.GetSubQuestCount() > 0) {
            m_SelectedQuest.SetNew(false);
            m_SelectedQuest.ToggleExpansion();
            Refresh();
        }

        GUIQuestLogLine line = GetLineByQuest(m_SelectedQuest);
        OnQuestClicked(line);
    }

    public void OnCollapse() {
        if (GameManager.Instance.CurrentGameState == GameState.Paused) { 
            return; 
        }

        if (m_SelectedQuest == null) {
            return;
        }
        if (!m_SelectedQuest.IsExpanded()) {
            return;
        }
        if (m_SelectedQuest.GetSubQuestCount() > 0) {
            m_SelectedQuest.SetNew(false);
            m_SelectedQuest.ToggleExpansion();
            Refresh();
        }

        GUIQuestLogLine line = GetLineByQuest(m_SelectedQuest);
        OnQuestClicked(line);
    }

    void ClearLineSelection() {
        foreach (GUIQuestLogLine line in m_Lines) {
            line.SetSelected(false);
        }
    }

    /// <summary>
    /// Linear search that returns the first row bound to q, or null when the quest has no row, e.g.
    /// a sub-quest of a collapsed parent.
    /// </summary>
    GUIQuestLogLine GetLineByQuest(Quest q) {
        foreach (GUIQuestLogLine line in m_Lines) {
            if (line.GetQuest() == q) {
                return line;
            }
        }
        return null;
    }

    /// <summary>
    /// With a gamepad, the hovered row is the one the event system has selected; otherwise the UI
    /// is raycast at the mouse and the first hit carrying a row wins. On each frame, the hovered
    /// row's quest loses its new mark.
    /// </summary>
    void CheckForHoveredQuestLine() {
        m_HoveredLine = null;
        if (ControllerSupport.Instance.IsActive()) {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject) {
                GUIQuestLogLine hoveredLine = EventSystem.current.currentSelectedGameObject.GetComponent<GUIQuestLogLine>();
                if (hoveredLine && hoveredLine) {
                    m_HoveredLine = hoveredLine;
                    m_HoveredLine.OnHovered();
                }
            }
        }
        else { 
            PointerEventData eventData = new PointerEventData(EventSystem.current) { pointerId = -1 };
            eventData.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);

            for (int i = 0; i < raycastResults.Count; ++i) {
                GUIQuestLogLine line = raycastResults[i].gameObject.GetComponent<GUIQuestLogLine>();
                if (line) {
                    m_HoveredLine = line;
                    m_HoveredLine.OnHovered();
                    break;
                }
            }
        }
    }

    void RefreshTime() {
        m_Date.text = TimeController.Instance.GetCurrentDateName();
        m_Time.text = TimeController.Instance.GetCurrentTimeName();
    }

    /// <summary>
    /// Builds the description in steps: the localized text, then quotes around it and the giver's
    /// name when there is one, then the quest stats for unfinished quests. For completed quests, a
    /// specific or generic completion text is put in front.
    /// </summary>
    void RefreshQuestInfo() {
        if (m_SelectedQuest != null) {
            m_Info.SetActive(true);

            m_InfoDescription.text = LocalizedTexts.Get(m_SelectedQuest.name + "_Desc");

            string npcGiverName = m_SelectedQuest.GetNPCGiverName();
            if (npcGiverName != "") {
                m_InfoDescription.text = "\"" + m_InfoDescription.text + "\"<br><br>";
                m_InfoDescription.text += LocalizedTexts.Get(npcGiverName);
            }

            if (!m_SelectedQuest.IsCompleted()) {
                m_InfoDescription.text += "<br><br>" + m_SelectedQuest.GetStats();
            }

            if (m_SelectedQuest.IsCompleted()) {
                if (LocalizedTexts.Has(m_SelectedQuest.name + "_Comp")) {
                    m_InfoDescription.text = LocalizedTexts.Get(m_SelectedQuest.name + "_Comp") + "<br><br>" +
                        m_InfoDescription.text;
                }
                else {
                    m_InfoDescription.text = LocalizedTexts.Get("QuestCompleted_Desc") + "<br><br>" + m_InfoDescription.text;
                }
            }

            // Expand and collapse buttons show only for an unfinished quest with sub-quests, one
            // or the other depending on its expansion state; otherwise both are hidden.
            m_ShowOnMap.SetActive(m_SelectedQuest.MapMarkerName != "");
            m_ShowHelp.SetActive(m_SelectedQuest.HelpTopic != null);
            if (m_SelectedQuest.IsCompleted()) {
                m_Expand.SetActive(false);
                m_Collapse.SetActive(false);
            }
            else if(m_SelectedQuest.HasSubquests()) {
                m_Expand.SetActive(!m_SelectedQuest.IsExpanded());
                m_Collapse.SetActive(m_SelectedQuest.IsExpanded());
            }
            else {
                m_Expand.SetActive(false);
                m_Collapse.SetActive(false);
            }
        }
        else {
            m_Info.SetActive(false);
        }

        // Forces layout now so the panel's size matches the new text in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_Info.GetComponent<RectTransform>());
    }

    void RefreshPlayerStats() {
        // The marker is offset by the normalized morality level times half the parent's width;
        // e.g. a 200-wide bar and a level of 0.5 put it 50 units right of its anchor.
        m_fMoralityBarWidth = ((RectTransform)m_rtMoralityMarker.transform.parent).GetComponent<RectTransform>().rect.width * 0.5f;

        m_Date.text = TimeController.Instance.GetCurrentDateName();
        m_Time.text = TimeController.Instance.GetCurrentTimeName();
        m_Money.text = "" + Player.Instance.GetMoney;

        m_Age.text = LocalizedTexts.Get("Age") + ": " + Player.Instance.Physiology.Age;
        m_rtMoralityMarker.anchoredPosition = Vector3.right * MoralitySystem.Instance.GetMoralityLevelNorm() * m_fMoralityBarWidth;
    }

    /// <summary>
    /// Links rows in a ring: with three rows, down from row 2 goes to row 0 and up from row 0 goes
    /// to row 2. Only the first row is flagged as first, and selecting a row by gamepad calls
    /// OnQuestClicked for it.
    /// </summary>
    void SetupControllerNavigation() {
        for (int i = 0; i < m_Lines.Count; ++i) {
            GUIQuestLogLine line = m_Lines[i];
            ControllerNavigationElement nav = line.GetComponent<ControllerNavigationElement>();
            nav.m_bDeselectAllOnConfirm = false;

            int iNext = i + 1;
            if (iNext >= m_Lines.Count) {
                iNext = 0;
            }
            int iPrev = i - 1;
            if (iPrev < 0) {
                iPrev = m_Lines.Count - 1;
            }

            ControllerNavigationElement next = m_Lines[iNext].GetComponent<ControllerNavigationElement>();
            ControllerNavigationElement prev = m_Lines[iPrev].GetComponent<ControllerNavigationElement>();

            nav.m_NextDown = next;
            nav.m_NextUp = prev;

            if (i == 0) {
                nav.m_bFirst = true;
            }

            nav.OnSelectEvent += () => OnQuestClicked(line);
        }
    }

    /// <summary>
    /// For an unfinished selected quest, confirm toggles expansion, then looks up the rebuilt row
    /// so the gamepad selection moves to the live object.
    /// </summary>
    void OnGamepadConfirm() {
        if (m_SelectedQuest != null && !m_SelectedQuest.IsCompleted()) {
            GUIQuestLogLine line = GetLineByQuest(m_SelectedQuest);
            if (line != null) {
                OnQuestExpansionClicked(line);
                line = GetLineByQuest(m_SelectedQuest);
                nl.RefreshElements();
                nl.Select(line.GetComponent<ControllerNavigationElement>(), true);
            }
        }
    }

    /// <summary>
    /// Maps the selected row's position in the list to a vertical scroll position, with 1 at the
    /// top and 0 at the bottom. The selected object may be the row itself or a child of it.
    /// </summary>
    void UpdateScrollToSelected(ScrollRect scrollRect) {
        m_SelectedOnList = EventSystem.current.currentSelectedGameObject;
        if (m_SelectedOnList == null) { 
            return; 
        }
        int iChild = 0;
        for (int i = 0; i < m_rtListContent.childCount; ++i) {
            m_tTempChild = m_rtListContent.GetChild(i);
            if (m_tTempChild == m_SelectedOnList.transform || m_tTempChild == m_SelectedOnList.transform.parent) {
                iChild = i;
                break;
            }
        }

        // E.g. five children with the third selected give 1 - 2/4 = 0.5, the middle of the list.
        // With one child or none, and when no child matches and the index stays 0, the list
        // scrolls to the top.
        float fNorm = m_rtListContent.childCount > 1 ? 1.0f - Mathf.Clamp01(iChild / ((float)m_rtListContent.childCount-1)) : 1.0f;
        scrollRect.normalizedPosition = Vector2.up * fNorm;
    }
}
