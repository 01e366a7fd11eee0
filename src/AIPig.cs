/// <summary>
/// Pig built on the shared animal base, adding travel, kicked, lead and riding states. Each frame
/// it runs its basic behaviour before the base update.
/// </summary>
public class AIPig : AIAnimal2_0, IInteractive
{
    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(GoHomeState), new GoHomeState(gameObject));
        _avaibleStates.Add(typeof(KickedState), new KickedState(gameObject));
        _avaibleStates.Add(typeof(LeadState), new LeadState(gameObject));
        _avaibleStates.Add(typeof(RidingState), new RidingState(gameObject));
    }

    protected override void Update()
    {
        UpdateBasicBehaviour();

        base.Update();
    }
}
