/*
 * Runs a cow that exposes its delivery legs and tail, its udders and udder particles, an extra
 * audio source and the milk bottle item to other code, and tracks a milk amount between 0 and 50.
 * EmptyMilkCow drains the milk, and RegenResource refills it to 50 unless the cow is starving. The
 * amount is appended to the base save string and read back from the first '&' field of the first
 * element the base reader returns.
 */
using Steamworks;
using System;
using UnityEngine;

using static BaseState;

public class AICowV2_0 : AIAnimal2_0
{
    [Header("Delivery")]
    [SerializeField]
    private Transform _frLeg = null;

    [SerializeField]
    private Transform _flLeg = null;

    [SerializeField]
    private Transform _brLeg = null;

    [SerializeField]
    private Transform _blLeg = null;

    [SerializeField]
    private Transform _tail = null;

    private int _colorOfCalf = 0;
    public Transform FrLeg => _frLeg;
    public Transform FlLeg => _flLeg;
    public Transform BrLeg => _brLeg;
    public Transform BlLeg => _blLeg;
    public Transform Tail => _tail;

    public float AmountOfMilk { get; private set; } = 50; //50 is the max value

    [Header("MilkingCow")]
    [SerializeField]
    private Transform _udderL = null;

    [SerializeField]
    private Transform _udderR = null;

    [SerializeField]
    private ParticleSystem _particleUdderR = null;

    [SerializeField]
    private ParticleSystem _particleUdderL = null;

    [SerializeField]
    private AdditionalAudioSource _additionalAudioSource = null;

    [SerializeField]
    private ItemData _milkBottleItemData = null;

    public Transform UdderL => _udderL;
    public Transform UdderR => _udderR;
    public ParticleSystem ParticleUdderR => _particleUdderR;
    public ParticleSystem ParticleUdderL => _particleUdderL;
    public AdditionalAudioSource AdditionalAudioSource => _additionalAudioSource;
    public ItemData MilkBottleItemData => _milkBottleItemData;
    /// <summary>
    /// True only above 49. The shown code sets the amount to 0, to 50 or to a loaded value, so in
    /// practice this means a full udder.
    /// </summary>
    public bool HasMilk => AmountOfMilk > 49;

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

        base.Update();
    }

    public override void RegenResource()
    {
        base.RegenResource();
        // A starving cow keeps its current amount, e.g. 0 after milking, until it regenerates
        // while fed.
        if (!_health.IsStarving())
            AmountOfMilk = 50;
    }

    public void EmptyMilkCow()
    {
        AmountOfMilk = 0;
    }

    public override string GiveAdditionalInfoSave()
    {
        string info = base.GiveAdditionalInfoSave();
        // The amount is appended directly to the base string with no separator added here.
        info = info + AmountOfMilk.ToString();
        return info;
    }
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        // Element 0 of the base result is split on '&' and the milk comes from its first field,
        // e.g. "50&x" restores 50.
        string[] res = base.ReadAdditionaInfoFromSave(info)[0].Split('&');

        AmountOfMilk = Utils.GetFloat(res[0]);

        // Callers receive null rather than the remaining fields.
        return null;
    }

    public override void PostLoad()
    {
        base.PostLoad();

        // After loading, the cow is reported to the quest manager as an animal the player got.
        QuestManager.Instance.OnPlayerGotNewAnimal(gameObject);
    }
    /// <summary>
    /// Empty override that does not call the base, so sleeping has no effect on a cow here.
    /// </summary>
    public override void OnSleep(bool bInBed)
    {

    }
}
