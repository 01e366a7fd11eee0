/*
 * Lets the player trigger a timed vision effect that highlights nearby objects with outlines that
 * fade out on their own. Update watches for the input action and, when nothing blocks it, calls
 * OnActivate. OnActivate plays a sound, starts Pulse, invokes the OnActivated callback, then runs
 * two sphere searches around the camera, one for unrepaired buildings and one for usable objects.
 * A matching object gets an Outline component, reused if present, that fades and removes itself.
 * m_bActivated and m_fFade together keep a new activation from starting until the previous one has
 * faded.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerVision : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awoken instance is the one exposed.
	/// </summary>
	public static PlayerVision Instance { get; private set; }

	public System.Action OnActivated { get; set; }

	/// <summary>
	/// Write-only. While true, Update ignores the input, but OnActivate can still be called
	/// directly.
	/// </summary>
	public bool SetDisabled
	{
		set
		{
			_disabled = value;
		}
	}

	private void Awake()
	{
		PlayerVision.Instance = this;
	}

	private void Start()
	{
		m_GM = GUIManager.Instance;
	}

	/// <summary>
	/// The fade starts at 1 and loses 0.3 per second, so a new activation becomes possible about
	/// 3.3 seconds after the last one. Pulse only counts down during that active window.
	/// </summary>
	private void Update()
	{
		if (m_bActivated)
		{
			this.m_fFade -= Time.smoothDeltaTime * 0.3f;
			if (this.m_fFade <= 0f)
			{
				this.m_bActivated = false;
			}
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

	/// <summary>
	/// OnActivate sets it to 0.3. Update lowers it by frame time toward zero while the vision is
	/// active, so other code can read it as a short countdown.
	/// </summary>
	public float Pulse { get; set; }

	/// <summary>
	/// Returns at once while a previous activation is still fading. Callers that reach this method
	/// directly skip Update's input and UI checks as well as the line refresh.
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
		Pulse = 0.3f;
		if (OnActivated != null)
		{
			OnActivated();
		}
		// Each collider is checked, on itself or a parent, for a repair element and then a
		// building. Both are checked, so an unrepaired building replaces an unrepaired repair
		// element as the target.
		foreach (Collider collider in Physics.OverlapSphere(CameraController.Instance.transform.position, this.m_fRepairsDetectionRadius, this.m_RepairMask, QueryTriggerInteraction.Collide))
		{
			GameObject repairTarget = null;
			BuildingRepairElement repairElement = collider.GetComponent<BuildingRepairElement>();
			if (repairElement == null)
			{
				repairElement = collider.GetComponentInParent<BuildingRepairElement>();
			}
			if (repairElement != null)
			{
				if (!repairElement.Repaired)
				{
					repairTarget = repairElement.gameObject;
				}
			}
			BuildingManager building = collider.GetComponent<BuildingManager>();
			if (building == null)
			{
				building = collider.GetComponentInParent<BuildingManager>();
			}
			if (building != null)
			{
				if (!building.Repaired)
				{
					repairTarget = building.gameObject;
				}
			}
			if (repairTarget != null)
			{
				Outline outline = repairTarget.GetComponent<Outline>();
				if (!outline)
				{
					outline = repairTarget.AddComponent<Outline>();
				}
				// Outlines flagged as permanent are left untouched, so the vision never restyles
				// or removes them.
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
		// The vehicle, plow and cart checks look only at the collider itself and apply to trigger
		// and solid colliders alike. Later matches below can still replace them.
		foreach (Collider itemCollider in Physics.OverlapSphere(CameraController.Instance.transform.position, this.m_fItemsDetectionRadius, this.m_ItemMask, QueryTriggerInteraction.Collide))
		{
			GameObject itemTarget = null;
			AIAnimal2_0 animal = null;
			Vehicle vehicle = itemCollider.GetComponent<Vehicle>();
			Plow plow = itemCollider.GetComponent<Plow>();
			SmallCart smallCart = itemCollider.GetComponent<SmallCart>();
			if (plow || vehicle || smallCart)
			{
				itemTarget = itemCollider.gameObject;
			}
			// In this trigger branch, the flailable, gunk, trap, tame animal and harvestable
			// checks each overwrite the target, so the last match wins. The motorcycle, tractor
			// and grave checks run only if nothing matched before them.
			if (itemCollider.isTrigger)
			{
				FlailableItem flailableItem = itemCollider.GetComponent<FlailableItem>();
				if (flailableItem == null)
				{
					flailableItem = itemCollider.GetComponentInParent<FlailableItem>();
				}
				if (flailableItem != null)
				{
					itemTarget = flailableItem.gameObject;
				}
				Gunk gunk = itemCollider.GetComponent<Gunk>();
				if (gunk != null)
				{
					itemTarget = gunk.gameObject;
				}
				Trap trap = itemCollider.GetComponent<Trap>();
				if (trap != null)
				{
					itemTarget = trap.gameObject;
				}
				animal = itemCollider.GetComponent<AIAnimal2_0>();
				if (animal == null)
				{
					animal = itemCollider.GetComponentInParent<AIAnimal2_0>();
				}
				if (animal != null && !animal.IsWild)
				{
					itemTarget = animal.gameObject;
				}
				HarvestAble harvestAble = itemCollider.GetComponent<HarvestAble>();
				if (harvestAble == null)
				{
					harvestAble = itemCollider.GetComponentInParent<HarvestAble>();
				}
				if (harvestAble != null)
				{
					itemTarget = harvestAble.gameObject;
				}
				if (itemTarget == null)
				{
					Motorcycle motorcycle = itemCollider.GetComponent<Motorcycle>();
					if (motorcycle == null)
					{
						motorcycle = itemCollider.GetComponentInParent<Motorcycle>();
					}
					if (motorcycle != null)
					{
						itemTarget = motorcycle.gameObject;
					}
				}
				if (itemTarget == null)
				{
					Tractor tractor = itemCollider.GetComponent<Tractor>();
					if (tractor == null)
					{
						tractor = itemCollider.GetComponentInParent<Tractor>();
					}
					if (tractor != null)
					{
						itemTarget = tractor.gameObject;
					}
				}
				if (itemTarget == null)
				{
					ParentsGrave parentsGrave = itemCollider.GetComponent<ParentsGrave>();
					if (parentsGrave != null)
					{
						itemTarget = parentsGrave.gameObject;
					}
				}
			}
			else
			{
				// Item always overwrites any earlier vehicle match. Every later check runs only
				// while no target has been found, so the first match in this chain wins.
				Item item = itemCollider.GetComponent<Item>();
				if (item == null)
				{
					item = itemCollider.GetComponentInParent<Item>();
				}
				if (item != null)
				{
					itemTarget = item.gameObject;
				}
				if (itemTarget == null)
				{
					Bike bike = itemCollider.GetComponent<Bike>();
					if (bike == null)
					{
						bike = itemCollider.GetComponentInParent<Bike>();
					}
					if (bike != null)
					{
						itemTarget = bike.gameObject;
					}
				}
				if (itemTarget == null)
				{
					animal = itemCollider.GetComponent<AIAnimal2_0>();
					if (animal == null)
					{
						animal = itemCollider.GetComponentInParent<AIAnimal2_0>();
					}
					if (animal != null)
					{
						// In the solid branch, a wild animal is outlined only when it is dead. A
						// tame animal is outlined in either state.
						if (!animal.IsWild || animal.GetHealth.StateHealth == AIHealth.HealthState.Dead)
						{
							itemTarget = animal.gameObject;
						}
					}
				}
				if (itemTarget == null)
				{
					ItemStack itemStack = itemCollider.GetComponent<ItemStack>();
					if (itemStack == null)
					{
						itemStack = itemCollider.GetComponentInParent<ItemStack>();
					}
					if (itemStack != null)
					{
						itemTarget = itemStack.gameObject;
					}
				}
				if (itemTarget == null)
				{
					PileOfItems pileOfItems = itemCollider.GetComponent<PileOfItems>();
					if (pileOfItems == null)
					{
						pileOfItems = itemCollider.GetComponentInParent<PileOfItems>();
					}
					if (pileOfItems != null)
					{
						itemTarget = pileOfItems.gameObject;
					}
				}
				if (itemTarget == null)
				{
					Ladder ladder = itemCollider.GetComponent<Ladder>();
					if (ladder == null)
					{
						ladder = itemCollider.GetComponentInParent<Ladder>();
					}
					if (ladder != null)
					{
						itemTarget = ladder.gameObject;
					}
				}
				if (itemTarget == null)
				{
					Door door = itemCollider.GetComponent<Door>();
					if (door == null)
					{
						door = itemCollider.GetComponentInParent<Door>();
					}
					if (door != null)
					{
						itemTarget = door.gameObject;
					}
				}
			}
			if (itemTarget != null)
			{
				Outline itemOutline = itemTarget.gameObject.GetComponent<Outline>();
				if (!itemOutline)
				{
					itemOutline = itemTarget.gameObject.AddComponent<Outline>();
				}
				if (!itemOutline.GetPerma)
				{
					// animal can be set even when the outlined object is something else, for
					// example a wild animal that was found but skipped. In that case the colour
					// from the last use of a reused Outline is kept.
					if (animal == null)
					{
						itemOutline.OutlineColor = m_ItemOutlineColor;
					}
					else if (animal.GetIsDeathNear)
					{
						itemOutline.OutlineColor = Color.red;
					}
					itemOutline.OutlineMode = m_ItemOutlineMode;
					itemOutline.OutlineWidth = m_ItemOutlineWidth;
					itemOutline.ForceUpdateMaterials();
					itemOutline.FadeoutAndAutodestruct(m_fFadeOutRate);
				}
			}
		}
	}

	private bool PlayerWantsIt()
	{
		return SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.HostVision);
	}

	/// <summary>
	/// Radius of the repair search, measured from the camera position in world units.
	/// </summary>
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

	/// <summary>
	/// Radius of the item search, also centred on the camera.
	/// </summary>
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

	/// <summary>
	/// Passed to every outline's fade-out, for repairs and items alike.
	/// </summary>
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
