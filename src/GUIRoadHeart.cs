using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Shows the NPC info stored in the associated Ain NPC
/// also : shows the global romance quest progress
/// </summary>
public class GUIRoadHeart : GUIWindow
{
    #region member variables

    // the close X button of the GUI
    [UnityEngine.SerializeField]
    private Button _closeButton;

    // the array of known wife quests (1 per NPC)
    [UnityEngine.SerializeField]
    private WifeQuestInfo[] _wifeQuestInfos;

    // the floating QuestInfo
    [UnityEngine.SerializeField]
    private GUITrapInfo _infoGUI;


    // the hints panel on the right of the gui

    // The hint for the current NPC
    [UnityEngine.SerializeField]
    private GameObject m_Hint_Proposal;

    // The hint for the wedding world quest
    [UnityEngine.SerializeField]
    private GameObject m_Hint_Wedding;

    // The hint for the friendzone
    [UnityEngine.SerializeField]
    private GameObject m_Hint_FriendZone;

    // The name of the NPC lady
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_LadyName;

    // the perks of the lady when accepted
    [UnityEngine.SerializeField]
    private GameObject m_PerksAll;
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_Perks;

    // the additional perks of the lady when accepted
    [UnityEngine.SerializeField]
    private GameObject m_AdditionalAll;
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_Additional;

    // the dowry of the lady, before she complete the relationship quest
    [UnityEngine.SerializeField]
    private GameObject m_DowryAll;
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_Dowry;

    // the 'rewards' from the friendzone
    [UnityEngine.SerializeField]
    private GameObject m_FriendZoneAll;
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_FriendZone;

    // The group holding the 3 texts of interest : hint, lady, container
    [UnityEngine.SerializeField]
    private CanvasGroup m_AfterProposalGroup;

    //  true if we proposed to another lady and thus, friendzoned this one
    private bool m_bProposedToAnother;

    #endregion   // member variables

    #region init / open / update

    /// <summary>
    /// Init of the GUI
    /// </summary>
    public override void StartInit()
    {
        base.StartInit();
        _closeButton.onClick.AddListener(Close);

        foreach (WifeQuestInfo wqi in _wifeQuestInfos)
        {
            wqi.Init(this);
        }

    }

