using System;
using System.Collections.Generic;
using UnityEngine;

// Cutscene in Wedding Reception
public class CutsceneWeddingReception : Cutscene
{
    public override void Prepare()
    {
        //HELPER FUNC 
        base.Prepare();

        //hide markers
        foreach(MeshRenderer m_tstubMarker in m_tMarkersParent.GetComponentsInChildren<MeshRenderer>()) {
            // Only the renderers are turned off, so the marker transforms stay usable as
            // positions.
            m_tstubMarker.enabled = false;
        }

        //gather NPCs
        m_NPCBuffer = NPCDelayedBuffer.Instance;

        //check all the NPC and ask if is engaged
        for (int i = 0; i < m_NPCBuffer.ListOfNPCs.Count; i++){
            // If several NPCs report engaged, the last one in the list wins; if none does,
            // m_sWifeBufferName keeps its field default.
            if (m_NPCBuffer.ListOfNPCs[i].NPCGO.GetComponent<AINPC>().GetEngaged){
                m_sWifeBufferName = m_NPCBuffer.ListOfNPCs[i].NPCName;
            }
        }

        //on cutscene start add a choosed time
        //set time to the start hour
        DateTime CurrentTime = TimeController.Instance.CurrentDate;

        // Same calendar day at m_iStartHour:00, e.g. 09:41 with a start hour of 12 becomes 12:00
        // that day; a later clock is moved back to that hour too.
        DateTime nextTime = new DateTime(CurrentTime.Year, CurrentTime.Month, CurrentTime.Day, m_iStartHour, 0, 0, DateTimeKind.Utc);

        // Time passing stays stopped for the whole cutscene; ClearUp switches it back to Normal.
        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
        TimeController.Instance.SetCurrentDate(nextTime);
        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);

