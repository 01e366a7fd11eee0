using UnityEngine;

public class BarCustomer : MonoBehaviour
{
	
	//! General state and action
	public enum Mood
	{
		FoodAndDrink,
		Gaming,
		Dancing,
		//
		_MAX
	}

	public enum Phase
	{
		JustArrived,
		ByTheBar,
		InQueue,
		GoingToMySeat,
		Seated,
		GettingUp,
		GoingToMyGame,
		GoingToMyDance,
		Gaming,
		Dancing,
		PlayingWithPlayer,
		Leaving,
		//
		_MAX
	}
	private Phase   m_iPhase = Phase.JustArrived;
	private Mood    m_iMood  = Mood.FoodAndDrink;
	public int      GambleMoney {get;set;} = 100;
	private float   m_fDecisionTimer = 0f;
	private float   m_fAnimTimer     = 0f;
	private int     m_iCycles         = 0;                            // Counter for things like how long it took us to get a drink or how long we have to sit, etc
	//
	private bool    m_bAlreadyReordered = false;                  // Can they reorder (wait longer)
	private int     m_iBarRepChangeOnLeave = 0;                   // Different phases want to change reputation on leaving, but we want do all of the operations on leaving, so this is just to store temporarily how much we want to change before we leave
	//
	private int m_iConsumptionCycles     = 5;                           // How long this customer sits idle before making the next consumption, in decision cycles
	private int m_iGamingCycles          = 5;                           // How long this customer will keep on a seat in gaming mode
	private int m_iGamingAttempts		 = 0;							// Number of attempts this guy has made to get to a gaming seat
	private int m_iDancingCycles         = 5;                           // How long this customer will keep on a seat in dancing mode
	private int m_iDanceChangeCycles     = 5;                           // How often we change dance animation
	private int m_iAnnoyedWithWaitingCycles = 60;					// How long can customer wait before somebody takes them to their seat, or take an order, before they get annoyed.
	//
	private Vector3 m_vTargetTrayPos = Vector3.zero;                // Where should this custies order tray go, set only if he carries one
	private float   m_fButtHeightY   = 1f;							// Pelvis to foot distance
	//
	private static float ms_fDestinationReachDist = 1f;				// How close does this NPC has to get to the transform to be considered at destination ?

	//! Data
	private string m_sSeatName      = "null";						// For loading only
	private int    m_iFurnitureSaveID = -1;       					// For loading only

	//! Components
	private BarManager m_BM  = null;
	private RuntimeAnimatorController m_myAC  = null;				// My animation controller
	private Transform m_tBoneForearmL         = null;               // Left arm bone, in the future -> IKController
	private Transform m_tBoneForearmR         = null;               // Right arm bone, in the future -> IKController
	private Transform m_tPelvis         	  = null;               // Pelvis bone
	private Transform m_tFootR        	      = null;               // Foot bone
	private CustomAIPath m_CustomAIPath		  = null;				// Pathfinding to target
	//
	public AINPC         		NPC		      { get; set; }			// Link back to NPC
	public Transform	 		CurrentTransform   { get; set; }			// Patrol point I took, I need it to turn -IsBlocked- off, restoring it later.
	public BarOrderTray  		OrderTray  	  { get; set; } = null;	// Final destination, and final target	
	public FurnitureSeat 		MySeat 	      { get; set; } = null;	// My seat 

	//! Unity
	private void Awake()
	{
		// The decision interval is randomised between 0.7 and 1.3 seconds so customers do not all
		// decide on the same frame. Random.Range with ints excludes the maximum, so consumption is
		// 30 to 49 cycles.
		m_fDecisionTimer           = Random.Range(0.7f,1.3f);
		m_iConsumptionCycles       = Random.Range(30,50);
		m_iGamingCycles            = Random.Range(60,100);
		m_iDancingCycles           = Random.Range(60,100);
		m_iDanceChangeCycles       = Random.Range(6,12);
		m_iAnnoyedWithWaitingCycles = Random.Range(60,80);
		//
		m_iMood  = Mood.FoodAndDrink;

		// Cache for IK look up
		m_tBoneForearmL            = Utils.FindTransform(transform,"lowerarm_l");
		m_tBoneForearmR            = Utils.FindTransform(transform,"lowerarm_r");
		m_tPelvis         		   = Utils.FindTransform(transform,"pelvis");
		m_tFootR        			   = Utils.FindTransform(transform,"foot_r");

		//
		m_iPhase  = Phase.JustArrived;
	}
	private void Update()
	{
		// Wait until BarManager.Setup had run, it's the last one.
		if (!(m_BM.SetupDone)) return;

		//! Decision cycles
		m_fDecisionTimer -= Time.deltaTime;
		if (m_fDecisionTimer <= 0f) 
		{
			// Any mode other than Normal uses the time-lapse logic, which teleports with SetAt and
			// settles each phase in a single decision instead of walking and counting cycles.
			if (TimeController.Instance.TimePassMode != TimePassMode.Normal) 
			{
				OnTimeLapseDecision();
			}
			else 
			{
				OnDecision();
			}
		}

		//
		if (IsPhase(Phase.Seated) || IsPhase(Phase.Gaming) || IsPhase(Phase.Dancing)) 
		{
			// Precisely place us at our seat
			if (MySeat) 
			{
				// The target is lowered by the pelvis-to-foot height that LateUpdate measured in
				// the previous frame. This way the pelvis, not the feet, lands on the sit point.
				NPC.transform.position      = Vector3.MoveTowards(NPC.transform.position,MySeat.SitPointNPC.position + (Vector3.down * m_fButtHeightY),Time.deltaTime * 2f);
				NPC.transform.forward       = Vector3.MoveTowards(NPC.transform.forward,MySeat.SitPointNPC.forward,Time.deltaTime * 2f);
				//
				if (IsPhase(Phase.Seated) && OrderTray) 
				{
					OrderTray.transform.position = Vector3.MoveTowards(OrderTray.transform.position,MySeat.TablePoint.position,Time.deltaTime * 2f);			
					OrderTray.transform.forward  = Vector3.MoveTowards(OrderTray.transform.forward,-MySeat.TablePoint.forward,Time.deltaTime * 2f);			
				}
			} 

			// Anim timer
			if (!IsPhase(Phase.Dancing)) 
			{
				m_fAnimTimer -= Time.deltaTime;
				if (m_fAnimTimer <= 0f) 
				{
					RandomizeSitting();
				}
			}

			
		}
		else if (IsPhase(Phase.GettingUp)) 
		{	
			// Move towards getting up point
			if (MySeat) 
			{
				NPC.transform.position = Vector3.MoveTowards(
					NPC.transform.position,
					MySeat.EntryPoint.position,
					Time.deltaTime * 2f);
				//
				NPC.transform.forward = Vector3.MoveTowards(
					NPC.transform.forward,
					-MySeat.EntryPoint.forward,
					Time.deltaTime * 2f);
			} 
			else 
			{ // Should not happen !
				return;
			}
		}
		else if (IsPhase(Phase.GoingToMySeat)) 
		{
			if (OrderTray) 
			{
				// The tray is held 0.4 units in front of the NPC, 0.1 above the left forearm.
				m_vTargetTrayPos = NPC.transform.position + (NPC.transform.forward * 0.4f);
				m_vTargetTrayPos.y = m_tBoneForearmL.position.y + 0.1f;
				OrderTray.transform.position = Vector3.MoveTowards(OrderTray.transform.position,m_vTargetTrayPos,Time.deltaTime * 2f);
			}
		}
	}

