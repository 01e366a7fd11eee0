/*
 * Asset listing the animal prefabs and kill counts for QuestHunting. GetAnimalToHunt indexes the
 * array directly, so idx must be below AnimalsToHuntCount.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QuestHuntingData", menuName = "QuestDatas/Hunting")]
public class QuestHuntingData : QuestData
{
    [Header("Animals to hunt down WITH A RIFLE.")]
	[SerializeField] private ObjectCounter[] m_AnimalsToHunt;

    public int AnimalsToHuntCount
    {
        get { return m_AnimalsToHunt.Length; }
    }

    public ObjectCounter GetAnimalToHunt(int idx)
    {
        return m_AnimalsToHunt[idx];
    }
}
