using UnityEngine;
using Steamworks;

using static BaseState;

public class AIDeer : AIAnimal2_0
{
    /// <summary>
    /// StayStill forces IdleState; dead or unhealthy frames go straight to base.Update().
    /// </summary>
    protected override void Update()
    {
        if (UpdateHealth())
        {
            CheckUpdateSound();

            switch (Mode)
            {
                case SystemMode.StayStill:
                    SwitchToNewState(typeof(IdleState));
                    break;
            }
        }

        base.Update();
    }
}
