/*
 * Lets the player pay this NPC to bring a vehicle, animal or other tracked object back to a free
 * slot of its vehicle shop. Choosing the option opens the map in recovery mode and subscribes
 * OnRecover to its marker-pick event; that subscription is dropped once a pick passes the money
 * check, or when the map closes. OnRecover resolves the picked marker to a scene object, and
 * RecoverNow detaches it from whatever it is joined to, moves it and charges the fee.
 */
using MalbersAnimations.Controller;
using System.Collections.Generic;
using UnityEngine;

public class AIVehicleTrader : AINPC
{
    /// <summary>
    /// Fee charged per recovery, and also the amount the player must hold before a pick is
    /// accepted.
    /// </summary>
    [SerializeField]
    private int m_iRecoveryCost = 500;
    /// <summary>
    /// Targets nearer to the player than this, in world units, are refused.
    /// </summary>
    [SerializeField]
    private float m_fMinRecoveryDistance = 20f;

    private Interaction _recoverInteraction;

    private TeklaMarkers _teklaMarkers;

    #region MONOBEHAVIOUR

    protected override void Awake()
    {
        base.Awake();
        _recoverInteraction = new Interaction(LocalizedTexts.Get("NPC_RecoverObject"), null, gameObject, OnRecoverUI);
    }

    protected override void Start()
    {
        base.Start();

        StartCoroutine(TeklaMarkersSetup());

        GUIMap guiMap = GUIManager.Instance.Map;
        // The close handler stays subscribed for this object's lifetime, so every map session ends
        // by unsubscribing OnRecover.
        guiMap.OnCloseEvent += OnCloseMap;
    }

    #endregion

    #region PRIVATE METHODS

    System.Collections.IEnumerator TeklaMarkersSetup()
    {
        while (_teklaMarkers == null)
        {
            _teklaMarkers = TeklaMarkers.Instance;
            yield return 0;
        }
    }

    private void OnCloseMap()
    {
        GUIMap guiMap = GUIManager.Instance.Map;
        guiMap.OnRecoveryEvent -= OnRecover;
    }
    private void OnRecover(RectTransform rtMarker)
    {
        // Too little money leaves OnRecover subscribed, so the player can still pick another
        // marker while the map stays open.
        if (Player.Instance.GetMoney < m_iRecoveryCost)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Recovery_CannotAfford"));
            return;
        }

        GUIMap guiMap = GUIManager.Instance.Map;
        guiMap.OnRecoveryEvent -= OnRecover;

        GameObject go = null;

        //tekla markery jsou u poozic dynamicsHolder, je bezpečnější je dohledat blíž k pozic
        float distance = 1e7f;
        Transform item;
        for (int i = 0; i < DynamicsHolder.Instance.transform.childCount; i++)
        {
            item = DynamicsHolder.Instance.transform.GetChild(i);
            // Several children may share the marker's name; the one whose map position lies
            // nearest the marker's anchored position wins.
            if (item.name == rtMarker.name)
            {
                Vector2 itemTransformInMap = guiMap.WorldPosToMapPos(item.position);
                float currentDistance = Vector2.Distance(itemTransformInMap, rtMarker.anchoredPosition);
                if (currentDistance < distance)
                {
                    distance = currentDistance;
                    go = item.gameObject;
                }
            }
        }

        //pokud nejsou markery u DynamicsHolder, snad jsou u věci
        if (go == null)
        {
            go = GameObject.Find(rtMarker.name);
        }

