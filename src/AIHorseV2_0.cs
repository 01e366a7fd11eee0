/*
 * Drives a horse built on the shared animal base. It adds travel and riding states and scales
 * animation speed by shoeing and steroid level. Shoes wear out from game-time ticks. The horse is
 * the connector end of a joint link: a connectee object is attached through OnConnectedWith, and
 * the collar and reins appear while it is attached. Shoe state is saved by appending to the base
 * save string and is parsed back on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AIHorseV2_0 : AIAnimal2_0, IJointConnector
{
    [SerializeField] private Door _doorRequiredToBeOpen;
    public IJointConnectee Connectee { get; set; }

    public Action OnJoinPlow { get; set; }
    public Action OnDisconnectPlow { get; set; }

    public Door DoorRequiredToBeOpen => _doorRequiredToBeOpen;

    public RuntimeAnimatorController _aIAnimatorController;
    public RuntimeAnimatorController inputBaseAnimatorController;

    private MalbersAnimations.Controller.MAnimal _mAnimal;

    [Header("Shoeing horse")]
    [SerializeField] private Transform _leftFoot;
    [SerializeField] private Transform _nailsParent;
    [SerializeField] private Transform _toe;

    [SerializeField] private ItemData _horseShoeItemData;

    [SerializeField] private GameObject _horseHoofHighRes;

    [Header("Misc")]
    [SerializeField] private Renderer m_CollarRenderer;
    [SerializeField] private Renderer[] m_ReinsRenderers;

    /// <summary>
    /// Cleared automatically once _shoesDamage reaches 1. It is set again only by ShodHorse or by a
    /// save load.
    /// </summary>
    private bool _shod;
    /// <summary>
    /// Wear in the range 0..1. It grows from game time only while the horse is shod.
    /// </summary>
    private float _shoesDamage;

    [SerializeField] private Transform m_tRearConnectorPoint;

    public Transform LeftFoot => _leftFoot;
    public Transform Toe => _toe;
    public Transform NailsParent => _nailsParent;

    public ItemData HorseShoeItemData => _horseShoeItemData;
    public GameObject HorseHoofHighRes => _horseHoofHighRes;
    public bool GetShod => _shod;

    public bool Harnessed { get; set; }
    public Transform RearConnector => m_tRearConnectorPoint;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Unity runs Awake before OnEnable on the same object, so _animator is already fetched
        // here. Re-enabling the horse puts the AI controller back.
        _animator.runtimeAnimatorController = _aIAnimatorController;
    }

    protected override void Awake()
    {
        base.Awake();

        _animator = GetComponent<Animator>();
        _mAnimal = GetComponent<MalbersAnimations.Controller.MAnimal>();
        _animator.runtimeAnimatorController = _aIAnimatorController;
        // OnJoinPlow and OnDisconnectPlow have public setters. Assigning to them instead of adding
        // would drop these handlers, and Harnessed would stop tracking the plow.
        OnJoinPlow += JoinPlow;
        OnDisconnectPlow += DisconnectPlow;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(GoHomeState), new GoHomeState(gameObject));
        _avaibleStates.Add(typeof(LeadState), new LeadState(gameObject));
        _avaibleStates.Add(typeof(KickedState), new KickedState(gameObject));
        _avaibleStates.Add(typeof(RidingState), new RidingState(gameObject));
    }

    protected void Update()
    {

        UpdateBasicBehaviour();


        // An unshod horse runs at 70% animation speed, and each steroid level adds 30%. For
        // example, unshod at level 2 gives 0.7 * (2 * 0.3 + 1) = 1.12.
        _mAnimal.Anim.speed = (_shod ? 1.0f : 0.7f) * (GetLevelOfSteroids() * 0.3f + 1f);

        base.Update();
    }

    public override void TimeHasChanged(DateTime currentDateTime)
    {
        base.TimeHasChanged(currentDateTime);

        // Wear follows the controller's game-time delta rather than the date argument, so skipped
        // or accelerated time wears shoes proportionally.
        TimeSpan timeSpan = TimeController.Instance.DeltaTimeSpan;
        float deltaTime = (float)timeSpan.TotalSeconds;

        TimeChangedShod(deltaTime);

    }

    public void ShodHorse()
    {
        _shod = true;
        // Re-shoeing always restarts wear from zero, even if the old shoes were only partly worn.
        _shoesDamage = 0.0f;
    }


    public void ForceStopMovement()
    {
        GetComponent<MalbersAnimations.Controller.MAnimal>().MovementAxisSmoothed = Vector3.zero;
    }

    /// <summary>
    /// Overridden empty so the base animator update does not run for horses. Speed is set on the
    /// MAnimal animator in Update.
    /// </summary>
    protected override void UpdateAnimator()
    {
    }

    private void TimeChangedShod(float time)
    {
        if (!_shod) return;

        // damage to the hooves
        _shoesDamage += time * 1e-6f;
        _shoesDamage = Mathf.Clamp01(_shoesDamage);

        // Clamp01 caps the sum at exactly 1.0, so this equality is reached. At 1e-6 per game
        // second, new shoes last 1,000,000 game seconds, about 11.6 game days.
        if (_shoesDamage == 1.0f)
            _shod = false;
    }

    private void JoinPlow()
    {
        Harnessed = true;
    }

    private void DisconnectPlow()
    {
        Harnessed = false;
    }

    public void ShowReins(bool show)
    {
        foreach (Renderer reins in m_ReinsRenderers)
            reins.enabled = show;
    }


    /// <summary>
    /// Scans every horse in the scene and returns the nearest free adult within fMinDist of
    /// vCheckPos whose direction from tChecker lies within fMinAngle degrees of tChecker.forward.
    /// Returns null if none qualifies.
    /// </summary>
    public static AIHorseV2_0 DetectClosestHorseForConnection(Vector3 vCheckPos, Transform tChecker, AIHorseV2_0 except, float fMinDist, float fMinAngle)
    {
        AIHorseV2_0 htClosest = null;
        float fDistClosest = 100000.0f;
        List<AIHorseV2_0> horses = Utils.FindAllObjectsOfTypeInScene<AIHorseV2_0>();

        for (int i = 0; i < horses.Count; i++)
        {
            // Excludes the given horse, horses that already hold a connectee, and foals.
            if (horses[i] != except && horses[i].Connectee == null && horses[i].IsChild == false)
            {
                float fDistCheck;
                Vector3 vToHt = horses[i].transform.position - vCheckPos;
                fDistCheck = vToHt.magnitude;
                if (fDistCheck <= fMinDist)
                {
                    // Distance is measured from vCheckPos, but the facing test uses the direction
                    // from tChecker's position, so the two reference points may differ.
                    vToHt = horses[i].transform.position - tChecker.position;

                    Debug.DrawLine(horses[i].transform.position, vCheckPos, Color.green, 3.0f);
                    Debug.DrawLine(tChecker.position, tChecker.position + tChecker.forward, Color.magenta, 3.0f);
                    if (Vector3.Angle(vToHt.normalized, tChecker.forward) <= fMinAngle)
                    {
                        // Among horses that pass both tests, the smallest distance to vCheckPos
                        // wins. The 100000 start value lets the first candidate always be
                        // accepted.
                        if (fDistCheck < fDistClosest)
                        {
                            fDistClosest = fDistCheck;
                            htClosest = horses[i];
                        }
                    }
                }
            }
        }
        return htClosest;
    }


    public Transform GetConnectorPoint()
    {
        return null;
    }

    public GameObject GetConnected()
    {
        if (Connectee == null) return null;
        // Returns the connectee's main object rather than the component itself.
        return Connectee.GetMain().gameObject;
    }
    public Transform GetMain()
    {
        return transform;
    }

    public bool IsConnected()
    {
        return Connectee != null;
    }

    public void OnConnectedWith(GameObject go)
    {
        // If the object has no IJointConnectee component, Connectee becomes null and IsConnected
        // reports false, but the collar and reins are still shown.
        Connectee = go.GetComponent<IJointConnectee>();
        if(m_CollarRenderer) m_CollarRenderer.enabled = true;
        ShowReins(true);
    }

    public void OnDisconnected()
    {
        Connectee = null;
        if (m_CollarRenderer) m_CollarRenderer.enabled = false;
        ShowReins(false);
    }

    public void AutoDisconnect()
    {
        if(Connectee != null)
        {
            // Looks up both joint roles on the connected object's main transform and asks each to
            // disconnect. This method does not clear Connectee itself.
            IJointConnectee connectee = Connectee.GetMain().GetComponent<IJointConnectee>();
            if (connectee != null)
                connectee.AutoDisconnect();

            IJointConnector connector = Connectee.GetMain().GetComponent<IJointConnector>();
            if(connector != null)
                connector.AutoDisconnect();
        }
    }

    public override string GiveAdditionalInfoSave()
    {
        string info = base.GiveAdditionalInfoSave();
        // Appends the shoe flag and the wear, joined by '&', for example "True&0.25".
        info += _shod.ToString() + "&" + _shoesDamage;

        return info;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        // Takes the first element returned by the base reader and splits it on '&', the reverse of
        // GiveAdditionalInfoSave.
        string[] infos = base.ReadAdditionaInfoFromSave(info)[0].Split('&');

        // Any other shape leaves the current shoe state untouched.
        if(infos.Length != 2) return null;

        _shod = bool.Parse(infos[0]);
        _shoesDamage = Utils.GetFloat(infos[1]);

        return null;
    }
}
