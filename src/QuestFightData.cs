/*
 * Holds the NPC names for the fight quest. GetName indexes the array directly, so idx must lie
 * between 0 and NamesCount minus one.
 */
using UnityEngine;

// <summary>
// NPCs to defeat in fight.
// </summary>
[CreateAssetMenu(fileName = "QuestFightData", menuName = "QuestDatas/Fight")]
public class QuestFightData : QuestData
{
	[Header("List of NPCs' names to defeat in fight.")]
	[SerializeField] private string[] m_sNPCsNames;

	public int NamesCount
    {
        get { return m_sNPCsNames.Length; }
    }

    public string GetName(int idx)
    {
        return m_sNPCsNames[idx];
    }
}
