using UnityEngine;

public class QuestHarvester : Quest
{
	/// <summary>
	/// Each flag chooses which harvester event completes this quest; several may be set.
	/// </summary>
	[SerializeField] private bool m_bCutting;           // cut corn for particular combine
	[SerializeField] private bool m_bThreshing;         // threshing for particular combine
	[SerializeField] private bool m_bStackBoxing;       // stack boxing and output for particular combine

	/// <summary>
	/// These events carry no combine identity, so any harvester that raises one completes the
	/// quest.
	/// </summary>
	public override void OnEvent(Event e)
    {
        base.OnEvent(e);

        if (e == Event.HarvesterCutting)
        {
            if(m_bCutting)
			{
                SetCompleted(true);
			}
        }
        else if(e == Event.HarvesterThresing)
		{
            if (m_bThreshing)
            {
                SetCompleted(true);
            }
        }
        else if (e == Event.HarvesterStackBoxing)
        {
            if (m_bStackBoxing)
            {
                SetCompleted(true);
            }
        }
    }
}
