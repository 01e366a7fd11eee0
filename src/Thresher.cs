/*
 * Models a horse- or tractor-drawn thresher cart. It links to its puller with a spring joint and
 * draws harness stripes to a horse each frame. Processable items or stacks that hit it are stored
 * in input containers. While its engine machine is propelling it, game-time ticks consume one
 * input unit per batch and put the results into paired processed containers. Update keeps the
 * packed-in animation in line with the working state when nothing pulls the cart. Position, links
 * and container contents are written to a tagged save string; links are restored in PostLoad once
 * their save IDs can be looked up.
 */
using MalbersAnimations.Controller;
using RootMotion.FinalIK;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Thresher : Vehicle, IInteractive, IJointConnectee, ITimeHasChangedListener, ISaveObject, IItemContainerOwner
{
    public Transform UserTransform => userTransform;
    public int CapacityLimit => m_iMaxCapacity;
    public List<ItemContainer> ItemContainers => _itemContainers;
    public List<ItemContainer> ProcessedContainers => _processedContainers;

    [Header("General")]
    [SerializeField] private Animator m_Animator;
    [SerializeField] private ItemData[] m_ProcessableItems;
    [SerializeField] private Transform m_tConnectionCheckPoint;
    [SerializeField] private int m_iMaxCapacity = 10000;
    /// <summary>
    /// Game-time seconds per batch; each batch consumes one unit from the first non-empty input
    /// container.
    /// </summary>
    [SerializeField] private float m_fTimePerOneBatch = 5f;

    [Header("Horse")]
    [SerializeField] private Transform userTransform;
    [SerializeField] public float m_fMinHorseDistance = 1.2f;
    [SerializeField] public float m_fMaxHorseDistance = 3f;
    [SerializeField] public float m_fLeaveDistance = 0.6f;

    [Header("Physics")]
    [SerializeField] private WheelCollider[] m_WheelColliders;
    [SerializeField] private Transform[] m_Wheels;
    [SerializeField] private Transform m_tCenterOfMass;

    [Header("Stripes")]
    [SerializeField] private Transform m_StripeLeft;
    [SerializeField] private Transform m_StripeRight;
    [SerializeField] private AnimationCurve m_StripeHangeCurve;
    [SerializeField] private AnimationCurve m_StripeBendCurve;

    [Header("Audio")]
    [SerializeField] private AudioSource m_AudioSourceLoop;
    [SerializeField] private AudioClip m_acConnectClip;
    [SerializeField] private AudioClip[] m_acDestroyClips;

    [Header("FX")]
    [SerializeField] private Transform m_tWorkingParticlesParent;
    [SerializeField] private GameObject[] m_DestroyFXs;
    [SerializeField] private GameObject m_DestroyFXDefault;
    [SerializeField] private Transform m_tFXSpawnPoint;

    private EnginePropelledMachine m_EPM;
    private Rigidbody m_RB;

    private SpringJoint m_SJoint;

    private AIHorseV2_0 m_HorseAI;
    private Tractor m_Tractor;
    private MAnimal m_MAnimal;
    private AnimalCustomPathRootmotion m_CustomPath;

    /// <summary>
    /// The fields below, up to m_fHorseAngularDot, are refreshed by UpdateElements only while a
    /// horse is attached, and keep their last values after it leaves.
    /// </summary>
    private Vector3 m_vToHorse = Vector3.zero;
    private bool m_bFallenOver;

    private VehicleConnectionLimitter m_VCL;
    private ItemStackLauncher m_Launcher;

    private float m_fToHorse, m_fHorseAngle;
    private int m_iHorseDir;
    private float m_fHorseAngularDot;

    private Transform m_StripeEndpoint_L, m_StripeEndpoint_R;
    private Transform m_StripeMidpoint_L, m_StripeMidpoint_R;
    private Transform m_CollarConnection_L, m_CollarConnection_R;

    [SerializeField] private List<Transform> _itemContainerTransforms;
    [SerializeField] private List<Transform> _processedContainerTransforms;

    private bool m_bWorking;

    private List<ParticleSystem> m_WorkingEmitters = new List<ParticleSystem>();
    private List<ItemContainer> _itemContainers = new List<ItemContainer>();
    private List<ItemContainer> _processedContainers = new List<ItemContainer>();



    /// <summary>
    /// Starts at 1 rather than the full batch time, so the first batch after propulsion begins
    /// comes after 1 s of game time instead of 5 s.
    /// </summary>
    private float m_fTimeToNextBatch = 1f;

    /// <summary>
    /// The animator parameter hash is computed once; SetPackedIn and IsPackedIn both use it, so the
    /// animator bool is the single source of the packed state.
    /// </summary>
    private int _packedInBoolAnimator = Animator.StringToHash("PackedIn");

    /// <summary>
    /// Counts down in Update; while above zero, SpawnDestroyFX plays nothing, which limits effects
    /// to one per 0.5 s.
    /// </summary>
    private float m_fDestroyFXCooldown;

    private List<string> m_sCommands = new List<string>();

    /// <summary>
    /// Save IDs read by ReadAdditionaInfoFromSave, with 0 meaning no link; PostLoad uses them to
    /// find the horse, tractor and engine again.
    /// </summary>
    private int m_iHorseID;
    private int m_iTractorID;
    private int m_iEPMID;

    protected override void Awake()
    {
        base.Awake();
        
        GenerateItemContainers();

        m_RB = GetComponent<Rigidbody>();
        // Rigidbody.centerOfMass is in this body's local space, so the localPosition only matches
        // when that marker is a direct child of this object.
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;

        m_VCL = GetComponent<VehicleConnectionLimitter>();
        // The connection limiter stays off until SetupTractor or SetupHorse enables it for the new
        // puller.
        m_VCL.Disable();

        m_EPM = GetComponent<EnginePropelledMachine>();

        foreach (var item in m_tWorkingParticlesParent.GetComponentsInChildren<ParticleSystem>())
        {
            m_WorkingEmitters.Add(item);
        }

        // SetPackedIn(true) also calls SetWorking(false), so the cart starts with emitters off and
        // the loop audio stopped.
        SetPackedIn(true);
        ShowStripes(false);
    }

    private void Start()
    {
        // After this subscription, TimeController drives TimeHasChanged and with it all batch
        // processing; Update does none.
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        SendRequestID();
        AddMeToManager();
    }

    private void Update()
    {
        // Runs every frame, so the "ResetVehicle" interaction appears as soon as the cart tips and
        // disappears once it is upright.
        CheckIfFallenOver();

        if (m_HorseAI != null)
        {          
            UpdateElements();
        }
        else if (m_Tractor == null)
        {
            if (m_bWorking && IsPackedIn())
            {
                SetPackedIn(false);
            }
            else if (!m_bWorking && !IsPackedIn())
            {
                SetPackedIn(true);
            }
        }

        // The FX cooldown uses frame time, but batches use game time from TimeHasChanged.
        if (m_fDestroyFXCooldown > 0f)
        {
            m_fDestroyFXCooldown -= Time.deltaTime;
        }
    }

    private void LateUpdate()
    {
        // The wheel meshes are matched to colliders by index, so m_Wheels needs at least as many
        // entries as m_WheelColliders.
        for (int i = 0; i < m_WheelColliders.Length; i++)
        {
            // Each wheel turns by rpm * deltaTime / radius degrees about its back axis; for
            // example, 60 rpm at 0.02 s with a 0.5 m radius gives 2.4 degrees this frame.
            m_Wheels[i].Rotate(Vector3.back * m_WheelColliders[i].rpm * Time.smoothDeltaTime / m_WheelColliders[i].radius);
        }     

        // Stripes are placed in LateUpdate, after the horse's animation for the frame, so their
        // ends follow the collar bones.
        if (m_HorseAI)
        {
            UpdateStripes();
        }
    }

    private void OnDestroy()
    {
        RemoveMeFromManager();
    }


    private void OnCollisionEnter(Collision collision)
    {
        // A stack is checked before a single item, so an object with both components goes in as a
        // whole stack.
        var stack = collision.collider.GetComponent<ItemStack>();
        if (stack != null)
        {
            Process(stack);
        }
        else
        {
            var item = collision.collider.GetComponent<Item>();
            if (item != null)
            {
                Process(item);
            }
        }
    }

    /// <summary>
    /// Stores a whole stack in one container, or does nothing. A stack with an unlisted item type,
    /// a zero count, or no container to take it stays in the world untouched.
    /// </summary>
    private void Process(ItemStack stack)
    {
        var data = stack.StoredItemData;
        if (!IsItemAvaible(data))
        {
            return;
        }

        var amount = stack.GetNumberOfItems(data);

        if (amount == 0)
        {
            return;
        }

        // First pass: a container that already holds this item type takes the stack, so like items
        // gather together.
        foreach (var container in _itemContainers)
        {
            if (container.GetNumberOfItems(data) > 0)
            {
                container.AddItemsFromData(data, amount);

                Destroy(stack.gameObject);
                SpawnDestroyFX(data);
                return;
            }
        }

        // Second pass: only a completely empty container may take a new type; a container holding
        // something else is never mixed.
        foreach (var container in _itemContainers)
        {
            if (container.GetNumberOfAllItems() == 0)
            {
                container.AddItemsFromData(data, amount);

                Destroy(stack.gameObject);
                SpawnDestroyFX(data);
                return;
            }
        }
    }

    /// <summary>
    /// Same two-pass placement as the stack overload, adding exactly one unit.
    /// </summary>
    private void Process(Item item)
    {
        if (!IsItemAvaible(item.ItemData))
        {
            return;
        }

        foreach (var container in _itemContainers)
        {
            if (container.GetNumberOfItems(item.ItemData) > 0)
            {
                container.AddItemsFromData(item.ItemData, 1);

                Destroy(item.gameObject);
                SpawnDestroyFX(item.ItemData);
                return;
            }
        }

        foreach (var container in _itemContainers)
        {
            if (container.GetNumberOfAllItems() == 0)
            {
                container.AddItemsFromData(item.ItemData, 1);

                Destroy(item.gameObject);
                SpawnDestroyFX(item.ItemData);
                return;
            }
        }
    }

    /// <summary>
    /// Looks for a prefab named "DestroyFX_" plus the item data's name. If none matches, it uses
    /// the default effect. Both paths play a random destroy clip and start the 0.5 s cooldown.
    /// </summary>
    private void SpawnDestroyFX(ItemData destroyed)
    {
        if (m_fDestroyFXCooldown > 0f)
        {
            return;
        }

        string nameToFind = "DestroyFX_" + destroyed.name;
        for (int i = 0; i < m_DestroyFXs.Length; i++)
        {
            var destroyFX = m_DestroyFXs[i];
            if (destroyFX.name == nameToFind)
            {
                Instantiate(destroyFX).transform.position = m_tFXSpawnPoint.position;

                m_AudioSourceLoop.PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);

                m_fDestroyFXCooldown = 0.5f;

                return;
            }
        }

        // Reached only when no named effect matched; an empty m_DestroyFXs array always ends here.
        Instantiate(m_DestroyFXDefault).transform.position = m_tFXSpawnPoint.position;
        m_AudioSourceLoop.PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
        m_fDestroyFXCooldown = 0.5f;
    }

    /// <summary>
    /// Packing in forces working off. Unpacking does not start work; that waits for OnNextBatch to
    /// consume an item.
    /// </summary>
    private void SetPackedIn(bool b)
    {
        m_Animator.SetBool(_packedInBoolAnimator, b);

        if (b)
        {
            SetWorking(false);
        }
    }

    /// <summary>
    /// Keeps emitters, loop audio and m_bWorking together; Update, TimeHasChanged and OnNextBatch
    /// read or change the state only through this method.
    /// </summary>
    private void SetWorking(bool b)
    {
        m_bWorking = b;
        for (int i = 0; i < m_WorkingEmitters.Count; i++)
        {
            // EmissionModule is a struct, but it refers back to its particle system, so setting
            // enabled on the local copy takes effect.
            ParticleSystem.EmissionModule emission = m_WorkingEmitters[i].emission;
            emission.enabled = b;
        }

        if (b)
        {
            if (!m_AudioSourceLoop.isPlaying)
            {
                m_AudioSourceLoop.Play();
            }
        }
        else
        {
            // Stop is called even if the source is already silent; Play above is guarded so a
            // running loop isn't restarted every batch.
            m_AudioSourceLoop.Stop();
        }
    }

    private bool IsPackedIn()
    {
        return m_Animator.GetBool(_packedInBoolAnimator);
    }

    /// <summary>
    /// Both forward vectors are flattened to the ground plane, so slopes and pitch don't change the
    /// measured angle, distance side or dot.
    /// </summary>
    private void UpdateElements()
    {
        Vector3 a = m_HorseAI.transform.forward;
        Vector3 b = transform.forward;
        a.y = b.y = 0f;

        // Unsigned angle from 0 to 180 degrees between the horse's heading and the cart's heading;
        // the turn's side comes from m_fHorseAngularDot.
        m_fHorseAngle = Vector3.Angle(a.normalized, b.normalized);
        m_vToHorse = m_HorseAI.transform.position - transform.position;

        m_fToHorse = m_vToHorse.magnitude;

        Vector3 right = transform.right;
        right.y = 0f;
        // Gives +1 when the horse is on the cart's right and -1 when it is on the left; Mathf.Sign
        // returns +1 for an exact zero, so a horse dead ahead counts as right.
        m_iHorseDir = (int)Mathf.Sign(Vector3.Dot(m_vToHorse.normalized, right.normalized));

        // Positive when the horse faces toward the cart's right; for example, a 30 degree right
        // turn gives about 0.5, and UpdateStripes multiplies it by the angle.
        m_fHorseAngularDot = Vector3.Dot(a.normalized, right.normalized);
    }

    /// <summary>
    /// Processing depends only on the engine machine being propelled; a horse or tractor link
    /// doesn't matter. With no propulsion, working is switched off once and the countdown keeps its
    /// value.
    /// </summary>
    public void TimeHasChanged(DateTime date)
    {
        if (m_EPM.IsPropelledNow())
        {
            TimeSpan ts = TimeController.Instance.DeltaTimeSpan;
            float fTime_s = (float)ts.TotalSeconds;

            if (fTime_s > m_fTimePerOneBatch)
            {
                // Several batches are due when one game-time step is longer than a batch, rounded
                // down: a 12 s step with 5 s batches runs 2 batches. The running countdown is not
                // carried over here, and each batch resets it to the full batch time.
                int iBatchCount = Mathf.FloorToInt(fTime_s / m_fTimePerOneBatch);
                if (iBatchCount <= 0)
                {
                    iBatchCount = 1;
                }

                for (int i = 0; i < iBatchCount; i++)
                {
                    OnNextBatch();
                }
            }
            else
            {
                // Short steps add up: with 5 s batches and 2 s steps, the countdown reaches zero
                // on the third step and triggers one batch, which resets it to 5.
                m_fTimeToNextBatch -= fTime_s;

                if (m_fTimeToNextBatch <= 0f)
                {
                    OnNextBatch();
                }
            }
        }
        else if (m_bWorking)
        {
            SetWorking(false);
        }
    }

    /// <summary>
    /// Handles one unit from the first input container that has anything. A flailable item adds its
    /// result amount and one spawn item to processed containers. The unit is removed even if the
    /// item isn't flailable, and any consumed unit keeps the machine working.
    /// </summary>
    private void OnNextBatch()
    {
        m_fTimeToNextBatch = m_fTimePerOneBatch;

        for (int i = 0; i < _itemContainers.Count; i++)
        {
            var container = _itemContainers[i];
            // Only the first item in the first non-empty container is processed; later containers
            // wait until the earlier ones are empty.
            var data = container.GetFirstItemFromDictionary();
            if (data != null)
            {
                var flailableItem = data.GetComponent<FlailableItem>();
                if (flailableItem != null)
                {
                    var result = flailableItem.FlailResult;

                    // If no processed container is empty or holding this result type, the result
                    // is not stored, but the unit is still used up.
                    var containerID = GetFreeProcessedContainerID(result._itemData);

                    if (containerID != -1)
                    {
                        _processedContainers[containerID].AddItemsFromData(result._itemData, (int)result._fAmount);
                    }

                    // The quest manager is told about the harvest whether or not a processed
                    // container took the result. The float amount is cast down, so 2.7 counts as
                    // 2.
                    QuestManager.Instance.OnPlayerHarvestedItems(result._itemData, (int)result._fAmount);

                    // The spawn item goes through its own lookup, so it can land in a different
                    // processed container from the main result.
                    containerID = GetFreeProcessedContainerID(flailableItem.FlailSpawn);
                    if (containerID != -1)
                    {
                        _processedContainers[containerID].AddItemsFromData(flailableItem.FlailSpawn, 1);
                    }
                }

                // One unit per batch, whatever the result amount; a stack of 10 therefore takes 10
                // batches, or 50 s of game time at the default 5 s.
                container.RemoveItemsByData(data.ItemData, 1);

                SetWorking(true);

                return;
            }
        }

        // Reached only when every input container is empty, so emitters and audio stop once there
        // is nothing left.
        SetWorking(false);
    }

    /// <summary>
    /// Returns the lowest index whose container is empty or whose first item type matches, or -1.
    /// An earlier empty container wins over a later matching one: with [empty, grain] and grain,
    /// the result is 0.
    /// </summary>
    private int GetFreeProcessedContainerID(ItemData data)
    {
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            var container = _processedContainers[i];
            var containerData = container.GetFirstItemDataFromDictionary();
            if (containerData == null || containerData == data)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Safe to call repeatedly: the lists are built only while empty. That matters because saving
    /// and loading call it too, possibly before Awake.
    /// </summary>
    private void GenerateItemContainers()
    {
        if (m_Launcher == null)
        {
            m_Launcher = GetComponent<ItemStackLauncher>();
        }

        // Input and processed containers are paired by index, so _processedContainerTransforms
        // must have at least as many entries as _itemContainerTransforms.
        if (_itemContainers.Count == 0)
        {
            for (int i = 0; i < _itemContainerTransforms.Count; i++)
            {
                var container = new ItemContainer(_itemContainerTransforms[i], false);
                _itemContainers.Add(container);

                var processedContainer = new ItemContainer(_processedContainerTransforms[i], false);
                _processedContainers.Add(processedContainer);

                // Only processed containers go to the launcher; input containers are never passed
                // to it.
                m_Launcher.AddContainer(processedContainer);
            }
        }
    }

    /// <summary>
    /// Compares item data by reference with the serialized list; an item not in m_ProcessableItems
    /// is ignored by both Process overloads.
    /// </summary>
    public bool IsItemAvaible(ItemData itemData)
    {
        for (int i = 0; i < m_ProcessableItems.Length; i++)
        {
            if (m_ProcessableItems[i] == itemData)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Offers the interactions for the cart's current state. Connect, Detach and Use appear only
    /// while the engine is not connected.
    /// </summary>
    public void GetInteractions(List<Interaction> list)
    {
        // While tipped over, reset is the only option; nothing else can be opened or connected
        // until Reset runs.
        if (m_bFallenOver)
        {
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
            return;
        }

        list.Add(new Interaction("Open", typeof(ThresherSetupActivity), gameObject));

        // While connected, the engine is offered for disconnection only if its parent is the
        // DynamicsHolder.
        if (m_EPM.IsConnected())
        {
            if (m_EPM.transform.parent == DynamicsHolder.Instance.transform)
                list.Add(new Interaction("DisconnectEngine", null, gameObject, DisconnectEngine));
        }
        else
        {
            // Horse, tractor and no puller each get their own options; a horse is the only puller
            // that also adds a Use activity.
            if (m_HorseAI != null)
            {
                list.Add(new Interaction("Use", typeof(ThresherHorseDrivingActivity), gameObject));
                list.Add(new Interaction("Detach", null, gameObject, DisconnectHorse));
            }
            else if (m_Tractor != null)
            {
                list.Add(new Interaction("Detach", null, gameObject, DisconnectTractor));
            }
            else
            {
                list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
            }

            if (m_EPM.transform.parent == DynamicsHolder.Instance.transform)
                list.Add(new Interaction("ConnectEngine", null, gameObject, TryToConnectEngine));
        }
    }

    public void TryToConnectEngine()
    {
        m_EPM.TryToConnectEngine(null);
    }

    public void DisconnectEngine()
    {
        m_EPM.DisconnectEngine();
    }

    /// <summary>
    /// Puts the cart upright facing world +Z whatever its previous heading; position is kept.
    /// </summary>
    private void Reset()
    {
        m_bFallenOver = false;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }


    private void CheckIfFallenOver()
    {
        // A local up with y at or below 0.2 means a tilt of roughly 78 degrees or more from
        // vertical.
        m_bFallenOver = transform.up.y <= 0.2f;
    }

    public void SetWheelsActive(bool b)
    {
        foreach (WheelCollider wheel in m_WheelColliders)
        {
            // While active, the brake is released and a tiny motor torque is applied; while
            // inactive, a 100 brake torque holds the wheels.
            wheel.motorTorque = b ? 0.00001f : 0;
            wheel.brakeTorque = b ? 0 : 100f;
        }
    }

    /// <summary>
    /// A tractor is tried before a horse, so a tractor in range wins even when a horse is closer.
    /// </summary>
    private void TryToConnect()
    {
        Tractor tractor = null;
        AIHorseV2_0 horse = null;

        // The Try methods hand back what they found through ref; the Setup methods still check
        // alignment before linking.
        if (TryToConnectTractor(ref tractor))
        {
            SetupTractor(tractor);
        }
        else if (TryToConnectHorse(ref horse))
        {
            SetupHorse(horse);
        }
        else
        {
            Debug.Log("There is no pulling entity");

            Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
        }
    }

    private bool TryToConnectTractor(ref Tractor tractor)
    {
        tractor = Tractor.DetectClosestTractorForConnection(m_tConnectionCheckPoint.position, transform, m_Tractor, 2f, 30f);

        // A detected tractor is only usable when it has no connectee, so it cannot pull two carts
        // at once.
        return tractor != null && tractor.Connectee == null;
    }

    private bool TryToConnectHorse(ref AIHorseV2_0 horse)
    {
        horse = AIHorseV2_0.DetectClosestHorseForConnection(m_tConnectionCheckPoint.position, transform, m_HorseAI, 2f, 30f);

        return horse != null && horse.Connectee == null;
    }

    private void SetupTractor(Tractor tractor)
    {
        if (!ValidateTractor(tractor))
        {
            return;
        }

        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);

        // The joint sits on the puller, with this cart's rigidbody as the connected body;
        // DisconnectTractor and DisconnectHorse remove the link by destroying this component.
        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();

        m_SJoint.autoConfigureConnectedAnchor = false;
        // With auto-configure off, anchor is in the tractor's local space and connectedAnchor in
        // the cart's, so these two points are pulled together.
        m_SJoint.anchor = new Vector3(0f, 0.5f, -1.45f);
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0f, 0.45f, 2.62f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000;
        m_SJoint.damper = 1000;
        // A range of 0 to 0.1 lets the anchors drift up to 0.1 m apart before the spring pulls
        // back.
        m_SJoint.minDistance = 0;
        m_SJoint.maxDistance = 0.1f;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        SetWheelsActive(true);

        m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);

        SetActive(true);
    }

    private void SetupHorse(AIHorseV2_0 ai)
    {
        if (!ValidateHorse(ai))
        {
            return;
        }

        // The horse must be assigned before SetupStripes, which searches its hierarchy for the
        // collar points.
        m_HorseAI = ai;
        m_HorseAI.OnConnectedWith(gameObject);   
        m_HorseAI.StopLeadingAnimal();

        m_CustomPath = ai.GetComponent<AnimalCustomPathRootmotion>();
        m_MAnimal = ai.GetComponent<MAnimal>();

        m_SJoint = m_HorseAI.gameObject.AddComponent<SpringJoint>();

        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = new Vector3(0.33f, 0.55f, -0.3f);
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0, 0.26f, 2.27f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000;
        m_SJoint.damper = 1000;
        m_SJoint.minDistance = 0;
        m_SJoint.maxDistance = 0.1f;

        if (m_HorseAI != null)
        {
            // The horse's AI is switched off and its path component is disabled with CanMove true,
            // so neither steers it while it is harnessed.
            m_HorseAI.enabled = false;
        }

        if (m_CustomPath != null)
        {
            m_CustomPath.CanMove = true;
            m_CustomPath.enabled = false;
            m_CustomPath.SetSpeedSetID(1);
        }

        // Order matters: SetupStripes resolves the end and collar transforms that UpdateStripes
        // reads, and the stripes are shown before the first placement.
        SetupStripes();
        ShowStripes(true);
        UpdateStripes();

        m_VCL.Enable(m_HorseAI.transform, m_HorseAI.RearConnector, true);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        SetActive(true);
    }

    /// <summary>
    /// Undoes SetupHorse: destroys the joint, gives the horse its AI back and re-enables its path
    /// component with CanMove false.
    /// </summary>
    public void DisconnectHorse()
    {
        Destroy(m_SJoint);
        m_SJoint = null;

        if (m_HorseAI)
        {
            m_HorseAI.enabled = true;
            m_HorseAI.OnDisconnected();
        }

        if (m_CustomPath)
        {
            m_CustomPath.CanMove = false;
            m_CustomPath.enabled = true;
            m_CustomPath.SetSpeedSetID(1);
        }


        // Clearing the horse reference stops UpdateElements and UpdateStripes, and makes
        // IsConnected false through the destroyed joint.
        m_HorseAI = null;
        m_CustomPath = null;
        m_MAnimal = null;

        ShowStripes(false);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        m_VCL.Disable();
        SetActive(false);
    }

    /// <summary>
    /// Clearing the tractor's Connectee lets TryToConnectTractor pick this tractor again, since it
    /// requires a null connectee.
    /// </summary>
    public void DisconnectTractor()
    {
        Destroy(m_SJoint);
        m_SJoint = null;

        m_Tractor.Connectee = null;
        m_Tractor = null;

        SetWheelsActive(false);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_VCL.Disable();

        SetActive(false);
    }

    private bool ValidateHorse(AIHorseV2_0 ai)
    {
        // A dot above 0.5 means the headings differ by less than 60 degrees; a horse turned
        // sideways or facing backward is refused with a spoken line.
        if (Vector3.Dot(ai.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongHorsePositioning");
            return false;
        }

        // A dead horse is refused after the alignment check, so a misaligned dead horse gets the
        // positioning line instead.
        AIHealth aiHealth = ai.GetComponent<AIHealth>();
        if (aiHealth.StateHealth == AIHealth.HealthState.Dead)
        {
            Player.Instance.SpeakAbility.Speak("Cart_HorseDead");
            return false;
        }

        return true;
    }

    private bool ValidateTractor(Tractor tractor)
    {
        if (Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
            return false;
        }

        return true;
    }

    public AIHorseV2_0 Horse => m_HorseAI;

    public float GetHorseAngle()
    {
        return m_fHorseAngle;
    }

    public int GetHorseDir()
    {
        return m_iHorseDir;
    }

    public float GetHorseDistance()
    {
        return m_fToHorse;
    }

    private void ShowStripes(bool s)
    {
        m_StripeLeft.gameObject.SetActive(s);
        m_StripeRight.gameObject.SetActive(s);
    }

    private void UpdateStripes()
    {
        // Half the difference of the two right vectors: zero when horse and cart are aligned, and
        // larger as the horse turns, which bows the stripes sideways.
        Vector3 offset = 0.5f * (m_HorseAI.transform.right - transform.right);

        Vector3 end_L = m_CollarConnection_L.position;
        m_StripeLeft.LookAt(end_L, Vector3.up);
        m_StripeEndpoint_L.position = end_L;
        // The left midpoint starts halfway between the stripe root and the collar, then moves
        // against the offset by the bend curve at angle times angular dot; for example, 30 degrees
        // and 0.5 gives the curve at 15.
        m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + end_L) - offset * (m_StripeBendCurve).Evaluate(m_fHorseAngle * m_fHorseAngularDot);
        float distance = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, end_L);
        // The length of the bent path through the midpoint selects the sag from the hang curve, so
        // the midpoint drops by a distance-dependent amount.
        m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(distance) * Vector3.down;

        Vector3 end_R = m_CollarConnection_R.position;
        m_StripeRight.LookAt(end_R, Vector3.up);
        m_StripeEndpoint_R.position = end_R;
        // The right stripe mirrors the left: the offset is added and the curve input is negated,
        // so one stripe bows out while the other bows in.
        m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + end_R) + offset * (m_StripeBendCurve).Evaluate(-m_fHorseAngle * m_fHorseAngularDot);
        float distance2 = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, end_R);
        m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(distance2) * Vector3.down;
    }


    /// <summary>
    /// Each stripe root needs "Stripe_Horse" and "Stripe_Mid" children, and the horse needs a
    /// "HorseCollar" with "Connection_L" and "Connection_R" under it.
    /// </summary>
    private void SetupStripes()
    {
        m_StripeEndpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Horse");
        m_StripeMidpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Mid");
        m_CollarConnection_L = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_L");

        m_StripeEndpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Horse");
        m_StripeMidpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Mid");
        m_CollarConnection_R = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_R");
    }

    public Vector3 GetVelocity()
    {
        return m_RB.velocity;
    }

    /// <summary>
    /// Pulling by hand releases the wheels and packs the machine in, which also stops work, and it
    /// disconnects a connected engine first.
    /// </summary>
    public override void OnHandPullingStarted()
    {
        SetWheelsActive(true);
        SetPackedIn(true);

        if (m_EPM.IsConnected())
        {
            m_EPM.DisconnectEngine();
        }

        base.OnHandPullingStarted();
    }

    public override void OnHandPullingCanceled()
    {
        SetWheelsActive(false);

        base.OnHandPullingCanceled();
    }

    public Transform GetMain() => transform;
    public void Offset(Vector3 vOffset) { }
    /// <summary>
    /// True only while a spring joint to a horse or tractor exists; an engine connection doesn't
    /// count.
    /// </summary>
    public bool IsConnected() => m_SJoint != null;
    public List<string> GetExternalCommands() => m_sCommands;
    public void OnExternalCommand(int iCommandID) { }

    /// <summary>
    /// A horse is detached in preference to a tractor; with neither attached, nothing happens.
    /// </summary>
    public void AutoDisconnect()
    {
        if (m_HorseAI != null)
        {
            DisconnectHorse();
        }
        else if (m_Tractor != null)
        {
            DisconnectTractor();
        }
    }

    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Builds "Basic&gt;x:y:z|qx:qy:qz:qw&lt;Basic", then "Conn&gt;horse:tractor:engine&lt;Conn"
    /// with 0 for a missing link, then the input and processed contents each joined by '^' inside
    /// "Conts&gt;" and "Procs&gt;" tags.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string additionalInfo = "";

        string basicInfo = "Basic>";

        var position = transform.position;
        // Floats go in through default string concatenation, so ReadAdditionaInfoFromSave has to
        // parse the same text form.
        basicInfo = basicInfo + position.x + ":" + position.y + ":" + position.z + "|";

        var rotation = transform.rotation;
        basicInfo = basicInfo + rotation.x + ":" + rotation.y + ":" + rotation.z + ":" + rotation.w;

        basicInfo += "<Basic";

        string connectionInfo = "Conn>";

        if (m_HorseAI)
        {
            connectionInfo = connectionInfo + m_HorseAI.SaveID + ":";
        }
        else
        {
            connectionInfo += "0:";
        }

        if (m_Tractor)
        {
            connectionInfo = connectionInfo + m_Tractor.SaveID + ":";
        }
        else
        {
            connectionInfo += "0:";
        }

        if (m_EPM.IsConnected())
        {
            connectionInfo = connectionInfo + m_EPM.GetSaveID() + ":";
        }
        else
        {
            connectionInfo += "0:";
        }

        // Drops the trailing colon; for horse ID 12, no tractor and engine ID 7, this gives
        // "Conn>12:0:7".
        connectionInfo = connectionInfo.Substring(0, connectionInfo.Length - 1);

        connectionInfo += "<Conn";

        // Makes sure the container lists are filled, so a save taken before Awake still writes
        // every container.
        GenerateItemContainers();

        string containersInfo = "Conts>";
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            containersInfo += _itemContainers[i].GetContentInfoInString() + "^";
        }
        // Removes the last '^' so the split on load gives exactly one entry per container.
        containersInfo =  containersInfo.Remove(containersInfo.Length - 1, 1);
        containersInfo += "<Conts";

        string processedConstainersInfo = "Procs>";
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            processedConstainersInfo += _processedContainers[i].GetContentInfoInString() + "^";
        }
        processedConstainersInfo = processedConstainersInfo.Remove(processedConstainersInfo.Length - 1, 1);
        processedConstainersInfo += "<Procs";

        additionalInfo += basicInfo;
        additionalInfo += connectionInfo;
        additionalInfo += containersInfo;
        additionalInfo += processedConstainersInfo;

        return additionalInfo;
    }

    /// <summary>
    /// Applies position and rotation at once but only stores the link IDs, which PostLoad resolves
    /// later. Container strings are matched to containers by index, and it always returns null.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        var basicInfoStrings = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
        var positionStrings = basicInfoStrings[0].Split(':');

        Vector3 position = new Vector3(Utils.GetFloat(positionStrings[0]), Utils.GetFloat(positionStrings[1]), Utils.GetFloat(positionStrings[2]));

        var rotationStrings = basicInfoStrings[1].Split(':');

        Quaternion rotation = new Quaternion(Utils.GetFloat(rotationStrings[0]), Utils.GetFloat(rotationStrings[1]), Utils.GetFloat(rotationStrings[2]), Utils.GetFloat(rotationStrings[3]));

        transform.position = position;
        transform.rotation = rotation;

        string[] connectionInfoStrings = Utils.ExtractString(info, "Conn>", "<Conn").Split(':');

        // int.Parse throws on a missing or non-numeric field, so all three colon-separated IDs
        // have to be present.
        m_iHorseID = int.Parse(connectionInfoStrings[0]);
        m_iTractorID = int.Parse(connectionInfoStrings[1]);
        m_iEPMID = int.Parse(connectionInfoStrings[2]);

        GenerateItemContainers();

        // Both content sections are optional; without them the containers keep whatever
        // GenerateItemContainers gave them.
        if (info.Contains("Conts>"))
        {
            string[] containersInfo = Utils.ExtractString(info, "Conts>", "<Conts").Split('^');

            for (int i = 0; i < _itemContainers.Count; i++)
            {
                _itemContainers[i].SetContainerWithString(containersInfo[i]);
            }
        }

        if (info.Contains("Procs>"))
        {
            string[] processedContainersInfo = Utils.ExtractString(info, "Procs>", "<Procs").Split('^');

            for (int i = 0; i < _processedContainers.Count; i++)
            {
                _processedContainers[i].SetContainerWithString(processedContainersInfo[i]);
            }
        }

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return ("Vehicle");
    }

    /// <summary>
    /// Reconnects a horse, or otherwise a tractor, through the normal Setup path. A saved link is
    /// not restored when the alignment or death check fails on the loaded poses. The engine is
    /// reattached separately, whatever the puller outcome.
    /// </summary>
    public void PostLoad()
    {
        if (m_iHorseID != 0)
        {
            var saveObject = SaveFileManager.Instance.GetSaveObjectByID(m_iHorseID);
            if (saveObject != null)
            {
                var horse = saveObject.gameObject.GetComponent<AIHorseV2_0>();
                if (horse != null)
                {
                    SetupHorse(horse);
                }
            }
        }
        else if (m_iTractorID != 0)
        {
            var saveObject = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);
            if (saveObject != null)
            {
                var tractor = saveObject.gameObject.GetComponent<Tractor>();
                if (tractor != null)
                {
                    SetupTractor(tractor);
                }
            }
        }

        // The engine is asked to target this cart's engine machine and keeps its own mounting
        // side.
        if (m_iEPMID != 0)
        {
            var saveObject = SaveFileManager.Instance.GetSaveObjectByID(m_iEPMID);
            if (saveObject != null)
            {
                var engine = saveObject.gameObject.GetComponent<EnginePortable>();
                if (engine != null)
                {
                    engine.SetTarget(m_EPM, engine.IsRightMounted(), true);
                }
            }
        }
    }

    public void PreSave()
    {

    }

    public void PostSave()
    {

    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public void AddMeToManager()
    {
        VehiclesManager.Instance.AddToManager(this);
    }

    public void RemoveMeFromManager()
    {
        VehiclesManager.Instance.RemoveFromManager(this);
    }

    /// <summary>
    /// Returns a new list each call, inputs first and then processed containers in the same index
    /// order; adding to or removing from the returned list doesn't change the cart.
    /// </summary>
    public List<ItemContainer> GetItemContainers()
    {
        List<ItemContainer> list = new List<ItemContainer>();

        list.AddRange(_itemContainers);
        list.AddRange(_processedContainers);

        return list;
    }
}
