/*
 * Runs the conversation window for one NPC, in Default mode (the NPC's interaction list plus an
 * exit button) or Dialogue mode (generated dialogue lines). OpenForNPC binds m_NPC, opens the
 * window, places the relations marker and speaks a random greeting. Both lists are built from
 * prefabs with click listeners, and each entry is chained to its neighbours for controller
 * navigation that wraps from last to first. A quest panel can take the main panel's place until
 * the quest is accepted or declined. A confirmation modal handles switching to custom rules.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUINPCInteraction : GUIWindow
{
    /// <summary>
    /// The window height is base plus this value for each list button, e.g. 3 interactions plus
    /// exit give 250 + 50 * 4 = 450.
    /// </summary>
    [SerializeField] float m_fWindowHeightBase = 250;
    [SerializeField] float m_fWindowHeightMul = 50;

    [SerializeField] GameObject m_ListButtonPrefab;
    [SerializeField] GameObject m_NPCDialogueButtonPrefab;

    [SerializeField] RectTransform m_rtListContent;

    [SerializeField] TextMeshProUGUI m_NPCName;
    [SerializeField] RectTransform m_rtRelationsMarker;

    [SerializeField] RectTransform m_rtMainWindow;
    [SerializeField] GameObject m_MainWindow;
	[SerializeField] GameObject m_QuestWindow;
	[SerializeField] GameObject m_DialogueWindow;
    [SerializeField] RectTransform m_rtDialogueLinesContent;
    [SerializeField] Image m_MainBkgImage;

    [SerializeField] TextMeshProUGUI m_QuestName;
    [SerializeField] TextMeshProUGUI m_QuestDesc;

    [SerializeField] TextMeshProUGUI m_AttitudeLabel;

    [SerializeField] Michsky.UI.Dark.ModalWindowManager m_ComfirmOwnRules;

	public enum Mode
    {
		Default,
        Dialogue
    }
	private Mode m_iMode;

    /// <summary>
    /// Half the width of the relations bar. OpenForNPC measures it, and until then it is 100.
    /// </summary>
    float m_fRelationsBarWidth = 100;

    Color m_cOriginalLabelColor = Color.white;
    /// <summary>
    /// Counts from 1 down to 0 over one second after AttitudePulse, and Update fades the label from
    /// red back to its original color.
    /// </summary>
    float m_fAttitudePulse = 0;
    private void Start()
    {
        m_cOriginalLabelColor = m_AttitudeLabel.color;
    }

    private void Update()
    {
        // Escape or the EQ action ends the conversation.
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            OnGoodbye();
		}

        // On a gamepad, A accepts and B declines, but only while the quest panel is shown.
        if (ControllerSupport.Instance.IsActive() && m_QuestWindow.activeSelf)
        {
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_A))
                OnQuestAccepted();
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_B))
                OnQuestDecline();
        }

        if (m_fAttitudePulse > 0)
        {
            m_fAttitudePulse -= Time.deltaTime;
            // Clamping to 0 makes the last Lerp return exactly the original label color.
            if (m_fAttitudePulse < 0)
                m_fAttitudePulse = 0;

            m_AttitudeLabel.color = Color.Lerp(m_cOriginalLabelColor, Color.red, m_fAttitudePulse);
        }
    }

    /// <summary>
    /// Only one mode's content is active at a time. bQuitting stops Default mode from calling
    /// OnActivated on nl, which Clear relies on while tearing the list down. Entering Dialogue mode
    /// rebuilds all dialogue lines.
    /// </summary>
    public void SetMode(Mode m, bool bQuitting)
    {
		m_iMode = m;

        m_MainBkgImage.enabled = m == Mode.Default;
        m_rtListContent.gameObject.SetActive( m == Mode.Default );
		m_DialogueWindow.SetActive( m == Mode.Dialogue);
        if (nl != null)
            nl.ClearAllSelections();

		switch (m_iMode)
        {
			case Mode.Default:
                if (!bQuitting)
                {
                    if (nl != null)
                        nl.OnActivated();
				}
            break;

            case Mode.Dialogue:
                RefreshDialogueLines();
                break;
        }

        ControllerSupport.Instance.Lock(0.2f);
    }

	#region Open npc stuff
    private System.Collections.Generic.List<Interaction> m_Interactions;

    private Quest m_SelectedQuest;
    private AINPC m_NPC;
    private bool m_bProposedToAnother;

    public void OpenForNPC(AINPC npc)
    {
        m_NPC = npc;

        Open();

        SetMode(Mode.Default, false);

        // Strips the "_RM" and "_0" parts from the object name to form the localization key, e.g.
        // "Baker_RM" becomes "Baker".
        m_NPCName.text = LocalizedTexts.Get(npc.name.Replace("_RM", "").Replace("_0", ""));

        // The marker moves right from its anchor by relations / 100 times half the bar width, e.g.
        // relations 50 on a 400-wide bar gives 0.5 * 200 = 100.
        m_fRelationsBarWidth = m_rtRelationsMarker.transform.parent.GetComponent<RectTransform>().rect.width * 0.5f;
        float rate = npc.PlayerRelations / 100f;
        m_rtRelationsMarker.anchoredPosition = Vector3.right * rate * m_fRelationsBarWidth;

        RefreshInteractions();

        string sCatString = "";
        if (npc.GetIsWife)
        {
            // The integer Random.Range excludes its upper bound, so wives pick greetings 1–5 and
            // others pick 1–3 for their relations level.
            sCatString = "NPC_Hello_Wife_" + Random.Range(1, 6);
        }
        else
        {
            sCatString = "NPC_Hello_" + m_NPC.GetPlayerRelationsLevel() + "_" + Random.Range(1, 4);
        }

        m_NPC.SpeakAblity.Speak(LocalizedTexts.Get(sCatString));

        // Starts on the main panel, with any quest panel left from before hidden.
        m_MainWindow.SetActive(true);
        m_QuestWindow.SetActive(false);
    }

    public override void StartInit()
    {
        base.StartInit();

        // Before the static GUIRacing instance exists, it is found among the GUIManager's
        // children, inactive ones included.
        if (GUIRacing.Instance)
        {
            GUIRacing.Instance.ShowRaceInfo(null);
        }
        else if (GUIManager.Instance)
        {
            GUIManager.Instance.GetComponentInChildren<GUIRacing>(true).ShowRaceInfo(null);
        }        
    }
    
    public override void Open()
    {
        base.Open();
        // Clear resets to Default mode and removes old buttons before navigation is activated.
        Clear();
        nl.OnActivated();
        // This subscription is paired with the removal in Close, so the handler is added once per
        // Open.
        ControllerSupport.Instance.OnCancelActionEvent += OnGoodbye;
    }

    public override void Close()
    {
        base.Close();
        if (nl)
        {
            nl.OnDeactivated();
        }

        if (GUIRacing.Instance)
        {
            GUIRacing.Instance.ShowRaceInfo(null);
        }

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGoodbye;
            ControllerSupport.Instance.Lock(0.5f);
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        RefreshRelations();
		// Interactions are rebuilt only in Default mode, so a Dialogue-mode refresh keeps the
		// current dialogue lines.
		if (m_iMode == Mode.Default)
		{
			RefreshInteractions();
		}
        nl.OnReactivated();
    }

    public void RefreshRelations()
    {
        float rate = m_NPC.PlayerRelations / 100f;
        m_rtRelationsMarker.anchoredPosition = Vector3.right * rate * m_fRelationsBarWidth;
    }

    /// <summary>
    /// Clear sets Default mode, so rebuilding the interactions also leaves Dialogue mode. The list
    /// children end up in interaction order, with Exit last.
    /// </summary>
    private void RefreshInteractions()
    {
        Clear();

        m_Interactions = m_NPC.GetInteractionList();

        foreach (Interaction i in m_Interactions)
        {
            GameObject newInteraction = Instantiate(m_ListButtonPrefab);
            newInteraction.name = i.Name;
            newInteraction.transform.SetParent(m_rtListContent, false);
            newInteraction.AddComponent<ControllerNavigationElement>();
            newInteraction.transform.Find("Normal/Text").GetComponent<TextMeshProUGUI>().text = i.Name;
            newInteraction.transform.Find("Highlighted/Text").GetComponent<TextMeshProUGUI>().text = i.Name;

            // Each listener gets its own copy of the interaction it belongs to.
            Interaction temp = i;

            newInteraction.GetComponent<Button>().onClick.AddListener(() => { OnInteraction(temp); });
        }

        GameObject goodbye = Instantiate(m_ListButtonPrefab);
        goodbye.name = "Exit";
        goodbye.transform.SetParent(m_rtListContent, false);
        goodbye.AddComponent<ControllerNavigationElement>();
        goodbye.transform.Find("Normal/Text").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get("NPC_Goodbye");
        goodbye.transform.Find("Highlighted/Text").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get("NPC_Goodbye");

        goodbye.GetComponent<Button>().onClick.AddListener(() => { OnGoodbye(); });

        // The +1 is for the Exit button.
        m_rtMainWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_fWindowHeightBase + m_fWindowHeightMul * (m_Interactions.Count + 1));

        // Links each button to its neighbours, wrapping at the ends. With 3 buttons, button 0
        // moves up to 2 and button 2 moves down to 0. Only index 0 is marked first.
        for (int i = 0; i < m_rtListContent.childCount; ++i)
        {
            ControllerNavigationElement buttonNav = m_rtListContent.GetChild(i).GetComponent<ControllerNavigationElement>();
            buttonNav.m_bFirst = i == 0;
			buttonNav.m_bDeselectAllOnConfirm = false;

			int next = i + 1;
            if (next >= m_rtListContent.childCount)
                next = 0;

            int prev = i - 1;
            if (prev < 0)
                prev = m_rtListContent.childCount - 1;

            buttonNav.m_NextDown = m_rtListContent.GetChild(next).GetComponent<ControllerNavigationElement>();
            buttonNav.m_NextUp = m_rtListContent.GetChild(prev).GetComponent<ControllerNavigationElement>();
        }
    }

	/// <summary>
	/// Builds lines in this order: quest lines, wife proposal and flirt, gifts, clothing revert,
	/// unique items, buyback items, general talk, end talk. Lines passed true already hold
	/// localized text, and the others pass a raw key.
	/// </summary>
	private void RefreshDialogueLines()
	{
        Utils.DestroyChildrenOf(m_rtDialogueLinesContent, null);

        // Reset here and set below, then read later by OnFlirt.
        m_bProposedToAnother = false;

        // First add all the dialogue lines from quests
        System.Collections.Generic.List<Quest> QuestList = new System.Collections.Generic.List<Quest>();
		QuestManager.Instance.GetQuestsWithLinesFor(m_NPC.GetMyActualName(), ref QuestList);
		
		foreach (Quest q in QuestList)
		{
			foreach (QuestDialogueLine line in q.DialogueLines)
			{
				AddDialogueLine(
					q.name + "_" + line.m_iAction, false,
					line.m_iAction
				);
			}
		}

        // Check for wife dialogue options
        if (Version.Instance.GetVersionData.EnableWife && m_NPC.CanBeWife)
        {
            // Check if player is currently proposed to someone else
            for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; ++i)
            {
                AINPC npc = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();
                if (npc.GetEngaged)
                {
                    if (npc != m_NPC)
                    {
                        m_bProposedToAnother = true;
                    }
                }
            }

            if (!m_bProposedToAnother)
            {
                Quest q = QuestManager.Instance.GetQuestByName("Romance_" + m_NPC.GetMyActualName());
                
                Quest w = QuestManager.Instance.GetQuestByName("Wedding");

                // A proposal is offered only once this NPC's romance quest is done and the Wedding
                // quest is neither started nor completed.
                if (q.IsCompleted() && !w.IsStarted() && !w.IsCompleted())
                {
                    AddDialogueLine("WifeProposal", false,
                        NPCDialogueLine.Action.WifeProposal);
                }
            }

            // A flirt line, picked from 1–5, is offered to every NPC that can be a wife, whether
            // or not the player is engaged elsewhere.
            AddDialogueLine("Flirt_" + UnityEngine.Random.Range(1, 6), false,
                    NPCDialogueLine.Action.WifeFlirt);
        }

        // Then add the potential gift and "exchange clothing" lines
        foreach (Ingredient ing in m_NPC.PotentialGifts)
		{
			AddDialogueLine(LocalizedTexts.Get("NPC_Give") + ": " + LocalizedTexts.Get(ing._itemData.name), true,
				NPCDialogueLine.Action.Gift, ing._itemData);
		}

        // A dress data name of "NULL" means no dress is set, so the revert line is offered only
        // when one is.
        if (m_NPC.GetDressDataName() != "NULL")
        {
			AddDialogueLine(LocalizedTexts.Get("LadyRevertClothing"), true,
                NPCDialogueLine.Action.RevertClothing);
		}

        // Check for unique items
        foreach (ItemData item in m_NPC.UniqueItems)
		{
			AddDialogueLine(LocalizedTexts.Get("Shop_Buy") + " : " + LocalizedTexts.Get(item.name) +" (" + item.Price + ")", true,
				NPCDialogueLine.Action.BuyUniqueItem, item);
		}

        // Check for buyback items
        foreach (ItemData item in m_NPC.BuybackItems)
		{
            GameObject go = m_NPC.FindBuybackItem(item);

            // A buyback item is offered only while its object exists and is inactive.
            if (go && !go.activeSelf)
            {
                AddDialogueLine(LocalizedTexts.Get("Shop_Buy") + " : " + LocalizedTexts.Get(item.name) + " (" + item.Price + ")", true,
                    NPCDialogueLine.Action.BuybackItem, item);
            }
		}

		// Last but not least, the generic "let's chat" 
		AddDialogueLine("GeneralTalk_" + UnityEngine.Random.Range(1, 6), false, 
            NPCDialogueLine.Action.GeneralTalk);
		
		// EndTalk is always the last line, so navigation wraps from it back to the first line.
		AddDialogueLine("EndTalk", false,
            NPCDialogueLine.Action.EndTalk);

		SetupDialogueLinesForControllerSupport();
    }

	/// <summary>
	/// The button name joins the content and the action. The click passes the line component, so
	/// OnDialogueLine reads its action and item data from it.
	/// </summary>
	private void AddDialogueLine(string sContent, bool bLocalized, 
        NPCDialogueLine.Action action, ItemData itemData = null, string sData = "")
    {
        GameObject newObj = Instantiate(m_NPCDialogueButtonPrefab);
        newObj.name = sContent + "_" + action;
        newObj.transform.SetParent(m_rtDialogueLinesContent, false);

        NPCDialogueLine line = newObj.GetComponent<NPCDialogueLine>();
        line.Setup(sContent, bLocalized, action, itemData, sData);

        newObj.GetComponent<Button>().onClick.AddListener(() => { OnDialogueLine(line); });
    }

	/// <summary>
	/// Links the dialogue lines as a wrapping chain, the same way as the interaction list, then
	/// selects the first line. RefreshDialogueLines always adds GeneralTalk and EndTalk before
	/// calling this.
	/// </summary>
	private void SetupDialogueLinesForControllerSupport()
	{
        for (int i = 0; i < m_rtDialogueLinesContent.childCount; ++i)
        {
            ControllerNavigationElement navElement = m_rtDialogueLinesContent.GetChild(i)
                .GetComponent<ControllerNavigationElement>();

			navElement.m_bDeselectAllOnConfirm = false;

            int next = i + 1;
            if (next >= m_rtDialogueLinesContent.childCount)
                next = 0;

            int prev = i - 1;
            if (prev < 0)
                prev = m_rtDialogueLinesContent.childCount - 1;

            navElement.m_NextDown = m_rtDialogueLinesContent.GetChild(next).GetComponent<ControllerNavigationElement>();
            navElement.m_NextUp = m_rtDialogueLinesContent.GetChild(prev).GetComponent<ControllerNavigationElement>();
        }

        nl.ClearAllSelections();
        nl.RefreshElements();
        nl.Select(m_rtDialogueLinesContent.GetChild(0).GetComponent<ControllerNavigationElement>(), true);
    }

    private void Clear()
    {

        // Calls SetMode with bQuitting true, so navigation is not activated while the list is
        // emptied.
        SetMode(Mode.Default, true);

        m_Interactions = null;
        Utils.DestroyChildrenOf(m_rtListContent, null);

        if (GUIRacing.Instance != null)
        {
            GUIRacing.Instance.ShowRaceInfo(null);
        }
    }
    #endregion

    #region Button events

    private void OnGoodbye()
    {
        Close();
    }

    private void OnInteraction(Interaction i)
    {
        Player.Instance.OnInteraction(i);
    }

	/// <summary>
	/// Dispatches on the line's action. Actions without a case here, such as the quest line
	/// actions, do nothing but the input lock.
	/// </summary>
	private void OnDialogueLine(NPCDialogueLine line)
    {
		switch (line.GetAction())
		{
			case NPCDialogueLine.Action.GeneralTalk:
				m_NPC.GeneralTalk();
				break;

			case NPCDialogueLine.Action.EndTalk:
				// Going back to Default mode also calls OnActivated on nl, since bQuitting is
				// false.
				SetMode(Mode.Default, false);
				break;

			case NPCDialogueLine.Action.Gift:
				m_NPC.OnGiftFromPlayer(line.GetItemData());
				break;

			case NPCDialogueLine.Action.MaxRelationsCheck:
				m_NPC.OnMaxRelationsCheck();
				break;

			case NPCDialogueLine.Action.BuyUniqueItem:
				m_NPC.OnPlayerBuyUniqueItemAttempt(line.GetItemData());
				break;

            case NPCDialogueLine.Action.WifeFlirt:
                OnFlirt();
                break;

            case NPCDialogueLine.Action.WifeProposal:
                OnWifeProposal();
                break;

			case NPCDialogueLine.Action.RevertClothing:
                m_NPC.RevertClothing();
				break;
			
			case NPCDialogueLine.Action.BuybackItem:
				m_NPC.OnBuybackItem(line.GetItemData());
				break;
		}

        ControllerSupport.Instance.Lock(0.25f);
    }

    private void OnFlirt()
    {
        // The heart view opens every time. The jealous reply below comes only if the latest
        // RefreshDialogueLines found another engaged NPC.
        m_NPC.OpenWifeRoadHeart();

        if (m_bProposedToAnother)
        {
            // Say: "no. eh? ... wait, what? someone else??? who??"
            m_NPC.SpeakAblity.Speak(LocalizedTexts.Get("ProposedToAnother_" + UnityEngine.Random.Range(1, 5)));
        }
    }

	private void OnWifeProposal()
    {
        // Both wedding quests are started only if they are not already, and each start is reported
        // to the quest notifier.
        Quest quest = QuestManager.Instance.GetQuestByName("Wedding");
        if (!quest.IsStarted())
        {
            quest.SetStarted();
			GUIQuestNotifier.Instance.OnQuestChanged(quest);
		}

        quest = QuestManager.Instance.GetQuestByName("WeddingReception");
        if (!quest.IsStarted())
        {
            quest.SetStarted();
            GUIQuestNotifier.Instance.OnQuestChanged(quest);
        }

		m_NPC.SetEngaged = true;
        QuestManager.Instance.OnPlayerProposedTo(m_NPC);
        // Rebuilding drops the proposal line, because Wedding now counts as started.
        RefreshDialogueLines();
    }
	#endregion

	#region Show quest/shop/whatever
	/// <summary>
	/// m_SelectedQuest comes from ShowQuest. Refresh rebuilds the interaction list so it matches
	/// the quest's new state.
	/// </summary>
	public void OnQuestAccepted()
    {
        m_SelectedQuest.SetStarted();
        QuestManager.Instance.OnQuestCompletionChange(m_SelectedQuest);

        m_MainWindow.SetActive(true);
        m_QuestWindow.SetActive(false);

        Refresh();

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.Lock(0.25f);
        }

        nl.OnReactivated();
    }

    public void OnQuestDecline()
    {
        m_MainWindow.SetActive(true);
        m_QuestWindow.SetActive(false);

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.Lock(0.25f);
        }

        nl.OnReactivated();
    }

    public void ShowQuest(Quest q)
    {
        // While a quest panel is open, later calls are ignored, so the first quest shown stays
        // until it is accepted or declined.
        if (m_QuestWindow.activeSelf)
            return;

        m_SelectedQuest = q;

        m_MainWindow.SetActive(false);
        m_QuestWindow.SetActive(true);
        m_QuestName.text = LocalizedTexts.Get(q.name + "_Title");
        m_QuestDesc.text = LocalizedTexts.Get(q.name + "_Desc");

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.Lock(0.25f);
        }
    }

    public void ShowMain(bool b)
    {
        m_MainWindow.SetActive(b);
        if (b)
            nl.OnReactivated();
    }
    #endregion

    /// <summary>
    /// Restarts the one-second red fade of the attitude label that Update runs.
    /// </summary>
    public void AttitudePulse()
    {
        m_fAttitudePulse = 1.0f;
    }

    #region own rules >.>
    public void OnOwnRulesChange()
    {
        m_ComfirmOwnRules.ModalWindowIn();
    }

    /// <summary>
    /// Turns on custom mode, closes the modal, shows a confirmation message and closes the whole
    /// window.
    /// </summary>
    public void OnOwnRulesChangeAccepted()
    {
        CustomModeManager.CustomModeActivated = true;

        m_ComfirmOwnRules.ModalWindowOut();

        GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("ChangeToOwnRulesComplete"));

        Close();
    }

    public void OnOwnRulesChangeCanceled()
    {
        m_ComfirmOwnRules.ModalWindowOut();
    }
    #endregion
}
