/*
 * Empty base asset that the typed quest data assets derive from.
 */
using UnityEngine;



[CreateAssetMenu(fileName = "QuestData", menuName = "QuestDatas/Default")]

public class QuestData : ScriptableObject

{



}
