using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Singleton-style component: a key press outlines nearby unrepaired buildings and interesting
/// objects, and the outlines then fade out on their own.
/// </summary>
public class PlayerVision : MonoBehaviour
{
	public static PlayerVision Instance { get; private set; }

	public System.Action OnActivated { get; set; }

	public bool SetDisabled
	{
		set
		{
			_disabled = value;
		}
	}

	private void Awake()
	{
		// The last instance to wake wins. Other scripts reach the vision through this static, so
		// only one should exist per scene.
		PlayerVision.Instance = this;
	}

	private void Start()
	{
		m_GM = GUIManager.Instance;
	}

	private void Update()
	{
		if (m_bActivated)
		{
			// At 0.3 per second the fade runs from 1 to 0 in about 3.3 seconds. Until then a new
			// activation is refused.
			this.m_fFade -= Time.smoothDeltaTime * 0.3f;
			if (this.m_fFade <= 0f)
			{
				this.m_bActivated = false;
			}
			// While Pulse is still positive it counts down and the rest of the frame is skipped.
			// No other work happens here while it runs.
			if (Pulse > 0f)
			{
				Pulse -= Time.smoothDeltaTime;
				return;
			}
		}
		else if (PlayerWantsIt() && !_disabled && !m_GM.Inventory.IsOpened && !m_GM.Shop.IsOpened && !m_GM.GUIQuestLog.IsOpened)
		{
			if (AnimalsLineManager.Instance != null)
			{
				AnimalsLineManager.Instance.RefreshLines();
			}
			this.OnActivate();
		}
	}

	public float Pulse { get; set; }

