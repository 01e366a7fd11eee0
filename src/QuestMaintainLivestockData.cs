using UnityEngine;

[CreateAssetMenu(fileName = "QuestMaintainLivestockData", menuName = "QuestDatas/MaintainLivestock")]
public class QuestMaintainLivestockData : QuestData
{
    [Header("List of animals (prefabs) to get and keep alive.")]
	[SerializeField] private ObjectCounter[] m_Animals;
    /// <summary>
    /// The counts must also reach each m_iCount, not only stay alive.
    /// </summary>
    [SerializeField] private bool m_bAllAnimalsToComplete = true;          // true - keep them all alive ; false - keep at least one of them alive

    public int AnimalsCount
    {
        get { return m_Animals.Length; }
    }

    public ObjectCounter GetAnimalCounter(int idx)
    {
        return m_Animals[idx];
    }

    public bool AllAnimalsToComplete
    {
        get { return m_bAllAnimalsToComplete; }
    }
}
