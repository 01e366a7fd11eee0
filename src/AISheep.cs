/*
 * Runs a sheep whose wool grows with game time through a TimeController subscription and is shown
 * by an alpha cutoff on the body's second material. The player can shear it gradually, getting one
 * wool item per 10 units cut. WifeShearing removes wool in whole units. Wool and shaved amounts
 * are appended to the save string.
 */
using UnityEngine;

public class AISheep : AIAnimal2_0, ITimeHasChangedListener
{
    /// <summary>
    /// Wool units that make up one wool item, and the threshold below which shearing is refused.
    /// </summary>
    private const float _limitGetWool = 10f;
    private const float _maxWool = 100f;
    private float _wool; // ilosc wlny ktorej nie scielaismy
    /// <summary>
    /// Counts wool cut since the last reward. It is paid out at the start of a later Shearing call.
    /// </summary>
    private float _shaved; // ilosc scietej wlny
    public float GetWool => _wool;

    /// <summary>
    /// Countdown in real seconds. It throttles material updates to one per second.
    /// </summary>
    private float _timeLeftUpdWoolRenderer;
    private const float _timerUpdateWoolRenderer = 1.0f;

    protected override void Start()
    {
        base.Start();

        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // While the application quits, unsubscribing is skipped and TimeController.Instance is not
        // touched.
        if (QuitManager.GetIsApplicationQuitting) return;

        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);

    }

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(GoHomeState), new GoHomeState(gameObject));
        _avaibleStates.Add(typeof(KickedState), new KickedState(gameObject));
        _avaibleStates.Add(typeof(LeadState), new LeadState(gameObject));
        _avaibleStates.Add(typeof(RidingState), new RidingState(gameObject));
    }

    protected override void Update()
    {

        UpdateBasicBehaviour();

        // Foals never show wool, grow wool or yield wool.
        if(!_isChild)
            UpdateWoolInRenderers();

        base.Update();
    }

    /// <summary>
    /// Shearing wool from sheeps. 
    /// If shearingAmount is more than 10%[max 100%], the breeder obtain 1 wools
    /// </summary>
    public void Shearing(float shearingAmount)
    {
        if (_isChild) return;

        // Cant shearing if wool is lesser than _limitGetWool
        if (_wool + 1f < _limitGetWool)
        {
            // Reached when wool is below 9, because the check adds one unit of slack to the limit
            // of 10.
            Player.Instance.SpeakAbility.Speak("Sheep_TooEarlyToTrim");
            return;
        }

        // The reward for 10 cut units is given at the start of the next call, then the counter
        // restarts.
        if (_shaved >= _limitGetWool)
        {
            ItemData itemDataWool = SaveFileManager.Instance.GetItemDataByString("Wool");
            Player.Instance.Inventory.AddItemsToInventory(itemDataWool, 1);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(itemDataWool.Icon, 1, true);
            _shaved = 0f;
        }

        _wool -= shearingAmount;

        // Cuts that leave 1 or less wool are not counted toward the next reward.
        if (_wool > 1.0f)
            _shaved += shearingAmount;

        // Computed before clamping, so cutting below zero gives a ratio above 1. For example, 50
        // wool cut by 5 leaves 45 and a ratio of 0.55.
        float progressBarRatio = 1.0f - _wool / _maxWool;
        _wool = Mathf.Clamp(_wool, 0f, _maxWool);
        _shaved = Mathf.Clamp(_shaved, 0f, _maxWool);

        GUIProgressBar.Instance.SetAmount(progressBarRatio);
    }
    
    public int WifeShearing() 
    {
        // Returns the number of whole items and removes their wool. For example, 37 wool gives 3
        // items and leaves 7. Below 10 wool it returns 0 and changes nothing.
        float checkWool = _wool / _limitGetWool;
        if (checkWool < 1.0f) 
        {
            return 0;
        }
        int giveWool = Mathf.FloorToInt(checkWool);

        _wool -= giveWool * _limitGetWool;
        _wool = Mathf.Clamp(_wool, 0f, _maxWool);
        return giveWool;
    }

    public override void TimeHasChanged(System.DateTime currentDateTime)
    {
        base.TimeHasChanged(currentDateTime);
        // Dead sheep and foals grow no wool.
        if (_health.StateHealth == AIHealth.HealthState.Dead || _isChild) return;

        System.TimeSpan timeSpan = TimeController.Instance.DeltaTimeSpan;
        float deltaTime = (float)timeSpan.TotalSeconds;

        float buildingMod = IsInsideStrawedPen() ? 2f : 1f;
        // Wool grows 0.0003 per game second, halved when starving and doubled in a strawed pen.
        // One game hour outside a pen adds 1.08, so an empty fleece fills in about 93 game hours.
        _wool += deltaTime * (_health.IsStarving() ? 0.00015f : 0.0003f) * buildingMod;
        _wool = Mathf.Clamp(_wool, 0f, _maxWool);
    }

    private void UpdateWoolInRenderers()
    {
        _timeLeftUpdWoolRenderer -= Time.deltaTime;
        if (_timeLeftUpdWoolRenderer < 0f)
        {
            foreach (SkinnedMeshRenderer meshRenderer in _animalsBodyMeshRenderers)
            {
                // Full wool gives cutoff 0 and no wool gives cutoff 1, on material slot 1 of every
                // body renderer.
                meshRenderer.materials[1].SetFloat("_Cutoff", 1.0f - (_wool / _maxWool));
            }
            _timeLeftUpdWoolRenderer = _timerUpdateWoolRenderer;
        }
    }

    public override string GiveAdditionalInfoSave()
    {
        // Appends wool and shaved joined by '|', for example "40|3".
        return base.GiveAdditionalInfoSave() + _wool + "|" + _shaved;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        string[] infos = base.ReadAdditionaInfoFromSave(info);

        if (infos == null || infos.Length == 0)
        {
            return null;
        }

        // Expects two '|'-separated values, matching the writer above.
        string[] infosToRead = infos[0].Split('|');

        _wool = Utils.GetFloat(infosToRead[0]);
        _shaved = Utils.GetFloat(infosToRead[1]);

        return null;
    }
    /// <summary>
    /// For testing
    /// </summary>
    public void MakeWoolFull()
    {
        _wool = _maxWool;
    }
}
