/*
 * Runs a seasonal event that moves a chest to a random child spot, fills it with one main reward
 * plus a fixed set of ingredients, and activates a ghost linked to that chest. Audio plays both
 * when the event starts and when it expires. The main reward prefers items not given in earlier
 * runs; names of given items are kept in a list that is saved as a "|"-joined field and appended
 * to on load.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialEventHaloween : SpecialEvent
{
    [SerializeField]
    private HaloweenChest m_Chest = null;
    [SerializeField]
    private HaloweenGhost m_Ghost = null;
    [SerializeField]
    private AudioSource m_AudioSource = null;
    [SerializeField]
    private Transform m_tChestLocationsRoot = null;
    [SerializeField]
    private ItemData[] m_PossibleRewards = null;
    [SerializeField]
    private Ingredient[] m_CertainRewards = null;

    /// <summary>
    /// Names of item data already handed out as the main reward, compared by name in
    /// WasAlreadyAwarded.
    /// </summary>
    private List<string> m_sItemsAlreadyAwarded = new List<string>();

    private int m_iChestPointID = -1;

    protected override void Awake()
    {
        base.Awake();

        ActivateChest(false, null);
        ActivateGhost(false);
    }
    protected override void OnStarted()
    {
        base.OnStarted();

        PlaceAndActivateChest();
        ActivateGhost(true);
        m_AudioSource.Play();
    }
    protected override void OnExpired()
    {
        base.OnExpired();

        ActivateChest(false, null);
        ActivateGhost(false);
        m_AudioSource.Play();
    }

    private void PlaceAndActivateChest()
    {
        m_iChestPointID = Random.Range(0, m_tChestLocationsRoot.childCount);
        Transform spot = m_tChestLocationsRoot.GetChild(m_iChestPointID);

        ActivateChest(true, spot);

        ItemData dataMainReward = ChooseMainReward();

        // One main reward is added; its name is recorded only once, even when the fallback picks
        // it again.
        m_Chest.AddItem(dataMainReward, 1);
        if (!m_sItemsAlreadyAwarded.Contains(dataMainReward.name))
        {
            m_sItemsAlreadyAwarded.Add(dataMainReward.name);
        }

        foreach (Ingredient ingredient in m_CertainRewards)
        {
            m_Chest.AddItem(ingredient);
        }
    }
    private void ActivateChest(bool b, Transform spot)
    {
        if (b)
        {
            m_Chest.SetActive(true);
            m_Chest.transform.position = spot.position;
            m_Chest.transform.rotation = spot.rotation;
        }

        else
        {
            // Hiding calls the chest's DigIn instead of deactivating it.
            m_Chest.DigIn();
        }
    }
    private void ActivateGhost(bool b)
    {
        m_Ghost.SetActive(b);        
        // The ghost gets the chest reference on every call, including when it is being switched
        // off.
        m_Ghost.SetChest(m_Chest);
    }

    private ItemData ChooseMainReward()
    {
        List<ItemData> remainingAwards = new List<ItemData>();
        foreach (ItemData data in m_PossibleRewards)
        {
            if (!WasAlreadyAwarded(data))
            {
                remainingAwards.Add(data);
            }
        }
        // Once every possible reward has been given, any of them can be picked again uniformly.
        // Example: 3 rewards with 2 given leaves exactly 1, which is returned. m_PossibleRewards
        // must not be empty.
        if (remainingAwards.Count == 0)
        {
            return m_PossibleRewards[Random.Range(0, m_PossibleRewards.Length)];
        }
        else if(remainingAwards.Count == 1)
        {
            return remainingAwards[0];
        }
        else
        {
            return remainingAwards[Random.Range(0, remainingAwards.Count)];
        }
    }
    private bool WasAlreadyAwarded(ItemData data)
    {
        foreach (string s in m_sItemsAlreadyAwarded)
        {
            if (s == data.name)
            {
                return true;
            }
        }

        return false;
    }

    //-------------------------------------------------------------------------
    public override string SaveInformation()
    {
        string sInfo = base.SaveInformation();
        sInfo += ":";

        if (gameObject.activeSelf)
        {
            // Fields are chest spot, chest data and awarded names, read back as indices 3, 4 and
            // 5, so chest data must contain no colon.
            sInfo += m_iChestPointID + ":";

            sInfo += m_Chest.GetSaveData() + ":";

            string s = "";
            if (m_sItemsAlreadyAwarded.Count == 0)
            {
                // A literal marker stands for an empty list so that the field is never blank.
                s = "NULL";
            }
            else
            {
                for (int i=0; i<m_sItemsAlreadyAwarded.Count; i++)
                {
                    s += m_sItemsAlreadyAwarded[i];
                    if (i < m_sItemsAlreadyAwarded.Count - 1)
                    {
                        s += "|";
                    }
                }
            }

            sInfo += s;
        }
        else
        {
            sInfo += "INACTIVE";
        }

        return sInfo;
    }
    public override void LoadInformation(string info)
    {
        base.LoadInformation(info);
        if (info.Contains(":") && !info.Contains("INACTIVE"))
        {
            string[] infos = info.Split(':');

            m_iChestPointID = int.Parse(infos[3]);

            string chestData = infos[4];

            // The chest and ghost are restored only for an event that is started and not
            // completed; the spot and awarded names are read either way.
            if (m_bStarted && !m_bCompleted)
            {
                Transform spot = m_tChestLocationsRoot.GetChild(m_iChestPointID);
                ActivateChest(true, spot);
                m_Chest.SetupFromData(chestData);

                ActivateGhost(true);
            }

            string s = infos[5];
            if (s != "NULL")
            {
                string[] saAwarded;
                if (s.Contains("|"))
                {
                    saAwarded = s.Split('|');
                }
                else
                {
                    saAwarded = new string[1];
                    saAwarded[0] = s;
                }    
                    
                foreach (string awardedItem in saAwarded)
                {
                    // Loaded names are appended to whatever the list already holds, with no
                    // duplicate check.
                    m_sItemsAlreadyAwarded.Add(awardedItem);
                }
            }
        }
    }
}
