/*
 * Grows mushrooms from manure over in-game time and yields a fixed batch when growth reaches one.
 * A manure bucket dropped on the farm fills _amountOfManure through OnItemAdded. TimeHasChanged
 * spends that manure to raise _timeToHarvest, but only in spring, summer and autumn. RefreshVis
 * scales every mushroom transform by that progress. HarvestMushrooms gives the player
 * MushroomsPerHarvest mushrooms and sets progress back to zero, and SetDataFromSave restores both
 * values. The time listener is only registered in Start, so nothing grows before Start has run.
 */
using UnityEngine;
using System;

public class MushroomFarm : MonoBehaviour, IInteractive, ITimeHasChangedListener, IItemReceiver, IOnPlayerSleepListener
{
    [SerializeField] private Transform[] _mushroomsTransforms;
    [SerializeField] private AudioClip[] _splashSound;
    [SerializeField] private AudioClip[] _harvestMushroomSound;
    /// <summary>
    /// Manure level kept in 0..1, where 1 is a full bed; half a bucket of manure fills it
    /// completely.
    /// </summary>
    private float _amountOfManure = 0;
    /// <summary>
    /// Growth progress kept in 0..1; it is also the uniform scale of the mushroom models, and the
    /// crop is ready at 1.
    /// </summary>
    private float _timeToHarvest = 0;
    /// <summary>
    /// Progress gained per in-game second, so a crop grows from 0 to 1 in 1 / 0.000005 = 200000
    /// in-game seconds, about 55.6 hours.
    /// </summary>
    private const float _timeMulti = 0.000005f;
    public const int MushroomsPerHarvest = 12;
    /// <summary>
    /// Makes sure the "ready" message is shown only once per crop; HarvestMushrooms clears it.
    /// </summary>
    private bool _fullHarvestAlreadyCheck = false;
    public float GetAmountManure => _amountOfManure;
    public float GetTimeToHarvest => _timeToHarvest;

    void Start()
    {
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        RefreshVis();
    }

    #region Interactions
    public void GetInteractions(System.Collections.Generic.List<Interaction> list)
    {
        list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
    }

    public void OpenUI()
    {
        GUIManager guiManager = GUIManager.Instance;
        guiManager.GUIMushroomFarm.Open();
        guiManager.GUIMushroomFarm.RefreshWithMushroomFarm(this);
        guiManager.OpenInventoryWindow();
    }
    #endregion
    #region Save
    public void SetDataFromSave(float amountOfManure, float harvestTime)
    {
        _amountOfManure = amountOfManure;
        _timeToHarvest = harvestTime;
        RefreshVis();
    }
    #endregion

    #region Harvest
    public void HarvestMushrooms()
    {
        Inventory inventory = Player.Instance.Inventory;
        ItemData mushroomData = SaveFileManager.Instance.GetItemDataByString("Mushroom");
        inventory.AddItemsToInventory(mushroomData, MushroomsPerHarvest);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(mushroomData.Icon, MushroomsPerHarvest, true);
        // Progress returns to zero so the next tick starts a new crop, and RefreshVis then shrinks
        // the mushrooms to scale zero.
        _timeToHarvest = 0;
        RefreshVis();
        GUIManager.Instance.GUIMushroomFarm.RefreshWithMushroomFarm(this);
        // The integer Random.Range excludes its upper bound, so any clip in the array can be
        // picked.
        AudioClip audioClip = _harvestMushroomSound[UnityEngine.Random.Range(0, _harvestMushroomSound.Length)];
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(audioClip);
        GUIManager.Instance.Inventory.Refresh();
        _fullHarvestAlreadyCheck = false;
    }

    public bool IsHarvertReady()
    {
        return _timeToHarvest >= 1f;
    }
    #endregion