	private void LateUpdate()
	{
		// This is reset to zero every frame and only measured while Seated or Gaming. In other
		// phases, such as Dancing, the body is placed with its feet on the sit point.
		m_fButtHeightY = 0f;
		if (IsPhase(Phase.GoingToMySeat))
		{ 
			if (OrderTray)
			{
				// Both forearms are overwritten after animation each frame so the arms hold the
				// tray level in front while walking to the seat.
				m_tBoneForearmL.rotation = m_tBoneForearmR.rotation = Quaternion.LookRotation(NPC.transform.up,NPC.transform.forward);
			}				
		}
		else if (IsPhase(Phase.Seated) || IsPhase(Phase.Gaming))
		{
			m_fButtHeightY = m_tPelvis.position.y - m_tFootR.position.y - 0.05f;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		DoorNoPhysics door = collision.collider.GetComponent<DoorNoPhysics>();
		if (door!=null)  // If it's a door open it
		{
			door.ExternalOpen(transform);
			door.AutoCloseIn(2f);
		}	
	}

	//! Phase
	public bool IsPhase(Phase p)
	{
		return (m_iPhase == p);
	}

	//! Location
	private bool IsAt(Transform t, float fReachDist)
	{ 
		float fDist = Vector3.Distance(t.position,NPC.transform.position);
		// This draws a debug line on each distance check. It stays for 1 second and only shows in
		// the editor or development builds.
		Debug.DrawLine(t.position,NPC.transform.position,Color.magenta,1f);
		return (fDist < fReachDist);
	}

	// Lights out
	public void OnBarLightsOff()
	{
		switch (m_iPhase)
		{
			case Phase.JustArrived:
				m_BM.OnCustomerLeaving(this,false);
				break;

			case Phase.ByTheBar:
			case Phase.InQueue:
			case Phase.GoingToMySeat:
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerLightsOut,"Bar_LightsOut");
				m_BM.OnCustomerLeaving(this,false);
				break;

			case Phase.Seated:
			case Phase.Gaming:
			case Phase.Dancing:
				SetPhase(Phase.GettingUp);
				break;

			case Phase.GoingToMyGame:
			case Phase.GoingToMyDance:
				// Customers heading to a game or dance have already been fed, so they leave with
				// their saved-up reputation rather than the lights-out penalty.
				m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
				m_BM.OnCustomerLeaving(this,false);
				break;
		}
	}