	/// <summary>
	/// The early return guards against a second call while a fade is running. The public entry
	/// point can be called from outside as well as from Update.
	/// </summary>
	public void OnActivate()
	{
		if (m_bActivated)
		{
			return;
		}
		this.m_fFade = 1f;
		m_bActivated = true;
		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(this.m_acSoundFX, this.m_fSoundFXVolume);
		// 0.3 seconds of pulse, consumed by Update before anything else.
		Pulse = 0.3f;
		if (OnActivated != null)
		{
			OnActivated();
		}
		// Both sphere queries include trigger colliders, so trigger-only volumes are found too.
		foreach (Collider collider in Physics.OverlapSphere(CameraController.Instance.transform.position, this.m_fRepairsDetectionRadius, this.m_RepairMask, QueryTriggerInteraction.Collide))
		{
			GameObject gameObject = null;
			BuildingRepairElement component = collider.GetComponent<BuildingRepairElement>();
			if (component == null)
			{
				component = collider.GetComponentInParent<BuildingRepairElement>();
			}
			if (component != null)
			{
				if (!component.Repaired)
				{
					gameObject = component.gameObject;
				}
			}
			BuildingManager component2 = collider.GetComponent<BuildingManager>();
			if (component2 == null)
			{
				component2 = collider.GetComponentInParent<BuildingManager>();
			}
			// When a collider belongs to both an unrepaired repair element and an unrepaired
			// building, the building wins because it is checked second.
			if (component2 != null)
			{
				if (!component2.Repaired)
				{
					gameObject = component2.gameObject;
				}
			}
			if (gameObject != null)
			{
				Outline outline = gameObject.GetComponent<Outline>();
				if (!outline)
				{
					outline = gameObject.AddComponent<Outline>();
				}
				// Permanent outlines are left as they are, so a lasting highlight keeps its colour
				// and is not destroyed by the fade.
				if (!outline.GetPerma)
				{
					outline.OutlineColor = m_RepairOutlineColor;
					outline.OutlineMode = m_RepairOutlineMode;
					outline.OutlineWidth = m_RepairOutlineWidth;
					outline.ForceUpdateMaterials();
					outline.FadeoutAndAutodestruct(m_fFadeOutRate);
				}
			}
		}
		foreach (Collider collider2 in Physics.OverlapSphere(CameraController.Instance.transform.position, this.m_fItemsDetectionRadius, this.m_ItemMask, QueryTriggerInteraction.Collide))
		{
			GameObject gameObject2 = null;
			AIAnimal2_0 component3 = null;
			Vehicle component4 = collider2.GetComponent<Vehicle>();
			Plow component5 = collider2.GetComponent<Plow>();
			SmallCart component6 = collider2.GetComponent<SmallCart>();
			// Vehicles, plows and carts are picked from any collider. The trigger and solid
			// branches below can still override this choice.
			if (component5 || component4 || component6)
			{
				gameObject2 = collider2.gameObject;
			}
			// Trigger colliders and solid colliders look for different sets of components. Within
			// each branch, a later unconditional match overrides an earlier one, while the
			// null-guarded checks act only as fallbacks.
			if (collider2.isTrigger)
			{
				FlailableItem flailableItem = collider2.GetComponent<FlailableItem>();
				if (flailableItem == null)
				{
					flailableItem = collider2.GetComponentInParent<FlailableItem>();
				}
				if (flailableItem != null)
				{
					gameObject2 = flailableItem.gameObject;
				}
				Gunk component7 = collider2.GetComponent<Gunk>();
				if (component7 != null)
				{
					gameObject2 = component7.gameObject;
				}
				Trap component8 = collider2.GetComponent<Trap>();
				if (component8 != null)
				{
					gameObject2 = component8.gameObject;
				}
				component3 = collider2.GetComponent<AIAnimal2_0>();
				if (component3 == null)
				{
					component3 = collider2.GetComponentInParent<AIAnimal2_0>();
				}
				// On trigger colliders, wild animals are never outlined.
				if (component3 != null && !component3.IsWild)
				{
					gameObject2 = component3.gameObject;
				}
				HarvestAble harvestAble = collider2.GetComponent<HarvestAble>();
				if (harvestAble == null)
				{
					harvestAble = collider2.GetComponentInParent<HarvestAble>();
				}
				if (harvestAble != null)
				{
					gameObject2 = harvestAble.gameObject;
				}
				if (gameObject2 == null)
				{
					Motorcycle motorcycle = collider2.GetComponent<Motorcycle>();
					if (motorcycle == null)
					{
						motorcycle = collider2.GetComponentInParent<Motorcycle>();
					}
					if (motorcycle != null)
					{
						gameObject2 = motorcycle.gameObject;
					}
				}
				if (gameObject2 == null)
				{
					Tractor tractor = collider2.GetComponent<Tractor>();
					if (tractor == null)
					{
						tractor = collider2.GetComponentInParent<Tractor>();
					}
					if (tractor != null)
					{
						gameObject2 = tractor.gameObject;
					}
				}
				if (gameObject2 == null)
				{
					ParentsGrave component9 = collider2.GetComponent<ParentsGrave>();
					if (component9 != null)
					{
						gameObject2 = component9.gameObject;
					}
				}
			}
			else
			{
				Item item = collider2.GetComponent<Item>();
				if (item == null)
				{
					item = collider2.GetComponentInParent<Item>();
				}
				if (item != null)
				{
					gameObject2 = item.gameObject;
				}
				if (gameObject2 == null)
				{
					Bike bike = collider2.GetComponent<Bike>();
					if (bike == null)
					{
						bike = collider2.GetComponentInParent<Bike>();
					}
					if (bike != null)
					{
						gameObject2 = bike.gameObject;
					}
				}
				if (gameObject2 == null)
				{
					component3 = collider2.GetComponent<AIAnimal2_0>();
					if (component3 == null)
					{
						component3 = collider2.GetComponentInParent<AIAnimal2_0>();
					}
					if (component3 != null)
					{
						// On solid colliders, a wild animal is outlined only when it is dead.
						if (!component3.IsWild || component3.GetHealth.StateHealth == AIHealth.HealthState.Dead)
						{
							gameObject2 = component3.gameObject;
						}
					}
				}
				if (gameObject2 == null)
				{
					ItemStack itemStack = collider2.GetComponent<ItemStack>();
					if (itemStack == null)
					{
						itemStack = collider2.GetComponentInParent<ItemStack>();
					}
					if (itemStack != null)
					{
						gameObject2 = itemStack.gameObject;
					}
				}
				if (gameObject2 == null)
				{
					PileOfItems pileOfItems = collider2.GetComponent<PileOfItems>();
					if (pileOfItems == null)
					{
						pileOfItems = collider2.GetComponentInParent<PileOfItems>();
					}
					if (pileOfItems != null)
					{
						gameObject2 = pileOfItems.gameObject;
					}
				}
				if (gameObject2 == null)
				{
					Ladder ladder = collider2.GetComponent<Ladder>();
					if (ladder == null)
					{
						ladder = collider2.GetComponentInParent<Ladder>();
					}
					if (ladder != null)
					{
						gameObject2 = ladder.gameObject;
					}
				}
				if (gameObject2 == null)
				{
					Door door = collider2.GetComponent<Door>();
					if (door == null)
					{
						door = collider2.GetComponentInParent<Door>();
					}
					if (door != null)
					{
						gameObject2 = door.gameObject;
					}
				}
			}
			if (gameObject2 != null)
			{
				Outline outline2 = gameObject2.gameObject.GetComponent<Outline>();
				if (!outline2)
				{
					outline2 = gameObject2.gameObject.AddComponent<Outline>();
				}
				if (!outline2.GetPerma)
				{
					// component3 can be set even when the outlined object is something else, for
					// example a wild animal that was found but skipped. In that case the colour
					// from the last use of a reused Outline is kept.
					if (component3 == null)
					{
						outline2.OutlineColor = m_ItemOutlineColor;
					}
					else if (component3.GetIsDeathNear)
					{
						// Animals near death are shown in red in place of the item colour.
						outline2.OutlineColor = Color.red;
					}
					outline2.OutlineMode = m_ItemOutlineMode;
					outline2.OutlineWidth = m_ItemOutlineWidth;
					outline2.ForceUpdateMaterials();
					outline2.FadeoutAndAutodestruct(m_fFadeOutRate);
				}
			}
		}
	}

	private bool PlayerWantsIt()
	{
		return SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.HostVision);
	}

	[SerializeField]
	private float m_fRepairsDetectionRadius = 25f;

	[SerializeField]
	private LayerMask m_RepairMask;

	[SerializeField]
	private Color m_RepairOutlineColor = Color.red;

	[SerializeField]
	private Outline.Mode m_RepairOutlineMode;

	[SerializeField]
	private float m_RepairOutlineWidth = 4f;

	[SerializeField]
	private float m_fItemsDetectionRadius = 10f;

	[SerializeField]
	private LayerMask m_ItemMask;

	[SerializeField]
	private Color m_ItemOutlineColor = Color.white;

	[SerializeField]
	private Outline.Mode m_ItemOutlineMode;

	[SerializeField]
	private float m_ItemOutlineWidth = 4f;

	[SerializeField]
	private float m_fFadeOutRate = 0.3f;

	[SerializeField]
	private AudioClip m_acSoundFX;

	[SerializeField]
	private float m_fSoundFXVolume = 0.6f;

	private bool m_bActivated;

	private float m_fFade;

	private bool _disabled;

	private GUIManager m_GM;
}
