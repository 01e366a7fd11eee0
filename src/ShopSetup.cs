/*
 * Sets up a shop's scene: its trader NPCs, lights, front door and bars, and displayed goods.
 * RefreshNPCRequest runs on Start, or after the scene manager's delayed-loading event if loading
 * is not done yet. It fetches each named NPC from NPCDelayedBuffer, gives it the matching Places
 * entry and stores it in m_TraderNPCs, so index i means the same NPC in all three arrays.
 * OnDestroy returns non-customer NPCs to the buffer. The getters treat element 0 of m_TraderNPCs
 * as the owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopSetup : MonoBehaviour
{
	[SerializeField] private GameObject[] m_InternalLights;
	[SerializeField] private GameObject[] m_ExternalLights;

	[SerializeField] private Material m_LightMaterial_On;
	[SerializeField] private Material m_LightMaterial_Off;

	[SerializeField] private GameObject m_FrontDoor;
	[SerializeField] private GameObject m_BarsLeft;
	[SerializeField] private GameObject m_BarsRight;

	[SerializeField] private GameObject[] m_TraderNPCs;

	[SerializeField] private Transform m_tVisibleAssortmentParent;

	[Header("NPC Request")]
	[SerializeField] private string[] _npcRequest;
	[SerializeField] private bool	  _npcPullRequest;
	/// <summary>
	/// Passed unchanged to GetNPCByName for every requested name.
	/// </summary>
	[SerializeField] private bool	  _npcIgnoreTaken;

	public Shop Shop { get; set; }

	[Header("NPC Position Setup")]
	[SerializeField] private List<PlaceSetup> Places;
	[SerializeField] private CustomPathNoAStar _customPath;
	[SerializeField] private GameObject m_AtTheBarSign;
	

	[System.Serializable]
	public struct PlaceSetup
	{
		public PlaceSetup(Transform shopPlace, Transform fallPlace, Transform fightPlace)
		{
			ShopPlace  = shopPlace;
			FallPlace  = fallPlace;
			FightPlace = fightPlace;
		}

		public Transform ShopPlace;
		public Transform FallPlace;
		public Transform FightPlace;
	}

	void Start()
	{
		if (MultiSceneManager.Instance.m_iMode == MultiSceneManager.Mode.Done)
		{
			RefreshNPCRequest();
		}
		else
		{
			// The handler is removed again in OnDestroy.
			MultiSceneManager.Instance.OnDelayedLodingDoneEvent += RefreshNPCRequest;
		}
	}

	public void RefreshNPCRequest()
	{
		// The array is rebuilt on each call, so earlier trader references are dropped.
		m_TraderNPCs = new GameObject[_npcRequest.Length];
		for (int i = 0; i < _npcRequest.Length; i++)
		{
			string	 npcName = _npcRequest[i];
			GameObject _npc  = NPCDelayedBuffer.Instance.GetNPCByName(npcName, _npcIgnoreTaken);

			AINPC npc = _npc.GetComponent<AINPC>();
			// Every iteration sets the at-the-bar sign, so its final state reflects only the last
			// NPC in _npcRequest.
			if (BarManager.Instance.IsCustomer(npc))
			{
				OnNPCAtTheBar(true);
			}
			else
			{
				OnNPCAtTheBar(false);
				// The Animator is switched on only for NPCs that are not bar customers.
				_npc.GetComponent<Animator>().enabled = true;
			}
			
			Transform shopPlace = Places[i].ShopPlace;
			Transform fallPlace = Places[i].FallPlace;
			Transform fightPlace = Places[i].FightPlace;
			npc.SetupShop(shopPlace, fallPlace, fightPlace, _customPath);
			m_TraderNPCs[i] = _npc;

		}
	}

	public void OnNPCAtTheBar(bool b)
	{
		if (m_AtTheBarSign != null)
		{
			m_AtTheBarSign.SetActive(b);
		}
	}

	private void OnDestroy()
	{
		// While the application quits, all cleanup is skipped, including the event
		// unsubscriptions.
		if (QuitManager.GetIsApplicationQuitting)
		{
			return;
		}

		// Relies on m_TraderNPCs having been filled to the same length by RefreshNPCRequest; bar
		// customers are kept out of the buffer.
		for (int i = 0; i < _npcRequest.Length; i++)
		{
			if (!BarManager.Instance.IsCustomer(m_TraderNPCs[i].GetComponent<AINPC>()))
			{
				NPCDelayedBuffer.Instance.ReturnNPC(_npcRequest[i]);
			}
			
		}

		SaveFileManager.Instance.OnPostLoad         -= RefreshNPCRequest;
		MultiSceneManager.Instance.OnDelayedLodingDoneEvent -= RefreshNPCRequest;
	}

	public void SetShop(Shop shop)
	{
		this.Shop = shop;

		foreach (GameObject trader in m_TraderNPCs)
		{
			if (trader) { trader.GetComponent<AINPC>().Shop = shop; }
		}
	}

	public void SetExternalLights(bool bSet)
	{
		foreach (GameObject lightobj in m_ExternalLights)
		{
			// Only the first Light found among the children is toggled, but every child renderer
			// gets the on or off shared material.
			lightobj.GetComponentInChildren<Light>().enabled = bSet;
			foreach (Renderer rend in lightobj.GetComponentsInChildren<Renderer>())
			{
				rend.sharedMaterial = bSet ? m_LightMaterial_On : m_LightMaterial_Off;
			}
		}
	}
	public void SetInternalLights(bool bSet)
	{
		foreach (GameObject lightobj in m_InternalLights)
		{
			lightobj.GetComponentInChildren<Light>().enabled = bSet;
			foreach (Renderer rend in lightobj.GetComponentsInChildren<Renderer>())
			{
				rend.sharedMaterial = bSet ? m_LightMaterial_On : m_LightMaterial_Off;
			}
		}
	}

	public void SetDoorsAndBars(bool bOpen)
	{
		// Open sets local Y rotation to 90° for the door, 170° for the left bars and -160° for the
		// right bars; closed resets each to 0. Unassigned parts are skipped.
		if (m_FrontDoor  != null){ m_FrontDoor.transform.localEulerAngles  = Vector3.up * (bOpen ?  90f : 0f); }
		if (m_BarsLeft   != null){ m_BarsLeft.transform.localEulerAngles   = Vector3.up * (bOpen ? 170f : 0f); }
		if (m_BarsRight  != null){ m_BarsRight.transform.localEulerAngles  = Vector3.up * (bOpen ?-160f : 0f); }
	}

	public void SetVisibleAssortment(bool bOpen)
	{
		if (m_tVisibleAssortmentParent != null)
		{
			m_tVisibleAssortmentParent.gameObject.SetActive(bOpen);
		}
	}

	public void SetTraders(bool bOpen)
	{
		foreach (GameObject tradernpc in m_TraderNPCs)
		{
			if (bOpen)
			{
				// Only traders that were inactive are re-enabled and sent back to their shop
				// position.
				if (!tradernpc.activeSelf)
				{
					tradernpc.SetActive(true);
					tradernpc.GetComponent<AINPC>().ReturnToCorrectPositionShop();
				}
			}
			else //Shop is closing now. If not on an important mission, just hide the model
			{
				AINPC tn = tradernpc.GetComponent<AINPC>();

				// Closing leaves alone any NPC with no current state, one standing up from a fall,
				// one whose fight handler is active, or one blocked from turning off.
				if (tn.CurrentStateType != null && tn.CurrentStateType != typeof(FallStandUpState) && 
					!tradernpc.GetComponent<FightAnimatorEventHandler>().isActiveAndEnabled && 
					!tn.GetBlockTurningOff)
				{
					if (tn.GetIsWife)
					{
						// A wife is hidden only when within 20 units of the shop.
						if (Vector3.Distance(tn.transform.position, Shop.transform.position)< 20)
						{
							tradernpc.SetActive(false);
						}
					}
					else if (!string.IsNullOrEmpty(tn.HomeName))
					{
						// The teleport to the shop's teleport point happens once; later calls find
						// ReturnHome already set and only reassign it.
						if (Shop.m_TPlayerTeleportPointGet && tn.SpecialState != AINPC.SpecialStates.ReturnHome)
						{
							tradernpc.transform.position = Shop.m_TPlayerTeleportPointGet.position;
						}
						tn.SpecialState = AINPC.SpecialStates.ReturnHome;
					}
					else
					{
						tradernpc.SetActive(false);
					}
				}
			}
		}
	}

	public bool IsMyOwner(Shop shop)
	{
		// A substring match: a setup named "Bakery" owns a shop named "Bakery_Shop".
		return shop.name.Contains(transform.name);
	}

	public bool IsAnyNPCBeaten()
	{
		bool isAnyBeaten = false;
		// Checks every trader without stopping early; true if at least one is beaten.
		foreach (GameObject tradernpc in m_TraderNPCs)
		{
			AINPC npc = tradernpc.GetComponent<AINPC>();

			if (npc && npc.IsBeaten)
			{
				isAnyBeaten = true;
			}
		}

		return isAnyBeaten;
	}

	public string GetOwnerName()
	{
		if (m_TraderNPCs != null && m_TraderNPCs.Length > 0)
		{
			// The localization key is the first trader's name with every "_RM" and "_0" removed,
			// e.g. "Smith_RM_0" becomes "Smith_0", then "Smith".
			return LocalizedTexts.Get(m_TraderNPCs[0].name.Replace("_RM", "").Replace("_0", ""));
		}
		else
		{
			return LocalizedTexts.Get("Shop");
		}
	}

	public AINPC GetOwner()
	{
		if (m_TraderNPCs == null) { return null; }
		if (m_TraderNPCs.Length == 0) { return null; }
		return m_TraderNPCs[0].GetComponent<AINPC>();
	}
	public NPCSpeakingAbility GetTraderNPCSpeakingAbility()
	{
		if (m_TraderNPCs != null && m_TraderNPCs.Length > 0)
		{
			return m_TraderNPCs[0].GetComponent<NPCSpeakingAbility>();
		}
		else
		{
			return null;
		}
	}
}
