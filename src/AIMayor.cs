/*
 * Adds a Permissions interaction to the mayor NPC. Choosing it opens the mayor map when the
 * player's relations are high enough. Otherwise the player speaks one of the refusal lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIMayor : AINPC
{
    public override List<Interaction> GetInteractionList()
    {
        List<Interaction> interactionList = base.GetInteractionList();
        // The option is offered only while the mayor is neither standing up after a fall nor
        // running away.
        if (CurrentStateType != typeof(FallStandUpState) && CurrentStateType != typeof(RunningAwayHumanoidState))
            interactionList.Add(new Interaction(LocalizedTexts.Get("Permissions"), null, gameObject, OnPermission));
        
        return interactionList;
    }

    private void OnPermission()
    {
        // Relies on PlayerRelationsLevel being ordered so Friendly and above compare as greater or equal.
        if (GetPlayerRelationsLevel() >= PlayerRelationsLevel.Friendly)
        {
            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.Map.SetMode(GUIMap.Mode.MayorMap);
            GUIManager.Instance.Map.Open();
        }
        else
        {
            Player.Instance.SpeakAbility.Speak(
                "Mayor_RelationsTooLow_" + Random.Range(1, 4));
        }
    }
}
