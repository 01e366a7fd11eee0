/*
 * Runs tutorial steps one at a time from a queue of TutorialConditionInfo. Each frame Update polls
 * the current condition. When its Update returns true, the condition's layout is hidden and the
 * next entry is dequeued, created from its type by reflection and initialised. When the queue is
 * empty or not yet set, the current condition stays null and Update keeps checking. Entries added
 * later are therefore started on a following frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour
{
    public static TutorialManager Instance;

    TutorialGUI _tutorialGUI;

    TutorialCondition _currentCondition;

    Queue<TutorialConditionInfo> _conditionQueue;

    /// <summary>
    /// ShowLayout and CustomLayout are stored, but ActivateCondition reads only the type and always
    /// calls Init(true).
    /// </summary>
    public struct TutorialConditionInfo
    {
        public System.Type ConditionType;
        public string CustomLayout;
        public bool ShowLayout;

        public TutorialConditionInfo(System.Type conditionType, bool showLayout = true, string customLayout = null)
        {
            // A type that does not derive from TutorialCondition is only logged here and still
            // stored. The as-cast in ActivateCondition would then yield null.
            if (!typeof(TutorialCondition).IsAssignableFrom(conditionType))
            {
                Debug.LogError("This type doesnt inherite form Tutorial condition: " + conditionType);
            }
            ConditionType = conditionType;
            CustomLayout = customLayout;
            ShowLayout = showLayout;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        _tutorialGUI = TutorialGUI.Instance;
    }

    // Update is called once per frame
    void Update()
    {
        if (_currentCondition != null)
        {
            if (_currentCondition.Update())
            {
                if (_currentCondition.TutorialLayout != null)
                {
                    _currentCondition.TutorialLayout.gameObject.SetActive(false);
                }

                SetAnotherCondition();
            }
        }
        else
        {
            SetAnotherCondition();
        }
    }

    /// <summary>
    /// Adds a condition to the end of the queue.
    /// </summary>
    public void AddConditionToQueue<T>(bool showLayout = true, string layoutName = null) where T : TutorialCondition
    {
        // Requires a queue to have been set by CreateConditionsQueue first.
        _conditionQueue.Enqueue(new TutorialConditionInfo(typeof(T), showLayout, layoutName));
    }

    public void CreateConditionsQueue(Queue<TutorialConditionInfo> conditionQueue)
    {
        // Keeps the caller's queue object, so the caller's later changes to that queue affect
        // which steps run.
        _conditionQueue = conditionQueue;
    }

    public void ClearConditionQueue()
    {
        // Drops the current condition without calling its ConditionEnd.
        _conditionQueue?.Clear();
        TutorialGUI.Instance.TurnOffAllLayouts();
        if (_currentCondition != null)
        {
            _currentCondition = null;
        }
    }

    /// <summary>
    /// Set the codnition to null, can be used when we want to activate one condition separately.
    /// We dont have to skip the other codnitions in the queue.
    /// </summary>
    public void ClearCurrentCondition()
    {
        _currentCondition = null;
    }

    void ActivateCondition(TutorialConditionInfo info)
    {
        System.Type conditionType = info.ConditionType;
        // The finished or replaced condition gets ConditionEnd before the new one is created. When
        // the queue runs out, SetAnotherCondition nulls the current condition without this call.
        _currentCondition?.ConditionEnd();

        _currentCondition = System.Activator.CreateInstance(conditionType) as TutorialCondition;
        _currentCondition.Init(true);
    }

    private void SetAnotherCondition()
    {
        if (_conditionQueue != null && _conditionQueue.Count > 0)
        {
            ActivateCondition(_conditionQueue.Dequeue());
        }
        else
        {
            _currentCondition = null;
        }
    }

    void DebugShowCurrentCondition()
    {
        Debug.Log("Current condition: " + _currentCondition.GetType());
    }
}
