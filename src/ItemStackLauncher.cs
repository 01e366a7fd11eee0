/*
 * Turns items stored in registered containers into physical item stacks and fires them from a
 * launch point at a fixed interval, for as long as the launcher is switched on. GetInteractions
 * offers an on or off toggle. LaunchOn and LaunchOff set the active flag and the component's
 * enabled state together, so Update counts down only while the launcher is active. Each time the
 * timer runs out, LaunchNow fires one stack. If no container holds anything it can fire, the
 * launcher switches itself off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemStackLauncher : MonoBehaviour, IInteractive
{
    [SerializeField]
    private Transform m_tLaunchPoint;
    [SerializeField]
    private float m_fLaunchInterval = 1.0f;
    [SerializeField]
    private float m_fLaunchForceMul = 1.0f;
    [SerializeField]
    private AudioClip m_acLaunchClip;
    [SerializeField]
    private AudioSource m_AudioSource;
    [SerializeField]
    private Collider m_ColliderToIgnore;

    /// <summary>
    /// Not reset by LaunchOn, so after a restart the countdown resumes from whatever was left.
    /// </summary>
    float m_fTimer = 1.0f;
    bool m_bActive = false;

    public Action OnLaunchEvent { get; set; }

    List<ItemContainer> m_SourceContainers = new List<ItemContainer>();

    private void Awake()
    {
        // Disabled at start so Update does not tick until LaunchOn enables the component.
        enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        m_fTimer -= Time.deltaTime;
        if (m_fTimer <= 0.0f)
        {
            m_fTimer = m_fLaunchInterval;
            LaunchNow();
        }

    }

    public void GetInteractions(List<Interaction> list)
    {
        if (m_bActive)
        {
            list.Add(new Interaction("StackLaunch_Off", gameObject, LaunchOff));
        }
        else
        {
            list.Add(new Interaction("StackLaunch_On", gameObject, LaunchOn));
        }
    }

    /// <summary>
    /// Duplicates are ignored, so a container registered twice is still scanned once per launch.
    /// </summary>
    public void AddContainer(ItemContainer ic)
    {
        if(!m_SourceContainers.Contains(ic))
        {
            m_SourceContainers.Add(ic);
        }
    }

    void LaunchNow()
    {
        // Containers are scanned in registration order, and each call fires at most one stack: the
        // first item type of the first non-empty container whose stack prefab is not dynamic.
        for (int i = 0; i < m_SourceContainers.Count; ++i)
        {
            if (m_SourceContainers[i].GetNumberOfAllItems() > 0)
            {
                ItemData id = m_SourceContainers[i].GetFirstItemDataFromDictionary();
                int nNumOfItemsToLaunch = m_SourceContainers[i].GetNumberOfItems(id);
                if (nNumOfItemsToLaunch > 0 && !id.ItemStackPrefab.IsDynamic)
                {
                    ItemStack stack = Instantiate<ItemStack>(id.ItemStackPrefab);
                    stack.transform.parent = stack.LastParent = DynamicsHolder.Instance.transform;
                    stack.transform.position = m_tLaunchPoint.position;
                    stack.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);
                    // Clamped to what one stack can hold; e.g. 30 items with a capacity of 20
                    // fires 20, leaving 10 for the next tick.
                    int can = stack.GetMaxItemCountToReceive(id);
                    if (nNumOfItemsToLaunch > can)
                    {
                        nNumOfItemsToLaunch = can;
                    }
                    stack.AddItems(id, nNumOfItemsToLaunch);
                    m_SourceContainers[i].RemoveItemsByData(id, nNumOfItemsToLaunch);
                    Rigidbody rb = stack.GetComponent<Rigidbody>();
                    rb.WakeUp();
                    // Scaling by mass gives the same velocity change whatever the stack weighs.
                    rb.AddForce(m_tLaunchPoint.forward * rb.mass * m_fLaunchForceMul);
                    m_AudioSource.PlayOneShot(m_acLaunchClip);

                    if (OnLaunchEvent != null)
                    {
                        OnLaunchEvent();
                    }

                    stack.AddTemporaryCollisionReaction(2.0f, true, m_ColliderToIgnore);
                    return; // done
                }
            }
        }
        // Reached when no container yielded a launchable item, which stops the launcher.
        LaunchOff();
    }

    void LaunchOn()
    {
        m_bActive = enabled = true;
    }

    void LaunchOff()
    {
        m_bActive = enabled = false;
    }
}
