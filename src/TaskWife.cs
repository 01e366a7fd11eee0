/*
 * Base class for wife tasks. Each subclass supplies a name key and the effect in CompleteTask.
 * This class stores the icon, the morning flag and the activation state. It also shows the
 * notification and runs the relation-based bonus callbacks.
 */
using UnityEngine;

public abstract class TaskWife : MonoBehaviour
{
    [SerializeField] Sprite _icon;
    [SerializeField] bool m_bInTheMorning = true;

    protected const float _distanceHomeLimit = 150;

    bool _isTaskActivated = true;

    protected abstract string _nameOfTask { get; }

    public abstract void CompleteTask();

    public Sprite GetIcon => _icon;
    public string GetTaskName => _nameOfTask;
    public bool GetIsTaskActivated => _isTaskActivated;
    public bool SetIsTaskActivated { set => _isTaskActivated = value; }

    public virtual void Notify()
    {
        // The task name serves as the localized message key, with "Wife_Task" as the second
        // argument.
        GUIManager.Instance.GUITwitter.ShowLocalizedMessage(_nameOfTask, "Wife_Task");
    }

   /// <summary>
   /// Runs at most one callback: cordial when relations are Cordial, friendly when they are
   /// Friendly, and neither otherwise. If there is no current wife, it logs an error and runs
   /// neither.
   /// </summary>
   public void BonusBasedOnReliations(System.Action cordial, System.Action friendly)
    {
        var wife = WifeManager.Instance.GetCurrentWife;
        if (wife)
        {
            if (wife.GetPlayerRelationsLevel() == AINPC.PlayerRelationsLevel.Cordial)
            {
                cordial?.Invoke();
            }
            else if (wife.GetPlayerRelationsLevel() == AINPC.PlayerRelationsLevel.Friendly)
            {
                friendly?.Invoke();
            }
        }
        else
        {
            Debug.LogError("Wife does not exist");
        }
    }

    public bool IsMorning()
    {
        return m_bInTheMorning;
    }
}
