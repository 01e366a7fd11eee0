/*
 * Turns this NPC into the church's priest: trading is removed from the base menu and replaced by
 * donation, mass, a furnishing shop and, outside custom mode, a switch to own rules. Donation and
 * mass are settled by the Church singleton, and only a true result from it raises the player's
 * relations.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIPriest : AINPC
{
    private Church m_Church;

    protected override void Start()
    {
        base.Start();
        m_Church = Church.Instance;
    }

    public override List<Interaction> GetInteractionList()
    {
        List<Interaction> interactionList = base.GetInteractionList();

        // Trading is removed by its localized label, so the text must match what the base list
        // used.
        RemoveInteractionByName(interactionList, LocalizedTexts.Get("NPC_Trade"));

        if (CurrentStateType != typeof(FallStandUpState) && SpecialState == SpecialStates.None)
        {
            // These entries are created anew on each call, unlike the cached ones other NPCs
            // reuse.
            interactionList.Add(new Interaction(LocalizedTexts.Get("ChurchDonation"), null, gameObject, OnDonation));
            interactionList.Add(new Interaction(LocalizedTexts.Get("ChurchMass"), null, gameObject, OnAttemptMass));
            if (!CustomModeManager.CustomModeActivated)
            {
                interactionList.Add(new Interaction(LocalizedTexts.Get("ChangeToOwnRulesOption"), null, gameObject, OnOwnRulesChange));
            }
            interactionList.Add(new Interaction(LocalizedTexts.Get("DLC_1_Furnishing"), null, gameObject, OnFurnishing));
        }

        return interactionList;
    }

    #region INTERACTIONS

    private void OnAttemptMass()
    {
        if (m_Church.OnAttemptMass())
        {
            // A successful mass adds 25 to relations, while a donation adds 10.
            ChangePlayerRelations(25);
        }
        // Refreshes the whole menu, whereas a donation only refreshes the relations display.
        GUIManager.Instance.GUINPCInteraction.Refresh();
    }

    private void OnDonation()
    {
        if (m_Church.OnDonation())
        {
            ChangePlayerRelations(10);
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.ForgiveMeFatherForIHaveSinned);
        }
        GUIManager.Instance.GUINPCInteraction.RefreshRelations();
    }

    private void OnFurnishing()
    {
        Shop.OpenUI();
    }

    private void OnOwnRulesChange()
    {
        GUIManager.Instance.GUINPCInteraction.OnOwnRulesChange();
    }

    #endregion
}