    /// <summary>
    /// Monobehaviour called every update -- for closing
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }
    }

    /// <summary>
    /// Open the window handling refresh of the window & player blocking
    /// </summary>
    public override void Open()
    {
        base.Open();

        DisableInfo();
        Refresh();

        nl.OnActivated();
    }

    /// <summary>
    /// Refresh the window with new infos if required
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        // remove the border highlight of previously selected NPC
        foreach (WifeQuestInfo wqi in _wifeQuestInfos)
        {
            wqi.DisableHighlight();
        }
    }
    #endregion  // init / open / update

    #region gui functions

    /// <summary>
    /// Init GUI with the selected AINPC npc information
    /// * get NPC/Wife quests
    /// * refresh GUIWifeQuestInfo of world wife quests & their statuses
    /// * unfolds GUIWifeQuestInfo of this NPC
    /// </summary>
    /// <param name="npc"></param>
    public void Init(AINPC npc)
    {
        // Reset on every call, because the same window is reused for different villagers and a
        // stale flag would keep the friendzone layout.
        m_bProposedToAnother = false;

        // Any other villager marked engaged means the player has already proposed elsewhere. The
        // villager passed in is excluded, so being engaged to her does not count.
        for (int iNPC = 0; iNPC < NPCDelayedBuffer.Instance.ListOfNPCs.Count; ++iNPC)
        {
            AINPC ncurr = NPCDelayedBuffer.Instance.ListOfNPCs[iNPC].NPCGO.GetComponent<AINPC>();
            if (ncurr.GetEngaged && ncurr != npc) // another wife already engaged !?!
            {
                m_bProposedToAnother = true;
            }
        }

        // fade a bit if we did propose to another
        m_AfterProposalGroup.alpha = m_bProposedToAnother ? 0.3f : 1f;
        // Perks, additional perks and dowry are only shown while she can still be won. The
        // friendzone rewards and hint are shown only in the opposite case, so exactly one set is
        // visible.
        m_PerksAll.SetActive(!m_bProposedToAnother);
        m_AdditionalAll.SetActive(!m_bProposedToAnother);
        m_DowryAll.SetActive(!m_bProposedToAnother);
        m_FriendZoneAll.SetActive(m_bProposedToAnother);
        m_Hint_FriendZone.SetActive(m_bProposedToAnother);

        Quest quest;
        WifeQuestInfo info;

        // RE "Romance_".... QUEST
        quest = QuestManager.Instance.GetQuestByName("Romance_" + npc.GetMyActualName());
        // Slots are looked up by GameObject name. GetInfo returns null when no slot has that name,
        // so a renamed or missing slot throws here rather than being skipped.
        info = GetInfo("WifeQuestInfo_E");

        // Done, active and unknown are mutually exclusive for a consistent quest state. Started
        // and not completed lights "active", and not started shows "unknown".
        info.MarkDone(quest.IsCompleted());
        info.MarkActive(quest.IsStarted() && !quest.IsCompleted());
        info.MarkUnknown(!quest.IsStarted());
        if (quest.IsStarted() || quest.IsCompleted())
        {
            // The title key is built from the quest name. For example, a quest "Romance_X" reads
            // "Romance_X_Title" from the localized texts.
            info.SetInfo(quest.name + "_Title");
        }
        else
        {
            info.SetInfo("RomanceQuestUnknown");
        }


        // update hints
        m_Hint_Proposal.SetActive(quest.IsCompleted());    // the propal one


        // unfold sub quests of this NPC (delivery & asking for her hand)
        for (int j = 0; j < quest.GetSubQuestCount(); j++)
        {
            Quest subQuest = quest.GetSubQuest(j);
            // Sub-quest slots are numbered from 1. Sub-quest 0 fills "WifeQuestInfo_E_1", so each
            // sub-quest needs a matching slot or GetInfo returns null.
            info = GetInfo("WifeQuestInfo_E_" + (j + 1));

            info.MarkDone(subQuest.IsCompleted());
            info.MarkActive(subQuest.IsStarted() && !subQuest.IsCompleted());
            info.MarkUnknown(!subQuest.IsStarted());
            if (subQuest.IsStarted() || subQuest.IsCompleted())
            {
                info.SetInfo(subQuest.name + "_Title");
            }
            else
            {
                info.SetInfo("RomanceQuestUnknown");
            }
        }



        // SECOND STEP : "Wedding" QUEST
        quest = QuestManager.Instance.GetQuestByName("Wedding");
        info = GetInfo("WifeQuestInfo_W");

        info.MarkDone(quest.IsCompleted());
        info.MarkActive(quest.IsStarted() && !quest.IsCompleted());
        info.MarkUnknown(!quest.IsStarted());
        if (quest.IsStarted() || quest.IsCompleted())
        {
            info.SetInfo(quest.name + "_Title");
        }
        else
        {
            info.SetInfo("RomanceQuestUnknown");
        }

        // update hints
        if (quest.IsStarted())   // the wedding quest one
        {
            // Once the wedding has started, the proposal hint is outdated, even if the romance
            // quest completed and turned it on above.
            m_Hint_Proposal.SetActive(false);
        }


        // Same numbering rule as the romance sub-quests: "WifeQuestInfo_W_1" upward.
        for (int j = 0; j < quest.GetSubQuestCount(); j++)
        {
            Quest subQuest = quest.GetSubQuest(j);
            info = GetInfo("WifeQuestInfo_W_" + (j + 1));

            info.MarkDone(subQuest.IsCompleted());
            info.MarkActive(subQuest.IsStarted() && !subQuest.IsCompleted());
            info.MarkUnknown(!subQuest.IsStarted());
            if (subQuest.IsStarted() || subQuest.IsCompleted())
            {
                info.SetInfo(subQuest.name + "_Title");
            }
            else
            {
                info.SetInfo("RomanceQuestUnknown");
            }
        }


        // LAST STEP : "WeddingReception" QUEST
        quest = QuestManager.Instance.GetQuestByName("WeddingReception");
        info = GetInfo("WifeQuestInfo_R");

        info.MarkDone(quest.IsCompleted());
        info.MarkActive(quest.IsStarted() && !quest.IsCompleted());
        info.MarkUnknown(!quest.IsStarted());
        if (quest.IsStarted() || quest.IsCompleted())
        {
            info.SetInfo(quest.name + "_Title");
        }
        else
        {
            info.SetInfo("RomanceQuestUnknown");
        }

        for (int j = 0; j < quest.GetSubQuestCount(); j++)
        {
            Quest subQuest = quest.GetSubQuest(j);
            info = GetInfo("WifeQuestInfo_R_" + (j + 1));

            info.MarkDone(subQuest.IsCompleted());
            info.MarkActive(subQuest.IsStarted() && !subQuest.IsCompleted());
            info.MarkUnknown(!subQuest.IsStarted());
            if (subQuest.IsStarted() || subQuest.IsCompleted())
            {
                info.SetInfo(subQuest.name + "_Title");
            }
            else
            {
                info.SetInfo("RomanceQuestUnknown");
            }
        }

        // WeddingStart quest ... for displaying the hints
        quest = QuestManager.Instance.GetQuestByName("WeddingStart");
        // Checked after the romance and wedding quests on purpose. The wedding hint overrides the
        // proposal hint set earlier, so this order must be kept.
        m_Hint_Wedding.SetActive(quest.IsStarted());
        if (m_Hint_Wedding.activeSelf)
        {
            m_Hint_Proposal.SetActive(false);
        }


        // NPC INFORMATIONS
        m_LadyName.text = LocalizedTexts.Get(npc.GetMyActualName());

        // These texts are rebuilt from empty each time, so reopening for another villager leaves
        // no old lines behind.
        if (!m_bProposedToAnother)
        {

            m_Perks.text = "";
            foreach (TaskWife twq in npc.GetTasksForWife)
            {
                m_Perks.text += "- " + LocalizedTexts.Get(twq.GetTaskName + "_desc") + "<br>";
            }

            m_Additional.text = "";
            foreach (string sAdditional in npc.GetPerksNames)
            {
                m_Additional.text += "- " + LocalizedTexts.Get(sAdditional) + "<br>";
            }

            // display pre-wedding elements
            AINPC.Dowry dowry = npc.GetDowry;
            m_Dowry.text = "";
            // A zero or negative money dowry adds no money line. Item lines below are added
            // regardless.
            if (dowry.GetMoney > 0)
            {
                m_Dowry.text += LocalizedTexts.Get("Wife_Dowry_Money") + " " + dowry.GetMoney + "<br>";
            }
            foreach (Ingredient ing in dowry.GetIngs)
            {
                // Amounts are truncated to int for display, so 2.7 shows as "(2)".
                m_Dowry.text += LocalizedTexts.Get(ing._itemData.name) + " (" + (int)ing._fAmount + ") <br>";
            }
        }
        else
        {
            // the friendzone quest & rewards
            m_FriendZone.text = "";
            // The friendzone rewards come from the same romance quest used above. Its money change
            // and item rewards are what she gives instead of a dowry.
            Quest friendZone = QuestManager.Instance.GetQuestByName("Romance_" + npc.GetMyActualName());
            if (friendZone.GetMoneyChange() > 0)
            {
                m_FriendZone.text += LocalizedTexts.Get("Wife_Dowry_Money") + " " + friendZone.GetMoneyChange() + "<br>";
            }
            foreach (Ingredient ing in friendZone.GetItemRewards())
            {
                m_FriendZone.text += LocalizedTexts.Get(ing._itemData.name) + " (" + (int)ing._fAmount + ") <br>";
            }
        }

        // update hints
        if (m_Hint_FriendZone.activeSelf)
        {
            m_Hint_Proposal.SetActive(false);
            m_Hint_Wedding.SetActive(false);
        }

    }

    /// <summary>
    /// show the GUITrapInfo with tooltip from the WifeQuestInfo
    /// </summary>
    /// <param name="info"></param>
    /// <param name="wqi"></param>
    public void SetInfoWithString(String info, WifeQuestInfo wqi)
    {
        _infoGUI.gameObject.SetActive(true);
        _infoGUI.SetDescription(info);

        // With a controller there is no mouse to follow, so the tooltip is placed at the quest
        // entry instead.
        if (ControllerSupport.Instance.IsActive())
        {
            _infoGUI.SetAt(wqi.transform.position);
        }
    }

    /// <summary>
    /// Disables the GUITrapInfo
    /// </summary>
    public void DisableInfo()
    {
        _infoGUI.gameObject.SetActive(false);
    }


    /// <summary>
    /// The WifeQuestInfo based on string of its game object name
    /// </summary>
    /// <param name="sName"></param>
    /// <returns></returns>
    private WifeQuestInfo GetInfo(string sName)
    {
        // Returns the first slot whose name matches, or null if none does. Callers in Init do not
        // check for null.
        foreach (WifeQuestInfo wqi in _wifeQuestInfos)
        {
            if (wqi.name == sName)
                return wqi;
        }
        return null;
    }



    #endregion  // gui functions
}
