/*
 * Completes a quest when something is present at a check point, checked on each OnTimedCheck call
 * and on SetStarted. In Player mode the player must stand within the radius. In ObjectsFromList
 * and ItemsOrStacks modes, enough loose items (and, in the latter mode, items on stacks) must lie
 * within the radius as direct children of the DynamicsHolder. An optional hour window gates every
 * check. A child of the check point acts as a marker: it is hidden on Init and on completion, and
 * shown while the goal is open. The item modes can destroy the counted items once the goal is met.
 */
using System.Collections.Generic;
using UnityEngine;

//Implementation of quest class for waiting on a place for a certain period of time.
public class QuestPresenceCheck : Quest
{
    public enum CheckMode
    {
        Player,
        Fluffy,
        ObjectsFromList,
        ItemsOrStacks,
        _MAX
    }

    [Header("Settings")]
    [SerializeField]
    private CheckMode m_iCheckMode = CheckMode.Player;
    [SerializeField]
    private Transform m_tCheckPoint;
    [SerializeField]
    private float m_fCheckRadius = 3f;

    [SerializeField]
    private bool m_bCheckHours = false;
    [SerializeField]
    private int m_iMinHour = 10;
    [SerializeField]
    private int m_iMaxHour = 12;

    //Settings for check mode object
    [SerializeField]
    private Ingredient[] m_CheckList;

    [Tooltip("Those items will be spawned on quest.SetStarted.")]
    [SerializeField]
    private ItemData[] m_SpawnList;

    [SerializeField]
    private Transform[] m_SpawnPoints;
    /// <summary>
    /// Scratch lists refilled on every check; m_StacksRemovalCount is kept parallel to
    /// m_CheckStacks, one entry per stack found.
    /// </summary>
    List<Item> m_CheckedItems = new List<Item>();
    List<Item> m_ItemsToDestroy = new List<Item>();
    List<ItemStack> m_CheckStacks = new List<ItemStack>();
    List<int> m_StacksRemovalCount = new List<int>();


    [SerializeField]
    private bool m_bDestroySpawnedItemsOnCompletion = false;

    /// <summary>
    /// Per-entry counts for m_CheckList from the latest check, also shown by GetStats.
    /// </summary>
    private int[] m_iCounters;


    //Called from Quest on event
    public override void OnTimedCheck()
    {
        base.OnTimedCheck();

        CheckForCompletion();
    }

    //Called from quest
    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        // Counters are sized from the check list here, so CheckForCompletion and GetStats need
        // Init to have run.
        m_iCounters = new int[m_CheckList.Length];

