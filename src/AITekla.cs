using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds a map-finding service to this NPC: choosing it opens the finder window, but only when the
/// TeklaMarkers service reports it is available and relations are at least Neutral, otherwise the
/// NPC speaks a refusal instead.
/// </summary>
public class AITekla : AINPC
{
    private Interaction _findInteraction;
    private TeklaMarkers _teklaMarkers;

    #region MONOBEHAVIOUR

    protected override void Awake()
    {
        base.Awake();
        _findInteraction = new Interaction(LocalizedTexts.Get("NPC_MapFind"), null, gameObject, OnFind);
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(TeklaMarkersSetup());
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Polls once per frame until the TeklaMarkers singleton exists, since it may not be ready when
    /// Start runs.
    /// </summary>
    System.Collections.IEnumerator TeklaMarkersSetup()
    {
        while (_teklaMarkers == null)
        {
            _teklaMarkers = TeklaMarkers.Instance;
            yield return 0;
        }
    }

    #endregion

    #region INTERACTIONS

    public override List<Interaction> GetInteractionList()
    {
        List<Interaction> interactionList = base.GetInteractionList();

        if (CurrentStateType != typeof(FallStandUpState) && CurrentStateType != typeof(RunningAwayHumanoidState))
        {
            interactionList.Add(_findInteraction);
        }

        return interactionList;
    }

    private void OnFind()
    {
        // Availability is checked before relations, so an unavailable service gives the same
        // answer whatever the relations are.
        if (_teklaMarkers.GetIsServiceAvaible == false)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Tekla_Find_Not_Available"));
            return;
        }
        if (GetPlayerRelationsLevel() < PlayerRelationsLevel.Neutral)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Tekla_RelationsTooLow_" + UnityEngine.Random.Range(0, 3)));
            return;
        }

        GUIManager.Instance.CloseAllWindows();
        GUIManager.Instance.GUITeklaFind.Open();
    }

    #endregion

}
