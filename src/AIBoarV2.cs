/*
 * Runs a boar that, on frames where UpdateHealth returns true, refreshes its sound check and
 * forces the idle state in StayStill mode before the base update.
 */
using UnityEngine;

using static BaseState;

public class AIBoarV2 : AIAnimal2_0
{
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
