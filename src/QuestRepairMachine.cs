/*
 * Completes the quest when the machine named in its QuestRepairMachineData is repaired, either
 * already at start or through a later repair event.
 */
using System.Collections.Generic;
using UnityEngine;

//Quest class for repairing a machine 
public class QuestRepairMachine : Quest
{
    private QuestRepairMachineData m_MyData;

    public override void SetStarted()
    {
        base.SetStarted();


        // SetStarted reads m_MyData, so Init must have run first; a scene machine counts if it is
        // named exactly as configured or with "_0" appended.
        List<RepairAbleMachine> l = Utils.FindAllObjectsOfTypeInScene<RepairAbleMachine>();

        if (l != null)
        {
            foreach (RepairAbleMachine ram in l)
            {
                if (ram.name == m_MyData.MachineName || ram.name == m_MyData.MachineName + "_0")
                {
                    if (ram.IsRepaired)
                    {
                        SetCompleted(true);
                        return;
                    }
                }
            }
        }
    }

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestRepairMachineData;
    }

    public override void OnPlayerRepairedMachine(string sMachineName)
    {
        base.OnPlayerRepairedMachine(sMachineName);

        // Substring match: any repaired machine whose name contains the configured name counts.
        if (sMachineName.Contains(m_MyData.MachineName))
        {
            SetCompleted(true);
        }
    }
}
