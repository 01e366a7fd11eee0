/*
 * Models a fuel-burning light item that can be toggled, refuelled from the backpack and saved.
 * While it is lit and subscribed to the TimeController, each TimeHasChanged call burns fuel in
 * proportion to the elapsed game time, dims the lights linearly once fuel falls to the threshold,
 * and switches them off at zero. Start, equipping and dropping subscribe through
 * TryToSubscibeToTM, which uses m_bSubscribedToTM to prevent a double subscription, and storing
 * unsubscribes and clears that flag. SetOn records the state and Refresh copies it onto every
 * light and lit object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PortableLight : Item, ITimeHasChangedListener
{
    [SerializeField]
    private Light[] m_Lights;

    [SerializeField]
    private GameObject[] m_LitObjects;

    [SerializeField]
    private bool m_bStartsOn;

    [SerializeField]
    private float m_fFuelUsage = 0.001f;
    [SerializeField]
    private float m_fOutOfFuelThreshold = 20f;
    [SerializeField]
    private ItemData m_FuelItemData;
    [SerializeField]
    private AudioClip m_acFuelTransferSound;

    /// <summary>
    /// Fuel is on a 0 to 100 scale despite the name; it starts full and is shown in StatsForUI
    /// rounded up as a percentage.
    /// </summary>
    private float m_fFuelNormalized = 100f;

    private bool m_bIsOn;

    /// <summary>
    /// These intensities are captured in Awake so dimming always scales from the designed value;
    /// scaling the current intensity instead would compound on values that were already dimmed.
    /// </summary>
    private float[] m_fOriginalLightIntensities;

    bool m_bSubscribedToTM = false;


    public override System.Type ItemHoldingBehaviourType
    {
        get { return typeof(PortableLightHoldingBehaviour); }
    }


    protected override void Awake()
    {
        base.Awake();

        m_fOriginalLightIntensities = new float[m_Lights.Length];
        for(int i = 0; i < m_Lights.Length; i++)
        {
            m_fOriginalLightIntensities[i] = m_Lights[i].intensity;
        }
    }




    protected override void Start()
    {
        base.Start();

        // The m_bStartsOn state is applied only when the item was not loaded from a save.
        if (LoadedBySave == false)  // load by save subscribes to TM inside of InitializeDropped
            SetOn(m_bStartsOn);

        TryToSubscibeToTM();
    }


    public override void OnEquipped()
    {
        base.OnEquipped();

        SetOn(true);
        SetEquipped(true);

        TryToSubscibeToTM();
    }

    public override void OnStored(Transform storageTransform)
    {
        base.OnStored(storageTransform);

        SetOn(false);
        SetEquipped(false);

        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
        m_bSubscribedToTM = false;
    }


    void TryToSubscibeToTM()
    {
        if (m_bSubscribedToTM == false)
        {
            TimeController.Instance.SubscribeTimeHasChangedListener(this);
            m_bSubscribedToTM = true;
        }
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        // Reapplies the current state so the lights and lit objects match IsOn after the item is
        // dropped.
        SetOn(IsOn);
        SetEquipped(false);

        TryToSubscibeToTM();
    }


    protected override void InitializeStored()
    {
        base.InitializeStored();

        SetOn(false);
        SetEquipped(false);

        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
        m_bSubscribedToTM = false;

        StatsForUI = " (" + Mathf.CeilToInt(m_fFuelNormalized) + "%)";
    }


    public override void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Toggle", null, gameObject, Toggle));
        list.Add(new Interaction("AddFuel", null, gameObject, AddFuel));

        base.GetInteractions(list);
    }

    public override void Use()
    {
        if(Player.Instance.CurrentActivity == null)
            Toggle();
    }

    public void Toggle()
    {
        // With no fuel left the state cannot change, and the player speaks the out-of-fuel line
        // instead.
        if(m_fFuelNormalized > 0)
            SetOn(!IsOn);
        else
            Player.Instance.SpeakAbility.Speak("Lantern_OutOfFuel");
    }

    public void AddFuel()
    {
        // Refuelling is refused at 95 or above; otherwise one fuel item from the backpack refills
        // to exactly 100, so a level of 40 becomes 100 for the same single item.
        if (m_fFuelNormalized < 95f)
        {
            Inventory inventory = Player.Instance.Inventory;

            if(inventory.GetNumberOfItemsInBackpack(m_FuelItemData) <= 0)
            {
                Player.Instance.SpeakAbility.Speak("Tractor_PlayerHasNoFuelOnHim");
            }
            else
            {
                m_fFuelNormalized = 100f;

                StatsForUI = " (" + Mathf.CeilToInt(m_fFuelNormalized) + "%)";

                inventory.RemoveItem(m_FuelItemData, 1);
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_FuelItemData.Icon, 1, false);


                Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);
            }
        }
        else
            Player.Instance.SpeakAbility.Speak("Lantern_MaxFuel");
    }

    public void SetOn(bool bSet)
    {
        m_bIsOn = bSet;

        Refresh();
    }

    void Refresh()
    {
        foreach (Light l in m_Lights)
            l.enabled = IsOn;

        foreach (GameObject go in m_LitObjects)
            go.SetActive(IsOn);
    }

    void SetEquipped(bool b)
    {
        LightShadowModeController lmc = GetComponentInChildren<LightShadowModeController>();

        if(lmc != null)
            lmc.Refresh(b);

    }

    public void TimeHasChanged(DateTime currentDateTime)
    {
        if(m_bIsOn)
        {
            if(m_fFuelNormalized > 0)
            {
                // Fuel burned is game-time seconds times m_fFuelUsage: with the default 0.001, one
                // hour of game time (3600 s) burns 3.6 units.
                TimeSpan frameTime = TimeController.Instance.DeltaTimeSpan;
                float fSeconds = (float)frameTime.TotalSeconds;

                m_fFuelNormalized -= fSeconds * m_fFuelUsage;
                if (m_fFuelNormalized < 0)
                    m_fFuelNormalized = 0;

                // Decrease intensity
                float fDim = 1f;
                // At or below the threshold the intensity scales linearly: with the default
                // threshold of 20, a fuel level of 10 gives fDim 0.5, so each light runs at half
                // its original intensity.
                if (m_fFuelNormalized <= m_fOutOfFuelThreshold)
                    fDim = m_fFuelNormalized / m_fOutOfFuelThreshold;

                for (int i = 0; i < m_Lights.Length; i++)
                    m_Lights[i].intensity = m_fOriginalLightIntensities[i] * fDim;
            }
            else
                SetOn(false);
        }
    }

    public bool IsOn
    {
        get { return m_bIsOn; }
    }


    public override string GiveAdditionalInfoSave()
    {
        // Saved as the on flag, the <PL> marker, then the fuel level rounded up to an integer, for
        // example "True<PL>37" for a fuel level of 36.2.
        return IsOn.ToString() + "<PL>" + Mathf.CeilToInt(m_fFuelNormalized);
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        // A string without the marker is parsed as the on flag alone, which leaves fuel at its
        // current value.
        if(info.Contains("<PL>"))
        {
            string[] s = info.Split(new string[] { "<PL>" }, StringSplitOptions.None);
            bool b = bool.Parse(s[0]);
            m_fFuelNormalized = int.Parse(s[1]);
            SetOn(b);
        }
        else
        {
            bool bIsLit = bool.Parse(info);
            SetOn(bIsLit);
        }

        StatsForUI = " (" + Mathf.CeilToInt(m_fFuelNormalized) + "%)";

        return null;
    }
}
