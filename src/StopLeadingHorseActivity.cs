/// <summary>
/// Ends the player's horse-leading state as soon as it starts: it looks up the target's
/// AIHorseV2_0, calls OnEnded on the LeadingHorse character state, then ends and destroys itself in
/// the same call.
/// </summary>
public class StopLeadingHorseActivity : Activity
{
    private AIHorseV2_0 _aIHorse;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _aIHorse =interaction.InteractionTarget.gameObject.GetComponent<AIHorseV2_0>();
        KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>().OnEnded();
        EndActivity();

    }
    
    public override void EndActivity()
    {
        base.EndActivity();
        Destroy(this);
    }
}
