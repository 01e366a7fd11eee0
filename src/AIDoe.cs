using Steamworks;
using UnityEngine;

using static BaseState;

public class AIDoe : AIAnimal2_0
{
    /// <summary>
    /// StayStill forces IdleState; every other mode is left to base.Update().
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
