/// <summary>
/// Rabbit that, while UpdateHealth reports true, plays sounds and falls back to IdleState in
/// StayStill mode.
/// </summary>
public class AIRabbit : AIAnimal2_0
{

    protected override void Update()
    {
        if (UpdateHealth())
        {
            CheckUpdateSound();
            switch (Mode)
            {
                case SystemMode.StayStill: SwitchToNewState(typeof(IdleState)); break;
            }
        }

        base.Update();
    }
}
