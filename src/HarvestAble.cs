/*
 * Provides an item whose visible harvest object decides whether it can be harvested.
 * GetInteractions offers Harvest or Gather while that object is active, and a message otherwise.
 * MeasureTimeUpdate counts toward Harvest, which hides the object and gives the item plus any
 * additional ingredients. Season refresh listens to TimeController.OnNewTimePeriod. The harvested
 * flag, visibility and count are saved for scene items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HarvestAble : Item
{
    [SerializeField]
    private Int32 _howManyItemsGet = 1;

    [SerializeField]
    protected GameObject _visualRepresentationHarvest;

    [SerializeField]
    private float _timerGetItems = 1f;

    private float _timeLeft;

    [SerializeField]
    private String _infoNoHarvest = "Default_Harvest_Info";

    protected TimeController _timeController;

    [HeaderAttribute("Refresh every season")]
    [SerializeField]
    protected bool _refreshEverySeason;

    [SerializeField]
    protected bool _restartEveryDay;

    [SerializeField]
    protected TimePeriodPreset.Season _seasonUpdate;

    protected bool _harvested;

    /// <summary>
    /// While true, no instance offers its harvest interaction, but the no-harvest message is still
    /// offered.
    /// </summary>
    public static bool ms_bGlobalLock = false;
    bool _itemsDroppedForever;

    public Action OnHarvested { get; set; }

    public int GetHowManyItemsToGet
    {
        get { return _howManyItemsGet; }
    }

    public int SetHowManyItemsToGet
    {
        set { _howManyItemsGet = value; }
    }

    [HeaderAttribute("AdditionalItems")]
    [SerializeField]
    private Ingredient[] m_Additionals;

    protected override void Start()
    {
        base.Start();
        _timeController = TimeController.Instance;

        if (_refreshEverySeason)
            _timeController.OnNewTimePeriod += CheckSeason;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (_timeController)
            _timeController.OnNewTimePeriod -= CheckSeason;
    }

    public override void GetInteractions(List<Interaction> list)
    {
        //In order to not work with green salt
        if (!this.ItemData || GetComponentInParent<Player>() != null)
            return;

        // Junkyards are found by "Junk" in the item data name. When locked, they offer Gather with
        // no activity and only the locked message.
        bool isJunkYard = this.ItemData.name.Contains("Junk");

        if (Version.Instance.GetVersionData.LockJunkyards && isJunkYard)
        {
            list.Add(new Interaction("Gather", null, gameObject,LockedMessage));
            return;
        }

        if (IsThereObjectsToHarvest())
        {
            if (ms_bGlobalLock == false)
            {
                if (isJunkYard)
                    list.Add(new Interaction("Gather", typeof(HarvestActivity), gameObject));
                else
                    list.Add(new Interaction("Harvest", typeof(HarvestActivity), gameObject));
            }
        }
        else
        {
            list.Add(new Interaction("Harvest", null, gameObject, NoHarvestMessage));
        }
    }

    public void ResetTimer()
    {
        _timeLeft = _timerGetItems;
    }

    //Percentage of process
    public float MeasureTimeUpdate()
    {
        // Returns the remaining fraction, falling from 1. With a 1-second timer, after 0.25 s it
        // returns 0.75. Once below 0 it calls Harvest, and does so on every later call until
        // ResetTimer.
        _timeLeft -= Time.deltaTime;

        float percent = _timeLeft / _timerGetItems;

        if (_timeLeft < 0f)
        {
            Harvest();
        }

        return percent;
    }

    public void Harvest(ItemContainer customItemContainer = null)
    {
        // The object is hidden first. SetObjectsHarvest sets _harvested and fires OnHarvested only
        // if the object was visible.
        SetObjectsHarvest(false);

        HarvestNow(this.ItemData, _howManyItemsGet, customItemContainer);
        if (m_Additionals != null)
        {
            for (int i = 0; i < m_Additionals.Length; i++)
            {
                // The cast truncates amounts, so 2.7 gives 2.
                HarvestNow(m_Additionals[i]._itemData, (int)m_Additionals[i]._fAmount, customItemContainer);
            }
        }

        WorldItemsMarkAsHarvested();
    }

    private void HarvestNow(ItemData data, int iCount, ItemContainer customItemContainer = null)
    {
        if(customItemContainer == null)
        {
            // By default the items go to the player inventory, with a quest notification and an
            // inventory popup. A custom container only receives the items.
            Player.Instance.GetComponent<Inventory>().AddItemsToInventory(data, iCount);
            QuestManager.Instance.OnPlayerHarvestedItems(data, iCount);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(data.Icon, iCount, true);
        }
        else
        {
            customItemContainer.AddItemsFromData(data, iCount);
        }
    }

    public void SetObjectsHarvest(bool b)
    {
        // Casting to object bypasses Unity's overloaded null check, so only a field that was never
        // assigned enters this branch.
        if ((object)_visualRepresentationHarvest == null)
        {
            string parentName;
            Transform parent = this.transform.parent;
            if (parent == null)
                parentName = "No parent";
            else
                parentName = parent.name;

            Debug.LogError("Harvestable with name " + transform.name + " and parent: "+ parentName);
            return;
        }

        if (_visualRepresentationHarvest.activeSelf && b == false)
        {
            _harvested = true;
            if (OnHarvested!=null)
                OnHarvested();
        }

        _visualRepresentationHarvest.SetActive(b);
    }

    public void SetNumberOfItemsToCollect(int itemsToCollect)
    {
        // Clamped to the range 0..99999999.
        itemsToCollect = Mathf.Clamp(itemsToCollect, 0, 99999999);
        _howManyItemsGet = itemsToCollect;
    }

    public bool IsThereObjectsToHarvest()
    {
        return _visualRepresentationHarvest.activeSelf;
    }

    void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_JunkyardLocked");
    }

    void NoHarvestMessage()
    {
        Player.Instance.SpeakAbility.Speak(_infoNoHarvest);
    }


    public override string GiveAdditionalInfoSave()
    {
        // Saves as "harvested&visible&count" for scene items only, for example "False&True&3".
        // bool.ToString writes True or False, which bool.Parse reads back.
        if (IsItemFromScene)
        {
            if((object)_visualRepresentationHarvest == null)
            {
                Debug.Log("ERROR: Harvestable vis rep null: " + name);
                return _harvested.ToString() + "&" + false.ToString() + "&" + _howManyItemsGet;
            }
            else
                return _harvested.ToString() + "&" + _visualRepresentationHarvest.activeSelf.ToString() + "&" + _howManyItemsGet;

        }
        else
            return null;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        if (IsItemFromScene)
        {
            string[] fields = info.Split('&');
            _harvested = bool.Parse(fields[0]);
            _visualRepresentationHarvest.SetActive(bool.Parse(fields[1]));
            _howManyItemsGet = int.Parse(fields[2]);
        }

        return null;
    }

    public override void PostLoad()
    {
        base.PostLoad();

        // After loading, an unharvested object is shown again if the current season is its refresh
        // season.
        if (TimeController.Instance.CurrentTimePeriod.PeriodSeason == _seasonUpdate && _harvested==false)
        {
            SetObjectsHarvest(true);
        }
    }

    protected virtual void CheckSeason()
    {
        // Outside its season the object is hidden. _harvested is cleared afterward, because hiding
        // a visible object sets it true. That way the next in-season check refills it.
        if (_timeController.CurrentTimePeriod.PeriodSeason != _seasonUpdate || _itemsDroppedForever)
        {
            SetObjectsHarvest(false);
            _harvested = false;
        }
        else
        {
            if (_timeController.CurrentTimePeriod.PeriodSeason == _seasonUpdate)
            {
                // Clearing every period makes the object refill on each new period within its
                // season.
                if (_restartEveryDay)
                    _harvested = false;
                
                if (_harvested == false)
                    SetObjectsHarvest(true);
            }
        }
    }

    /// <summary>
    /// Never frozen, and the area freeze callbacks do nothing.
    /// </summary>
    public override bool ShouldBeFrozen()
    {
        return false;
    }

    public override void OnFrozenByArea()
    {
    }

    public override void OnUnfrozenByArea()
    {
    }
}