        ShowCheckPoint(false);
    }

    private void ShowCheckPoint(bool b)
    {
        // Does nothing without a check point or when it has no child; only the first child is
        // toggled.
        if (m_tCheckPoint && m_tCheckPoint.childCount > 0)
        {
            m_tCheckPoint.GetChild(0).gameObject.SetActive(b);
        }
    }

    public override void SetStarted()
    {
        //SetStarted from Quest
        base.SetStarted();

        //Instantiate spawn items
        if (m_iCheckMode == CheckMode.ObjectsFromList)
        {
            // Spawn points are read at the same index as the spawn list, and items are parented
            // under the DynamicsHolder, the parent that the item checks require.
            for (int i = 0; i < m_SpawnList.Length; i++)
            {
                Item it = Instantiate(m_SpawnList[i].ItemPrefab, DynamicsHolder.Instance.transform);
                it.name = m_SpawnList[i].ItemPrefab.name;
                it.transform.position = m_SpawnPoints[i].position;
                it.transform.rotation = m_SpawnPoints[i].rotation;
            }
        }

        ShowCheckPoint(true);

        CheckForCompletion();
    }

    /// <summary>
    /// Every completion change also hides the check-point marker, whatever value is passed.
    /// </summary>
    public override void SetCompleted(bool bCompleted)
    {
        base.SetCompleted(bCompleted);

        ShowCheckPoint(false);
    }


    //This is where the magic happens.
    private void CheckForCompletion()
    {
        if (m_bCheckHours)
        {
            int iTime = TimeController.Instance.CurrentDate.Hour;

            // Both bounds are inclusive: with 10 and 12, hours 10, 11 and 12 pass and the check
            // runs.
            if (iTime < m_iMinHour || iTime > m_iMaxHour)
            {
                return;
            }
        }

        if (m_iCheckMode == CheckMode.Player)
        {
            // Distance is measured in full 3D, so a difference in height counts toward the radius.
            if (Vector3.Distance(Player.Instance.transform.position, m_tCheckPoint.position) <= m_fCheckRadius)
            {
                SetCompleted(true);
            }
        }
        else if (m_iCheckMode == CheckMode.ObjectsFromList)
        {
            // No check is made while the player has a PuttingDownActivity or CarryingActivity
            // component; the marker and completion stay as they were.
            if (Player.Instance.GetComponent<PuttingDownActivity>() != null
                ||
                Player.Instance.GetComponent<CarryingActivity>() != null)
            {
                return;
            }


            bool bPresent = true;

            m_CheckedItems.Clear();
            m_ItemsToDestroy.Clear();

            // Gathers Item components from all colliders overlapping the sphere around the check
            // point.
            Collider[] CheckList = Physics.OverlapSphere(m_tCheckPoint.position, m_fCheckRadius);

            for (int i = 0; i < CheckList.Length; i++)
            {
                Item test = CheckList[i].GetComponent<Item>();
                if (test != null)
                {
                    m_CheckedItems.Add(test);
                }
            }

            //Foreach object of the check list
            for (int i = 0; i < m_CheckList.Length; i++)
            {
                Ingredient ii = m_CheckList[i];
                m_iCounters[i] = 0;

                //Look in the check list
                for (int j = 0; j < m_CheckedItems.Count; j++)
                {
                    // Only items whose parent is the DynamicsHolder count; every matching item in
                    // range is queued for destruction, not just the required number.
                    if (m_CheckedItems[j].ItemData == ii._itemData &&
                        m_CheckedItems[j].transform.parent == DynamicsHolder.Instance.transform)
                    {
                        m_iCounters[i]++;
                        m_ItemsToDestroy.Add(m_CheckedItems[j]);
                    }
                }

                // Required amounts are truncated to int, so 2.5 requires 2.
                if (m_iCounters[i] < (int)ii._fAmount)
                {
                    bPresent = false;
                }
            }

            if (bPresent)
            {
                // Items are destroyed before SetCompleted, and the lists are cleared so no
                // destroyed item stays referenced.
                if (m_bDestroySpawnedItemsOnCompletion)
                {
                    for (int i = 0; i < m_ItemsToDestroy.Count; i++)
                    {
                        Destroy(m_ItemsToDestroy[i].gameObject);
                    }

                    m_ItemsToDestroy.Clear();
                    m_CheckedItems.Clear();
                }

                SetCompleted(true);
                ShowCheckPoint(false);
            }
            else
            {
                // While the goal is unmet, the marker is shown again.
                ShowCheckPoint(true);
            }
        }
        else if (m_iCheckMode == CheckMode.ItemsOrStacks)
        {
            if (Player.Instance.GetComponent<PuttingDownActivity>() != null
                ||
                Player.Instance.GetComponent<CarryingActivity>() != null)
            {
                return;
            }


            bool bPresent = true;

            m_CheckedItems.Clear();
            m_CheckStacks.Clear();
            m_StacksRemovalCount.Clear();
            m_ItemsToDestroy.Clear();

            Collider[] CheckList = Physics.OverlapSphere(m_tCheckPoint.position, m_fCheckRadius);

            for (int i = 0; i < CheckList.Length; i++)
            {
                Item itObj = CheckList[i].GetComponent<Item>();
                if (itObj != null)
                {
                    m_CheckedItems.Add(itObj);
                }

                // A collider can carry both an Item and an ItemStack, and each is collected on its
                // own.
                ItemStack itStack = CheckList[i].GetComponent<ItemStack>();
                if (itStack != null)
                {
                    m_CheckStacks.Add(itStack);
                    m_StacksRemovalCount.Add(0);
                }
            }

            //Foreach object of the check list
            for (int i = 0; i < m_CheckList.Length; i++)
            {
                Ingredient ii = m_CheckList[i];
                m_iCounters[i] = 0;

                //Check items
                for (int j = 0; j < m_CheckedItems.Count; j++)
                {
                    if (m_CheckedItems[j].ItemData == ii._itemData &&
                        m_CheckedItems[j].transform.parent == DynamicsHolder.Instance.transform)
                    {
                        m_iCounters[i]++;
                        m_ItemsToDestroy.Add(m_CheckedItems[j]);
                    }
                }

                //Check Stacks
                for (int s = 0; s < m_CheckStacks.Count; s++)
                {
                    // Stacks are only drawn on while the entry still falls short, and only stacks
                    // parented to the DynamicsHolder qualify.
                    if (
                        //It is recently dropped
                        m_CheckStacks[s].transform.parent == DynamicsHolder.Instance.transform

                        &&

                        //It did not meet the quest objective yet.
                        m_iCounters[i] < (int)ii._fAmount

                    )
                    {
                        // Takes at most what is still missing: needing 5 with 2 loose items and 4
                        // on a stack takes 3, bringing the counter to 5.
                        int iNeeded = (int)ii._fAmount - m_iCounters[i];
                        int iOnStack = m_CheckStacks[s].GetNumberOfItems(ii._itemData);

                        if (iOnStack > 0)
                        {
                            //Determine how many we can take
                            int iToTake = iNeeded;
                            if (iToTake > iOnStack)
                            {
                                iToTake = iOnStack;
                            }

                            m_iCounters[i] += iToTake;
                            // The amount to remove from this stack is recorded at the stack's
                            // index, replacing any value set for an earlier entry.
                            m_StacksRemovalCount[s] = iToTake;
                        }
                    }
                }


                if (m_iCounters[i] < (int)ii._fAmount)
                {
                    bPresent = false;
                }
            }

            if (bPresent)
            {
                if (m_bDestroySpawnedItemsOnCompletion)
                {
                    if (m_iCheckMode == CheckMode.ItemsOrStacks)
                    {
                        //Destroy objects of quest
                        for (int i = 0; i < m_ItemsToDestroy.Count; i++)
                        {
                            Destroy(m_ItemsToDestroy[i].gameObject);
                        }

                        for (int i = 0; i < m_CheckStacks.Count; i++)
                        {
                            // Each stack then loses its recorded count, which is zero for stacks
                            // nothing was taken from.
                            m_CheckStacks[i].RemoveItems(m_StacksRemovalCount[i]);
                        }

                        m_ItemsToDestroy.Clear();
                        m_CheckedItems.Clear();
                        m_CheckStacks.Clear();
                        m_StacksRemovalCount.Clear();
                    }
                    else
                    {
                        for (int i = 0; i < m_ItemsToDestroy.Count; i++)
                        {
                            Destroy(m_ItemsToDestroy[i].gameObject);
                        }

                        m_ItemsToDestroy.Clear();
                        m_CheckedItems.Clear();
                        m_CheckStacks.Clear();
                    }
                }

                SetCompleted(true);
                ShowCheckPoint(false);
            }
            else
            {
                ShowCheckPoint(true);
            }


        }
    }

    //For position check: draw check area.
    public void OnDrawGizmosSelected()
    {
        // Draws the check radius in the editor while the object is selected.
        if (m_tCheckPoint)
        {
            Gizmos.DrawWireSphere(m_tCheckPoint.position, m_fCheckRadius);
        }
    }

    public override string GetStats()
    {
        // The item modes list each entry's localized name with its count from the last check, such
        // as "3 / 5"; other modes fall back to the base text.
        if (m_iCheckMode == CheckMode.ItemsOrStacks || m_iCheckMode == CheckMode.ObjectsFromList)
        {
            string sStats = "";

            for (int i = 0; i < m_CheckList.Length; i++)
            {
                sStats += m_CheckList[i]._itemData.NameLocalized + "    " + m_iCounters[i] + " / " + (int)m_CheckList[i]._fAmount + "<br>";
            }

            return sStats;
        }
        else
        {
            return base.GetStats();
        }
    }
}