	//! Normal decision making 
	private void OnDecision()
	{
		// Reset decision cycle timer
		m_fDecisionTimer = Random.Range(0.7f,1.3f);

		//
		if (m_iPhase == Phase.JustArrived)
		{ 
			//
			if (!(m_BM.Opened && m_BM.MasterPowerOn)) 
			{ // Bar is closed, no reputation change, he came in to have a drink for fun
				m_BM.OnCustomerLeaving(this,false);
				return;
			}

			//
			Transform BarSpot = null;
			// Spot type is known only from the transform name, so bar spots and queue spots must
			// keep "ByTheBar" and "Queue" in their names.
			if (CurrentTransform != null && CurrentTransform.name.Contains("ByTheBar")) 
			{ // We already have a spot by the bar
				BarSpot = CurrentTransform;
			}
			else 
			{ // Get new free spot
				BarSpot = m_BM.GetFreeBarSpot();
			}
			//
			if (BarSpot != null) 
			{ // There is a free bar spot, take it !
				MoveTo(BarSpot);
				// Arrival is only checked on the next decision cycle, which is roughly once per
				// second.
				if (IsAt(BarSpot,ms_fDestinationReachDist))
				{
					SetPhase(Phase.ByTheBar);
				}
			}
			else 
			{ // Deal with the fee queue
				Transform QueueSpot = null;
				if (CurrentTransform != null && CurrentTransform.name.Contains("Queue"))
				{
					QueueSpot = CurrentTransform;
				}
				else 
				{
					QueueSpot = m_BM.GetFeeQueueSpot();
				}
				//
				if (QueueSpot != null) 
				{
					MoveTo(QueueSpot);
					if (IsAt(QueueSpot,ms_fDestinationReachDist))
					{
						SetPhase(Phase.InQueue);
					}
				}
			}
		}
		else if (m_iPhase == Phase.InQueue) 
		{
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnCustomerLeaving(this,false);
				return;
			}
			//
			Transform BarSpot = null;
			if (CurrentTransform != null && CurrentTransform.name.Contains("ByTheBar")) 
			{ // We already have a spot by the bar
				BarSpot = CurrentTransform;
			}
			else 
			{ // Get new free spot
				BarSpot = m_BM.GetFreeBarSpot();
			}
			//
			if (BarSpot != null)  
			{ // There is a free bar spot, take it !
				MoveTo(BarSpot);
				if (IsAt(BarSpot,ms_fDestinationReachDist))
				{
					SetPhase(Phase.ByTheBar);
				}
			}
		}
		else if (m_iPhase == Phase.ByTheBar) 
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerLightsOut,"Bar_LightsOut");
				m_BM.OnCustomerLeaving(this,false); 
				return;
			}

			// What !?
			if (AmIBeingServedRightNow()) 
			{
				// The wait counter is frozen while the order tray GUI is open for this customer.
				return;
			}

			// How long do we have to sit and wait for our drink ?
			++m_iCycles;
			if (m_iCycles >= m_iAnnoyedWithWaitingCycles) 
			{ // If we waited too long, we leave

				//
				string tGotMadBecauseLine = "Bar_TooSlow_" + Random.Range(1, 4);

				NPC.SpeakAblity.Speak(LocalizedTexts.Get(tGotMadBecauseLine)); // "Too slow !"
				NPC.SpeakAblity.SnarlRandomly();
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerWaitingTooLong, tGotMadBecauseLine);
				m_BM.OnCustomerLeaving(this,false); // We had no beer ! Bee-, bye, cruel world of booze.
				return;
			}
		}
		else if (m_iPhase == Phase.GoingToMySeat)  
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerLightsOut,"Bar_LightsOut");
				m_BM.OnCustomerLeaving(this,false); 
				return;
			}

			//
			if (!MySeat) 
			{ // We don't have s seat yet, get one
				FurnitureSeat seat = m_BM.GetFreeSeat(FurnishingItem.UseMode.Table);
				if (seat != null) 
				{ // We got a seat ! Be happy
					MySeat = seat;
					MySeat.CurrentUser = gameObject;
					MoveTo(MySeat.EntryPoint);
				}
				else 
				{ // No seat, start the timer around here !
					string tLine = LocalizedTexts.Get("Bar_NoSeatForCustomer_" + Random.Range(1,4)); // "Holy moly, where am I going to sit then !?"
					NPC.SpeakAblity.Speak(tLine);
					++m_iCycles;
					// This compares the no-seat wait count with m_iAnnoyedWithWaitingCycles.
					if (m_iCycles >= m_iAnnoyedWithWaitingCycles) 
					{ // We waited too long, quit it
						//
						string tGotMadBecauseLine = "Bar_TooSlow_" + Random.Range(1, 4);
						
						NPC.SpeakAblity.Speak(LocalizedTexts.Get(tGotMadBecauseLine)); // "Too slow !"
						NPC.SpeakAblity.SnarlRandomly();
						m_BM.OnReputationChange(this,BarManager.ms_iRepPerWaitingTooLong,tGotMadBecauseLine);
						m_BM.OnCustomerLeaving(this,false);
						return;
					}
				}
			} 
			else 
			{ // Check if we are at our seat
				if (IsAt(MySeat.EntryPoint,ms_fDestinationReachDist)) 
				{
					SetPhase(Phase.Seated);
					return;
				} 
				else  
				{
					// CurrentTransform is only null when no move has been issued yet. Otherwise
					// the pending path request is left to run.
					if (CurrentTransform == null) 
					{
						MoveTo(MySeat.EntryPoint);
					}

					// Check if we got stuck in the way, if so, release the seat we are holding onto
					m_iCycles++;
					// A decision runs about once per second on average, so 120 cycles is roughly
					// two minutes. After that the seat is released and a new one is requested.
					if (m_iCycles > 120) // Logic timer, 2 minutes
					{
						if (MySeat != null) 
						{
							MySeat.Release();
							MySeat = null;
						}
						m_iCycles = 0;
					}
				}
			}
		}
		else if (m_iPhase == Phase.Seated) 
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerLightsOut,"Bar_LightsOut");
				m_BM.OnCustomerLeaving(this,false); 
				return;
			}

			//
			++m_iCycles;
			if (m_iCycles >= m_iConsumptionCycles) 
			{ // It's time to make a consumption
				m_iCycles = 0;
				// OrderTray must exist here. It is set when the order is served, and Seated is
				// only reached afterwards, or restored from a save.
				OrderTray.OnConsumption();

				if (OrderTray.OrderCount == 0) 
				{ // Finish food and drink, is done
					SetPhase(Phase.GettingUp);
				}

				//
				MakeRandomSound();
			}
		}
		else if (m_iPhase == Phase.GettingUp) 
		{
			// Do we need to wait for the exact location
			if (MySeat == null || IsAt(MySeat.EntryPoint,0.2f))
			{ // Release our seat
				if (MySeat != null) 
				{
					MySeat.Release();
					MySeat = null;
				}

				// Do we want to Game or Dance now, or just quit
				if (!(NPC.IsChild) && m_iMood == Mood.FoodAndDrink && m_BM.Opened && m_BM.MasterPowerOn) 
				{
					m_iMood = Mood.Gaming;
					SetPhase(Phase.GoingToMyGame);
				}
				else if (m_iMood == Mood.Gaming) 
				{
					if (m_BM.IsDancingAvailable()) 
					{
						m_iMood = Mood.Dancing;
						SetPhase(Phase.GoingToMyDance);
					} 
					else 
					{ // OK, we thought we wanted to dance, but there is no space available right now... Leave, just say bye
						m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
						m_BM.OnCustomerLeaving(this,false);
					}
				}
				else 
				{ // Give tip, say bye
					m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
					m_BM.OnCustomerLeaving(this,false);
				}
			}
		}
		else if (m_iPhase == Phase.GoingToMyGame || m_iPhase == Phase.GoingToMyDance) 
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
				m_BM.OnCustomerLeaving(this,false); 
				return;
			}

			//
			if (!MySeat) 
			{ // We don't have s seat yet, get one
				FurnitureSeat seat = null;
				if (m_iPhase == Phase.GoingToMyGame) 
				{
					seat = m_BM.GetFreeSeat(FurnishingItem.UseMode.GameStation);
				}
				else if (m_iPhase == Phase.GoingToMyDance) 
				{
					seat = m_BM.GetFreeSeat(FurnishingItem.UseMode.DanceFloor);
				}

				//
				if (seat != null) 
				{ // We got a seat ! Be happy
					MySeat = seat;
					MySeat.CurrentUser = gameObject;
					MoveTo(MySeat.EntryPoint);
				}
				else  
				{ // No available seat, left, say bye
					m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
					m_BM.OnCustomerLeaving(this,false);
				}
			} 
			else 
			{ // Check if we are at our seat
				if (IsAt(MySeat.EntryPoint,ms_fDestinationReachDist)) 
				{
					if (m_iPhase == Phase.GoingToMyGame) SetPhase(Phase.Gaming);
					else SetPhase(Phase.Dancing);
					return;
				}
				else  
				{
					if (CurrentTransform == null) 
					{
						MoveTo(MySeat.EntryPoint);
					}

					// Check if we got stuck in the way, if so, release the seat we are holding onto
					m_iCycles++;
					if (m_iCycles > 120) // Logic timer, 2 minutes
					{
						if (MySeat != null) 
						{
							MySeat.Release();
							MySeat = null;
						}
						m_iCycles = 0;
					}
				}
			}
		}
		else if (m_iPhase == Phase.Gaming) 
		{
			//
			++m_iCycles;
			// No quitting while the minigame setup GUI is open. Gambling money below 100 also ends
			// the game.
			if (!IsMinigameBeingSetRightNow() && (m_iCycles >= m_iGamingCycles || GambleMoney < 100))  
			{ // We either have to quit the game or the game is out of money
				m_iGamingAttempts++;
				// Up to two tries to find an opponent next to us. The third try gets up.
				if (m_iGamingAttempts > 2 || !(m_BM.MasterPowerOn))
				{ // If the game we have been playing is busy, give up
					SetPhase(Phase.GettingUp);
				}
				else 
				{ // Try to fix it
					GameObject uOtherCon = MySeat.GetComponentInParent<FurnishingItem>().GetAnyOtherSeatUser(gameObject);
					if (uOtherCon && uOtherCon.GetComponent<BarCustomer>() != null)   // A customer on the seat next to us is playing, perhaps we can play with him ?
					{
						m_BM.OnGameProvisionFromCustomer(this);   // Ask BarManager for possible fix
					}
				}
				
				//
				MakeRandomSound();
			}
		}
		else if (m_iPhase == Phase.Dancing) 
		{
			++m_iCycles;
			if (m_iCycles >= m_iDancingCycles || !(m_BM.IsDancingAvailable())) 
			{ // We are stuffed of dancing
				SetPhase(Phase.GettingUp);
			}

			//
			--m_iDanceChangeCycles;
			// The dance animation changes every 6 to 11 decision cycles.
			if (m_iDanceChangeCycles <= 0) 
			{
				RandomizeDance();
			}
		}
		else if (m_iPhase == Phase.Leaving) 
		{
			//
			if (IsAt(CurrentTransform,ms_fDestinationReachDist)) 
			{ // Destroy us
				Restore();
				// Only this component is destroyed. The NPC object was deactivated and returned to
				// the pool in Restore.
				Destroy(this); // We are done, the NPC and all his sub tasks have been returned to the pool
			}
		}
	}

	// Time pass mode decision making 
	private void OnTimeLapseDecision()
	{
		m_fDecisionTimer = Random.Range(0.7f,1.3f);
		
		//
		if (m_iPhase == Phase.JustArrived)
		{ 
			//
			if (!(m_BM.Opened && m_BM.MasterPowerOn)) 
			{ // Bar is closed, no reputation change, he came in to have a drink for fun
				m_BM.OnCustomerLeaving(this,true);
				return;
			}
			
			//
			Transform BarSpot = null;
			if (CurrentTransform != null && CurrentTransform.name.Contains("ByTheBar")) 
			{ // We already have a spot by the bar
				BarSpot = CurrentTransform;
			}
			else 
			{
				BarSpot = m_BM.GetFreeBarSpot();
			}
			//
			if (BarSpot != null) 
			{ // There is a free bar spot, take it !
				SetAt(BarSpot);
				SetPhase(Phase.ByTheBar);
			}
			else 
			{ // Deal with the fee queue
				Transform QueueSpot = null;
				if (CurrentTransform != null && CurrentTransform.name.Contains("Queue"))
				{
					QueueSpot = CurrentTransform;
				}
				else 
				{
					QueueSpot = m_BM.GetFeeQueueSpot();
				}
				//
				if (QueueSpot != null) 
				{
					SetAt(QueueSpot);
					SetPhase(Phase.InQueue);
				}
			}
		}
		else if (m_iPhase == Phase.InQueue) 
		{
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerLightsOut,"Bar_LightsOut"); 
				m_BM.OnCustomerLeaving(this,true);
				return;
			}
			//
			Transform BarSpot = null;
			if (CurrentTransform != null && CurrentTransform.name.Contains("ByTheBar")) 
			{ // We already have a spot by the bar
				BarSpot = CurrentTransform;
			}
			else 
			{ // Get new free spot
				BarSpot = m_BM.GetFreeBarSpot();
			}
			//
			if (BarSpot != null)  
			{ // There is a free bar spot, take it !
				SetAt(BarSpot);
				SetPhase(Phase.ByTheBar);
			}
		}
		else if (m_iPhase == Phase.ByTheBar) 
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerLightsOut,"Bar_LightsOut");
				m_BM.OnCustomerLeaving(this,true); 
				return;
			}

			// In time-lapse, a customer by the bar is never served. They leave at the first
			// decision with the too-slow penalty.
			string tGotMadBecauseLine = "Bar_TooSlow_" + Random.Range(1, 4);
			m_BM.OnReputationChange(this,BarManager.ms_iRepPerWaitingTooLong,tGotMadBecauseLine);
			m_BM.OnCustomerLeaving(this,true);
		}
		else if (m_iPhase == Phase.GoingToMySeat)  
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,BarManager.ms_iRepPerLightsOut,"Bar_LightsOut");
				m_BM.OnCustomerLeaving(this,true); 
				return;
			}

			//
			if (!MySeat) // We don't have s seat yet, get one
			{ 
				FurnitureSeat seat = m_BM.GetFreeSeat(FurnishingItem.UseMode.Table);
				if (seat != null) // We got a seat ! Be happy
				{ 
					MySeat = seat;
					MySeat.CurrentUser = gameObject;
					SetAt(MySeat.EntryPoint);
					SetPhase(Phase.Seated);
				}
				else 
				{ // No seat, leave
					string tGotMadBecauseLine = "Bar_TooSlow_" + Random.Range(1, 4);
					m_BM.OnReputationChange(this,BarManager.ms_iRepPerWaitingTooLong,tGotMadBecauseLine);
					m_BM.OnCustomerLeaving(this,true);
				}
			} 
			else 
			{
				if (CurrentTransform == null) // If assigned seat and no transform, something is wrong
				{ 
					SetAt(MySeat.EntryPoint);
					SetPhase(Phase.Seated);
				}
			}
		}
		else if (m_iPhase == Phase.Seated) 
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				// In time-lapse, a power cut while seated makes the customer get up, so the
				// saved-up reputation still applies, instead of paying the lights-out penalty.
				SetPhase(Phase.GettingUp);
				return;
			}

			//
			OrderTray.OnConsumption();

			if (OrderTray.OrderCount == 0) 
			{ // Finish food and drink, is done
				SetPhase(Phase.GettingUp);
				return;
			}		
		}
		else if (m_iPhase == Phase.GettingUp) 
		{
			// Do we need to wait for the exact location
			if (MySeat == null || IsAt(MySeat.EntryPoint,0.2f))
			{ // Release our seat
				if (MySeat != null) 
				{
					MySeat.Release();
					MySeat = null;
				}

				// Do we want to Game or Dance now, or just quit
				if (!(NPC.IsChild) && m_iMood == Mood.FoodAndDrink && m_BM.Opened && m_BM.MasterPowerOn) 
				{
					m_iMood = Mood.Gaming;
					SetPhase(Phase.GoingToMyGame);
				}
				else if (m_iMood == Mood.Gaming) 
				{
					if (m_BM.IsDancingAvailable()) 
					{
						m_iMood = Mood.Dancing;
						SetPhase(Phase.GoingToMyDance);
					} 
					else 
					{ // We thought we wanted to dance, but there is no space available right now... Leave, just say bye
						m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
						m_BM.OnCustomerLeaving(this,true);
					}
				}
				else 
				{ // Give tip, say bye
					m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
					m_BM.OnCustomerLeaving(this,true);
				}
			}
		}
		else if (m_iPhase == Phase.GoingToMyGame || m_iPhase == Phase.GoingToMyDance) 
		{
			//
			if (!(m_BM.MasterPowerOn)) 
			{
				m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
				m_BM.OnCustomerLeaving(this,true); 
				return;
			}

			//
			if (!MySeat) // We don't have s seat yet, get one
			{ 
				FurnitureSeat seat = null;
				if (m_iPhase == Phase.GoingToMyGame) 
				{
					seat = m_BM.GetFreeSeat(FurnishingItem.UseMode.GameStation);
				}
				else if (m_iPhase == Phase.GoingToMyDance) 
				{
					seat = m_BM.GetFreeSeat(FurnishingItem.UseMode.DanceFloor);
				}
				
				//
				if (seat != null) // We got a seat ! Be happy
				{
					MySeat = seat;
					MySeat.CurrentUser = gameObject;
					SetAt(MySeat.EntryPoint);
					if (m_iPhase == Phase.GoingToMyGame) SetPhase(Phase.Gaming);
					else SetPhase(Phase.Dancing);
				}
				else  
				{ // No available seat, left, say bye
					m_BM.OnReputationChange(this,m_iBarRepChangeOnLeave,"");
					m_BM.OnCustomerLeaving(this,true);
				}
			} 
			else 
			{
				if (CurrentTransform == null) // If assigned seat and no transform, something is wrong
				{ 
					SetAt(MySeat.EntryPoint);
					if (m_iPhase == Phase.GoingToMyGame) SetPhase(Phase.Gaming); 
					else SetPhase(Phase.Dancing);
				}
			}
		}
		else if (m_iPhase == Phase.Gaming) 
		{
			//
			++m_iGamingAttempts;
			if (m_iGamingAttempts > 2 || !(m_BM.MasterPowerOn))
			{ // If the game we have been playing is busy, give up
				SetPhase(Phase.GettingUp);
				return;
			}
			
			// Do we have someone next to us that we can play against ?
			GameObject uOtherCon = MySeat.GetComponentInParent<FurnishingItem>().GetAnyOtherSeatUser(gameObject);
			if (uOtherCon && uOtherCon.GetComponent<BarCustomer>() != null)   // A customer on the seat next to us is playing, perhaps we can play with him ?
			{
				m_BM.OnGameProvisionFromCustomer(this);   // Ask BarManager for possible fix
				return;
			} 
		}
		else if (m_iPhase == Phase.Dancing) 
		{
			SetPhase(Phase.GettingUp);
		}
		else if (m_iPhase == Phase.Leaving) 
		{ // Destroy us
			// Teleports to the exit first, so the pool gets the NPC at its exit point.
			SetAt(CurrentTransform);
			Restore();
			Destroy(this); // We are done, the NPC and all his sub tasks have been returned to the pool
		} 
	}

	//! Sound
	private void MakeRandomSound ()
	{ 
		if (m_iPhase == Phase.Seated) 
		{
			if (Utils.Chance(50)) 
			{ // Slam the drink
				OrderTray.MakeRandomSound();
			}
			else 
			{ // Mumble something out there
				NPC.SpeakAblity.MumbleRandomly(true);
			}
		}
	}

	//! Animations
	public void ClearAnims()
	{ 
		NPC.Animator.SetTrigger("ClearDancing");
		NPC.Animator.SetInteger("Dancing",0);
		NPC.Animator.SetTrigger("ClearIdle");
		NPC.Animator.SetInteger("Idle",0);
	}
	private void RandomizeDance()
	{ 
		m_iDanceChangeCycles = Random.Range(6,12);
		NPC.Animator.SetTrigger("ClearDancing");
		// The integer Random.Range excludes the maximum, so this picks dance clips 1 to 10. The
		// sitting idle below picks 1 to 6.
		NPC.Animator.SetInteger("Dancing",Random.Range(1,11));
		NPC.Animator.SetInteger("Idle",0);
	}
	private void RandomizeSitting()
	{ 
		m_fAnimTimer = Random.Range(4f,8f);
		NPC.Animator.SetTrigger("ClearIdle");
		NPC.Animator.SetInteger("Idle",Random.Range(1,7));
	}

	//! Phase
	public void SetPhase(Phase p)
	{
		m_iPhase = p;
		m_iCycles = 0;

		Debug.Log(NPC.name + " -> " + p);

		// Obstacle
		if (m_iPhase == Phase.ByTheBar) 
		{
			if (!SaveFileManager.IsLoading) 
			{
				m_BM.OnCustomerAtTheBar(this);  // Call bar manager, to give this guy a drink of his choice.
			}
			SetCurrentTransformNMC(true);
		}
		else 
		{
			SetCurrentTransformNMC(false);
		}

		//
		if (IsPhase(Phase.Seated) || IsPhase(Phase.Gaming) || IsPhase(Phase.PlayingWithPlayer) || IsPhase(Phase.Dancing))
		{
			// Seated, gaming, playing and dancing hand the body over to the guest animator.
			// Navigation, collider and physics are turned off so the pose is not disturbed.
			NPC.Animator.runtimeAnimatorController = m_BM.m_GuestAnimatorController;

			// Disable navmesh AI
			NPC.enabled = false;

			// May need to force teleporter
			m_CustomAIPath.enabled = false;

			// Also disable collider and RB for collision
			NPC.GetComponent<Collider>().enabled = false;
			NPC.GetComponent<Rigidbody>().isKinematic = true;

			if (!IsPhase(Phase.PlayingWithPlayer)) // Player buddies in a game mode keep their current animation
			{
				if (m_iPhase == Phase.Dancing) 
				{
					RandomizeDance();
				}
				else 
				{
					RandomizeSitting();
				}
			}
		}
		else if (m_iPhase == Phase.GettingUp) 
		{
			ClearAnims();

			if (m_myAC != null) 
			{
				this.NPC.Animator.runtimeAnimatorController = m_myAC;
			}

			if (MySeat != null) 
			{
				// The seat is released but MySeat is kept. GettingUp still walks to its EntryPoint
				// and clears it once there.
				MySeat.Release();
			}
		}
		else 
		{
			ClearAnims();

			// Renable navmesh AI
			NPC.GetComponent<AINPC>().enabled = true;

			// May need to restore teleporter
			m_CustomAIPath.enabled = true;

			// RB and collider back up
			NPC.GetComponent<Collider>().enabled = true;
			NPC.GetComponent<Rigidbody>().isKinematic = false;

			//! If we got up and want to go to our game / dance machine, we could release our seat here :)
			if (m_iPhase == Phase.GoingToMyGame)
			{
				if (MySeat != null)   
				{
					MySeat.Release();
					MySeat = null;
				}
			}
		}


		//! Clean up
		if (m_iPhase == Phase.GoingToMyGame || m_iPhase == Phase.GoingToMyDance || m_iPhase == Phase.GettingUp) 
		{
			if (OrderTray) 
			{
				OrderTray.Kill();
				OrderTray = null;
			}
		}
	}

	//! Setup and Restore
	public void Setup(AINPC npc)
	{
		NPC = npc;
		NPC.SetUpSelfComponents();

		m_BM = BarManager.Instance;
		// The NPC's own animator controller is kept so Restore and GettingUp can swap it back
		// after the guest controller has been used.
		m_myAC = NPC.Animator.runtimeAnimatorController;

		NPC.gameObject.SetActive(true);
		// Setup must run before Update, because Update reads m_BM, which is only assigned here.
		NPC.SpecialState = AINPC.SpecialStates.AtTheBar; // Mark as away from game to prevent radius other from seeing us :)
		NPC.SetBlockTurningOff = true;

		//
		GambleMoney = 100 + (NPC.MinBarReputationToCome-1) * 200;

		//
		m_CustomAIPath = NPC.gameObject.GetComponent<CustomAIPath>();
		NPC.GetComponent<NPCLookAtPlayer>().SetMode(NPCLookAtPlayer.Mode.GlanceAtPlayer);

		// Notify shop, if needed
		if ((NPC.Shop != null) && (NPC.Shop.IsSetup())) 
		{
			ShopSetup setup = NPC.Shop.GetSetup();
			if (setup != null) 
			{
				setup.OnNPCAtTheBar(true);
			}
		}
	}
	private void Restore()
	{
		//
		CurrentTransform = null;

		// Return the original animator controller
		if (m_myAC != null) 
		{
			NPC.Animator.runtimeAnimatorController = m_myAC;
		}

		// Set the NPC back to normal
		NPC.SpecialState = AINPC.SpecialStates.WalkAround;
		NPC.SetBlockTurningOff = false;
		NPC.Animator.speed = 1f;
		NPC.GetComponent<NPCLookAtPlayer>().SetMode(NPCLookAtPlayer.Mode.FacePlayer);
		NPC.gameObject.SetActive(false);	

		// There is still a possibility someone else had tried to register the NPC for removal, if so, they will have to check if IsInTheScene() to do their processing.
		NPCDelayedBuffer.Instance.ReturnNPC(NPC.gameObject);

		// Notify shop, if needed
		if ((NPC.Shop != null) && (NPC.Shop.IsSetup())) 
		{
			ShopSetup setup = NPC.Shop.GetSetup();
			if (setup != null) 
			{
				setup.OnNPCAtTheBar(false);
			}
		}
	}

	//! Navmesh cut at the current spot
	private void SetCurrentTransformNMC(bool b)
	{ 
		// This does nothing when there is no current transform or the transform has no NavmeshCut.
		if (CurrentTransform) 
		{ // Set NMC
			Pathfinding.NavmeshCut nmc = CurrentTransform.GetComponent<Pathfinding.NavmeshCut>();
			if (nmc) 
			{
				nmc.enabled = b;
			}
		}
	}
	public void PlaceAt(Transform tPoint)                    // Ok, we got a free bar point.
	{
		CurrentTransform = tPoint;
		NPC.transform.position = tPoint.position;
		NPC.transform.rotation = tPoint.rotation;
	}
	public void MoveTo(Transform tPoint)                    // Ok, we got a free bar point.
	{
		CurrentTransform = tPoint;
		NPC.PosToGo = CurrentTransform.position;
		m_CustomAIPath.SendPathRequest(NPC.PosToGo);
		m_CustomAIPath.CanMove = true;								// Reset AIPather so it's never disabled
	}
	public void SetAt(Transform tPoint)
	{
		CurrentTransform = tPoint;
		transform.position = tPoint.position;
		transform.forward  = tPoint.forward;
		// A teleport stops the pathfinder from moving. MoveTo sets CanMove back to true.
		m_CustomAIPath.CanMove = false;
	}

	//! Order
	public void OnUnableToOrderAnything(bool bInstantly)
	{
		string tLine = "Bar_NothingToOrder_" + Random.Range(1,4);
		if (!bInstantly)
		{
			NPC.SpeakAblity.Speak(LocalizedTexts.Get(tLine));
		}
		// Being unable to order always costs a fixed 40 reputation, no matter the customer's tier.
		m_BM.OnReputationChange(this,-40,tLine);
		m_BM.OnCustomerLeaving(this,bInstantly);
	}
	public void OnOrderProgress()
	{ // Bartender is going for the progress, reset timer
		// Each bit of progress from the bartender takes the wait counter back by a fixed respite,
		// never below zero. For example, 10 cycles minus a 15-cycle respite gives 0.
		m_iCycles -= BarManager.ms_iOrderProgressRespite;
		if (m_iCycles < 0) 
		{
			m_iCycles = 0;
		}
	}
	public void OnOrderServed()
	{
		// Money and Rep
		int iTotalValue = OrderTray.TotalOrderValue+OrderTray.TipOrderValue;
		Player.Instance.ChangeMoneyViaGameMechanic(iTotalValue);
		m_BM.OnMoneyEarned(this,iTotalValue);
		// Reputation is not changed now. It is saved up per order and applied when the customer
		// leaves after getting up. For example, 3 orders add 3 × ms_iRepPerOrderSize.
		m_iBarRepChangeOnLeave += OrderTray.OrderCount * BarManager.ms_iRepPerOrderSize;

		// Go Drink
		OrderTray.transform.parent = transform;
		OrderTray.EnableColliders(false);
		SetPhase(Phase.GoingToMySeat);

		// Notify
		QuestManager.Instance.OnQuestEvent(Quest.Event.BarCustomerServed);
	}
	public void OnOrderNotReady()
	{ // Customer says, it's not ready yet !
		NPC.SpeakAblity.Speak( LocalizedTexts.Get("Bar_OrderNotReady_" + Random.Range(1, 4)));	
	}
	public void OnOrderCanceled()
	{ // Bitchy reaction
		// The reorder chance falls by 23 points per reputation tier: tier 1 gives 90%, tier 2
		// gives 67%, tier 3 gives 44%. A customer can reorder at most once.
		if (!m_bAlreadyReordered && Utils.Chance(90-((NPC.MinBarReputationToCome-1)*23)))  // Chance to reorder drops as the customer's class goes up
		{ // Try to reorder
			m_bAlreadyReordered = true;
			NPC.SpeakAblity.Speak( LocalizedTexts.Get("Bar_ReOrder_" + Random.Range(1, 4)));
			m_BM.OnCustomerReordered(this);
		} 
		else 
		{ // Leave without reorder
			string tLine = "Bar_OrderCancelled_" + Random.Range(1, 4);
			NPC.SpeakAblity.Speak( LocalizedTexts.Get(tLine));
			NPC.SpeakAblity.SnarlRandomly();
			m_BM.OnReputationChange(this,BarManager.ms_iPerCanceledOrder,tLine);
			m_BM.OnCustomerLeaving(this,false);
		}
	}
	private bool AmIBeingServedRightNow() 
	{
		return GUIManager.Instance.GUIBarOrderTray.IsOpened && GUIManager.Instance.GUIBarOrderTray.Tray.Customer == this;
	}
	private bool IsMinigameBeingSetRightNow()
	{
		return GUIManager.Instance.GUIBarMinigameSetup.IsOpened;
	}

	//! Standing by at the bar
	public void HurryUp() 
	{
		// A counter this high is above any annoyance limit, so the next decision in ByTheBar makes
		// the customer leave annoyed. If they are being served at that moment, it returns early
		// instead.
		m_iCycles = 100000;
		OnDecision();
	}
	public void StayAsYouAre() 
	{
		m_iCycles                   = 0;
		int     iBigNumber          = 1000000;

		m_iAnnoyedWithWaitingCycles = iBigNumber;

		// Setting attempts to a huge value makes the gaming branch's attempts check true at once,
		// so a gaming customer gets up at the next check. The other limits become effectively
		// unreachable.
		m_iGamingAttempts = m_iGamingCycles         = iBigNumber;
		m_iDancingCycles            = iBigNumber;
		m_iConsumptionCycles        = iBigNumber;
	}
	public void KeepDancing()
	{
		if (IsPhase(Phase.Dancing)) 
		{
			m_iCycles                   	= 0;
			m_iDancingCycles            	= 1000000;
		}
	}

	//! Save and Load
	public string GetSaveData()
	{
		string sData = "";

		// Basic
		string basicData = "Basic>";

		// Fields are joined with ':' and the block is wrapped in "Basic>" and "<Basic" markers.
		// Any new field must be appended at the end and read at the same index in SetupFromData.
		basicData += NPC.GetMyActualName() + ":";
		basicData += (CurrentTransform ? CurrentTransform.name : "null") + ":"; // Place in level, represents GetSpotByTheBar / QueueSpot
		basicData += (MySeat ? (MySeat.name + "&" + MySeat.GetFurnitureSaveID()) : "null") + ":";// Which seat do we have, for Table, or Gaming station in basic NPC Setup Mode, or Game id in Mini Game Setup mode

		basicData += (int)m_iPhase + ":";
		basicData += (int)m_iMood + ":";
		basicData += GambleMoney + ":";

		// Floats go through default string conversion here and Utils.GetFloat on load, so the two
		// must agree on the decimal separator.
		basicData += m_fDecisionTimer + ":";
		basicData += m_iCycles + ":";
		basicData += (m_bAlreadyReordered ? "1" : "0") + ":";
		basicData += m_iBarRepChangeOnLeave + ":";

		basicData += m_iConsumptionCycles + ":";
		basicData += m_iGamingCycles + ":";
		basicData += m_iDancingCycles + ":";
		basicData += m_iDanceChangeCycles + ":";
		basicData += m_iAnnoyedWithWaitingCycles + ":";
		basicData += m_iGamingAttempts + ":";

		basicData += "<Basic";

		// Position and forward
		string posfwd = "PosFwd>";

		Vector3 vPos = NPC.transform.position;
		Vector3 vFwd = NPC.transform.forward;

		posfwd += vPos.x + ":";
		posfwd += vPos.y + ":";
		posfwd += vPos.z + ":";
		posfwd += vFwd.x + ":";
		posfwd += vFwd.y + ":";
		posfwd += vFwd.z;

		posfwd += "<PosFwd";

		// Tray
		string tray = "Tray>";

		if (OrderTray) 
		{
			tray += OrderTray.GetSaveData();
		}
		else 
		{
			tray += "null";
		}

		tray += "<Tray";

		// Write all to basic data
		sData += basicData;
		sData += posfwd;
		sData += tray;

		return sData;
	}
	public void SetupFromData(string sData)
	{
		//
		string[] basicData = Utils.ExtractString(sData, "Basic>", "<Basic").Split(':');
		// Field order must match GetSaveData exactly: 0 name, 1 current transform, 2 seat, 3
		// phase, 4 mood, 5 gamble money, 6 decision timer, 7 cycles, 8 reordered flag, 9 pending
		// reputation, 10 to 15 the cycle limits and gaming attempts.
		string sCurrentTransform = basicData[1];
		if (basicData[2] != "null") 
		{
			// The seat is stored as "seatName&saveID". A seat name containing '&' or ':' would
			// shift the split fields.
			string[] tmp1 = basicData[2].Split('&');
			m_sSeatName        = tmp1[0];
			m_iFurnitureSaveID = int.Parse(tmp1[1]);
		}
		// SetPhase runs before the remaining fields are read, so the cycle counter it zeroes is
		// overwritten by the saved value a few lines below. SetPhase also reads CurrentTransform
		// and MySeat, which are not restored yet at this point.
		m_iPhase				    = (Phase)int.Parse(basicData[3]);
		// For ByTheBar, SetPhase skips calling the bar manager while SaveFileManager.IsLoading is
		// set, so a reload does not ask for a second drink.
		SetPhase(m_iPhase);
		m_iMood  				    = (Mood)int.Parse(basicData[4]);
		GambleMoney                 = int.Parse(basicData[5]);
		m_fDecisionTimer            = Utils.GetFloat(basicData[6]);
		m_iCycles                   = int.Parse(basicData[7]);
		m_bAlreadyReordered         = (basicData[8] == "1");
		m_iBarRepChangeOnLeave      = int.Parse(basicData[9]);
		m_iConsumptionCycles        = int.Parse(basicData[10]);
		m_iGamingCycles             = int.Parse(basicData[11]);
		m_iDancingCycles            = int.Parse(basicData[12]);
		m_iDanceChangeCycles        = int.Parse(basicData[13]);
		m_iAnnoyedWithWaitingCycles = int.Parse(basicData[14]);
		m_iGamingAttempts     		= int.Parse(basicData[15]);

		//
		string[] posfwd = Utils.ExtractString(sData, "PosFwd>", "<PosFwd").Split(':');
		Vector3 vPos    = new Vector3(Utils.GetFloat(posfwd[0]),Utils.GetFloat(posfwd[1]),Utils.GetFloat(posfwd[2]));
		Vector3 vFwd    = new Vector3(Utils.GetFloat(posfwd[3]),Utils.GetFloat(posfwd[4]),Utils.GetFloat(posfwd[5]));
		NPC.transform.position = vPos;
		NPC.transform.forward  = vFwd;

		//
		if (sCurrentTransform != "null") 
		{
			CurrentTransform = Utils.FindTransform(m_BM.transform, sCurrentTransform);
		}

		// 
		string sTray = Utils.ExtractString(sData, "Tray>", "<Tray");
		// A tray is only requested when none is attached yet, so calling this twice does not
		// create a second tray.
		if (sTray != "null" && OrderTray == null) 
		{
			// GiveOrderTrayTo must set OrderTray on this customer, because the next line uses it
			// straight away.
			m_BM.GiveOrderTrayTo(this);
			OrderTray.SetupFromData(sTray);
		}

	}
	public void PostLoad()
	{
		//! Find my seat, if any
		if (m_sSeatName != "null" && MySeat == null) // Skip if we already have one (retunring into seated phase for instance)
		{
			MySeat = m_BM.FindSeat(m_sSeatName,m_iFurnitureSaveID);
			if (MySeat) 
			{
				MySeat.CurrentUser = gameObject;
			}
		}

		//! Visible or invisible tray
		if (OrderTray && m_iPhase != BarCustomer.Phase.ByTheBar) 
		{
			OrderTray.EnableColliders(false);
		}
	}
}
