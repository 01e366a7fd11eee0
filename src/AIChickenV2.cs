/*
 * Runs a chicken that, on frames where UpdateHealth returns true, maps fire panic, stay still,
 * distance freeze and being held onto matching states before the base update. SetFireChickens and
 * ExtinguishFireChicken set the fire mode and the FireEffect together, and that mode drives the
 * switch to OnFireState. On resource regeneration, a female with a sleeping place fills that
 * place's harvestable with eggs; one without a sleeping place may drop a single egg on the ground.
 */
using UnityEngine;
using Steamworks;

using static BaseState;

public class AIChickenV2 : AIAnimal2_0
{
    private FireEffect _fireEffect = null;

    [SerializeField]
    private GameObject _eggPrefab = null;

    [SerializeField]
    private GameObject m_DeadChopPrefab = null;
    public GameObject DeadChopPrefab => m_DeadChopPrefab;


    protected override void Awake()
    {
        base.Awake();
        _fireEffect = GetComponent<FireEffect>();
    }

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(OnFireState), new OnFireState(gameObject));
        _avaibleStates.Add(typeof(GoHomeState), new GoHomeState(gameObject));
        _avaibleStates.Add(typeof(HoldState), new HoldState(gameObject));
    }
    protected override void Update()
    {
        if (UpdateHealth())
        {
            CheckUpdateSound();
            switch (Mode)
            {
                case SystemMode.FirePanic:
                    // A chicken that is already running away keeps that state instead of being
                    // switched to burning.
                    if (_currentState?.GetType() == typeof(RunningAwayState))
                        break;
                    SwitchToNewState(typeof(OnFireState));
                    break;

                case SystemMode.StayStill:
                    SwitchToNewState(typeof(IdleState));
                    break;

                case SystemMode.StayStillCauseOfDistance:
                    // Switches to idle only when CheckMovementForFarPlayer returns true; otherwise
                    // the current state is kept.
                    if (!CheckMovementForFarPlayer())
                        break;
                    SwitchToNewState(typeof(IdleState));
                    break;

                case SystemMode.BeinHold:
                    SwitchToNewState(typeof(HoldState));
                    break;
            }
        }

        base.Update();
    }

    public override void RegenResource()
    {
        base.RegenResource();

        // Males return here, so only females lay eggs.
        if (_sex == Sex.Male)
            return;

        if (PlaceToSleep != null)
        {
            LayEggs();
        }
        else 
        {
            LayEggsOnGround();
        }
    }

    public void LayEggs()
    {
        HarvestAble eggHarvest = PlaceToSleep.GetComponent<HarvestAble>();

        if (_health == null || eggHarvest == null)
            return;

        // A starving hen yields 1 egg and a fed hen yields 4, e.g. a fed hen in its sleeping place
        // leaves 4 eggs to collect.
        eggHarvest.SetNumberOfItemsToCollect(_health.IsStarving() ? 1 : 4);
        eggHarvest.SetObjectsHarvest(true);
    }
    public void LayEggsOnGround()
    {
        // Integer Range excludes its upper bound, so this is 0 or 1 and a ground egg appears about
        // half the time.
        if (UnityEngine.Random.Range(0, 2) == 0) 
        {
            // The egg is parented under the DynamicsHolder instance and then moved to the hen's
            // position.
            GameObject egg = Instantiate(_eggPrefab, DynamicsHolder.Instance.transform);
            egg.transform.position = transform.position;
        }
    }

    public void SetFireChickens()
    {
        TurnOffFlames(true);
    }
    public void ExtinguishFireChicken()
    {
        TurnOffFlames(false);
    }
    /// <summary>
    /// true sets FirePanic and then turns the fire effect on; false turns the effect off and then
    /// returns to Normal.
    /// </summary>
    private void TurnOffFlames(bool b) 
    {
        if (b)
        {
            Mode = SystemMode.FirePanic;
            _fireEffect.ChangeFireState(FireEffect.State.On);
        }
        else 
        {
            _fireEffect.ChangeFireState(FireEffect.State.Off);
            Mode = SystemMode.Normal;
        }

    }
}