        //force clear sunny weather to not have rains
        WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.ClearSunny, false);

        //hide interactions etc
        GUIInteractions.Instance.HideInteractions();

        //close all windows
        GUIManager.Instance.CloseAllWindows();
        // Disabling the GUIManager component stops its Update calls until ClearUp re-enables it.
        GUIManager.Instance.enabled = false;

        //disable interactions
        Player.Instance.Physiology.ChangeMode(PhysiologyMode.tutorial);

        //subscribe delegate
        DatePrinter.Instance.OnFadeOoutComplete += OnDateFadeoutComplete;
        // The black overlay starts transparent; during toasts its alpha follows m_fTimer.
        m_Blackness.alpha = 0;

        //HolsterItem
        Player.Instance.Inventory.HolsterEquippedItem();

        //End any current minigames and cutscenes
        if (Player.Instance.CurrentActivity){
            Player.Instance.CurrentActivity.EndActivity();
        }

        //init dances
        m_iTopDanceAnim = m_iStartTopDancingParam;

        // Both placement steps depend on m_sWifeBufferName found above. The priest is placed as a
        // drinker here, so he is already in m_DrinkingNPCs when PlaceGuests sizes the present
        // list.
        PlaceMainCharacters();
        PlaceGuests();

        m_ContinueHint.SetActive(false);
        m_SkipHint.SetActive(false);

        //for music
        for(int i=0;i<m_asMusicSources.Length;i++) {
            // Every source starts silent so UpdateMusic can fade the chosen one in.
            m_asMusicSources[i].volume = 0;
        }

        PlayRandomMusic();

        //for crowd noise
        RefreshCrowdAudio();
    }

    /// <summary>
    /// Sets the wait before the first present popup in the Done phase: 0.65 s when presents remain,
    /// otherwise 2 s before ClearUp runs.
    /// </summary>
    public override void Continue()
    {
        base.Continue();

        if (m_PresentsFromGuests.Count > 0) {
            m_fPresentsDelay = 0.65f;
        } else {
            m_fPresentsDelay = 2f;
        }
    }

    public override void Skip()
    {
        // Skip works only while the hint is visible, which Update allows only in Idle with
        // drinkers left, and which OnDateFadeoutComplete turns on for the first toast.
        if(m_SkipHint.activeSelf) {
            base.Skip();

            Debug.Log("WeddingReception Skip "+m_DrinkingNPCs.Count);
            // Each toast removes one present here and one drinker in DropGuest, so while drinkers
            // remain there is still a present at index 0.
            if (m_DrinkingNPCs.Count > 0) {
                m_iToastPhase = ToastPhase.Toasting;
                m_iGuestID = 0;
                // Restarts the per-frame cheer loop in Update; m_fTimer is shared by all toast
                // phases.
                m_fTimer = 0;

                //first add the present
                Ingredient newIngredient = m_PresentsFromGuests[0];

                //Add the item to the inventory
                Player.Instance.Inventory.AddItemsToInventory(newIngredient._itemData, (int)newIngredient._fAmount);

                //Refresh the recipe
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(newIngredient._itemData.Icon, (int)newIngredient._fAmount, true);

                //remove it at the end
                m_PresentsFromGuests.RemoveAt(0);

                // Speaks the current toast line and only advances when the next key exists, so the
                // last toast text repeats once the keys run out.
                Player.Instance.SpeakAbility.Speak("WeddingToast_" + m_iToastTextID);
                if(LocalizedTexts.Has("WeddingToast_"+(m_iToastTextID + 1))) {
                    m_iToastTextID++;
                }

                // Shows glasses for current drinkers and the wife, see ShowGlasses.
                ShowGlasses(true);

                if (m_bWifeDrinks) {
                    m_FakeWife.GetComponent<Animator>().SetTrigger("ClearIdle");
                    m_FakeWife.GetComponent<Animator>().SetTrigger("Cheers");
                }
            }
        }
    }

    /// <summary>
    /// Underway drives the toast state machine Idle → Toasting → FadingOut → FadingIn → Idle; Done
    /// handles the delayed presents.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if(m_iPhase == Phase.Underway) {
            m_SkipHint.SetActive(m_iToastPhase == ToastPhase.Idle && m_DrinkingNPCs.Count>0);

            UpdateMusic();

            if (m_iToastPhase == ToastPhase.Toasting) {
                // Once every drinker has been triggered, it waits 2 s before starting the fade.
                if(m_iGuestID >= m_DrinkingNPCs.Count) {
                    m_fTimer += Time.deltaTime;
                    if(m_fTimer > 2f) {
                        m_iToastPhase = ToastPhase.FadingOut;
                        m_fTimer = 0;
                    }
                } else {
                    // One guest is triggered per frame, and the random 0.8–1.1 animator speed
                    // keeps the cheers out of sync.
                    m_DrinkingNPCs[m_iGuestID].GetComponent<Animator>().SetTrigger("ClearIdle");
                    m_DrinkingNPCs[m_iGuestID].GetComponent<Animator>().SetTrigger("Cheers");
                    m_DrinkingNPCs[m_iGuestID].GetComponent<Animator>().speed = UnityEngine.Random.Range(0.8f, 1.1f);
                    m_iGuestID++;
                }
            } else if (m_iToastPhase == ToastPhase.FadingOut) {
                // The timer runs at double speed, so alpha reaches full black after 0.5 s and the
                // swap below happens at 1.5, after 0.75 s.
                m_fTimer += Time.deltaTime*2f;
                // The phase changes inside this block, so the swap happens once per toast while
                // the screen is already black.
                if(m_fTimer >= 1.5f) {
                    //drop a guest
                    DropGuest();

                    //skip time
                    SkipTime();

                    // Drunk level grows by a fixed step per toast.
                    Player.Instance.AddDrunkLevel(m_fDrunkLevelPerToast);

                    m_iToastPhase = ToastPhase.FadingIn;

                    // Runs after DropGuest, so the guest just dropped is never picked to dance;
                    // the crowd audio refresh then counts drinkers plus dancers.
                    SetupDancers();

                    ShowGlasses(false);

                    RefreshCrowdAudio();

                    PlayRandomMusic();
                }

                m_Blackness.alpha = Mathf.Clamp01(m_fTimer);
            } else if (m_iToastPhase == ToastPhase.FadingIn) {
                // Counts the same timer down from about 1.5 at double speed, taking about 0.75 s.
                m_fTimer -= Time.deltaTime * 2f;
                if(m_fTimer <= 0f) {
                    m_fTimer = 0;
                    m_iToastPhase = ToastPhase.Idle;
                }
                m_Blackness.alpha = m_fTimer;
                // The continue hint is turned on here and is hidden again only in Prepare and in
                // the Done phase.
                m_ContinueHint.SetActive(true);
            } else {
                //manage idle anims

                //we dance!
                for (int i = 0; i < m_fAnimTimers.Count; i++) {
                    m_fAnimTimers[i] -= Time.deltaTime;
                    if(m_fAnimTimers[i] <= 0) {
                        RandomizeGuestIdleAnim(i);
                    }
                }

                m_fWifeAnimTimer -= Time.deltaTime;
                if(m_fWifeAnimTimer <= 0) {
                    RandomizeWideIdleAnim();
                }

                // Drinkers and the wife are parented to their seat points, so zeroing local
                // position pins them back on the seat every idle frame.
                for(int i=0;i<m_DrinkingNPCs.Count;i++) {
                    m_DrinkingNPCs[i].transform.localPosition = Vector3.zero;
                }

                //wife
                m_FakeWife.transform.localPosition = Vector3.zero;
            }

        } else if (m_iPhase == Phase.Done) {
            m_SkipHint.SetActive(false);
            m_ContinueHint.SetActive(false);

            // Presents are popped one per delay; the inner test fires on the frame the countdown
            // goes below zero.
            if (m_fPresentsDelay > 0) {
                m_fPresentsDelay -= Time.deltaTime;
                if(m_fPresentsDelay < 0) {

                    //popup presents gained from guests (with delay)
                    if (m_PresentsFromGuests.Count > 0) {
                        //first add the present
                        Ingredient newIngredient = m_PresentsFromGuests[0];

                        //Add the item to the inventory
                        Player.Instance.Inventory.AddItemsToInventory(newIngredient._itemData, (int)newIngredient._fAmount);

                        //Refresh the recipe
                        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(newIngredient._itemData.Icon, (int)newIngredient._fAmount, true);

                        //remove it at the end
                        m_PresentsFromGuests.RemoveAt(0);

                        //delay next presents
                        if(m_PresentsFromGuests.Count > 0) {
                            m_fPresentsDelay = 0.65f;
                        } else {
                            m_fPresentsDelay = 2;
                        }
                    } else {
                        // Reached after the last present's 2 s delay, or directly when Continue
                        // found no presents.
                        ClearUp();
                    }
                }
            }
        }
    }

    protected override void ClearUp()
    {
        base.ClearUp();

        // Clears the checkpoint so the reception isn't resumed.
        GameManager.Instance.CurrentCheckpoint = Checkpoint.None;

        //check if it's not past
        int hour = TimeController.Instance.CurrentDate.Hour;
        // Pushes the clock forward to the party-over hour if the toasts ended earlier, e.g. 12:00
        // plus four 30-minute skips is 14:00, set to 22:00; a later time is left unchanged.
        if (hour < m_iPartyOverHour) {
            hour = m_iPartyOverHour;
            DateTime cd = TimeController.Instance.CurrentDate;
            DateTime nextTime = new DateTime(cd.Year, cd.Month, cd.Day, hour, 0, 0, DateTimeKind.Utc);
            TimeController.Instance.SetCurrentDate(nextTime);
        }

        //set back time to normal
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);

        //unhide interactions etc
        GUIInteractions.Instance.UnHideInteractions();

        //enable GUI manager
        GUIManager.Instance.enabled = true;

        //enable interactions
        Player.Instance.Physiology.ChangeMode(PhysiologyMode.normal);

        //unsubscribe delegate
        DatePrinter.Instance.OnFadeOoutComplete -= OnDateFadeoutComplete;

        //put NPCs back
        for(int i=0;i<m_AllNPCs.Count;i++) {
            AINPC aiNPC = m_AllNPCs[i];
            // Index i matches because PlaceNPCAt appended to m_AllNPCs and m_NPCAnimControllers
            // together; this covers the priest and every guest, dropped or dancing.
            aiNPC.GetComponent<Animator>().runtimeAnimatorController = m_NPCAnimControllers[i];
            aiNPC.GetComponent<Animator>().speed = 1;

            aiNPC.GetComponent<AINPC>().enabled = true;
            aiNPC.GetComponent<RMCustomAIPath>().enabled = true;
            aiNPC.GetComponent<NPCLookAtPlayer>().SetMode(NPCLookAtPlayer.Mode.FacePlayer);
            aiNPC.GetComponent<Collider>().enabled = true;

            aiNPC.gameObject.SetActive(false);
            // Each NPC is deactivated before being handed back to the buffer.
            NPCDelayedBuffer.Instance.ReturnNPC(aiNPC.gameObject);
        }

        //glasses
        for(int i=0;i<m_Glasses.Count;i++) {
            // Glasses were instantiated by this cutscene, so they are destroyed rather than
            // hidden.
            Destroy(m_Glasses[i]);
        }
        m_Glasses.Clear();

        //Fluffy
        if (m_AIFluffy != null) {
            // Reactivates the original Fluffy hidden by PlaceFluffyAt.
            m_AIFluffy.gameObject.SetActive(true);
        }

        //put player back
        Transform tPlayerReturnPoint = Utils.FindTransform(GameObject.Find("FastTravelPoints").transform, "Home");
        Player.Instance.transform.position = tPlayerReturnPoint.position;

        Player.Instance.GetComponent<InputBasedMovementController>().enabled = true;

        //set camera onto player
        CameraController.Instance.CurrentCameraTarget.ForceFullTransition();

        //put wife back with artifacts and all other relations missions
        m_WifeNPC.MakeWife();
        // The real wife NPC, kept inactive during the party, is made the wife and the reference
        // released.
        m_WifeNPC = null;

        m_AllNPCs.Clear();
        m_DrinkingNPCs.Clear();
        m_fAnimTimers.Clear();
        m_NPCAnimControllers.Clear();

        m_AIFluffy = null;

        //print cutscene end
        DatePrinter.Instance.Print(LocalizedTexts.Get("MarriedLifeStart"));

        //stop all relevant sounds
        m_asCrowd.Stop();
        foreach(AudioSource music in m_asMusicSources) {
            music.Stop();
        }

        //reenable unused area
        if (m_bSelfDestruct) {
            OnNewCutsceneLoaded();
        }
    }

    /// <summary>
    /// The real wife NPC is taken from the buffer and hidden; a prebuilt copy from m_Wives whose
    /// GameObject name equals the buffer name is shown seated instead. The priest is placed as a
    /// drinker, so he gets a glass, cheers and counts toward presents.
    /// </summary>
    private void PlaceMainCharacters()
    {
        //move player
        PlacePlayerAt(m_tKazekPoint);

        //move fluffy
        PlaceFluffyAt(m_tFluffyPoint);

        //Place priest
        PlaceNPCAt(m_NPCBuffer.GetNPCByName("Matheo_Priest", true).GetComponent<AINPC>(), m_tPriestPoint, true);

        //place wife
        m_WifeNPC = m_NPCBuffer.GetNPCByName(m_sWifeBufferName, true).GetComponent<AINPC>();
        m_WifeNPC.gameObject.SetActive(false);

        //spawn a temp one
        foreach(GameObject tempWife in m_Wives) {
            if(tempWife.name == m_sWifeBufferName) {
                m_FakeWife = tempWife;
                break;
            }
        }

        // This wife gets no glass and never cheers; the same name is also placed as a non-drinker
        // in PlaceGuests.
        m_bWifeDrinks = m_sWifeBufferName != "Helen_Moonshiner";

        m_FakeWife.SetActive(true);
        m_FakeWife.transform.parent = m_tWifePoint;
        m_FakeWife.transform.position = m_tWifePoint.position;
        m_FakeWife.transform.rotation = m_tWifePoint.rotation;
        m_FakeWife.GetComponent<NPCLookAtPlayer>().SetMode(NPCLookAtPlayer.Mode.IgnorePlayer);
        m_FakeWife.GetComponent<Animator>().SetBool("Standing", false);

        // First wife pose change after 4–7 s; later ones come every 7–10 s from
        // RandomizeWideIdleAnim.
        m_fWifeAnimTimer = UnityEngine.Random.Range(4f, 7f);

        if (m_bWifeDrinks) {
            Transform tHand = Utils.FindTransform(m_FakeWife.transform, "hand_r");
            // Glass is parented to the right hand at a fixed local offset and rotation, and hidden
            // until a toast.
            GameObject newGlass = Instantiate(m_GlassPrefab, tHand);
            newGlass.transform.localPosition = new Vector3(0.028f, 0.096f, 0.0126f);
            newGlass.transform.localEulerAngles = new Vector3(3.442f, 89.91f, 74.66f);
            m_Glasses.Add(newGlass);
            newGlass.SetActive(false);
        }
    }

    private void PlacePlayerAt(Transform tPoint)
    {
        Player.Instance.transform.position = tPoint.position;
        Player.Instance.transform.rotation = tPoint.rotation;
        // Disabling the input controller holds the player in place; ClearUp re-enables it.
        Player.Instance.GetComponent<InputBasedMovementController>().enabled = false;
    }

    /// <summary>
    /// Takes the last active AIFluffy found; the dead prefab is used when none is active or its HP
    /// is zero or less. The spawned actor is parented to the cutscene, and the original is hidden
    /// until ClearUp.
    /// </summary>
    private void PlaceFluffyAt(Transform tPoint)
    {
        m_AIFluffy = null;
        List<AIFluffy> fluffies = Utils.FindAllObjectsOfTypeInScene<AIFluffy>();
        foreach(AIFluffy fluffy in fluffies) {
            if(fluffy.gameObject.activeSelf) {
                m_AIFluffy = fluffy; //take the active one!
            }
        }

        GameObject fluffyPrefab;
        if(m_AIFluffy == null || m_AIFluffy.GetHealth.HP <= 0) {
            //use dead Fluffy
            fluffyPrefab = m_FluffyDeadPrefab;
        } else {
            fluffyPrefab = m_FluffyPrefab;
        }

        //use instantiated prefab for fluffy
        m_FluffyActor = Instantiate(fluffyPrefab);
        m_FluffyActor.transform.position = tPoint.position;
        m_FluffyActor.transform.rotation = tPoint.rotation;
        m_FluffyActor.transform.parent = transform;

        m_FluffyActor.GetComponent<Animator>().SetBool("Sit", true);

        //dissable original fluffy
        if (m_AIFluffy != null) {
            m_AIFluffy.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The nth qualifying guest takes child n of m_tGuestsPoint, so that transform needs at least
    /// as many children as guests who come.
    /// </summary>
    private void PlaceGuests()
    {
        //apart from wife and priest all of NPCs should be there

        int iTempSeat = 0;

        //place guests
        for (int i = 0; i < m_NPCBuffer.ListOfNPCs.Count; i++)
        {
            string sName = m_NPCBuffer.ListOfNPCs[i].NPCName;
            if (sName != "Matheo_Priest" && sName != m_sWifeBufferName) {
                AINPC aiNPC = m_NPCBuffer.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();
                if (aiNPC.PlayerRelations >= m_iMinRelationsToCome) {
                    // Guests with this name are seated without drinking, so they get no glass,
                    // present or dance.
                    PlaceNPCAt(aiNPC, m_tGuestsPoint.GetChild(iTempSeat), sName != "Helen_Moonshiner");
                    iTempSeat++;
                }
            }
        }

        //create a list for drops
        List<Ingredient> lTempDropPool = new List<Ingredient>();
        lTempDropPool.AddRange(m_GuestPresentsPool);

        // Presents are drawn without replacement, one per drinking NPC including the priest; e.g.
        // 5 drinkers and a pool of 8 give 5 distinct entries in random order. The pool must be at
        // least as large as the drinker count.
        for (int i=0;i<m_DrinkingNPCs.Count;i++) {
            int iTempID = UnityEngine.Random.Range(0, lTempDropPool.Count);
            m_PresentsFromGuests.Add(lTempDropPool[iTempID]);
            lTempDropPool.RemoveAt(iTempID);
        }
    }

    /// <summary>
    /// Freezes the NPC as a prop: AI, pathing and collider off, kinematic body, FinalIK off, and
    /// the guest animator controller swapped in with the original saved for ClearUp.
    /// </summary>
    private void PlaceNPCAt(AINPC npc, Transform tPoint, bool bDrinking)
    {
        npc.gameObject.SetActive(true);
        npc.transform.parent = tPoint;
        npc.transform.position = tPoint.position;
        npc.transform.rotation = tPoint.rotation;
        npc.GetComponent<AINPC>().enabled = false;
        npc.GetComponent<RMCustomAIPath>().enabled = false;
        npc.GetComponent<NPCLookAtPlayer>().SetMode(NPCLookAtPlayer.Mode.IgnorePlayer);
        npc.GetComponent<Collider>().enabled = false;

        npc.GetComponent<Rigidbody>().isKinematic = true;
        npc.EnableFinalIK(false);

        m_AllNPCs.Add(npc);
        m_NPCAnimControllers.Add(npc.GetComponent<Animator>().runtimeAnimatorController);

        npc.GetComponent<Animator>().runtimeAnimatorController = m_GuestAnimatorController;

        if (bDrinking) {
            m_DrinkingNPCs.Add(npc);

            //add glass
            Transform tHand = Utils.FindTransform(npc.transform, "hand_r");
            GameObject newGlass = Instantiate(m_GlassPrefab, tHand);
            newGlass.transform.localPosition = new Vector3(0.028f, 0.096f, 0.0126f);
            newGlass.transform.localEulerAngles = new Vector3(3.442f, 89.91f, 74.66f);
            m_Glasses.Add(newGlass);
            newGlass.SetActive(false);
        }

        // Added for every placed NPC, drinking or not; RandomizeGuestIdleAnim ignores indices
        // beyond m_DrinkingNPCs.
        m_fAnimTimers.Add(UnityEngine.Random.Range(3f, 7f));
    }

    /// <summary>
    /// Handler for DatePrinter's fade-out event, subscribed in Prepare; it locks movement again and
    /// shows the skip hint so the first toast can start.
    /// </summary>
    private void OnDateFadeoutComplete()
    {
        Debug.Log("WeddingReception.OnDateFadeoutComplete");
        
        //make the player unable to move, before that place him to exact points
        Player.Instance.GetComponent<InputBasedMovementController>().enabled = false;

        m_SkipHint.SetActive(true);
    }

    /// <summary>
    /// A random drinker is marked DoneDrinking and removed, with its timer at the same index. It
    /// stays seated and in m_AllNPCs, so ClearUp still restores it.
    /// </summary>
    private void DropGuest()
    {
        if (m_DrinkingNPCs.Count > 0) {
            int iTempID = UnityEngine.Random.Range(0, m_DrinkingNPCs.Count);
            m_DrinkingNPCs[iTempID].GetComponent<Animator>().SetBool("DoneDrinking", true);
            m_DrinkingNPCs.RemoveAt(iTempID);
            m_fAnimTimers.RemoveAt(iTempID);
        }
    }

    /// <summary>
    /// Resets the timer to 7–10 s, clears any active idle, then picks idle 1–6 because the integer
    /// Random.Range excludes its upper bound.
    /// </summary>
    private void RandomizeGuestIdleAnim(int iGuestID)
    {
        if (iGuestID >= m_DrinkingNPCs.Count) {
            return;
        }
        
        AINPC aiNPC = m_DrinkingNPCs[iGuestID];
        m_fAnimTimers[iGuestID] = UnityEngine.Random.Range(7f, 10f);

        if (!m_Dancers.Contains(aiNPC)) {
            if (aiNPC.GetComponent<Animator>().GetInteger("Idle") != 0) {
                aiNPC.GetComponent<Animator>().SetTrigger("ClearIdle");
            }
            aiNPC.GetComponent<Animator>().SetInteger("Idle", UnityEngine.Random.Range(1, 7));
        }
    }

    private void RandomizeWideIdleAnim()
    {
        m_fWifeAnimTimer = UnityEngine.Random.Range(7f, 10f);
        if (m_FakeWife.GetComponent<Animator>().GetInteger("Idle") != 0) {
            m_FakeWife.GetComponent<Animator>().SetTrigger("ClearIdle");
        }
        m_FakeWife.GetComponent<Animator>().SetInteger("Idle", UnityEngine.Random.Range(1, 7));
    }

    /// <summary>
    /// Returns last round's dancers to the drinkers with fresh 4–7 s timers and to the seat stored
    /// at the same index, then picks new dancers.
    /// </summary>
    private void SetupDancers()
    {
        //CLEAR CURRENT DANCERS
        for(int i=0;i<m_Dancers.Count;i++) {
            AINPC aiDancer = m_Dancers[i];
            aiDancer.GetComponent<Animator>().SetInteger("Dancing", 0);
            
            m_DrinkingNPCs.Add(aiDancer); //move back to drinking crowd
            m_fAnimTimers.Add(UnityEngine.Random.Range(4f, 7f));

            //for some reason player has some issues that this get moved
            aiDancer.transform.position = m_DancerReturnSeats[i].position;
            aiDancer.transform.rotation = m_DancerReturnSeats[i].rotation;

            aiDancer.transform.parent = m_DancerReturnSeats[i];
        }
        m_Dancers.Clear();
        m_DancerReturnSeats.Clear();

        if (m_DrinkingNPCs.Count > 0) {
            // Rolls 2–5, keeps at least one drinker, and caps at the dance floor spots; e.g. 4
            // drinkers and a roll of 5 give 3 dancers, and 1 drinker gives 0.
            int iTempDancersCount = UnityEngine.Random.Range(2, 6);
            if (iTempDancersCount > m_DrinkingNPCs.Count - 1) {
                iTempDancersCount = m_DrinkingNPCs.Count - 1; //shouldn't take all of them
            }
            if (iTempDancersCount > m_tDanceFloorParent.childCount) {
                iTempDancersCount = m_tDanceFloorParent.childCount;
            }
            if(iTempDancersCount < 0) {
                iTempDancersCount = 0;
            }

            int iTempFloorSeatCount = 0;
            for (int i = 0; i < iTempDancersCount; i++) {
                //take one random npc
                int iTempID = UnityEngine.Random.Range(0, m_DrinkingNPCs.Count);
                AINPC aiNPC = m_DrinkingNPCs[iTempID];
                m_Dancers.Add(aiNPC);
                m_DancerReturnSeats.Add(aiNPC.transform.parent); //to get him back at proper spot

                // Removing by reference takes out index iTempID, so removing the timer at that
                // index keeps both lists in step.
                m_DrinkingNPCs.Remove(aiNPC);
                m_fAnimTimers.RemoveAt(iTempID);

                //move him to dance floor
                Transform tDancePoint = m_tDanceFloorParent.GetChild(iTempFloorSeatCount);
                aiNPC.transform.position = tDancePoint.position;
                aiNPC.transform.rotation = tDancePoint.rotation;
                aiNPC.transform.parent = tDancePoint;

                aiNPC.GetComponent<Animator>().SetTrigger("ClearIdle");
                // Dance type is 1..m_iTopDanceAnim; with a start of 3 the first toast uses 1–3,
                // the next 1–4, up to the maximum.
                aiNPC.GetComponent<Animator>().SetInteger("Dancing", UnityEngine.Random.Range(1, m_iTopDanceAnim+1));
                //disable idle anim
                aiNPC.GetComponent<Animator>().SetInteger("Idle", 0);
                aiNPC.GetComponent<Animator>().speed = UnityEngine.Random.Range(0.8f, 1.1f); //randomize dance speed a bit

                //next point
                iTempFloorSeatCount++;
            }
        }

        m_iTopDanceAnim++;
        if(m_iTopDanceAnim > m_iMaxTopDancingParam) {
            m_iTopDanceAnim = m_iMaxTopDancingParam;
        }
    }

    /// <summary>
    /// Each toast moves the clock by m_fTimeSkipInMinutes, e.g. four toasts at 30 minutes from
    /// 12:00 reach 14:00.
    /// </summary>
    private void SkipTime()
    {
        DateTime dt = TimeController.Instance.CurrentDate;
        dt = dt.AddMinutes(m_fTimeSkipInMinutes);
        TimeController.Instance.SetCurrentDate(dt);

        Debug.Log("Current time: " + TimeController.Instance.CurrentDate);
    }

    /// <summary>
    /// When showing, a glass is shown only if it has no AINPC parent or its NPC is still drinking,
    /// so glasses of dropped guests and dancers stay hidden.
    /// </summary>
    private void ShowGlasses(bool b)
    {
        foreach(GameObject glass in m_Glasses) {
            if (b) {
                AINPC aiNPC = glass.GetComponentInParent<AINPC>();
                if(aiNPC == null || m_DrinkingNPCs.Contains(aiNPC)) { //Wife does not have anything
                    glass.SetActive(b);
                }
            } else {
                glass.SetActive(b); //hide all
            }
        }
    }

    /// <summary>
    /// Only picks the index, which may repeat; UpdateMusic crossfades toward it on each Underway
    /// frame.
    /// </summary>
    private void PlayRandomMusic()
    {
        //run to one after so it will lerp music
        m_iMusicID = UnityEngine.Random.Range(0, m_asMusicSources.Length);
    }

    /// <summary>
    /// The chosen source rises and all others fall by 2 per second, a 0.5 s crossfade from 0 to 1.
    /// Faded sources keep playing silently until ClearUp stops them.
    /// </summary>
    private void UpdateMusic()
    {
        for(int i=0;i<m_asMusicSources.Length;i++) {
            if (i == m_iMusicID) {
                if(m_asMusicSources[i].isPlaying == false) {
                    m_asMusicSources[i].Play();
                }
                if(m_asMusicSources[i].volume<1) {
                    m_asMusicSources[i].volume += Time.deltaTime * 2f; //dont listen all the song start anew
                }
            } else {
                if (m_asMusicSources[i].volume > 0) {
                    m_asMusicSources[i].volume -= Time.deltaTime * 2f;
                }
            }
        }
    }

    private void RefreshCrowdAudio()
    {
        // Counts drinkers plus dancers; dropped guests no longer count.
        int iGuestNum = m_DrinkingNPCs.Count + m_Dancers.Count;

        int iLevel = -1;
        // Fewer than 3 guests stops the crowd; 3–5 use clip 0, 6–9 clip 1, 10 or more clip 2, so
        // m_acCrowdClips needs three entries.
        if(iGuestNum >= 10) {
            iLevel = 2;
        } else if (iGuestNum >= 6) {
            iLevel = 1;
        } else if(iGuestNum >= 3) {
            iLevel = 0;
        }

        Debug.Log("Active guests "+iGuestNum+", lvl: "+iLevel);

        if(iLevel == -1) {
            m_asCrowd.Stop();
            return;
        }

        AudioClip newClip = m_acCrowdClips[iLevel];
        // The clip restarts only when the level changes, e.g. going from 7 to 6 guests keeps it
        // playing.
        if(m_asCrowd.clip != newClip) {
            m_asCrowd.clip = newClip;
            m_asCrowd.Play();
        }
    }

    [SerializeField] private Transform m_tKazekPoint;
    [SerializeField] private Transform m_tWifePoint;
    [SerializeField] private Transform m_tPriestPoint;
    [SerializeField] private Transform m_tFluffyPoint;
    [SerializeField] private Transform m_tGuestsPoint;
    [SerializeField] private Transform m_tDanceFloorParent;
    [SerializeField] private Transform m_tMarkersParent;
    [SerializeField] private CanvasGroup m_Blackness;
    [SerializeField] private GameObject m_SkipHint;
    /// <summary>
    /// Default used when no NPC reports being engaged.
    /// </summary>
    private string m_sWifeBufferName = "Helen_Moonshiner";
    private bool m_bWifeDrinks = true;
    [SerializeField] private GameObject m_GlassPrefab;
    [SerializeField] private GameObject[] m_Wives;
    [Tooltip("NPCs with relations lower than this won't show up")]
    [SerializeField] private int m_iMinRelationsToCome;
    [SerializeField] private GameObject m_FluffyPrefab;
    [SerializeField] private GameObject m_FluffyDeadPrefab;
    private AIFluffy m_AIFluffy;
    private GameObject m_FluffyActor; //instantiated

    [Header("Reception")]
    [SerializeField] private int m_iStartHour = 12;
    [SerializeField] private int m_iPartyOverHour = 22;

    [SerializeField] private RuntimeAnimatorController m_GuestAnimatorController;

    private NPCDelayedBuffer m_NPCBuffer;

    private GameObject m_FakeWife; //choosed options among other NPCs
    private AINPC m_WifeNPC;
    private float m_fWifeAnimTimer = 0;

    private List<AINPC> m_AllNPCs = new List<AINPC>();
    private List<RuntimeAnimatorController> m_NPCAnimControllers = new List<RuntimeAnimatorController>();
    private List<AINPC> m_DrinkingNPCs = new List<AINPC>();
    private List<float> m_fAnimTimers = new List<float>();

    private List<GameObject> m_Glasses = new List<GameObject>();
    private List<Ingredient> m_PresentsFromGuests = new List<Ingredient>();

    /// <summary>
    /// Suffix of the next WeddingToast_ text key.
    /// </summary>
    private int m_iToastTextID = 1;
    private enum ToastPhase
    {
        Idle = 0,
        Toasting,
        FadingOut,
        FadingIn,
        _MAX
    }
    private ToastPhase m_iToastPhase = ToastPhase.Idle;
    private int m_iGuestID = 0;
    private float m_fPresentsDelay = 0;

    [SerializeField] private int m_iStartTopDancingParam = 3; //3 is zorba, the best
    [SerializeField] private int m_iMaxTopDancingParam = 10;
    /// <summary>
    /// Overwritten from m_iStartTopDancingParam in Prepare.
    /// </summary>
    private int m_iTopDanceAnim = 3;
    private List<AINPC> m_Dancers = new List<AINPC>();
    private List<Transform> m_DancerReturnSeats = new List<Transform>();

    [SerializeField] private float m_fTimeSkipInMinutes = 30;
    [SerializeField] private Ingredient[] m_GuestPresentsPool;

    [SerializeField] private float m_fDrunkLevelPerToast = 0.1f;

    [Header("Audio")]
    [SerializeField] private AudioSource[] m_asMusicSources;
    /// <summary>
    /// Index into m_asMusicSources of the track UpdateMusic fades in.
    /// </summary>
    private int m_iMusicID = 0;
    [SerializeField] private AudioClip[] m_acCrowdClips;
    [SerializeField] private AudioSource m_asCrowd;
}
