/*
 * Asset holding the firewood amount the kitchen must reach for QuestFirewood to complete.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QuestFirewoodData", menuName = "QuestDatas/Firewood")]
public class QuestFirewoodData : QuestData
{
    [Header("Amount of firewood needed in kitchen to complete.")]
	[SerializeField] private int m_iFirewood;

	public int Firewood
    {
        get { return m_iFirewood; }
    }
}
