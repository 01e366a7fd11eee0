/*
 * Stages a wedding cutscene. Prepare freezes time, forces clear weather, shuts the GUI and player
 * movement, then seats the player, a Fluffy actor, the priest, the organist, a wife object and
 * every buffered guest whose relations reach a threshold. While the phase is Underway, Update
 * fires numbered priest lines on a timer until no localized line is left, which shows the continue
 * hint and starts the organ clip. Continue pays the wife's dowry money, queues her dowry
 * ingredients and reparents the placed NPCs to the NPC buffer. In the Done phase, Update hands out
 * one ingredient per delay, then restores the real Fluffy and additively loads the reception
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class CutsceneWedding : Cutscene
{
    /// <summary>
    /// Seconds between priest lines, also passed as how long the priest's own lines are spoken.
    /// </summary>
    [SerializeField]
    float m_fPriestSpeakInterval = 3f;

    [Header("Wedding")]
    [SerializeField]
    Transform m_tKazekPoint; // Player

    [SerializeField]
    Transform m_tWifePoint;

    [SerializeField]
    Transform m_tPriestPoint;

    [SerializeField]
    Transform m_tOrganistPoint;

    [SerializeField]
    Transform m_tFluffyPoint;

    [SerializeField]
    Transform m_tGuestsPoint;

    [SerializeField]
    Transform m_tMarkersParent;

    [SerializeField]
    GameObject[] m_Wives;

    [Tooltip("NPCs with relations lower than this won't show up")]
    [SerializeField]
    int m_iMinRelationsToCome;

    [SerializeField]
    GameObject m_FluffyPrefab;

    [SerializeField]
    GameObject m_FluffyDeadPrefab;

    [SerializeField]
    RuntimeAnimatorController m_GuestAnimatorController;

    [Header("Audio")]
    [SerializeField]
    AudioClip m_acOrgansEnding;


    /// <summary>
    /// Kept only when no buffered NPC is engaged; whatever it ends up as must match a GameObject
    /// name in m_Wives for the wife to be shown.
    /// </summary>
    string m_sWifeBufferName = "Helen_Moonshiner";
    float m_fPriestSpeakTimer = 0f;
    /// <summary>
    /// Zero means nothing is pending; 0.65 seconds spaces out dowry items, 2 seconds precedes
    /// loading the reception.
    /// </summary>
    float m_fDowryDelay = 0f;
    /// <summary>
    /// Starts at 1 because localized keys are looked up as WeddingPriestLine_1, WeddingPriestLine_2
    /// and so on.
    /// </summary>
    int m_iPriestLine = 1;

    /// <summary>
    /// Every NPC that went through PlaceNPCAt, so Continue can hand them all back to the buffer.
    /// </summary>
    List<AINPC> m_AllNPCs = new List<AINPC>();
    List<Ingredient> m_DowryIngs = new List<Ingredient>();
    AINPC m_WifeNPC;
    GameObject m_FakeWife;
    AINPC m_PriestNPC;
    AINPC m_OrganistNPC;
    AIFluffy m_AIFluffy;
    GameObject m_FluffyActor;

    AudioSource m_AS;

    public override void Prepare()
    {
        base.Prepare();

        GameManager.Instance.CurrentCheckpoint = Checkpoint.Wedding;

        m_AS = GetComponent<AudioSource>();
        m_AS.clip = m_acOrgansEnding;

        // Otherwise we'll get huuuuge markers in the cutscene
        foreach (var mr in m_tMarkersParent.GetComponentsInChildren<MeshRenderer>())
        {
            mr.enabled = false;
        }

        // No break, so if several NPCs are engaged the last one in the buffer becomes the wife.
        for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; i++)
        {
            if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO.GetComponent<AINPC>().GetEngaged)
                m_sWifeBufferName = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName;
        }
        
        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
        
        WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.ClearSunny, false);

        GUIInteractions.Instance.HideInteractions();
        GUIManager.Instance.CloseAllWindows();
        GUIManager.Instance.enabled = false;
        Player.Instance.Physiology.ChangeMode(PhysiologyMode.tutorial);

        // Unsubscribed in Update just before the reception scene loads.
        DatePrinter.Instance.OnFadeOoutComplete += OnDateFadeoutComplete;
        Player.Instance.Inventory.HolsterEquippedItem();

        if (Player.Instance.CurrentActivity)
            Player.Instance.CurrentActivity.EndActivity();

        // Both run after the wife name is known, because PlaceGuests skips the wife, priest and
        // organist by name.
        PlaceMainCharacters();
        PlaceGuests();

        m_ContinueHint.SetActive(false);
    }

    public override void Continue()
    {
        base.Continue();

        // Wife gives us a gift!
        
        var dowry = m_WifeNPC.GetDowry;
        // Money is added only when positive.
        if (dowry.GetMoney > 0)
            Player.Instance.ChangeMoneyViaGameMechanic(dowry.GetMoney);

        m_DowryIngs = dowry.GetIngs;

        // Example: two ingredients give 0.65s, first item, 0.65s, second item, 2s, scene load;
        // none gives a single 2s wait before the load.
        if (m_DowryIngs.Count > 0)
            m_fDowryDelay = 0.65f;
        else
            m_fDowryDelay = 2f;

        // The guests can sleep now
        foreach (var npc in m_AllNPCs)
            npc.transform.parent = NPCDelayedBuffer.Instance.transform;

        // Cleared after reparenting so the list no longer holds NPCs this cutscene has released.
        m_AllNPCs.Clear();
    }


    public override void Update()
    {
        base.Update();

        if (m_iPhase == Phase.Underway)
        {
            m_fPriestSpeakTimer += Time.deltaTime;
            if (m_fPriestSpeakTimer >= m_fPriestSpeakInterval)
            {
                OnPriestSpeak();
            }
        }
        else if (m_iPhase == Phase.Done)
        {
            m_ContinueHint.SetActive(false);

            // Once the final step runs the delay stays negative, so the Fluffy restore and scene
            // load happen only once.
            if (m_fDowryDelay > 0)
            {
                m_fDowryDelay -= Time.deltaTime;
                // Overshoot below zero is discarded; the next delay is set fresh rather than
                // reduced by the leftover.
                if (m_fDowryDelay < 0)
                {
                    if (m_DowryIngs.Count > 0)
                    {
                        var ing = m_DowryIngs[0];
                        // The float amount is truncated to an int, so 2.9 gives 2 items.
                        Player.Instance.Inventory.AddItemsToInventory(ing._itemData, (int)ing._fAmount);
                        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, true);

                        m_DowryIngs.RemoveAt(0);

                        if (m_DowryIngs.Count > 0)
                            m_fDowryDelay = 0.65f;
                        else
                            m_fDowryDelay = 2f;
                    }
                    else
                    {
                        // Brings back the real Fluffy that PlaceFluffyAt hid for the ceremony.
                        if (m_AIFluffy != null)
                            m_AIFluffy.gameObject.SetActive(true);

                        DatePrinter.Instance.OnFadeOoutComplete -= OnDateFadeoutComplete;

                        m_AS.Stop();

                        SceneManager.LoadSceneAsync("WeddingReception", LoadSceneMode.Additive);
                    }
                }
            }
        }
    }

    #region Scence Preparation
    void PlaceMainCharacters()
    {
        // Player
        PlacePlayerAt(this.m_tKazekPoint);

        // Fluffy
        PlaceFluffyAt(this.m_tFluffyPoint);

        // Priest
        m_PriestNPC = GetNPCByBufferName("Matheo_Priest");
        PlaceNPCAt(m_PriestNPC, m_tPriestPoint, false);
        
        // Wife
        m_WifeNPC = GetNPCByBufferName(m_sWifeBufferName);
        // The wife shown is matched by GameObject name; m_WifeNPC itself is used only for the
        // dowry and for name lookups in priest lines.
        foreach (var go in m_Wives)
        {
            if (go.name == m_sWifeBufferName)
            {
                m_FakeWife = go;
                break;
            }
        }

        m_FakeWife.SetActive(true);
        m_FakeWife.transform.parent = m_tWifePoint;
        m_FakeWife.transform.position = m_tWifePoint.position;
        m_FakeWife.transform.rotation = m_tWifePoint.rotation;
        m_FakeWife.GetComponent<NPCLookAtPlayer>().ForceNoticePlayer();
        m_FakeWife.GetComponent<Animator>().SetBool("Standing", true);

        // Organist
        m_OrganistNPC = GetNPCByBufferName("Philip_Animal");
        PlaceNPCAt(m_OrganistNPC, m_tOrganistPoint, false);
        // The organist gets the guest animator controller in place of its own.
        m_OrganistNPC.GetComponent<Animator>().runtimeAnimatorController = m_GuestAnimatorController;
    }

    void PlacePlayerAt(Transform tPoint)
    {
        Player.Instance.transform.position = tPoint.position;
        Player.Instance.transform.rotation = tPoint.rotation;

        CameraController.Instance.CurrentCameraTarget.ForceFullTransition();

        Player.Instance.GetComponent<InputBasedMovementController>().enabled = false;
    }

    void PlaceFluffyAt(Transform tPoint)
    {
        // Fluffy might exist in the scence or be on their disease
        m_AIFluffy = null;
        // If several active Fluffies exist, the last one found is used.
        var fluffies = Utils.FindAllObjectsOfTypeInScene<AIFluffy>();
        foreach (var f in fluffies)
        {
            if (f.gameObject.activeSelf)
                m_AIFluffy = f;
        }

        GameObject gToPlace;

        // The dead prefab is shown when no active Fluffy is found or its HP is zero or less.
        if (m_AIFluffy == null || m_AIFluffy.GetHealth.HP <= 0)
            gToPlace = m_FluffyDeadPrefab;
        else
            gToPlace = m_FluffyPrefab;

        m_FluffyActor = Instantiate(gToPlace);
        m_FluffyActor.transform.position = tPoint.position;
        m_FluffyActor.transform.rotation = tPoint.rotation;

        m_FluffyActor.transform.parent = this.transform;

        m_FluffyActor.GetComponent<Animator>().SetBool("Sit", true);

        // Hidden so it does not appear beside the seated actor copy.
        if (m_AIFluffy != null)
            m_AIFluffy.gameObject.SetActive(false);
    }

    void PlaceGuests()
    {
        // Seats are the children of m_tGuestsPoint taken in order, so it needs at least as many
        // children as qualifying guests.
        int m_iSitterPlaceId = 0;
        for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; i++)
        {
            var sName = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName;
            if (sName == "Matheo_Priest" || sName == m_sWifeBufferName || sName == "Philip_Animal")
                continue; // Those are placed differently.

            var npc = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();

            if (npc.PlayerRelations >= m_iMinRelationsToCome)
            {
                PlaceNPCAt(npc, m_tGuestsPoint.GetChild(m_iSitterPlaceId), false);
                m_iSitterPlaceId++;
            }
        }
    }

    /// <summary>
    /// Freezes an NPC at a point: disables its AI, pathing, collider, IK and makes its rigidbody
    /// kinematic so nothing moves it, then records it in m_AllNPCs. Every call in this class passes
    /// false, so NPCs ignore the player.
    /// </summary>
    void PlaceNPCAt(AINPC npc, Transform tPoint, bool bLookAtPlayer)
    {
        npc.gameObject.SetActive(true);

        npc.transform.parent = this.transform;

        npc.transform.position = tPoint.position;
        npc.transform.rotation = tPoint.rotation;

        npc.GetComponent<AINPC>().enabled = false;
        npc.GetComponent<RMCustomAIPath>().enabled = false;

        if (bLookAtPlayer)
            npc.GetComponent<NPCLookAtPlayer>().ForceNoticePlayer();
        else
            npc.GetComponent<NPCLookAtPlayer>().SetMode(NPCLookAtPlayer.Mode.IgnorePlayer);

        npc.GetComponent<Collider>().enabled = false;
        npc.GetComponent<Rigidbody>().isKinematic = true;
        npc.EnableFinalIK(false);

        m_AllNPCs.Add(npc);
    }

    /// <summary>
    /// Returns the AINPC of the first buffered entry with this name, or logs an error and returns
    /// null.
    /// </summary>
    AINPC GetNPCByBufferName(string sBufferName)
    {
        for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; i++)
        {
            if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName == sBufferName)
                return NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();
        }

        Debug.LogError(this.name + " unable to get NPC: '" + sBufferName + "'");
        return null;
    }

    #endregion

    #region Events

    void OnPriestSpeak()
    {
        m_fPriestSpeakTimer = 0;

        if (LocalizedTexts.Has("WeddingPriestLine_" + m_iPriestLine))
        {
            var line = LocalizedTexts.Get("WeddingPriestLine_" + m_iPriestLine);
            if (line.Contains("$WifeD"))
                line = line.Replace("$WifeD", LocalizedTexts.Get(m_WifeNPC.GetMyActualName() + "_D"));

            if (line.Contains("$WifeW"))
                line = line.Replace("$WifeW", LocalizedTexts.Get(m_WifeNPC.GetMyActualName() + "_W"));

            if (m_iPriestLine == 5)
                Player.Instance.SpeakAbility.SpeakLocalized(line, 3f);
            else if (m_iPriestLine == 7)
                m_FakeWife.GetComponent<NPCSpeakingAbility>().Speak(line);
            else
                m_PriestNPC.SpeakAblity.Speak(line, m_fPriestSpeakInterval);
        }
        else if (m_ContinueHint.activeSelf == false)
        {
            m_ContinueHint.SetActive(true);
            m_AS.Play();
        }

        m_iPriestLine++;
    }

    void OnDateFadeoutComplete()
    {
        Debug.Log("Wedding.OnDateFadeoutComplete");

        // Movement is disabled again here, matching what PlacePlayerAt did.
        Player.Instance.GetComponent<InputBasedMovementController>().enabled = false;
    }
    #endregion
}
