/*
 * Keeps a pot of food on a stove and tracks how hot it is. Portions of one item kind are added. A
 * heat progress value rises at m_fHeatRate per game second while the stove burns and falls at
 * m_fCoolRate while it does not. Taking a portion gives the player either the stored item or its
 * HeatedVersion, depending on whether progress has reached the threshold. Awake hooks the stove's
 * fire events and Start subscribes to time ticks. State is saved as a colon-separated Basic block
 * followed by the stove's own block.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class BarFoodHeater : MonoBehaviour, IInteractive, ITimeHasChangedListener
{
    [SerializeField]
    private int m_iMaxPortions = 5;
    [SerializeField]
    private float m_fHeatRate = 0.01f;
    [SerializeField]
    private float m_fCoolRate = 0.005f;
    [SerializeField]
    private float m_fMinProgressToConsiderHeated = 0.6f;
    [SerializeField]
    private AudioClip[] m_AddFirewoodClips;
    [SerializeField]
    private GameObject m_BigPot;
    [SerializeField]
    private ParticleSystem m_psBigPotSteamFX;
    private Stove m_Stove;

    private float m_fFirewood;
    private int m_iPortions;
    private ItemData m_HeatedFood;
    /// <summary>
    /// Heat progress, kept in the range 0 to 1 by the clamp at the end of each tick and compared
    /// against m_fMinProgressToConsiderHeated.
    /// </summary>
    private float m_fProgress;

    protected void Awake()
    {
        m_Stove = GetComponent<Stove>();

        // Both fire start and fire end call PostLoad, so the steam effect turns on and off with
        // the stove.
        m_Stove.OnFireStartedEvent += PostLoad;
        m_Stove.OnFireEndedEvent += PostLoad;

        // The pot stays hidden until a portion is added or PostLoad finds portions.
        SetupPot(false, false);
    }

    protected void Start()
    {
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    private void OnDestroy()
    {
        // Unity's object check skips the unhooking if the Stove component is already destroyed
        // during teardown.
        if (m_Stove)
        {
            m_Stove.OnFireStartedEvent -= PostLoad;
            m_Stove.OnFireEndedEvent -= PostLoad;
        }
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("UseStation", null, this.gameObject, () => OpenUI()));
    }

    public void OpenUI()
    {
        GUIManager.Instance.OpenBarFoodHeaterWindow(this);
    }

    public void OnUIClosed()
    {
        m_Stove.SetMainDoorOpen(false);
    }

    public void TimeHasChanged(DateTime date)
    {
        // Heating scales with elapsed game time: 60 seconds of burning at 0.01 adds 0.6, which
        // takes a cold pot exactly to the default 0.6 threshold.
        TimeSpan ts = TimeController.Instance.DeltaTimeSpan;
        float fSeconds = (float)ts.TotalSeconds;

        // An empty pot resets progress so the next food starts cold.
        if (IsEmpty())
        {
            m_fProgress = 0.0f;
            return;
        }

        if(m_Stove.IsBurning())
        {
            //Heat moar.
            m_fProgress += fSeconds * m_fHeatRate;
        }
        else
        {
            //Cool down
            m_fProgress -= fSeconds * m_fCoolRate;
        }

        m_fProgress = Mathf.Clamp01(m_fProgress);
    }

    public void AddFirewood(float fAmount, bool soundOn = true)
    {
        m_fFirewood += fAmount;

        if(soundOn)
        {
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddFirewoodClips[UnityEngine.Random.Range(0, m_AddFirewoodClips.Length)]);
        }
    }

    public void RemoveFirewood(float fAmount)
    {
        m_fFirewood -= fAmount;

        if(m_fFirewood < 0.0F)
        {
            m_fFirewood = 0.0F;
        }
    }

    public void AddPortion(ItemData data)
    {
        m_HeatedFood = data;
        m_iPortions++;
        // A new portion lowers the heat by one over the new count; at 0.8 a second portion gives
        // 0.8 - 0.5 = 0.3, and a first portion always drops progress to 0.
        m_fProgress -= (1.0F / m_iPortions);
        if(m_fProgress < 0.0F)
        {
            m_fProgress = 0.0F;
        }
        // The pot is shown, with steam matching whether the stove is burning right now.
        SetupPot(true, m_Stove.IsBurning());
    }

    private void OnPortionTaken()
    {
        m_iPortions--;

        // Taking the last portion clears the food kind and progress and hides the pot, which makes
        // IsEmpty true.
        if(m_iPortions <= 0)
        {
            m_iPortions = 0;
            m_HeatedFood = null;
            m_fProgress = 0.0F;
            SetupPot(false, false);
        }
    }
    
    public void TransferFoodToPlayer()
    {
        // This is the same test as IsHotEnough; below it the player gets the unheated item and a
        // spoken line.
        if (m_fProgress < m_fMinProgressToConsiderHeated)
        {
            //Still not hot enough.
            Player.Instance.Inventory.AddItemsToInventory(m_HeatedFood, 1);
            OnPortionTaken();


            Player.Instance.SpeakAbility.Speak("Bar_HeaterToSoon");
        }
        else
        {
            Player.Instance.Inventory.AddItemsToInventory(m_HeatedFood.HeatedVersion, 1);
            OnPortionTaken();
        }
    }

    private void SetupPot(bool bVisible, bool bSteaming)
    {
        m_BigPot.SetActive(bVisible);
        // Emission is only changed while the pot is visible.
        if(bVisible)
        {
            ParticleSystem.EmissionModule em = m_psBigPotSteamFX.emission;
            em.enabled = bSteaming;
        }
    }


    //---- GETTERS
    public Stove GetStove()
    {
        return m_Stove;
    }

    public float GetFirewoodLeft()
    {
        return m_fFirewood;
    }

    public int GetPortionCount()
    {
        return m_iPortions;
    }

    public bool CanTakePortion()
    {
        return m_iPortions > 0;
    }

    public bool CanAddPortion()
    {
        return m_iPortions < m_iMaxPortions;
    }

    public ItemData GetHeatedFood()
    {
        return m_HeatedFood;
    }

    public bool IsEmpty()
    {
        return m_iPortions <= 0 && m_HeatedFood == null;
    }

    public bool IsHotEnough()
    {
        return m_fProgress >= m_fMinProgressToConsiderHeated;
    }

    public float GetProgress()
    {
        return m_fProgress;
    }


    public string GetSaveData()
    {
        string sData = "";

        string sBasicData = "Basic>";
        // The fields are firewood, progress, portion count and the item name, or the word NULL
        // when there is no item.
        sBasicData += m_fFirewood + ":";
        sBasicData += m_fProgress + ":";
        sBasicData += m_iPortions + ":";
        sBasicData += (m_HeatedFood != null ? m_HeatedFood.name : "NULL") + ":";
        sBasicData += "<Basic";

        string sStoveData = "Stove>" + m_Stove.GetSaveData() + "<Stove";        

        sData += sBasicData + sStoveData;

        return sData;
    }

    public void SetupFromData(string sData)
    {
        string sBasicData = Utils.ExtractString(sData, "Basic>", "<Basic");
        string sStoveData = Utils.ExtractString(sData, "Stove>", "<Stove");

        string[] asBasicData = sBasicData.Split(':');
        int k = 0;
        // Fields are read in the same order GetSaveData writes them; the empty field after the
        // trailing colon is not read.
        m_fFirewood = Utils.GetFloat(asBasicData[k++]);
        m_fProgress = Utils.GetFloat(asBasicData[k++]);
        m_iPortions = int.Parse(asBasicData[k++]);

        string sFood = asBasicData[k++];
        if(sFood != "NULL")
        {
            m_HeatedFood = SaveFileManager.Instance.GetItemDataByString(sFood);
        }

        // The stove restores itself from its own tagged block.
        m_Stove.SetupFromData(sStoveData);
    }

    public void PostLoad()
    {
        // Visibility follows the portion count and steam follows the stove, so this also refreshes
        // the pot after SetupFromData.
        SetupPot(GetPortionCount() > 0, m_Stove.IsBurning());
    }
}
