/*
 * Tracks woodwork items inside the shop's zones and offers a shop interaction while the shop is
 * open. Applying a service detaches the item from any slot holder, lets the item react, drops it
 * from tracking, destroys it and plays a work sound. Prices are looked up by the Services value,
 * so the price array's order must follow the enum.
 */
using System.Collections.Generic;
using UnityEngine;

public class SawmillShop : Shop
{
    public enum Services
    {
        CutToPlanks,
        CutToLogs,
        _MAX
    }

    [Header("Sawmill shop")]
    [SerializeField] private int[] m_iServicePrices;
    [SerializeField] private AudioClip[] m_acWorkSounds;

    /// <summary>
    /// Woodwork items currently in a zone; the Contains checks keep each item listed once.
    /// </summary>
    private List<WoodworkItem> m_PlayerWoodworkItems = new List<WoodworkItem>();
    private AudioSource m_asWork;

    private void Awake()
    {
        m_asWork = transform.Find("Audio/Work").GetComponent<AudioSource>();
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void GetInteractions(List<Interaction> list)
    {
        if (IsOpen())
        {
            list.Add(new Interaction("Shop", null, this.gameObject, this.OpenUI));
        }
    }

    public override void OpenUI()
    {
        if (Version.Instance.GetVersionData.LockShops)
        {
            Speak("Demo_ShopsLocked");
            return;
        }

        GUIManager.Instance.OpenSawmillWindow(this);

        GUIKnowledgeBase.Instance.TryToShowTopic("Sawmill");
    }

    public override void OnZoneEntered(GameObject zone, GameObject who)
    {
        base.OnZoneEntered(zone, who);

        WoodworkItem wwi = who.GetComponent<WoodworkItem>();
        if(wwi == null)
        {
            // The entering object may be a child of the item, so the item is also searched for
            // among its parents.
            wwi = who.GetComponentInParent<WoodworkItem>();
        }
        if(wwi != null && m_PlayerWoodworkItems.Contains(wwi) == false)
        {
            m_PlayerWoodworkItems.Add(wwi);
        }
    }

    public override void OnZoneLeft(GameObject zone, GameObject who)
    {
        base.OnZoneLeft(zone, who);

        WoodworkItem wwi = who.GetComponent<WoodworkItem>();
        if (wwi == null)
        {
            wwi = who.GetComponentInParent<WoodworkItem>();
        }
        if (wwi != null && m_PlayerWoodworkItems.Contains(wwi))
        {
            m_PlayerWoodworkItems.Remove(wwi);
        }
    }

    public void ApplyService(WoodworkItem wwi, Services service)
    {
        ISlotSnapper slots = wwi.GetComponentInParent<ISlotSnapper>();
        if (slots != null)
        {
            // The slot holder is told about the removal before the item is destroyed.
            slots.OnObjectRemoved(wwi.gameObject);
        }

        wwi.OnSawmillService(service);

        // Dropping the item here keeps GetWoodworkItem indices from pointing at a destroyed
        // object.
        m_PlayerWoodworkItems.Remove(wwi);

        Destroy(wwi.gameObject);

        PlayRandomWorkSound();
    }

    public void OnWoodworkItemDestroyed(WoodworkItem wwi)
    {
        m_PlayerWoodworkItems.Remove(wwi);
    }

    private void PlayRandomWorkSound()
    {
        // The int overload of Random.Range excludes its maximum, so any clip from 0 to Length-1
        // can be chosen.
        m_asWork.PlayOneShot(m_acWorkSounds[Random.Range(0, m_acWorkSounds.Length)]);
    }

    public int GetServicePrice(Services s)
    {
        return m_iServicePrices[(int)s];
    }

    public bool CanPlayerAffordService(Services service)
    {
        return Player.Instance.GetMoney >= m_iServicePrices[(int)service];
    }

    public WoodworkItem GetWoodworkItem(int idx)
    {
        // Valid indices run from 0 to GetTreelogsCount() - 1.
        return m_PlayerWoodworkItems[idx];
    }

    public int GetTreelogsCount()
    {
        return m_PlayerWoodworkItems.Count;
    }
}
