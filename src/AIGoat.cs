/*
 * Runs a goat that adds home, kicked, lead and riding states, runs the basic behaviour each frame,
 * and tracks a milk amount from 0 to 50. It holds the udder particle, audio and bottle references
 * that milking code reads. EmptyMilk drains the milk and RegenResource refills it to 50 unless the
 * goat is starving. The amount is appended to the base save string and read back from the first
 * element the base reader returns.
 */
using UnityEngine;

using static BaseState;

public class AIGoat : AIAnimal2_0
{
    public float AmountOfMilk { get; private set; } = 50; //50 is the max value

    [Header("MilkingGoat")]

    [SerializeField]
    private ParticleSystem _particleUdderR = null;

    [SerializeField]
    private ParticleSystem _particleUdderL = null;

    [SerializeField]
    private AdditionalAudioSource _additionalAudioSource = null;

    [SerializeField]
    private ItemData _milkBottleItemData = null;

    public ParticleSystem ParticleUdderR => _particleUdderR;
    public ParticleSystem ParticleUdderL => _particleUdderL;
    public AdditionalAudioSource AdditionalAudioSource => _additionalAudioSource;
    public ItemData MilkBottleItemData => _milkBottleItemData;
    /// <summary>
    /// True only above 49; the shown code sets the amount to 0, to 50 or to a loaded value.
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
        // A starving goat keeps its current amount, e.g. 0 after milking.
        if (!_health.IsStarving())
            AmountOfMilk = 50;
    }

    public void EmptyMilk() 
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
        string[] res = base.ReadAdditionaInfoFromSave(info);


        // Element 0 of the base result is parsed directly, with no '&' split.
        AmountOfMilk = Utils.GetFloat(res[0]);
        // Callers receive null rather than the base result.
        return null;
    }
}
