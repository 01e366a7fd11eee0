/*
 * Gives this NPC two extra menu options on top of the base NPC's: opening the contract window and
 * paying to raise the level of the fridge item held by the day-five game data. Both options are
 * built once in Awake and reused, and GetInteractionList decides on each call whether to show them
 * and relabels the fridge option with its current price.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;

public class AIPGRBoss : AINPC
{
    private Interaction _contractInteraction;
    private Interaction _upgradeFridgeInteraction;

    private ContractManager _contractManager;

    #region MONOBEHAVIOUR

    protected override void Awake()
    {
        base.Awake();
        _contractInteraction = new Interaction(LocalizedTexts.Get("Contracts"), null, gameObject, OnContracts);
        _upgradeFridgeInteraction = new Interaction(LocalizedTexts.Get("Fridge_Upgrade"), null, gameObject, OnUpgradeFridge);

    }

    protected override void Start()
    {
        base.Start();
        _contractManager = ContractManager.Instance;
    }

    #endregion

    #region INTERACTIONS

    public override List<Interaction> GetInteractionList()
    {
        List<Interaction> interactionList = base.GetInteractionList();

        // Both options stay hidden while the NPC is getting up after a fall or running away.
        if (CurrentStateType != typeof(FallStandUpState) && CurrentStateType != typeof(RunningAwayHumanoidState))
        {
            interactionList.Add(_contractInteraction);
            int cost = GameManager.Instance.Day05.GetFridge.GetCostForLevelIncrease();
            // A cost of zero or less hides the upgrade; otherwise, for a cost of 300, the label
            // reads as the localized text followed by " (300)".
            if (cost > 0)
            {
                _upgradeFridgeInteraction.SetName = LocalizedTexts.Get("Fridge_Upgrade") + string.Format(" ({0})", cost);
                interactionList.Add(_upgradeFridgeInteraction);
            }
        }

        return interactionList;
    }

    private void OnContracts()
    {
        if (GetPlayerRelationsLevel() < PlayerRelationsLevel.Neutral)
        {
            // Random.Range with ints excludes its upper bound, so one of three lines, suffix 0, 1
            // or 2, is spoken.
            SpeakAblity.Speak(LocalizedTexts.Get("PGR_Anthony_RelationsTooLow_" + UnityEngine.Random.Range(0, 3)));
            return;
        }
        GUIManager.Instance.CloseAllWindows();
        GUIManager.Instance.GUITakeContract.Open();
    }

    private void OnUpgradeFridge()
    {
        Item fridge = GameManager.Instance.Day05.GetFridge;
        int upgradeCost = fridge.GetCostForLevelIncrease();

        Player player = Player.Instance;

        if (player.GetMoney >= upgradeCost)
        {
            fridge.IncreaseLevel();
            player.ChangeMoneyViaGameMechanic(-upgradeCost);
            // Rebuilding the open menu calls GetInteractionList again, so the label then shows the
            // price of the next level.
            GUIManager.Instance.GUINPCInteraction.Refresh();
        }
        else
        {
            // Picks one of four lines, suffixes 1 to 4.
            SpeakAblity.Speak(LocalizedTexts.Get("Shop_CannotAfford_" + UnityEngine.Random.Range(1, 5)));
        }
        
    }

    #endregion

}
