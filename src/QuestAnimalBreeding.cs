/*
 * Completes the quest when the breeding manager reports a newborn whose name matches any animal in
 * the configured list. The check runs only while the quest is started and still active.
 */
using UnityEngine;

public class QuestAnimalBreeding : Quest
{
    public enum CompletionMode { AnyOfTheList, _MAX};

    // State
    [SerializeField] private CompletionMode m_iCompletionMode = CompletionMode.AnyOfTheList;
    [SerializeField] private AIAnimal2_0[] m_Animals = null;

    private void Start()
    {
        AnimalsBreedingManager.Instance.OnNewLife += OnNewLife;
    }

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);
    }

    private void OnNewLife(AIAnimal2_0 aiAnimal)
    {
        // Anything left to accomplish?
        if (IsStillActive())
        {
            // Do checks
            if (m_iCompletionMode == CompletionMode.AnyOfTheList)
            {
                // See if list has any matching animals, if so auto-complete
                foreach (AIAnimal2_0 animal in m_Animals)
                {
                    // Matches by animal name, not by object, so any newborn sharing a listed
                    // animal's name counts.
                    if (animal.NameOfAnimal == aiAnimal.NameOfAnimal)
                    {
                        SetCompleted(true);
                        // Stops after the first match, since one match is enough to complete.
                        return;
                    }
                }
            }
        }
    }
}
