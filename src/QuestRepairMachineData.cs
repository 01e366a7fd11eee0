using UnityEngine;

[CreateAssetMenu(fileName = "QuestRepairMachineData", menuName = "QuestDatas/RepairMachine")]
//Data for quest type repair machine
//Subclass of QuestData
public class QuestRepairMachineData : QuestData
{
    /// <summary>
    /// Compared by exact name, name + "_0", or substring of a repaired machine's name.
    /// </summary>
    [Header("Name of the machine to be repaired")]
    [SerializeField]
    private string m_sMachineName;

    public string MachineName
    {
        get
        {
            return m_sMachineName;
        }
    }
}