        if (go != null)
        {
            // Example: with the default of 20, an object 15 units from the player is refused and
            // one 25 units away is moved.
            if (Vector3.Distance(go.transform.position, Player.Instance.transform.position) > m_fMinRecoveryDistance)
            {
                RecoverNow(go);
            }
            else
            {
                SpeakAblity.Speak(LocalizedTexts.Get("Recovery_TargetTooClose"));
            }
        }
        else
        {
            Debug.Log("Recovery: unable to find '" + rtMarker.name + "'");
        }
    }

    #endregion

    #region INTERACTIONS

    public override List<Interaction> GetInteractionList()
    {
        List<Interaction> interactionList = base.GetInteractionList();

        if (CurrentStateType != typeof(FallStandUpState) && CurrentStateType != typeof(RunningAwayHumanoidState))
        {
            interactionList.Add(_recoverInteraction);
        }

        return interactionList;
    }

    private void OnRecoverUI()
    {
        if (GetPlayerRelationsLevel() < PlayerRelationsLevel.Neutral)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Tadeus_RelationsTooLow_" + UnityEngine.Random.Range(0, 3)));
            return;
        }

        GUIManager.Instance.CloseAllWindows();
        GUIMap guiMap = GUIManager.Instance.Map;
        guiMap.SetMode(GUIMap.Mode.RecoveryMap);
        guiMap.Open();

        guiMap.OnRecoveryEvent += OnRecover;

        guiMap.SetRecoveryCost(m_iRecoveryCost);
        guiMap.SetupGeneralInfo(true, "Recovery_Title", "Recovery_Desc");

        if (_teklaMarkers.GetActiveMarkersCount() == 0)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Recovery_NoTeklaMarkers"));
        }
    }

    private void RecoverNow(GameObject go)
    {
        // Reaching the shop's free slots needs Shop to be a VehicleShop.
        Transform dst = (Shop as VehicleShop).GetFreeSlot();

        if (dst == null)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Recovery_NoFreeSpot"));
            return;
        }

        IJointConnector connector = go.GetComponent<IJointConnector>();
        IJointConnectee connectee = null;

        if (connector != null)
        {
            // When the picked object is pulling something, the connectee is the attached object;
            // otherwise the object itself is tried as a connectee.
            if (connector.IsConnected())
            {
                connectee = connector.GetConnected().GetComponent<IJointConnectee>();
            }
        }

        if (connectee == null)
        {
            connectee = go.GetComponent<IJointConnectee>();
        }

        if (connectee != null)
        {
            connectee.AutoDisconnect();
        }

        // Fallback for objects with no connectee: a small cart hanging on the connector is
        // detached directly.
        if (connectee == null)
        {
            if (connector != null)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                SmallCart smallCart = connector.GetConnected() != null ? connector.GetConnected().GetComponent<SmallCart>() : null;
#pragma warning restore CS0618 // Type or member is obsolete
                if (smallCart != null)
                {
                    smallCart.Detach();
                }
            }
        }

        AIHorseV2_0 horseAI = go.GetComponent<AIHorseV2_0>();

        // Horses are moved through their MAnimal Teleport rather than by setting the transform.
        if (horseAI != null)
        {
            horseAI.GetComponent<MAnimal>().Teleport(dst.position);
            horseAI.transform.forward = dst.forward;
        }
        else
        {
            go.transform.position = dst.position;
            go.transform.rotation = dst.rotation;
        }

        Boat boat = go.GetComponent<Boat>();

        // A boat is placed at the harbor point instead of the shop slot, its forces are cleared
        // and its body is made kinematic so it stays where it was put.
        if (boat)
        {
            Transform boatSpawnInHarbor = Utils.FindTransform(GameObject.Find("FastTravelSystem").transform, "Harbor_Boat");
            boat.transform.position = boatSpawnInHarbor.transform.position;
            boat.transform.rotation = boatSpawnInHarbor.transform.rotation;
            boat.ZeroForces();
            boat.GetComponent<Rigidbody>().isKinematic = true;
        }

        IAreaSustainObject iAreaSustainObject = go.GetComponent<IAreaSustainObject>();

        if (iAreaSustainObject != null)
        {
            // Tells area-sustained objects they are unfrozen, since they may have been frozen at
            // their old spot.
            iAreaSustainObject.OnUnfrozenByArea();
        }

        SpeakAblity.Speak(LocalizedTexts.Get("Recovery_Successful"));
        GUIManager.Instance.CloseAllWindows();
        // Money is taken only here, after the move, so the early returns above charge nothing.
        Player.Instance.ChangeMoneyViaGameMechanic(-m_iRecoveryCost);
    }
    #endregion
}
