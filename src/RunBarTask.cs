/*
 * Adds provisions to the bar from its simulated passive income, scaled by a commitment factor that
 * relations raise. It runs only when the bar manager exists and is officially ready and no bar
 * setup instance exists.
 */
using UnityEngine;

public class RunBarTask : TaskWife
{
    protected override string _nameOfTask => "Wife_RunBar";

    public override void CompleteTask()
    {
        if (BarManager.Instance && BarManager.Instance.OfficiallyReady && !BarSetup.Instance)
        {
            float m_fCommitment = 0.5f;

            BonusBasedOnReliations(
                cordial: () => m_fCommitment = m_fCommitment + 0.5f,
                friendly: () => m_fCommitment = m_fCommitment + 0.25f);

            // Commitment is 0.5, or 1.0 when cordial and 0.75 when friendly. For example, an
            // income of 7 at 0.75 gives floor(5.25) = 5.
            int numProvisions = Mathf.FloorToInt(BarManager.Instance.SimulatePassiveIncome() * m_fCommitment);

            if (numProvisions > 0)
            {
                BarManager.Instance.OnSimulatedProvisions(numProvisions);
            }
        }
    }

}
