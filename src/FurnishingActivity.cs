/*
 * Lets the player place a furnishing item by steering a translucent ghost copy of it with the
 * camera ray, then committing the placement on the use action. StartActivity picks a mode from
 * where the item is and records its start rotation and flags. It then calls PrepareNow at once, or
 * after the model loads; until then LateUpdate does nothing. Each LateUpdate, Refresh moves and
 * turns the ghost onto the nearest ray hit and sorts the surface into floor, wall or neither.
 * SetProper shows or hides the ghost and swaps its materials to show whether it may go there.
 * PutDown moves the real item to the ghost, restores the colliders PrepareNow switched off and
 * ends the activity, which destroys the ghost and this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class FurnishingActivity : Activity
{
	/// <summary>
	/// Chosen once in StartActivity: PuttingNewFromEq when the item sits under the Player,
	/// Unpacking when it is not installed, otherwise MovingExisting.
	/// </summary>
	public enum Mode
	{
		MovingExisting,
		PuttingNewFromEq,
		Unpacking,
		_MAX
	}

	public Mode m_iMode;

	[SerializeField]
	private float m_fMaxPutDistance = 3f;

	[SerializeField]
	private float m_fMaxPutAngle = 15f;

	private PuttingDownActivityPreset _activityPreset;

	private GameObject m_ObjectGhost;

	/// <summary>
	/// Also serves as the material state that SetProper compares against, so renderers are
	/// rewritten only when the placement result flips.
	/// </summary>
	private bool m_bCanPutDown;

	private Renderer[] m_GhostRenderers;

	private Ray m_Ray;

	private RaycastHit[] m_Hits;

	private RaycastHit m_Hit;

	private Vector3 m_vGhostCenter = Vector3.zero;

	/// <summary>
	/// Centre and half-size taken from the ghost's extents in PrepareGhost, and used as the overlap
	/// box in both obstacle checks.
	/// </summary>
	private Vector3 m_vGhostHalfExtents = Vector3.one;

	private float m_fGhostOffsetY;

	private Material m_MaterialOk;

	private Material m_MaterialError;

	private FurnishingItem m_FurnishingItem;

	private bool m_bHasVariants;

	private bool m_bFlatObject;

	private Quaternion m_qInitRotation = Quaternion.identity;

	/// <summary>
	/// Accumulated wheel or D-pad input, applied in degrees around the hit normal by Refresh; for
	/// items with variants it also serves as the counter that triggers ChangeVariant.
	/// </summary>
	private float m_fRotation;

	private float m_fRotationSensitivity = 50f;

	private float m_fRotationSensitivityController = 5f;

	private bool _allowRotation = true;

	private bool _hangable;

	/// <summary>
	/// True when the last Refresh placed the ghost on a wall; it controls the offset away from the
	/// wall in Refresh and the pull back in PutDown.
	/// </summary>
	private bool _hanged;

	private Vector3 _hangRotation;

	private const float _maxAngleHangable = 95f;

	/// <summary>
	/// A hangable item may go on a surface whose normal is strictly between 85 and 95 degrees from
	/// up, which means a roughly vertical wall.
	/// </summary>
	private const float _minAngleHangable = 85f;

	private const float _normalHangOffset = 0.1f;

	/// <summary>
	/// Holds only the colliders that were enabled when PrepareNow ran, so colliders that started
	/// disabled stay disabled when these are re-enabled.
	/// </summary>
	private List<Collider> m_DeactivatedColliders = new List<Collider>();

	/// <summary>
	/// True while waiting for OnModelLoaded; LateUpdate skips all work because the ghost does not
	/// exist yet.
	/// </summary>
	private bool m_bAwaitingModel;

	private List<Interaction> listOfInteractions = new List<Interaction>();

	[Header("Debug")]
	[TextArea(3, 20)]
	public string m_sDebug = "";

	/// <summary>
	/// Reused buffer for filtering raycast hits, so no new list is allocated every frame.
	/// </summary>
	private List<RaycastHit> m_HitList = new List<RaycastHit>();

	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		m_MaterialOk = Resources.Load<Material>("Utils/Holo_Ok");
		m_MaterialError = Resources.Load<Material>("Utils/Holo_Error");
		m_FurnishingItem = interaction.InteractionTarget.GetComponent<FurnishingItem>();
		// An item parented under the Player counts as coming from the inventory.
		if (m_FurnishingItem.GetComponentInParent<Player>())
		{
			m_iMode = Mode.PuttingNewFromEq;
		}
		else if (!m_FurnishingItem.IsInstalled())
		{
			m_iMode = Mode.Unpacking;
		}
		else
		{
			m_iMode = Mode.MovingExisting;
		}
		// Hangable items keep their full rotation; others keep only their horizontal heading, so
		// an item tilted forward still faces the same compass direction but stands upright.
		if (m_FurnishingItem.ItemData.Hangable)
		{
			m_qInitRotation = m_FurnishingItem.transform.rotation;
		}
		else
		{
			Vector3 forward = m_FurnishingItem.transform.forward;
			forward.y = 0f;
			m_qInitRotation = Quaternion.LookRotation(forward.normalized, Vector3.up);
		}
		m_bHasVariants = m_FurnishingItem.HasVariants();
		m_bFlatObject = m_FurnishingItem.IsFlat();
		ItemData itemData = m_FurnishingItem.ItemData;
		_hangable = itemData.Hangable;
		_hangRotation = itemData.HangRotation;
		_allowRotation = itemData.AllowRotation;
		// If the model is not ready, PrepareNow is subscribed to OnModelLoaded and unsubscribes
		// itself there, guided by m_bAwaitingModel.
		if (m_FurnishingItem.IsModelReady())
		{
			PrepareNow();
		}
		else
		{
			m_bAwaitingModel = true;
			m_FurnishingItem.StartDownloadingModel();
			m_FurnishingItem.OnModelLoaded += PrepareNow;
		}
		GUIManager.Instance.CloseInventoryWindow();
		GUIInteractions.Instance.ShowLMBAction(true);
		GUIInteractions.Instance.SetupLMBAction("PutDown");
		if (m_bHasVariants)
		{
			GUIInteractions.Instance.SetupScrollAction("ChangeVariant");
		}
		else
		{
			GUIInteractions.Instance.SetupScrollAction("Rotate");
		}
		GUIInteractions.Instance.ShowScrollAction(show: true);
		m_bBlocksControllerDPad = true;
		// Integer Random.Range excludes its upper bound, so the suffix is 1, 2 or 3.
		Player.Instance.SpeakAbility.Speak("DLC_1_FurnishingStart_" + Random.Range(1, 4));
	}

	private void LateUpdate()
	{
		if (m_bAwaitingModel)
		{
			return;
		}
		Refresh();
		InteractionsManagment();
		if (_allowRotation)
		{
			if (ControllerSupport.Instance.IsActive())
			{
				m_fRotation += ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_DPad_H) * m_fRotationSensitivityController;
			}
			else
			{
				m_fRotation += Input.GetAxis("Mouse ScrollWheel") * m_fRotationSensitivity;
			}
		}
		// With variants, m_fRotation acts as a switch counter: a wheel delta of 0.1 times
		// sensitivity 50 adds 5, which passes 1, so ChangeVariant(1) runs and the counter returns
		// to 0.
		if (m_bHasVariants)
		{
			if (ControllerSupport.Instance.IsActive())
			{
				m_fRotation += ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_DPad_H) * m_fRotationSensitivityController;
			}
			else
			{
				m_fRotation += Input.GetAxis("Mouse ScrollWheel") * m_fRotationSensitivity;
			}
			float variantThreshold = 1f;
			if (m_fRotation > variantThreshold)
			{
				ChangeVariant(1);
				m_fRotation = 0f;
			}
			else if (m_fRotation < 0f - variantThreshold)
			{
				ChangeVariant(-1);
				m_fRotation = 0f;
			}
		}
		// PutDown commits only when the last Refresh allowed it; otherwise it just makes the
		// player speak.
		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
		{
			PutDown();
		}
		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || Input.GetKeyDown(KeyCode.Escape))
		{
			EndActivity();
		}
	}

	private void PrepareNow()
	{
		// The event is unsubscribed only on the event path; when StartActivity calls this directly
		// the flag is false.
		if (m_bAwaitingModel)
		{
			m_FurnishingItem.OnModelLoaded -= PrepareNow;
		}
		m_bAwaitingModel = false;
		PrepareGhost();
		// includeInactive also gathers colliders on inactive children, but only the enabled ones
		// are switched off and remembered.
		Collider[] colliders = m_FurnishingItem.GetComponentsInChildren<Collider>(includeInactive: true);
		for (int i = 0; i < colliders.Length; i++)
		{
			if (colliders[i].enabled)
			{
				m_DeactivatedColliders.Add(colliders[i]);
				colliders[i].enabled = false;
			}
		}
		// Kinematic stops physics from moving the item while its colliders are off.
		m_FurnishingItem.GetComponent<Rigidbody>().isKinematic = true;
	}

	private void PrepareGhost()
	{
		// The ghost root is a new object at the world origin with no rotation. It holds a copy of
		// the item's ghost override, which keeps the override's local position, rotation and scale
		// under a unit-scale root.
		m_ObjectGhost = new GameObject("ObjectGhost");
		GameObject model = m_FurnishingItem.Model;
		m_ObjectGhost.transform.localScale = model.transform.localScale;
		Transform ghostOverride = m_FurnishingItem.GetGhostOverride();
		GameObject ghostObject = Object.Instantiate(ghostOverride.gameObject);
		ghostObject.name = "GhostOverride";
		ghostObject.SetActive(value: true);
		ghostObject.transform.parent = m_ObjectGhost.transform;
		ghostObject.transform.localPosition = ghostOverride.localPosition;
		ghostObject.transform.localRotation = ghostOverride.localRotation;
		m_ObjectGhost.transform.localScale = Vector3.one;
		ghostObject.transform.localScale = ghostOverride.localScale;
		m_GhostRenderers = m_ObjectGhost.GetComponentsInChildren<Renderer>();
		Vector3 vMin = default(Vector3);
		Vector3 vMax = default(Vector3);
		foreach (Renderer ghostRenderer in m_GhostRenderers)
		{
			ghostRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
		// Because the root sits at the origin unrotated, the extents come out relative to the
		// ghost's own origin; for example vMin (-0.5,0,-0.3) and vMax (0.5,1.2,0.3) give centre
		// (0,0.6,0) and half-extents (0.5,0.6,0.3).
		Utils.GetExtentsOf(m_ObjectGhost, ref vMin, ref vMax);
		m_fGhostOffsetY = m_FurnishingItem.GhostOffsetY;
		m_vGhostCenter = 0.5f * (vMax + vMin);
		m_vGhostHalfExtents = 0.5f * (vMax - vMin);
		// Forcing false before SetProper(true, true) makes the flags differ, so the OK material is
		// applied to the fresh renderers.
		m_bCanPutDown = false;
		SetProper(bGood: true, bGoodPlacement: true);
	}

	private void DestroyGhost()
	{
		if (m_ObjectGhost != null)
		{
			Object.Destroy(m_ObjectGhost);
			m_ObjectGhost = null;
			m_GhostRenderers = null;
		}
	}

	private void Refresh()
	{
		m_Ray.origin = CameraController.Instance.transform.position;
		m_Ray.direction = CameraController.Instance.transform.forward;
		m_Hits = Physics.RaycastAll(m_Ray, m_fMaxPutDistance, Utils.ms_iLayerMask_Putdown, QueryTriggerInteraction.Ignore);
		// Hits tagged IgnoreOutline are dropped and the rest are copied back into m_Hits for
		// Utils.GetClosestRaycastHit.
		m_HitList.Clear();
		for (int i = 0; i < m_Hits.Length; i++)
		{
			RaycastHit hit = m_Hits[i];
			if (hit.collider.tag != "IgnoreOutline")
			{
				m_HitList.Add(hit);
			}
		}
		m_Hits = new RaycastHit[m_HitList.Count];
		for (int j = 0; j < m_HitList.Count; j++)
		{
			m_Hits[j] = m_HitList[j];
		}
		// With nothing in reach, the ghost is hidden and placement is refused.
		if (m_Hits.Length == 0)
		{
			SetProper(bGood: false, bGoodPlacement: false);
			return;
		}
		m_Hit = Utils.GetClosestRaycastHit(ref m_Hits);
		m_ObjectGhost.transform.position = m_Hit.point + Vector3.up * (m_fGhostOffsetY + 0.01f);
		// _hanged still holds the previous frame's result here, so the 0.1 push away from the
		// surface follows where the ghost was last frame.
		if (_hanged)
		{
			m_ObjectGhost.transform.position += m_Hit.normal * _normalHangOffset;
		}
		// 0 means a floor and about 90 a wall. Floors under m_fMaxPutAngle are tested first, then
		// walls between 85 and 95 for hangable items; any other surface shows the ghost but
		// refuses placement.
		float angle = Vector3.Angle(m_Hit.normal, Vector3.up);
		if (angle < m_fMaxPutAngle)
		{
			m_ObjectGhost.transform.rotation = m_qInitRotation;
			m_ObjectGhost.transform.RotateAround(m_ObjectGhost.transform.position, m_Hit.normal, m_fRotation);
			m_sDebug = "Max angle";
			if (m_Hit.collider.tag != "IgnoreOutline")
			{
				bool goodPlacement = CheckPlacementObstacles();
				SetProper(bGood: true, goodPlacement);
			}
			else
			{
				SetProper(bGood: true, bGoodPlacement: false);
			}
			_hanged = false;
		}
		else if (_hangable && angle > _minAngleHangable && angle < _maxAngleHangable)
		{
			// Faces the ghost along the wall normal, then applies the item's HangRotation and the
			// player's rotation around the normal.
			m_ObjectGhost.transform.rotation = Quaternion.LookRotation(m_Hit.normal, Vector3.up);
			m_ObjectGhost.transform.Rotate(_hangRotation);
			m_ObjectGhost.transform.RotateAround(m_ObjectGhost.transform.position, m_Hit.normal, m_fRotation);
			m_sDebug = "Hangeable";
			bool goodPlacement = CheckPlacementObstaclesForHanging();
			SetProper(bGood: true, goodPlacement);
			_hanged = true;
		}
		else
		{
			_hanged = false;
			// On unsupported slopes the rotation resets to world forward plus the yaw input, and
			// m_qInitRotation is ignored.
			m_ObjectGhost.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
			m_ObjectGhost.transform.Rotate(Vector3.up * m_fRotation);
			SetProper(bGood: true, bGoodPlacement: false);
			m_sDebug = "NOT hangable";
		}
	}

	/// <summary>
	/// Tests a box the size of the ghost bounds at its current pose, and passes only when exactly
	/// one counted collider overlaps. Triggers are included, so audio zones, item stacks and flat
	/// furnishings are subtracted: floor plus an AudioZone gives 2 - 1 = 1 and passes, while floor
	/// plus a chair gives 2 and fails.
	/// </summary>
	private bool CheckPlacementObstacles()
	{
		Quaternion rotation = m_ObjectGhost.transform.rotation;
		Vector3 center = m_ObjectGhost.transform.position + rotation * m_vGhostCenter + Vector3.up * m_fGhostOffsetY;
		Vector3 halfExtents = m_vGhostHalfExtents;
		int layerMask = (m_bFlatObject ? Utils.ms_iLayerMask_Physical : Utils.ms_iLayerMask_Placement);
		Collider[] overlaps = Physics.OverlapBox(center, halfExtents, rotation, layerMask, QueryTriggerInteraction.Collide);
		int audioZones = 0;
		int itemStacks = 0;
		int flatItems = 0;
		foreach (Collider collider in overlaps)
		{
			if (collider.GetComponent<AudioZone>())
			{
				audioZones++;
			}
			else if (collider.GetComponent<DynamicItemStack>())
			{
				itemStacks++;
			}
			FurnishingItem furnishingItem = collider.GetComponent<FurnishingItem>();
			if (furnishingItem && furnishingItem.IsFlat())
			{
				flatItems++;
			}
		}
		if (overlaps.Length - audioZones - itemStacks - flatItems == 1)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Refuses targets that are hangable items, doors or bikes. It then tests a box shrunk to 70%
	/// of the ghost bounds and nudged 0.01 along the normal against the placement and terrain
	/// layers, and passes when exactly one overlap besides audio zones remains.
	/// </summary>
	private bool CheckPlacementObstaclesForHanging()
	{
		Item item = m_Hit.collider.gameObject.GetComponent<Item>();
		if (item && item.ItemData.Hangable)
		{
			return false;
		}
		if (m_Hit.collider.gameObject.GetComponent<Door>())
		{
			return false;
		}
		if (m_Hit.collider.gameObject.GetComponent<Bike>())
		{
			return false;
		}
		Quaternion rotation = m_ObjectGhost.transform.rotation;
		Vector3 center = m_ObjectGhost.transform.position + rotation * m_vGhostCenter + m_Hit.normal * 0.01f;
		Vector3 halfExtents = m_vGhostHalfExtents * 0.7f;
		int layerMask = Utils.ms_iLayerMask_Placement | (1 << LayerMask.NameToLayer("Terrain"));
		Collider[] overlaps = Physics.OverlapBox(center, halfExtents, rotation, layerMask, QueryTriggerInteraction.Collide);
		int audioZones = 0;
		foreach (Collider collider in overlaps)
		{
			if (collider.GetComponent<AudioZone>())
			{
				audioZones++;
			}
		}
		if (overlaps.Length - audioZones == 1)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// bGood controls visibility, and bGoodPlacement picks the OK or error material for every slot
	/// of every ghost renderer. Assigning sharedMaterials swaps the assets without making
	/// per-renderer material copies.
	/// </summary>
	private void SetProper(bool bGood, bool bGoodPlacement)
	{
		m_ObjectGhost.SetActive(bGood);
		if (m_bCanPutDown != bGoodPlacement)
		{
			foreach (Renderer renderer in m_GhostRenderers)
			{
				Material[] sharedMaterials = renderer.sharedMaterials;
				for (int j = 0; j < sharedMaterials.Length; j++)
				{
					sharedMaterials[j] = (bGoodPlacement ? m_MaterialOk : m_MaterialError);
				}
				renderer.sharedMaterials = sharedMaterials;
			}
		}
		m_bCanPutDown = bGoodPlacement && bGood;
	}

	private void PutDown()
	{
		if (m_bCanPutDown)
		{
			// Pulls a hung ghost 0.07 back toward the wall, undoing most of the 0.1 offset from
			// Refresh and leaving 0.03.
			if (_hanged)
			{
				m_ObjectGhost.transform.position -= m_Hit.normal * 0.07f;
			}
			// The colliders are restored and then forgotten, so EndActivity does not touch them
			// again.
			foreach (Collider deactivatedCollider in m_DeactivatedColliders)
			{
				deactivatedCollider.enabled = true;
			}
			m_DeactivatedColliders.Clear();
			// An item held by a slot snapper is first detached and reparented under
			// DynamicsHolder, keeping its world pose.
			ISlotSnapper slotSnapper = m_FurnishingItem.GetComponentInParent<ISlotSnapper>();
			if (slotSnapper != null)
			{
				slotSnapper.OnObjectRemoved(m_FurnishingItem.gameObject);
				m_FurnishingItem.transform.SetParent(DynamicsHolder.Instance.transform, worldPositionStays: true);
			}
			m_FurnishingItem.MoveTo(m_ObjectGhost.transform, m_iMode == Mode.MovingExisting);
			m_FurnishingItem.Install();
			m_FurnishingItem.InstallFX();
			// When the item did not end up installed in the scene and came from the inventory, one
			// copy is dropped, moved to the ghost, parented under DynamicsHolder and installed
			// with the current variant; the inventory original returns to STORED if more remain.
			if (!m_FurnishingItem.IsInstalledInScene())
			{
				FurnishingItem furnishingItem = m_FurnishingItem;
				if (m_iMode == Mode.PuttingNewFromEq)
				{
					furnishingItem = Player.Instance.Inventory.DropItem(m_FurnishingItem, 1, true) as FurnishingItem;
					furnishingItem.MoveTo(m_ObjectGhost.transform, false);
					furnishingItem.transform.SetParent(DynamicsHolder.Instance.transform, worldPositionStays: true);
					furnishingItem.MoveTo(m_ObjectGhost.transform, false);
					furnishingItem.Install();
					if (m_bHasVariants)
					{
						furnishingItem.GetComponent<FurnishingItem>().ForceVariant(m_FurnishingItem.GetVariant());
					}
					if (Player.Instance.Inventory.GetNumberOfItems(m_FurnishingItem.ItemData) > 0)
					{
						m_FurnishingItem.Initialize(Item.ItemState.STORED);
					}
				}
			}
			EndActivity();
		}
		else
		{
			Player.Instance.SpeakAbility.Speak("CannotPutDownHere");
		}
	}

	/// <summary>
	/// Rebuilds the ghost so its shape and bounds come from the item after the variant change.
	/// </summary>
	private void ChangeVariant(int iDir)
	{
		if (m_bHasVariants)
		{
			m_FurnishingItem.ChangeVariant(iDir);
			DestroyGhost();
			PrepareGhost();
		}
	}

	/// <summary>
	/// Rebuilt every frame so the single Cancel entry and the LMB hint stay shown.
	/// </summary>
	private void InteractionsManagment()
	{
		listOfInteractions.Clear();
		listOfInteractions.Add(new Interaction("Cancel", GetType(), base.gameObject, EndActivity));
		GUIInteractions.Instance.SetInteractions(listOfInteractions);
		GUIInteractions.Instance.ShowLMBAction(true);
	}

	/// <summary>
	/// Shared by Cancel, Escape or EQ, and PutDown: it re-enables any colliders still switched off
	/// (none after a successful PutDown), hides the prompts and destroys this component.
	/// </summary>
	public override void EndActivity()
	{
		base.EndActivity();
		DestroyGhost();
		foreach (Collider deactivatedCollider in m_DeactivatedColliders)
		{
			deactivatedCollider.enabled = true;
		}
		m_DeactivatedColliders.Clear();
		GUIInteractions.Instance.ShowLMBAction(false);
		GUIInteractions.Instance.ShowScrollAction(show: false);
		GUIInteractions.Instance.ShowSpaceAction(false);
		Object.Destroy(this);
	}

	public override bool CanFastTravelNow()
	{
		return false;
	}
}
