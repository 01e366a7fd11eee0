/*
 * Shows its GameObject only when every named quest is completed. The check runs on each enable
 * unless _ignoreOnEnableRefresh is set, in which case Refresh must be called from elsewhere.
 */
using UnityEngine;

//Class used to enable or disable gameobjects based on quest states
public class QuestRelatedObject : MonoBehaviour 
{
    [Header("Quest names to complete to show this obj.")]
    [SerializeField]
    private string[] m_sCompletedQuestNames;

    [SerializeField] private bool _ignoreOnEnableRefresh;
	

    private void OnEnable()
    {
        if(_ignoreOnEnableRefresh)
            return;
        
        Refresh();
    }

    public void Refresh()
    {
        QuestManager qm = QuestManager.Instance;
        if (qm == null)
        {
            return;
        }

        bool bAllCompleted = true;

        // An empty list leaves the object active; without a QuestManager the active state is not
        // touched.
        foreach(string s in m_sCompletedQuestNames)
        {
            if (qm.GetQuestByName(s).IsCompleted() == false)
            {
                bAllCompleted = false;
                break;
            }
        }

        gameObject.SetActive(bAllCompleted);
    }
}