    #region Tick
    public void TimeHasChanged(System.DateTime currentDateTime)
    {
        TimeSpan span = TimeController.Instance.DeltaTimeSpan;
        float diff = (float)span.TotalSeconds;

        // Growth needs some manure left and stops once the crop is ready, so a full crop never
        // consumes more manure.
        if (_amountOfManure > 0f && IsHarvertReady() == false)
        {
            TimePeriodPreset.Season season = TimeController.Instance.CurrentTimePeriod.PeriodSeason;
            if (season == TimePeriodPreset.Season.SPRING || season == TimePeriodPreset.Season.SUMMER || season == TimePeriodPreset.Season.AUTUMN)
            {
                // For example, one in-game hour gives 3600 * 0.000005 = 0.018 progress and uses
                // 0.018 * 0.99 ≈ 0.0178 manure, so a full bed nearly covers a whole crop. Growth
                // is not limited by the manure left; the clamp below catches a level that drops
                // under zero.
                float growth = diff * _timeMulti;
                _timeToHarvest += growth;
                _amountOfManure -= growth * 0.990000009536743f;
            }
        }
        // Keeps progress at most 1 after an overshoot, and keeps manure at 0 or above.
        _timeToHarvest = Mathf.Clamp01(_timeToHarvest);
        _amountOfManure = Mathf.Clamp01(_amountOfManure);
        if(IsHarvertReady() && _fullHarvestAlreadyCheck == false)
        {
            _fullHarvestAlreadyCheck = true;
            GUIManager.Instance.GUITwitter.ShowLocalizedMessage("Mushrooms_Ready", "Mushroom");
        }
    }

    public float GetTimeUntilHarvestInSeconds()
    {
        // Counts at the full growth rate and ignores season and manure. For example, progress 0.5
        // gives 0.5 / 0.000005 = 100000 in-game seconds.
        return (1f - _timeToHarvest) / _timeMulti;
    }
    #endregion

    #region Insert item
    public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
    {
        Bucket manureBucket = item.GetComponent<Bucket>();
        if (manureBucket != null && manureBucket.IsFilledWith(Fluid.Type.Manure))
        {
            // From 0.5 upward, exactly half a bucket is taken and the bed is set full. For
            // example, fill 0.8 leaves 0.3 in the bucket. Below 0.5 the whole bucket is emptied,
            // and each 0.1 of fill adds 0.2 manure.
            if (manureBucket.Fill >= 0.5f)
            {
                manureBucket.DecreaseContents(0.5f);
                _amountOfManure = 1f;
            }
            else
            {
                _amountOfManure += manureBucket.Fill / 0.5f;
                manureBucket.DecreaseContents(manureBucket.Fill);
            }
            _amountOfManure = Mathf.Clamp01(_amountOfManure);
            GUIManager.Instance.GUIMushroomFarm.RefreshWithMushroomFarm(this);
            AudioClip audioClip = _splashSound[UnityEngine.Random.Range(0, _splashSound.Length)];
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(audioClip);
            // True tells the caller the bucket was used; anything that is not a manure bucket is
            // refused with false.
            return true;
        }
        return false;
    }

    public bool CanAddItem(ItemContainer sourceContainer)
    {
        return true;
    }
    #endregion

    /// <summary>
    /// TimeHasChanged does not call this, so the models only catch up on Start, on load, on harvest
    /// and on sleep.
    /// </summary>
    private void RefreshVis()
    {
        Vector3 mushroomScale = new Vector3(_timeToHarvest, _timeToHarvest, _timeToHarvest);
        foreach (Transform mushroom in _mushroomsTransforms)
        {
            mushroom.localScale = mushroomScale;
        }
    }
    #region Sleep
    /// <summary>
    /// Redraws after the player sleeps, because progress gained during sleep is not shown until
    /// RefreshVis runs.
    /// </summary>
    public void OnSleep(bool bInBed)
    {
        RefreshVis();
    }

    public void OnGetUp()
    {

    }

    public void OnSit()
    {

    }
    #endregion
}
