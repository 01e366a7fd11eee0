using UnityEngine;

[CreateAssetMenu(fileName = "QuestMoneyData", menuName = "QuestDatas/Money")]
//Data for quest type money
//Subclass of QuestData
public class QuestMoneyData : QuestData
{
    /// <summary>
    /// Compared with &gt;= against the player's balance; zero or less completes on the first check.
    /// </summary>
    [Header("Amount of money needed to complete.")]
    [SerializeField]
    private int m_iMoney;

    public int Money
    {
        get
        {
            return m_iMoney;
        }
    }
}
