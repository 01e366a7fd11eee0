/*
 * Lets the player set up a bar minigame at a game table: which seated NPC plays, the stakes and
 * the game mode, one per row of three. Init gathers the table's seated NPCs and the minigame names
 * from BarManager, opens the window and plays a win, lose or default animation for the state
 * passed in. Gamepad up and down move the selected row with wrap-around, left and right change
 * that row's value, confirm starts the game and cancel abandons it. Starting checks that the
 * chosen NPC can cover the stakes and closes only when BarManager accepts the game, while
 * cancelling releases the seated customers and the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     GUI for configuring a barminigame prior to starting it.
/// </summary>
public class GUIBarMinigameSetup
    : GUIWindow, IReloadLanguageListener
{
    [SerializeField] private Text m_NPCPlayer;
    [SerializeField] private Text m_StakesValue;
    [SerializeField] private Text m_GameMode;

    [SerializeField] private AudioClip m_acWin;
    [SerializeField] private AudioClip m_acLose;
    [SerializeField] private Animation m_Animation;

    [SerializeField] private GameObject[] m_Rows;
    [SerializeField] private GameObject[] m_RowHighlights;

    [SerializeField] private Color m_cWrongColor = Color.red;

    private FurnishingItem m_GameTable;
    private List<AINPC> m_NPCs = new List<AINPC>();
    private BarManager m_BM;

    private int m_iMaxStakes = 100;
    private int m_iMinStakes = 50;
    private int m_iStakes = 50;

    private int m_iNPCID = 0;

    private int m_iGameID = 0;
    private List<string> m_GameIDs = new List<string>();

    /// <summary>
    /// Selected row for gamepad input: 0 is the player, 1 the stakes, 2 the game mode.
    /// </summary>
    private int m_iSelectedRow;


    public void ReloadLanguage()
    {
        Refresh();
    }


    public void Init(FurnishingItem gameTable, BarMinigame.State state)
    {
        m_GameTable = gameTable;
        m_BM = BarManager.Instance;

        // Only the NPC index is reset here; stakes and the game index carry over from the previous
        // setup, and stakes are clamped again below.
        m_iNPCID = 0;
        m_NPCs.Clear();
        gameTable.FillSeatedNPCs(ref m_NPCs);

        RefreshStakesForNPC();

        GameObject[] games = m_BM.GetMinigames;
        m_GameIDs.Clear();
        for (int i = 0; i < games.Length; i++)
        {
            m_GameIDs.Add(games[i].name);
        }

        // Refresh indexes both lists directly, so they must be filled before this point and each
        // must hold at least one entry.
        Open();
        Refresh();

        switch (state)
        {
            case BarMinigame.State.Won:
                Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acWin);
                m_Animation.Play("GUIBarMinigame_Win");
                break;
            case BarMinigame.State.Lost:
                Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acLose);
                m_Animation.Play("GUIBarMinigame_Lose");
                break;
            default:
                m_Animation.Play("GUIBarMinigame_Default");
                break;
        }
    }

    public override void Open()
    {
        base.Open();

        ControllerSupport.Instance.OnUpActionEvent += OnGamepadUp;
        ControllerSupport.Instance.OnDownActionEvent += OnGamepadDown;
        ControllerSupport.Instance.OnLeftActionEvent += OnGamepadLeft;
        ControllerSupport.Instance.OnRightActionEvent += OnGamepadRight;
        ControllerSupport.Instance.OnActivatedEvent += OnGamepadActivated;
        ControllerSupport.Instance.OnDeactivatedEvent += OnGamepadDeactivated;
        ControllerSupport.Instance.OnConfirmActionEvent += OnGamepadConfirm;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;

        RefreshRows();
    }

    public override void Close()
    {
        base.Close();

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnUpActionEvent -= OnGamepadUp;
            ControllerSupport.Instance.OnDownActionEvent -= OnGamepadDown;
            ControllerSupport.Instance.OnLeftActionEvent -= OnGamepadLeft;
            ControllerSupport.Instance.OnRightActionEvent -= OnGamepadRight;
            ControllerSupport.Instance.OnActivatedEvent -= OnGamepadActivated;
            ControllerSupport.Instance.OnDeactivatedEvent -= OnGamepadDeactivated;
            ControllerSupport.Instance.OnConfirmActionEvent -= OnGamepadConfirm;
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        m_NPCPlayer.text = LocalizedTexts.Get(m_NPCs[m_iNPCID].GetMyActualName());
        m_StakesValue.text = "" + m_iStakes;
        // The value shows white when the NPC's gamble money covers the stakes and the wrong color
        // (red by default) otherwise; starting is refused in that case.
        m_StakesValue.color = (CanCurrentNPCAffordStakes() ? Color.white : m_cWrongColor);
        m_GameMode.text = LocalizedTexts.Get(m_GameIDs[m_iGameID]);
    }

    private void OnGamepadActivated()
    {
        RefreshRows();
    }

    private void OnGamepadDeactivated()
    {
        RefreshRows();
    }

    private void OnGamepadUp()
    {
        m_iSelectedRow--;

        // Wraps upward: from row 0 the index becomes -1 and then 2, the last row.
        if (m_iSelectedRow < 0)
        {
            m_iSelectedRow = 2;
        }

        RefreshRows();
    }

    private void OnGamepadDown()
    {
        m_iSelectedRow++;

        if (m_iSelectedRow > 2)
        {
            m_iSelectedRow = 0;
        }

        RefreshRows();
    }

    private void RefreshRows()
    {
        bool bIsGamepad = ControllerSupport.Instance.IsActive();

        for (int i = 0; i < m_RowHighlights.Length; i++)
        {
            m_RowHighlights[i].SetActive(bIsGamepad && i == m_iSelectedRow);
            // With a gamepad the selected row shows its highlight and the other rows show plain.
            // Without one the plain rows show and no highlight is active.
            m_Rows[i].SetActive(!m_RowHighlights[i].activeSelf);
        }
    }

    private void OnGamepadLeft()
    {
        if (m_iSelectedRow == 0)
        {
            ChangePlayer(-1);
        }
        else if (m_iSelectedRow == 1)
        {
            // Stakes move in steps of 50 and ChangeStakes clamps them, so a left press at 50 stays
            // at 50.
            ChangeStakes(-50);
        }
        else if (m_iSelectedRow == 2)
        {
            ChangeGameMode(-1);
        }
    }

    private void OnGamepadRight()
    {
        if (m_iSelectedRow == 0)
        {
            ChangePlayer(1);
        }
        else if (m_iSelectedRow == 1)
        {
            ChangeStakes(50);
        }
        else if (m_iSelectedRow == 2)
        {
            ChangeGameMode(1);
        }
    }

    private void OnGamepadConfirm()
    {
        OnStartGame();
    }

    private void OnGamepadCancel()
    {
        OnCancel();
    }


    private void RefreshStakesForNPC()
    {
        // The bounds are 50 to 1000 for every NPC, so a carried-over stake of 1200 is cut to 1000
        // and one below 50 is raised to 50.
        m_iMinStakes = 50;
        m_iMaxStakes = 1000;

        if (m_iStakes < m_iMinStakes)
        {
            m_iStakes = m_iMinStakes;
        }

        if (m_iStakes > m_iMaxStakes)
        {
            m_iStakes = m_iMaxStakes;
        }
    }

    private bool CanCurrentNPCAffordStakes()
    {
        return m_NPCs[m_iNPCID].GetComponent<BarCustomer>().GambleMoney >= m_iStakes;
    }

    public void ChangePlayer(int iChange)
    {
        m_iNPCID += iChange;

        // Wraps both ways: with three NPCs, index 3 becomes 0 and -1 becomes 2. Stakes are then
        // re-clamped and the view redrawn.
        if (m_iNPCID >= m_NPCs.Count)
        {
            m_iNPCID = 0;
        }
        else if (m_iNPCID < 0)
        {
            m_iNPCID = m_NPCs.Count - 1;
        }

        RefreshStakesForNPC();
        Refresh();
    }

    public void ChangeStakes(int iChange)
    {
        m_iStakes += iChange;

        if (m_iStakes < m_iMinStakes)
        {
            m_iStakes = m_iMinStakes;
        }

        if (m_iStakes > m_iMaxStakes)
        {
            m_iStakes = m_iMaxStakes;
        }

        Refresh();
    }

    public void ChangeGameMode(int iChange)
    {
        m_iGameID += iChange;

        // Wraps over the minigame names the same way ChangePlayer wraps over NPCs.
        if (m_iGameID >= m_GameIDs.Count)
        {
            m_iGameID = 0;
        }
        else if (m_iGameID < 0)
        {
            m_iGameID = m_GameIDs.Count - 1;
        }

        Refresh();
    }

    public void OnStartGame()
    {
        if (CanCurrentNPCAffordStakes())
        {
            // The window closes only when BarManager accepts the game; on a false result it stays
            // open with its settings.
            if (m_BM.InitializeMinigame(m_iGameID, m_iStakes, m_GameTable, m_NPCs[m_iNPCID]))
            {
                Close();
            }
        }
        else
        {
            // Random.Range with integer bounds excludes the upper one, so the key suffix is 1, 2
            // or 3.
            m_NPCs[m_iNPCID].SpeakAblity.Speak(LocalizedTexts.Get("Bar_NoGambleMoney_" + UnityEngine.Random.Range(1, 4)));
        }
    }

    public void OnCancel()
    {
        // Every seated NPC, not only the chosen one, is set to the Gaming phase and told to hurry
        // up.
        foreach (AINPC npc in m_NPCs)
        {
            BarCustomer customer = npc.GetComponent<BarCustomer>();

            customer.SetPhase(BarCustomer.Phase.Gaming);
            customer.HurryUp();
        }

        // Player movement is re-enabled and any current activity is ended before the window
        // closes.
        Player.Instance.InputBasedMovementController.enabled = true;

        if (Player.Instance.CurrentActivity)
        {
            Player.Instance.CurrentActivity.EndActivity();
        }

        Close();
    }
}
