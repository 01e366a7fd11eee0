/*
 * Acts as the central manager for farm cells. Each world point or area is mapped to a CropCell
 * held by one of the FieldProjector children, and tools such as plowing, shoveling, cutting,
 * sowing and fertilizing act on those cells. A ring of CropPatch objects around the camera is kept
 * alive, and dirty patches are rebuilt one per frame. Game-time events from TimeController are
 * forwarded to the active projectors and the CropData children. Start must run before the tool
 * methods are used, since it caches projectors and crop data. ActivateProjectors must run before
 * patches are created or rebuilt in Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using AwesomeTechnologies.VegetationSystem;
using System.Linq;

/// <summary>
/// Singleton component that also acts as a time-change listener and a save provider. The instance
/// is registered in Awake and returned by GetInstance.
/// </summary>
public class CropManager : MonoBehaviour, ITimeHasChangedListener, ISaveManager
{
	// INTERFACE

	public static CropManager GetInstance()
	{
		// Returns the most recent instance to run Awake. It is null until any instance has run
		// Awake.
		return ms_Instance;
	}

	public static bool IsInstance()
	{
		return ms_Instance != null;
	}

	private void Awake()
	{
		// Registered in Awake so other components can find the manager in their own Start. Unity
		// calls OnEnable right after Awake, so the flag is cleared first to make that first
		// OnEnable return early.
		ms_Instance = this;
		_isInitialized = false;
	}

	private void Start()
	{
		// Unity has already called OnEnable before Start, and that call skipped its work because
		// the flag was false. Setting the flag and calling OnEnable by hand means the crop data
		// caching and time subscription run once, after every Awake has finished.
		_isInitialized = true;
		OnEnable();

		// Hide marker at start
		m_CropCellMarker.SetVisible(false);

		// Get reference to the vegetation studio system (if we even have any Vegetation Studio assets)
		m_VSP = GameObject.FindObjectOfType<VegetationSystemPro>();

		// Area markers
		for(int i=0; i<m_iCellAreaMarkersCount; ++i)
		{
			// Builds a fixed pool of hidden area markers. SetCellAreaMarkers only shows and reuses
			// these, so at most m_iCellAreaMarkersCount cells (100 by default) can be marked at
			// once.
			GameObject go = GameObject.Instantiate(m_CellAreaMarkerPrefab);
			go.name = "CAM_" + i;
			go.transform.parent = m_tCellAreaMarkersParent;
			go.SetActive(false);
			m_CellAreaMarkers.Add( go.GetComponent<CropCellMarker>() );
		}

		m_tCameraController = CameraController.Instance.transform;

		// Overwrites the 150 default. With the default spread of 15, a patch is 30 cell widths
		// across.
		m_fPatchSize = m_iPatchSpread * CropCell.ms_fSize * 2f;

		// Init the field projectors
		m_FieldProjectors = GetComponentsInChildren<FieldProjector>();

		Debug.Log("Initializing field projectors ("+m_FieldProjectors.Length+")");
		float initTimeStart = Time.realtimeSinceStartup;
		// Every projector gets Init, including ones that later report IsDeactivated. Projection
		// itself is deferred to ActivateProjectors.
		foreach(FieldProjector fp in m_FieldProjectors)
		{
			fp.Init(this);
		}
		float initTimeEnd = Time.realtimeSinceStartup;
		float initTimeTotal = (initTimeEnd - initTimeStart)*1000f;
		Debug.Log("Init of field projectors took " + initTimeTotal + "ms");

		// Subscribe to time events
		TimeController.Instance.OnNewYear += OnNewYear;
		// The year and period handlers and the building handlers are attached once here, rather
		// than in OnEnable like the time-changed listener.
		TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
		PlayerVision.Instance.OnActivated += OnPlayerVisionActivated;

		BuildingAdministrator.Instance.OnScaffolding += OnBuildingPlaced;
		BuildingAdministrator.Instance.OnDestroyBuilding += OnBuildingDestroyed;

		// Notified last, so the plot areas see projectors that have already been initialised.
		PlotAreaManager.Instance.PostCropManagerStart();
	}

	private void Update()
	{
		// The fade runs only while alpha is positive. It loses 1 per scaled second, so the value
		// of 2 set by OnPlayerVisionActivated lasts about two seconds. The initial alpha of 1 also
		// runs this once at startup.
		if(m_cFadeColor.a > 0f)
		{
			m_cFadeColor.a -= Time.deltaTime;
			if(m_cFadeColor.a < 0)
			{
				// Alpha is clamped to 0 here, so this branch and the highlight teardown run once
				// per fade, after which the outer check stops the block.
				m_cFadeColor.a = 0;

				// Remove the highlights
				Utils.DestroyChildrenOf(m_tHighlightsParent, m_tHighlightsParent);
			}

			// The highlight objects use these shared materials, so one SetColor call fades every
			// highlight instance together.
			m_CropHighlightMat_Crops.SetColor("_Color", m_cFadeColor);
			for(int i=0; i<m_CropHighlightMat_Plants.Length; ++i)
			{
				m_CropHighlightMat_Plants[i].SetColor("_Color", m_cFadeColor);
			}
			m_FullFertilityHighlightMat.SetColor("_Color", m_cFadeColor);
			m_AverageFertilityHighlightMat.SetColor("_Color", m_cFadeColor);
			m_LowFertilityHighlightMat.SetColor("_Color", m_cFadeColor);
		}

		// Throttles vegetation removal to one cell per pass. After a removal the counter is 2, so
		// it counts 2, 1, 0 and the next cell goes on the third frame after. While the queue is
		// empty the counter keeps falling below zero, so a newly queued cell is handled on the
		// next frame.
		if (m_DelayedVSPRemovalCells.Count > 0 && skipQueueCounter <= 0)
		{
			CropCell cellForRemoval = m_DelayedVSPRemovalCells.Dequeue();
			cellForRemoval.ForceVSPRemovalNow();
			skipQueueCounter = 2;
		}
		else
		{
			skipQueueCounter--;
		}

		// Camera tracking and patch rebuilding wait for ActivateProjectors. Before then,
		// m_CropPatches is never filled.
		if(m_bProjectorsInitialized)
		{
			CheckCameraMovement();

			// Check for crop patches that need rebuilding
			for(int i=0; i<m_CropPatches.Count; ++i)
			{
				if(m_CropPatches[i].Dirty)
				{
					m_CropPatches[i].Rebuild();
					break;
				}
			}
		}
	}

	private void OnEnable()
	{
		// Skips the automatic OnEnable that runs before Start. Later re-enables run the full body
		// again, which re-caches and re-runs Init on every CropData.
		if(!_isInitialized)
		{
			return;
		}

		// Cache reference to datas
		m_Datas = GetComponentsInChildren<CropData>(false);
		// The false argument excludes inactive CropData children, so GetCropDataByName cannot find
		// them.
		foreach(CropData cd in m_Datas)
		{
			cd.Init();
		}

		// We want the plants to spawn inside the procedural geometry object
		GameObject pgo = GameObject.Find("ProceduralGeometry");
		// The root is created if the scene lacks it, so new CropPatch objects always get a parent.
		if(pgo == null)
		{
			pgo = new GameObject("ProceduralGeometry");
		}
		m_tWorldParent = pgo.transform;
		// Planted and sown plant objects are parented under this child. It is null if no child
		// named "GrowingPlants" exists.
		m_tGrowingParent = this.transform.Find("GrowingPlants");

		TimeController.Instance.SubscribeTimeHasChangedListener(this);
	}

	private void OnDisable()
	{
		TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
	}

	/// <summary>
	/// Patches are refreshed only after the camera has moved more than 2 units since the last
	/// refresh. m_vPrevCamPos starts at -10000 on each axis, so the first check after activation
	/// always refreshes.
	/// </summary>
	private void CheckCameraMovement()
	{
		// This check is required because the camera might have rotated as the player is moving around
		m_vCamDist = m_tCameraController.position - m_vPrevCamPos;
		if(m_vCamDist.magnitude > 2f)
		{
			m_vPrevCamPos = m_tCameraController.position;
			m_vCamDist = Vector3.zero;
			RefreshCropPatches();
		}
	}

	/// <summary>
	/// Refreshes immediately and resets the movement baseline to the current camera position, so
	/// CheckCameraMovement measures from here. It does nothing before ActivateProjectors.
	/// </summary>
	public void ForceCropPatchesRefresh()
	{
		if(m_bProjectorsInitialized)
		{
			RefreshCropPatches();
			m_vCamDist = Vector3.zero;
			m_vPrevCamPos = CameraController.Instance.transform.position;
		}
	}

	/// <summary>
	/// Finds the index of the cell's CropData in m_Datas and marks only the first not-yet-dirty
	/// patch that reports holding that cell for that index. Patches that are already dirty are
	/// skipped because they will rebuild anyway. If the cell's data is not among m_Datas, nothing
	/// is marked.
	/// </summary>
	public void ForceCropPatchRebuildNoRefresh(CropCell callingCell)
	{
		// Want this to not do all patches, as that was causing problems when they destroyed themselves
		// during the rebuild...
		
		// Find CropData idx and mark the matching patch of the calling CropCell as dirty
		for(int i=0; i<m_Datas.Length; ++i)
		{
			if(m_Datas[i] == callingCell.m_Data)
			{
				for(int j=0; j<m_CropPatches.Count; ++j)
				{
					if(!m_CropPatches[j].Dirty)
					{
						if(m_CropPatches[j].HasCell(callingCell, i))
						{
							m_CropPatches[j].Dirty = true;
							return;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// ForceDirty marks every patch, and Update then rebuilds them one per frame.
	/// </summary>
	public void ForceCropPatchRebuildAll()
	{
		for(int i=0; i<m_CropPatches.Count; ++i)
		{
			m_CropPatches[i].ForceDirty();
		}
	}

	private void OnNewYear()
	{
		// Projectors handle the new year first. The leftover removal queue is then dropped, and
		// finally every patch is dirtied so the rebuild reflects the projectors' new state.
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				m_FieldProjectors[i].OnNewYear();
			}
		}

		// Remove any left over delayed removal cells (they are already removed from CropPatches now)
		m_DelayedVSPRemovalCells.Clear();

		ForceCropPatchRebuildAll();
	}

	private void OnNewTimePeriod()
	{
		// At time period 11 we flush out all crops and plants that are not cyclic
		if(TimeController.Instance.CurrentTimePeriodID == 11)
		{
			// The flush runs before CropData and projectors process the new period, so they see
			// the cells already cleared. Passing false keeps cells that the cells themselves treat
			// as cyclic.
			DestroyAllCropsAndPlants(false);
		}

		for(int i=0; i<m_Datas.Length; ++i)
		{
			m_Datas[i].OnNewTimePeriod();
		}

		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				m_FieldProjectors[i].OnNewTimePeriod();
			}
		}
	}

	/// <summary>
	/// fTime is the game-time delta in seconds taken from TimeController's DeltaTimeSpan.
	/// Deactivated projectors receive nothing.
	/// </summary>
	private void OnTimePassed(float fTime)
	{
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				m_FieldProjectors[i].OnTimePassed(fTime);
			}
		}
	}

	/// <summary>
	/// Once set, each TimeHasChanged call runs GrowAllCells, until a pass finds every crop cell at
	/// progress 1 or more.
	/// </summary>
	public void ForceVegetationGrowth()
	{
		// If everything is already fully grown, we don't need to do anything
		// so we use this little bool to track progress until complete
		m_bForcedGrowth = true;
	}
	
	public void ForceVegetationGrowthProgress(float fProgress)
	{
	}

	public void TimeHasChanged(DateTime currentDateTime)
	{
		// Forced growth advances crops by 0.1 × 0.01 = 0.001 progress per time change.
		if(m_bForcedGrowth)
		{
			GrowAllCells(0.01f);
		}

		TimeSpan timeSinceLastUpdate = TimeController.Instance.DeltaTimeSpan;
		OnTimePassed((float)timeSinceLastUpdate.TotalSeconds);
	}

	public void OnPointPlowed(Vector3 vPoint)
	{
		// Converts the world point to integer cell coordinates. A point outside every active
		// projector has no cell, and the call does nothing.
		int x = CropCell.ToIntX(vPoint.x);
		int z = CropCell.ToIntZ(vPoint.z);
		CropCell cc = GetCellAt(x, z);
		if(cc != null)
		{
			cc.OnPlowed();
			// Marks the cell modified and lets every patch that holds it schedule a rebuild.
			OnCropCellDirty(cc);
		}
	}

	public void OnPointShoveled(Vector3 vPoint)
	{
		int x = CropCell.ToIntX(vPoint.x);
		int z = CropCell.ToIntZ(vPoint.z);
		CropCell cc = GetCellAt(x, z);
		if(cc != null)
		{
			cc.OnShoveled();
			OnCropCellDirty(cc);
		}
	}

	/// <summary>
	/// Cuts in a circular sector. Vegetation-system foliage instances are handled first, then the
	/// projector cells inside the same sector. The return value is true only when at least one item
	/// went into the backpack. Items dropped on the ground for lack of space do not count.
	/// </summary>
	public bool OnCutDownArc(Vector3 vOrigin, Vector3 vForward, float fAngle, float fRadius)
	{
		// Tallies each item type and count that reached the backpack. It feeds the achievement,
		// inventory popup and quest updates at the end.
		Dictionary<ItemData, int> addedItems = new Dictionary<ItemData, int>();

		bool bFoundSomething = false;
		// Shared by both phases. Items are offered only while grassCount < 2, and only grass items
		// raise it. After two grass items, no further item of any kind is added or dropped during
		// this swing, though effects still play.
		int grassCount = 0;

		if(m_VSP != null)
		{
			List<Vector3> vsps = new List<Vector3>();
			m_VSP.GetInstancesInRange(vOrigin, fRadius, vForward, fAngle, ref vsps);
			// Set from the raw instance count, even when none of the instances map to a cell.
			bFoundSomething = vsps.Count > 0;
			foreach(Vector3 pos in vsps)
			{
				int x = CropCell.ToIntX(pos.x);
				int z = CropCell.ToIntZ(pos.z);
				CropCell cc = GetCellAt(x, z);
				// Instances outside any active projector have no cell, so the null-conditional
				// call yields false and they are skipped.
				bool remove = cc?.OnVSPFoilageRemoved() ?? false;
				if (remove)
				{
					// The spawn prefab does not depend on the cell, because ChooseSpawnPrefab
					// returns the first configured prefab.
					GameObject spawnGO = ChooseSpawnPrefab(cc);
					if(spawnGO != null)
					{
						ItemData id = spawnGO.GetComponent<Item>().ItemData;
            
						if(grassCount < 2)
						{
							CheckSpaceInventory(cc, vOrigin, spawnGO, id, addedItems);

							// If added item is of type grass, increase counter
							if(id.name.Contains("Grass"))
							{
								grassCount++;
							}
						}

						// Looks up an effect prefab named "Scythe_" followed by the spawn prefab's
						// name. If none matches, no effect plays.
						GameObject fxPrefab = ChooseFXPrefab("Scythe", spawnGO.name);
						if(fxPrefab != null)
						{
							GameObject fxGO = GameObject.Instantiate(fxPrefab);
							fxGO.transform.position = cc.GetCenter();
						}
					}
				}
			}
		}

		List<CropCell> cellList = new List<CropCell>();
		// Cells are selected by the same origin, radius, direction and angle as the foliage query.
		GetCellsInRange(vOrigin, fRadius, vForward, fAngle, ref cellList);

		foreach(CropCell cc in cellList)
		{
			// Handle cutting the crop
			if(cc.HasCrops())
			{
				GameObject cropItemGO = null;
				GameObject fxGO = null;
				// OnCropsCutDown reports the cut item and the effect through the ref arguments,
				// and either may stay null.
				cc.OnCropsCutDown(ref cropItemGO, ref fxGO);
					
				if(cropItemGO != null)
				{
					ItemData id = cropItemGO.GetComponent<Item>().ItemData;
					// When the backpack is full, the item's own ItemPrefab is what gets dropped,
					// not the cut object.
					GameObject spawnPrefab = id.ItemPrefab.gameObject;

					// If added item is of type grass, increase counter
					if(grassCount < 2)
					{
						CheckSpaceInventory(cc, vOrigin, spawnPrefab, id, addedItems);

						if(id.name.Contains("Grass"))
						{
							grassCount++;
						}
					}

					if(fxGO != null)
					{
						GameObject fxGO2 = GameObject.Instantiate(fxGO);
						fxGO2.transform.position = cc.GetCenter();
					}
				}

				OnCropCellDirty(cc); // handles VSP cutting too
			}

			// Handle cutting plants...
			if(cc.m_iGrowthType == CropCell.GrowthType.Plants)
			{
				GrowingPlantObject gpo = cc.m_GrowingPlant;
				bool remove = true;
				if(gpo != null)
				{
					// If harvestable, make sure we get all that we want
					if(gpo.IsReadyToHarvest() && !gpo.IsRotten() && gpo.CanBeHarvestedByCutting())
					{
						// The harvest receives the same tally dictionary that the quest and
						// achievement updates read below.
						gpo.OnHarvest(addedItems);
					}

					if(!gpo.CanBeDestroyedWithScythe())
					{
						remove = false;
					}
				}

				if(remove)
				{
					cc.OnDestroyed(true);
				}
			}
		}

		// Quest updates
		foreach(KeyValuePair<ItemData, int> pair in addedItems)
		{
			// Any non-grass entry in the tally unlocks the first-harvest achievement if it is not
			// yet held locally.
			if(!AchievementsManager.Instance.CheckAchievementLocal(AchievementNames.FirstHarvest) && !pair.Key.Name.Contains("Grass"))
			{
				AchievementsManager.Instance.UnlockAchievement(AchievementNames.FirstHarvest);
			}

			InfoAmountItemsInventory.Instance.RefreshNumberOfItems(pair.Key.Icon, pair.Value, true);
			QuestManager.Instance.OnPlayerHarvestedItems(pair.Key, pair.Value);
		}

		// We found something, but no crops - must be Foilage!
		if(bFoundSomething && cellList.Count == 0)
		{
			// Random.Range with integer bounds excludes the maximum, so the line suffix is 1, 2 or
			// 3.
			Player.Instance.SpeakAbility.SpeakIfPossible("CannotCutFoilage_" + UnityEngine.Random.Range(1, 4));
		}

		return (addedItems.Count > 0);
	}

	public void OnCropCellDirty(CropCell cc)
	{
		// Mark all cells inside, clear any necessary data and mark the patch for rebuild next time
		cc.OnModified();

		for(int i=0; i<m_CropPatches.Count; ++i)
		{
			m_CropPatches[i].OnCropCellDirty(cc);
		}
	}

	/// <summary>
	/// Handles one unit. It goes into the backpack and is counted in addedItems when there is room.
	/// Otherwise the no-space line is spoken and a world copy is dropped at the cell.
	/// </summary>
	private void CheckSpaceInventory(CropCell cc, Vector3 origin, GameObject prefab, ItemData data, Dictionary<ItemData, int> addedItems)
	{
		if(Player.Instance.Inventory.Backpack.ItemContainer.IsEnoughSpaceForItems(data, 1))
		{
			Player.Instance.Inventory.AddItemsToInventory (data, 1);
			
			if (addedItems.ContainsKey (data))
				addedItems [data] += 1;
			else
				addedItems.Add (data, 1);
		}
		else
		{
			// Speak line
			SpeakAbility.SpeakNoMoreSpace();

			// Spawn the item on the ground. :/
			SpawnObjectOnGround(cc, origin, prefab);
		}
	}

	private void SpawnObjectOnGround(CropCell cc, Vector3 origin, GameObject prefab)
	{
		// Get direction from origin to crop cell... we want to spawn in front
		Vector3 vKnifeToCrop = cc.GetCenter() - origin;
		// Flattened to the ground plane so the tilt of the swing does not affect the facing.
		vKnifeToCrop.y = 0;
		// A horizontal vector perpendicular to the swing. For a swing along +Z, Cross(forward, up)
		// gives -X.
		Vector3 vKnifeRight = Vector3.Cross(vKnifeToCrop.normalized, Vector3.up);

		GameObject spawnGo = Instantiate(prefab);
		spawnGo.transform.position = cc.GetCenter();
		// The object is reparented with world position kept, so it stays at the cell centre.
		spawnGo.transform.SetParent(DynamicsHolder.Instance.transform, true);
		spawnGo.transform.LookAt(spawnGo.transform.position + vKnifeRight, Vector3.up);
		// Random yaw of ±20° about world up, tilt of ±10° about the object's own right axis, and
		// scale between 0.8 and 1.1 vary each drop.
		spawnGo.transform.Rotate( Vector3.up	 * UnityEngine.Random.Range(-20f, 20f), Space.World);
		spawnGo.transform.Rotate( Vector3.right * UnityEngine.Random.Range(-10f, 10f), Space.Self);
		spawnGo.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.8f, 1.1f);
	}

	/// <summary>
	/// Box-shaped cut around vCenter, spanning fHalfWidth along vRight and fHalfDepth along
	/// vForward. Unlike the arc cut, nothing is checked for space. Items go to targetContainer when
	/// it is given, and only items sent to the player inventory are tallied, so a container cut
	/// returns false. Plants are always destroyed here.
	/// </summary>
	public bool OnCutDownArea(Vector3 vCenter, Vector3 vRight, Vector3 vForward, float fHalfWidth, float fHalfDepth, ItemContainer targetContainer, string sCutTypeName, bool bAddToContainer)
	{
		Dictionary<ItemData, int> addedItems = new Dictionary<ItemData, int>();

		bool bFoundSomething = false;
		int grassCount = 0;

		if(m_VSP != null)
		{
			List<Vector3> vsps = new List<Vector3>();
			m_VSP.GetInstancesInRange(vCenter, vRight, vForward, fHalfWidth, fHalfDepth, ref vsps);
			foreach(Vector3 pos in vsps)
			{
				int x = CropCell.ToIntX(pos.x);
				int z = CropCell.ToIntZ(pos.z);
				CropCell cc = GetCellAt(x, z);
				bool remove = cc?.OnVSPFoilageRemoved() ?? false;
				if (remove)
				{
					GameObject spawnGO = ChooseSpawnPrefab(cc);
					if(spawnGO != null)
					{
						// Foliage yields items only when bAddToContainer is true, but the effect
						// plays either way.
						if(bAddToContainer)
						{
							// Adds foilage where we are cutting area with scythe - for the seen door side panel
							ItemData id = spawnGO.GetComponent<Item>().ItemData;

							// If added item is of type grass, increase counter
							if(id.name.Contains("Grass"))
							{
								// The counter rises before the check below, so a third grass item
								// already fails the check. The trace is: grass 1 → 1, added; grass
								// 2 → 2, added; grass 3 → 3, skipped. From then on every item in
								// this cut is skipped.
								grassCount++;
							}
							
							if(grassCount < 3) // 3
							{
								if(targetContainer == null)
								{
									Player.Instance.Inventory.AddItemsToInventory (id, 1);
									if (addedItems.ContainsKey (id))
										addedItems [id] += 1;
									else
										addedItems.Add (id, 1);

								}
								else
								{
									// We want all (harvestable) vegies to go to the container we dropped the scythe in
									targetContainer.AddItemFromData(id);
								}
							}
						}
						
						GameObject fxPrefab = ChooseFXPrefab(sCutTypeName, spawnGO.name);
						if(fxPrefab != null)
						{
							GameObject fxGO = GameObject.Instantiate(fxPrefab);
							fxGO.transform.position = cc.GetCenter();
						}
					}
				}
			}

			// Computed after the loop here, but it carries the same meaning as in the arc cut:
			// foliage was in range.
			bFoundSomething = vsps.Count > 0;
		}

		List<CropCell> cellList = new List<CropCell>();
		GetCellsInRange(vCenter, vRight, vForward, fHalfWidth, fHalfDepth, ref cellList);

		foreach(CropCell cc in cellList)
		{
			// Handle cutting the crop
			if(cc.HasCrops())
			{
				GameObject cropItemGO = null;
				GameObject fxGO = null;
				cc.OnCropsCutDown(ref cropItemGO, ref fxGO);

				if(cropItemGO != null)
				{
					// Crop items from cells are taken regardless of bAddToContainer, and they
					// share the foliage grass counter.
					ItemData id = cropItemGO.GetComponent<Item>().ItemData;
					// If added item is of type grass, increase counter
					if(id.name.Contains("Grass"))
					{
						grassCount++;
					}
					if(grassCount < 3)
					{
						if(targetContainer == null)
						{
							Player.Instance.Inventory.AddItemsToInventory (id, 1);
							if (addedItems.ContainsKey (id))
								addedItems [id] += 1;
							else
								addedItems.Add (id, 1);
						}
						else
						{
							// We want all (harvestable) vegies to go to the container we dropped the scythe in
							targetContainer.AddItemFromData(id);
						}
					}

					if(fxGO != null)
					{
						GameObject fxGO2 = GameObject.Instantiate(fxGO);
						fxGO2.transform.position = cc.GetCenter();
					}
				}

				OnCropCellDirty(cc); // handles VSP cutting too
			}

			// Handle cutting plants...
			if(cc.m_iGrowthType == CropCell.GrowthType.Plants)
			{
				GrowingPlantObject gpo = cc.m_GrowingPlant;
				// Ripe, sound, cuttable plants go to targetContainer only when bAddToContainer is
				// set. In every case the cell is destroyed below.
				if(gpo != null && gpo.IsReadyToHarvest() && !gpo.IsRotten() && gpo.CanBeHarvestedByCutting())
				{
					if(bAddToContainer) // do we want each harvested plant while cutting an area?
					{
						// If harvestable, make sure we get all that we want
						gpo.OnHarvestedToContainer(targetContainer);
					}
				}

				cc.OnDestroyed(true);
			}
		}

		// Quest updates
		foreach(KeyValuePair<ItemData, int> pair in addedItems)
		{
			InfoAmountItemsInventory.Instance.RefreshNumberOfItems(pair.Key.Icon, pair.Value, true);
			QuestManager.Instance.OnPlayerHarvestedItems(pair.Key, pair.Value);
		}

		// We found something, but no crops - must be Foilage!
		if(bFoundSomething && cellList.Count == 0)
		{
			Player.Instance.SpeakAbility.SpeakIfPossible("CannotCutFoilage_" + UnityEngine.Random.Range(1, 4));
		}

		return (addedItems.Count > 0);
	}

	/// <summary>
	/// Clearing overload that gives no items or effects. Foliage in the box is removed from its
	/// cells, crops are cut only when RemoveProceduralCrops is true, and plant cells are always
	/// destroyed. Hand-placed destructibles overlapping the box are then destroyed.
	/// </summary>
	public void OnCutDownArea(Vector3 vCenter, Vector3 vRight, Vector3 vForward, float fHalfWidth, float fHalfDepth, bool RemoveProceduralCrops)
	{
		bool bFoundSomething = false;

		if(m_VSP != null)
		{
			List<Vector3> vsps = new List<Vector3>();
			m_VSP.GetInstancesInRange(vCenter, vRight, vForward, fHalfWidth, fHalfDepth, ref vsps);
			foreach(Vector3 pos in vsps)
			{
				int x = CropCell.ToIntX(pos.x);
				int z = CropCell.ToIntZ(pos.z);
				CropCell cc = GetCellAt(x, z);
				cc?.OnVSPFoilageRemoved();
			}

			bFoundSomething = vsps.Count > 0;
		}

		List<CropCell> cellList = new List<CropCell>();
		GetCellsInRange(vCenter, vRight, vForward, fHalfWidth, fHalfDepth, ref cellList);

		foreach(CropCell cc in cellList)
		{
			// Handle cutting the crop
			if(RemoveProceduralCrops && cc.HasCrops())
			{
				GameObject cropItemGO = null;
				GameObject fxGO = null;
				// The returned item and effect are discarded, so nothing is spawned or given.
				cc.OnCropsCutDown(ref cropItemGO, ref fxGO);
				OnCropCellDirty(cc); // handles VSP cutting too
			}

			// Remove plants as well
			if(cc.m_iGrowthType == CropCell.GrowthType.Plants)
			{
				cc.OnDestroyed(true);
			}
		}

		// The physics box is oriented from vForward alone. Its half extents are (fHalfWidth, 3,
		// fHalfDepth), so it reaches 3 units above and below vCenter.
		m_qTemp = UnityEngine.Quaternion.LookRotation(vForward, Vector3.up);
		m_vTemp.x = fHalfWidth;
		m_vTemp.z = fHalfDepth;
		m_vTemp.y = 3f;
		// The scratch fields m_qTemp and m_vTemp hold the box rotation and extents. Triggers are
		// included in the overlap.
		Collider[] hitColliders = Physics.OverlapBox(vCenter, m_vTemp, m_qTemp, Utils.ms_iLayerMask_Choppable, QueryTriggerInteraction.Collide);
		for(int i=0; i<hitColliders.Length; ++i)
		{
			HandPlacedDestructible hpd = hitColliders[i].GetComponent<HandPlacedDestructible>();
			if(hpd == null)
			{
				// A collider on a child object still finds the destructible on one of its parents.
				hpd = hitColliders[i].GetComponentInParent<HandPlacedDestructible>();
			}

			if(hpd != null)
			{
				hpd.DestroyNow();
			}
		}

		// We found something, but no crops - must be Foilage!
		if(bFoundSomething && cellList.Count == 0)
		{
			Player.Instance.SpeakAbility.SpeakIfPossible("CannotCutFoilage_" + UnityEngine.Random.Range(1, 4));
		}
	}

	/// <summary>
	/// Only cells flagged restorable are handed to their own projector's Restore, so the same box
	/// can be passed without harming other cells.
	/// </summary>
	public void OnRestoreArea(Vector3 vCenter, Vector3 vRight, Vector3 vForward, float fHalfWidth, float fHalfDepth)
	{
		// List of all CropCells in range
		List<CropCell> cellList = new List<CropCell>();
		GetCellsInRange(vCenter, vRight, vForward, fHalfWidth, fHalfDepth, ref cellList);

		// Restore any that need restoring...
		for(int i=0; i<cellList.Count; ++i)
		{
			if(cellList[i].m_bRestorable)
			{
				cellList[i].FieldProjector.Restore(cellList[i]);
			}
		}
	}

	/// <summary>
	/// Sows the cells under the currently visible area markers placed by SetCellAreaMarkers. Cells
	/// that are not ready for planting or sowing are left untouched.
	/// </summary>
	public void OnSowMarkedCellArea(string sCropDataName)
	{
		// Find the cropdata
		CropData cd = GetCropDataByName(sCropDataName);
		if(cd != null)
		{
			// Get unique list of Cells from all the markers we have covered
			List<CropCell> laCells = new List<CropCell>();
			foreach(CropCellMarker marker in m_CellAreaMarkers)
			{
				if(marker.IsVisible())
				{
					CropCell cellAt = GetCellAt(marker.X, marker.Z);
					if(cellAt != null)
					{
						laCells.Add(cellAt);
					}
				}
			}

			// Set crops for any valid states
			foreach(CropCell cell in laCells)
			{
				if(cell.IsReadyForPlantingOrSowing())
				{
					cell.OnCropsSown(cd);
				}
			}

			// Force crop patch rebuild all for sound planting, but only for crops
			if(cd.m_iType == CropData.Type.ProceduralGrasslike)
			{
				if(laCells.Count > 0)
				{
					ForceCropPatchRebuildAll();
				}
			}
		}
		else
		{
			Debug.LogError("CropData '" + sCropDataName + "' not found in CropManager.");
		}
		
		// A warning raised through OnTooLateToSowWarning before this point is spoken once and
		// cleared. This runs even when the crop data was not found.
		if(m_bTooLateToSowWarning)
		{
			m_bTooLateToSowWarning = false;
			Player.Instance.SpeakAbility.Speak("TooLateToSow");
		}
	}

	/// <summary>
	/// Sows the box under tCenter. If a CropData matches the seed name with "SeedBag" removed,
	/// crops are sown on every ready cell for one seed in total. Otherwise a growing plant prefab
	/// is cloned onto each ready cell for one seed each, up to iMaxUsage.
	/// </summary>
	public void OnSowArea(ItemData seedData, Transform tCenter, float fHalfWidth, float fHalfDepth , int iMaxUsage, out int iSeedUsage)
	{
        Vector3 vCenter = tCenter.position;
        Vector3 vRight = tCenter.right;
        Vector3 vForward =tCenter.forward;

        // Get list of unique CropCells
        int gridHalfWidth = Mathf.CeilToInt(fHalfWidth / CropCell.ms_fSize);
        int gridHalfDepth = Mathf.CeilToInt(fHalfDepth / CropCell.ms_fSize);
        int gridMax = Mathf.Max(gridHalfWidth, gridHalfDepth);

        List<CropCell> laCells = new List<CropCell>();

        for (int x = -gridMax; x <= gridMax; x++)
		{
			for (int z = -gridMax; z <= gridMax; z++)
			{
				Vector3 v;
				v.x = vCenter.x + x * CropCell.ms_fSize;
				v.y = vCenter.y;
				v.z = vCenter.z + z * CropCell.ms_fSize;

				Vector3 vDiff = v - vCenter;
				vDiff.y = 0;
				float fDist = vDiff.magnitude;

				// Dot with the normalised offset times its length is the offset's projection on
				// each axis. At the centre the offset is zero, so both projections are 0 and the
				// centre cell always qualifies.
				float fDot1 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vRight) * fDist);
				float fDot2 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vForward) * fDist);

				if(fDot1 <= fHalfWidth && fDot2 <= fHalfDepth)
				{
					int ix = CropCell.ToIntX(v.x);
					int iz = CropCell.ToIntZ(v.z);
					CropCell cell = GetCellAt(ix, iz);
					if(cell != null)
					{
						if(!laCells.Contains(cell))
						{
							laCells.Add(cell);
						}
					}
				}
			}
		}

		iSeedUsage = 0;

		// Check instant exit conditions
		if(laCells.Count == 0)
		{
			// An empty area uses no seeds and skips the too-late warning.
			return;
		}

		// If cropdata allowed, we spawn procedural crops
		CropData cd = GetCropDataByName(seedData.name.Replace("SeedBag", ""));
		if(cd != null)
		{
			// Procedural sowing always reports one seed, even when no cell was actually ready.
			iSeedUsage = 1;

			// Set crops for any valid states
			foreach(CropCell cell in laCells)
			{
				if(cell.IsReadyForPlantingOrSowing())
				{
					cell.OnCropsSown(cd);
				}
			}

			// Force crop patch rebuild all for sound planting, but only for crops
			if(cd.m_iType == CropData.Type.ProceduralGrasslike)
			{
				if(laCells.Count > 0)
				{
					ForceCropPatchRebuildAll();
				}
			}
		}
		else
		{
			// The prefab name is built from the seed item name: "Planter" is removed, "Growing" is
			// appended, and "Tabacco" is replaced with "Tobacco".
			string sGrowingName = (seedData.name.Replace("Planter", "") + "Growing").Replace("Tabacco", "Tobacco");
			GrowingPlantObject gpo = GetGrowingPlantObjectByName(sGrowingName);
			if(gpo != null)
			{
                foreach (CropCell cell in laCells)
                {
                    if (cell.IsReadyForPlantingOrSowing())
					{
						GameObject newPot = GameObject.Instantiate(gpo.gameObject);
						newPot.name = gpo.name;
						GrowingPlantObject newGpo = newPot.GetComponent<GrowingPlantObject>();
                        cell.OnPlanted(newGpo, false);
                        newGpo.transform.SetParent(m_tGrowingParent, true);
						iSeedUsage++;

						// The check runs after planting, so at least one plant goes in when any
						// cell is ready. With iMaxUsage 0, one is planted, usage becomes 1, and
						// the loop stops.
						if(iSeedUsage >= iMaxUsage)
						{
							// we spent seeds!
							break;
						}
					}
                }
            }
			else
			{
				Debug.LogError("Unable to find growing plant '" + sGrowingName + "'");
			}
		}

		if(m_bTooLateToSowWarning)
		{
			m_bTooLateToSowWarning = false;
			Player.Instance.SpeakAbility.Speak("TooLateToSow");
		}
	}

	/// <summary>
	/// Uses the same box sampling as OnSowArea, and OnFluidInfluence is applied to the cell under
	/// each qualifying sample.
	/// </summary>
	public void OnFertilizeArea(Fluid.Type fluidType, Transform tCenter, float fHalfWidth, float fHalfDepth)
	{
		Vector3 vCenter = tCenter.position;
		Vector3 vRight = tCenter.right;
		Vector3 vForward = tCenter.forward;

		// Get list of unique CropCells
		int gridHalfWidth = Mathf.CeilToInt(fHalfWidth / CropCell.ms_fSize);
		int gridHalfDepth = Mathf.CeilToInt(fHalfDepth / CropCell.ms_fSize);
		int gridMax = Mathf.Max(gridHalfWidth, gridHalfDepth);

		List<CropCell> laCells = new List<CropCell>();

		for(int x=-gridMax; x<=gridMax; x++)
		{
			for(int z=-gridMax; z<=gridMax; z++)
			{
				Vector3 v;
				v.x = vCenter.x + x*CropCell.ms_fSize;
				v.y = vCenter.y;
				v.z = vCenter.z + z*CropCell.ms_fSize;

				Vector3 vDiff = v - vCenter;
				vDiff.y = 0;
				float fDist = vDiff.magnitude;

				float fDot1 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vRight) * fDist);
				float fDot2 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vForward) * fDist);

				if(fDot1 <= fHalfWidth && fDot2 <= fHalfDepth)
				{
					int ix = CropCell.ToIntX(v.x);
					int iz = CropCell.ToIntZ(v.z);
					CropCell cell = GetCellAt(ix, iz);
					if(cell != null)
					{
						if(!laCells.Contains(cell))
						{
							cell.OnFluidInfluence(fluidType);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns a new list of the distinct cells under the box, using the same sampling as
	/// OnSowArea. The list is empty when the box misses every field.
	/// </summary>
	public List<CropCell> GetCellsAt(Transform tCenter, float fHalfWidth, float fHalfDepth)
	{
		Vector3 vCenter = tCenter.position;
		Vector3 vRight = tCenter.right;
		Vector3 vForward = tCenter.forward;

		// Get list of unique CropCells
		int gridHalfWidth = Mathf.CeilToInt(fHalfWidth / CropCell.ms_fSize);
		int gridHalfDepth = Mathf.CeilToInt(fHalfDepth / CropCell.ms_fSize);
		int gridMax = Mathf.Max(gridHalfWidth, gridHalfDepth);

		List<CropCell> laCells = new List<CropCell>();

		for(int x=-gridMax; x<=gridMax; x++)
		{
			for(int z=-gridMax; z<=gridMax; z++)
			{
				Vector3 v;
				v.x = vCenter.x + x*CropCell.ms_fSize;
				v.y = vCenter.y;
				v.z = vCenter.z + z*CropCell.ms_fSize;

				Vector3 vDiff = v - vCenter;
				vDiff.y = 0;
				float fDist = vDiff.magnitude;

				float fDot1 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vRight) * fDist);
				float fDot2 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vForward) * fDist);

				if(fDot1 <= fHalfWidth && fDot2 <= fHalfDepth)
				{
					int ix = CropCell.ToIntX(v.x);
					int iz = CropCell.ToIntZ(v.z);
					CropCell cell = GetCellAt(ix, iz);
					if(cell != null)
					{
						if(!laCells.Contains(cell))
						{
							laCells.Add(cell);
						}
					}
				}
			}
		}

		return laCells;
	}

	/// <summary>
	/// Applies the fluid to each cell under a visible area marker. Markers off the fields are
	/// skipped.
	/// </summary>
	public void OnFluidMarkedCellArea(Fluid.Type fluidType)
	{
		// Get unique list of Cells from all the markers we have covered
		List<CropCell> laCells = new List<CropCell>();
		foreach(CropCellMarker marker in m_CellAreaMarkers)
		{
			if(marker.IsVisible())
			{
				CropCell cellAt = GetCellAt(marker.X, marker.Z);
				if(cellAt != null)
				{
					laCells.Add(cellAt);
				}
			}
		}

		// Apply fluid
		foreach(CropCell cell in laCells)
		{
			cell.OnFluidInfluence(fluidType);
		}
	}

	public void OnTooLateToSowWarning()
	{
		m_bTooLateToSowWarning = true;
	}

	public static int ms_iFertilityLossPerPlanting = 25;

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

	/// <summary>
	/// Only the patches need to react, so this forwards the change to each live patch.
	/// </summary>
	public void OnNewQualityLevelSet()
	{
		// really only need to handle changes to cell marker decal rendering, which all happens in the crop patches...
		for(int i=0; i<m_CropPatches.Count; ++i)
		{
			m_CropPatches[i].OnNewQualityLevelSet();
		}
	}

	// INTERFACE - read
	public bool IsPointPlowed(Vector3 vPoint)
	{
		// Returns false both for points off the fields and for cells in any state other than
		// Plowed.
		int x = CropCell.ToInt(vPoint.x);
		int z = CropCell.ToInt(vPoint.z);
		CropCell cc = GetCellAt(x, z);
		return cc != null && cc.IsState(CropCell.State.Plowed);
	}

	public bool IsPointPlowed(int x, int z)
	{
		CropCell cc = GetCellAt(x, z);
		return cc != null && cc.IsState(CropCell.State.Plowed);
	}

	/// <summary>
	/// A point with no cell counts as free, so only field cells can refuse space.
	/// </summary>
	public bool CheckForSpace(int x, int z)
	{
		CropCell cc = GetCellAt(x, z);

		if(cc == null)
		{
			return true;
		}

		return cc.IsReadyForPlantingOrSowing();
	}

	/// <summary>
	/// Scans a 6×6 block, because the upper bounds are exclusive. For ix = 10, x runs from 7 to 12.
	/// Any cell in it holding a tree plant makes the spot unavailable.
	/// </summary>
	public bool CheckSpaceAroundForTree(int ix, int iz)
	{
		int iCellOffset = 3;

		for(int x=-iCellOffset+ix; x<iCellOffset+ix; x++)
		{
			for(int z=-iCellOffset+iz; z<iCellOffset+iz; z++)
			{
				CropCell cc = GetCellAt(x, z);

				if(cc != null && cc.m_GrowingPlant != null && cc.m_GrowingPlant.GetIsTree)
				{
					return false;
				}
			}
		}

		return true;
	}

	public (CropCell, float) FindNearestCropCellWithVegies(Vector3 inPos)
	{
		Vector2 v2Pos = new Vector2(inPos.x, inPos.z);
		
		CropCell result = null;
    	float lowestDistance = float.MaxValue;
		foreach(var fp in m_FieldProjectors)
		{
			if(!fp.IsDeactivated() && fp.IsWithinBoundsXZ(inPos))
			{
				foreach(var cell in fp.GetCells())
				{
					if(cell.m_iGrowthType != CropCell.GrowthType.None && !cell.IsAutoGenerated())
					{
						// Naive route for now
						// Test for growing plant, ignore tree state plants as we dont want to count fruit bearing trees
						if(cell.m_iGrowthType == CropCell.GrowthType.Plants
							&& cell.m_GrowingPlant != null
							&& cell.IsEveryYearCyclic()
							&& !cell.m_GrowingPlant.IsReadyToHarvestFruits)
						{
							continue;
						}
						
						if(cell.m_GrowingPlant != null && cell.m_GrowingPlant.GetIsTree)
						{
							continue;
						}

						// Manual distance check required as we have a flat dict
						Vector3 cellPos = cell.GetPosition();
						Vector2 v2CellPos = new Vector2(cellPos.x, cellPos.z);
						float dstSq = Vector2.SqrMagnitude(v2CellPos - v2Pos);

						// Comparing squared values gives the same order as distances without a
						// square root.
						if(dstSq < lowestDistance)
						{
							lowestDistance = dstSq;
							result = cell;
						}
					}
				}
			}
		}
		
		return (result, lowestDistance);
	}

	/// <summary>
	/// Even with no cell at (x, z), the plant is still reparented, reset to unit scale and reported
	/// to quests. Only the cell link is missing.
	/// </summary>
	public void AddGrowingPlantToCell(GrowingPlantObject gpo, int x, int z)
	{
		// Find cell...
		CropCell cc = GetCellAt(x, z);
		if(cc != null)
		{
			cc.OnPlanted(gpo, true);
		}
		else
		{
			Debug.LogError("Unable to plant '" + gpo.name + "' at " + x + "," + z + "! No CropCell here!");
		}

		// parent/scale
		Transform t=gpo.transform;
		t.SetParent(m_tGrowingParent, true);
		t.localScale = Vector3.one;

		QuestManager.Instance.OnPlayerPlantedPlant(gpo.SourceItemData);
	}

	public CropCell GetCellAt(Vector3 vPoint)
	{
		int x = CropCell.ToIntX(vPoint.x);
		int z = CropCell.ToIntZ(vPoint.z);
		return GetCellAt(x, z);
	}

	/// <summary>
	/// Projectors are searched in GetComponentsInChildren order, and the first active one that
	/// returns a cell wins. Null means the coordinates are off every active field.
	/// </summary>
	public CropCell GetCellAt(int x, int z)
	{
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				CropCell cc = m_FieldProjectors[i].GetCellAt(x, z);

				if(cc != null)
				{
					return cc;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Only direct children of the growing parent are checked. Children without a
	/// GrowingPlantObject are skipped.
	/// </summary>
	public List<GrowingPlantObject> GetAllGrowingPlants()
	{
		List<GrowingPlantObject> laReturn = new List<GrowingPlantObject>();

		foreach(Transform t in m_tGrowingParent)
		{
			GrowingPlantObject plant = t.GetComponent<GrowingPlantObject>();
			if(plant)
			{
				laReturn.Add(plant);
			}
		}

		return laReturn;
	}

	/// <summary>
	/// Adds cells whose centres lie within fCheckRadius in the XZ plane and within fCheckAngle of
	/// vCheckForward, so fCheckAngle acts as a half-angle. Results are appended to the caller's
	/// list without clearing it.
	/// </summary>
	private void GetCellsInRange(Vector3 vCheckPos, float fCheckRadius, Vector3 vCheckForward, float fCheckAngle, ref List<CropCell> cells)
	{
		// We want all cells within the circle & angle
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				if(m_FieldProjectors[i].IsWithinBoundsXZ(vCheckPos, fCheckRadius))
				{
					foreach(CropCell cc in m_FieldProjectors[i].GetCells())
					{
						Vector3 vDiff = cc.GetCenter() - vCheckPos;
						vDiff.y = 0;
						if(vDiff.magnitude <= fCheckRadius && Vector3.Angle(vDiff.normalized, vCheckForward) <= fCheckAngle)
						{
							cells.Add(cc);
						}
					}
				}
			}
		}
	}

	private void GetCellsInRange(Vector3 vCheckPos, Vector3 vCheckRight, Vector3 vCheckForward, float fHalfWidth, float fHalfDepth, ref List<CropCell> cells)
	{
		// We want all cells within the area
		Vector3 vDiff = Vector3.zero;
		float fDist = 0f;
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				// A coarse test with two opposite corners of the box skips projectors the box
				// cannot touch, before the per-cell test runs.
				if(m_FieldProjectors[i].IsWithinBoundsXZ(vCheckPos-vCheckRight*fHalfWidth-vCheckForward*fHalfDepth, vCheckPos+vCheckRight*fHalfWidth+vCheckForward*fHalfDepth))
				{
					for(int j=0; j<m_FieldProjectors[i].GetCells().Count; ++j)
					{
						vDiff = m_FieldProjectors[i].GetCells()[j].GetCenter() - vCheckPos;
						vDiff.y = 0;
						fDist = vDiff.magnitude;

						// Absolute projections of the flattened offset on the right and forward
						// axes are compared with the half extents, which makes an
						// oriented-rectangle test.
						float fDot1 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vCheckRight)) * fDist;
						float fDot2 = Mathf.Abs(Vector3.Dot(vDiff.normalized, vCheckForward)) * fDist;

						if(fDot1 <= fHalfWidth && fDot2 <= fHalfDepth)
						{
							cells.Add(m_FieldProjectors[i].GetCells()[j]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects cells in the integer range from every active projector that might contain it.
	/// MayContainCell lets projectors outside the range be skipped.
	/// </summary>
	public List<CropCell> GetAllCells(int iMinX, int iMaxX, int iMinZ, int iMaxZ)
	{
		List<CropCell> cells = new List<CropCell>();
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				if(m_FieldProjectors[i].MayContainCell(iMinX, iMaxX, iMinZ, iMaxZ))
				{
					cells.AddRange(m_FieldProjectors[i].GetAllCells(iMinX, iMaxX, iMinZ, iMaxZ));
				}
			}
		}
		return cells;
	}

	/// <summary>
	/// Only Crops cells grow. Each call dirties every patch, and the forced-growth flag clears once
	/// no crop cell is below progress 1. With no crop cells at all, it clears on the first call.
	/// </summary>
	private void GrowAllCells(float fSpeedMul)
	{
		bool bFullyGrown = true;

		foreach(FieldProjector fp in m_FieldProjectors)
		{
			if(!fp.IsDeactivated())
			{
				foreach(CropCell cc in fp.GetCells())
				{
					if(cc.m_iGrowthType == CropCell.GrowthType.Crops)
					{
						cc.Grow(0.1f*fSpeedMul);
						if(cc.GetProgress() < 1f)
							bFullyGrown = false;
					}
				}
			}
		}

		ForceCropPatchRebuildAll();

		if(m_bForcedGrowth && bFullyGrown)
		{
			m_bForcedGrowth = false; // instead of event to tell it's complete
		}
	}

	// Crop patches..
	private void RefreshCropPatches()
	{
		// Scratch list that holds the patches in range for this refresh. It is cleared again at
		// the end.
		m_CropPatchesInUse.Clear();

		int iCamPosPatchX = CropPatch.ToGrid(CameraController.Instance.transform.position.x, m_fPatchSize);
		int iCamPosPatchZ = CropPatch.ToGrid(CameraController.Instance.transform.position.z, m_fPatchSize);

		// Keeps a (2·m_iPatchCount+1)² block around the camera's patch. With the default count of
		// 2, that is 25 patches, and missing ones are created.
		for(int ox = -m_iPatchCount; ox <= m_iPatchCount; ++ox)
		{
			for(int oz=-m_iPatchCount; oz<=m_iPatchCount; ++oz)
			{
				int px = iCamPosPatchX+ox;
				int pz = iCamPosPatchZ+oz;

				CropPatch cp = GetCropPatchAt(px, pz);
				if(cp == null)
				{
					cp = AddCropPatch(px, pz);
				}

				if(cp != null)
				{
					m_CropPatchesInUse.Add(cp);
				}
			}
		}

		// Remove unused patches...
		for(int i=m_CropPatches.Count-1; i>=0; --i)
		{
			CropPatch cp = m_CropPatches[i];
			if(!m_CropPatchesInUse.Contains(cp))
			{
				cp.ClearAll();
				GameObject.Destroy(cp.gameObject);
				m_CropPatches.RemoveAt(i);
			}
		}

		m_CropPatchesInUse.Clear();
	}

	private CropPatch GetCropPatchAt(int x, int z)
	{
		foreach(CropPatch cp in m_CropPatches)
		{
			if(cp.IsAt(x, z))
			{
				return cp;
			}
		}
		return null;
	}

	/// <summary>
	/// Creates a patch at grid (x, z) under the ProceduralGeometry root, named after its
	/// coordinates, and registers it in m_CropPatches.
	/// </summary>
	private CropPatch AddCropPatch(int x, int z)
	{
		GameObject go = new GameObject("CropPatch_"+x+"_"+z);
		go.transform.parent = m_tWorldParent;

		CropPatch cp = go.AddComponent<CropPatch>();
		cp.Init(this, m_VSP, x, z, m_iPatchSpread, m_fPatchSize);
		m_CropPatches.Add(cp);

		return cp;
	}

	/// <summary>
	/// Runs once, and later calls return at once. Each CropData first gets a time-period update,
	/// then every projector (deactivated ones included) projects its cells. Only then do Update's
	/// camera tracking and patch rebuilding start.
	/// </summary>
	public void ActivateProjectors()
	{
		if(m_bProjectorsInitialized)
		{
			return;
		}

		Debug.Log("Activating field projectors ("+m_FieldProjectors.Length+")");
		float initTimeStart = Time.realtimeSinceStartup;

		foreach(CropData cd in m_Datas)
		{
			cd.OnNewTimePeriod();
		}

		// Projection
		foreach(FieldProjector fp in m_FieldProjectors)
		{
			fp.ProjectCells();
		}

		m_bProjectorsInitialized = true;

		float initTimeEnd = Time.realtimeSinceStartup;
		float initTimeTotal = (initTimeEnd - initTimeStart)*1000f;
		Debug.Log("Activating field projectors took " + initTimeTotal + "ms");
	}

	// SAVING
	public void Clear()
	{
	}

	/// <summary>
	/// Covers every projector, including deactivated ones, then dirties all patches. bCyclicToo is
	/// passed to each cell's OnDestroyed.
	/// </summary>
	public void DestroyAllCropsAndPlants(bool bCyclicToo)
	{
		Debug.Log("Destroy all crops and plants");
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			for(int j=0; j<m_FieldProjectors[i].GetCells().Count; ++j)
			{
				m_FieldProjectors[i].GetCells()[j].OnDestroyed(bCyclicToo);
			}
		}
		ForceCropPatchRebuildAll();
	}

	/// <summary>
	/// Destroys cells of active projectors within fRadius of vCenter in the XZ plane, comparing
	/// squared distances. Cyclic plants are destroyed too, because true is always passed.
	/// </summary>
	public void DestroyCropsAndPlants(Vector3 vCenter, float fRadius)
	{
		Vector3 vPosDist;
		float fRadiusSq = fRadius * fRadius;
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				for(int j=0; j<m_FieldProjectors[i].GetCells().Count; ++j)
				{
					vPosDist = vCenter - m_FieldProjectors[i].GetCells()[j].GetPosition();
					vPosDist.y = 0;
					if(vPosDist.sqrMagnitude <= fRadiusSq)
					{
						m_FieldProjectors[i].GetCells()[j].OnDestroyed(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Each active projector is asked to destroy its cell at the point's integer coordinates.
	/// </summary>
	public void DestroyCropsAndPlants(Vector3 vCenter)
	{
		int x = CropCell.ToIntX(vCenter.x);
		int z = CropCell.ToIntZ(vCenter.z);

		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				m_FieldProjectors[i].DestroyCell(x, z);
			}
		}
	}

	/// <summary>
	/// Same as the single-cell overload, but each projector destroys the cells within iCellSpread
	/// of the point.
	/// </summary>
	public void DestroyCropsAndPlants(Vector3 vCenter, int iCellSpread)
	{
		int x = CropCell.ToIntX(vCenter.x);
		int z = CropCell.ToIntZ(vCenter.z);

		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				m_FieldProjectors[i].DestroyCells(x, z, iCellSpread);
			}
		}
	}

	// CUTTING
	private GameObject ChooseSpawnPrefab(CropCell cc)
	{
		// NOTE: These are the world objects, not the inventory sprites
		return m_SpawnPrefabs[0];
	}

	private GameObject ChooseFXPrefab(string sCauserName, string sTypeName) // typeName = wheat, hay, etc
	{
		// PS: Naming FXs accordingly
		string sPrefabName = sCauserName + "_" + sTypeName;
		for(int i=0; i<m_FXPrefabs.Length; ++i)
		{
			if(m_FXPrefabs[i].name == sPrefabName)
			{
				return m_FXPrefabs[i];
			}
		}
		return null;
	}

	// RELEVANCE
	private void OnPlayerVisionActivated()
	{
		Vector3 vPlayerPos = Player.Instance.transform.position;

		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				if(m_FieldProjectors[i].IsWithinBoundsXZ(vPlayerPos, 10))
				{
					foreach(CropCell cc in m_FieldProjectors[i].GetCells())
					{
						if(!cc.IsAutoGenerated())
						{
							Vector3 vDiff = cc.GetCenter() - vPlayerPos;
							vDiff.y = 0;
							if(vDiff.magnitude <= 10)
							{
								// Add highlight to keep it going as it fades..
								AddCellHighlight(cc, vDiff.normalized);
							}
						}
					}
				}
			}
		}

		m_cFadeColor.a = 2f;
	}

	/// <summary>
	/// Crop cells get the shared crop material, plant cells get their plant's own highlight
	/// material, and plowed empty cells get a material chosen by fertility. Other cells get no
	/// highlight.
	/// </summary>
	private void AddCellHighlight(CropCell cell, Vector3 vPlayerDir)
	{
		if(cell.m_iGrowthType == CropCell.GrowthType.Crops)
		{
			GameObject go = GameObject.Instantiate(m_CellHighlightPrefab);
			go.transform.position = cell.GetCenter();
			// Points the quad's forward axis up and turns its up axis toward the direction from
			// the player to the cell.
			go.transform.rotation = Quaternion.LookRotation(Vector3.up, vPlayerDir);
			go.transform.SetParent(m_tHighlightsParent);
			go.GetComponent<Renderer>().sharedMaterial = m_CropHighlightMat_Crops;
		}
		else if(cell.m_iGrowthType == CropCell.GrowthType.Plants)
		{
			GameObject go = GameObject.Instantiate(m_CellHighlightPrefab);
			go.transform.position = cell.GetCenter();
			go.transform.rotation = Quaternion.LookRotation(Vector3.up, vPlayerDir);
			go.transform.SetParent(m_tHighlightsParent);
			go.GetComponent<Renderer>().sharedMaterial = cell.m_GrowingPlant.HighlightMaterial;
		}
		else
		{
			if(cell.IsState(CropCell.State.Plowed))
			{
				GameObject go = GameObject.Instantiate(m_CellHighlightPrefab);
				go.transform.position = cell.GetCenter();
				go.transform.rotation = Quaternion.LookRotation(Vector3.up, vPlayerDir);
				go.transform.SetParent(m_tHighlightsParent);
				// Fertility of 100 or more gets the full material, 50 to 99 gets the average one,
				// and below 50 gets the low one. For example, 75 gets average.
				if(cell.m_iFertility >= 100)
				{
					go.GetComponent<Renderer>().sharedMaterial = m_FullFertilityHighlightMat;
				}
				else if(cell.m_iFertility >= 50)
				{
					go.GetComponent<Renderer>().sharedMaterial = m_AverageFertilityHighlightMat;
				}
				else
				{
					go.GetComponent<Renderer>().sharedMaterial = m_LowFertilityHighlightMat;
				}
			}
		}
	}

	/// <summary>
	/// Hides the markers by deactivating their parent. The individual markers' visibility flags are
	/// left as they are.
	/// </summary>
	public void ClearCellAreaMarkers()
	{
		m_tCellAreaMarkersParent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Marks cells within a sector: distance up to fDistance from vOrigin and within fHalfAngle of
	/// the flattened vDir. Samples a square grid centred halfway along the sector. Existing markers
	/// at the same cell are reused, and free pooled markers cover the rest.
	/// </summary>
	public void SetCellAreaMarkers(Vector3 vOrigin, Vector3 vDir, float fDistance, float fHalfAngle)
	{
		m_tCellAreaMarkersParent.gameObject.SetActive(true);

		// We want to hide all the cell markers
		foreach(CropCellMarker marker in m_CellAreaMarkers)
		{
			marker.SetVisible(false);
		}

		// Then create a list of cells that fit the valid area of cutting
		Vector3 vCenter;
		vDir.y = 0;
		vDir.Normalize();
		vCenter = vOrigin + vDir*fDistance*0.5f;

		// With fDistance 3 and a cell size of 0.5, n = ceil(3) = 3, giving 7×7 = 49 samples.
		int n = Mathf.CeilToInt(0.5f*fDistance/CropCell.ms_fSize);
		for(int ox=-n; ox<=n; ox++)
		{
			for(int oz=-n; oz<=n; oz++)
			{
				Vector3 vCheckPos;
				vCheckPos.x = vCenter.x + ox*CropCell.ms_fSize;
				vCheckPos.y = vOrigin.y;
				vCheckPos.z = vCenter.z + oz*CropCell.ms_fSize;

				Vector3 vDiff = (vCheckPos - vOrigin);
				vDiff.y = 0;

				// Each sample takes vOrigin's height, so the 3D distance here is effectively
				// horizontal.
				if(Vector3.Distance(vCheckPos, vOrigin) <= fDistance && Vector3.Angle(vDiff.normalized, vDir) <= fHalfAngle)
				{
					int ix = CropCell.ToIntX(vCheckPos.x);
					int iz = CropCell.ToIntZ(vCheckPos.z);

					CropCellMarker marker = GetCellAreaMarkerAt(ix, iz);
					if(marker != null)
					{
						marker.SetVisible(true);
						marker.SetOk(true);
					}
					else
					{
						AddCellAreaMarkerAt(ix, iz, vCheckPos);
					}
				}
			}
		}
	}

	private CropCellMarker GetCellAreaMarkerAt(int X, int Z)
	{
		foreach(CropCellMarker marker in m_CellAreaMarkers)
		{
			if(marker.X == X && marker.Z == Z)
			{
				return marker;
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the first hidden marker from the pool and places it 0.05 below the nearest terrain hit
	/// of a 2-unit downward ray cast from 1 unit above the sample. If the ray misses, the marker
	/// stays hidden, and the loop still stops after that one marker.
	/// </summary>
	private void AddCellAreaMarkerAt(int X, int Z, Vector3 vCheck)
	{
		foreach(CropCellMarker marker in m_CellAreaMarkers)
		{
			if(!marker.IsVisible())
			{
				RaycastHit[] rh = Physics.RaycastAll(vCheck+Vector3.up, Vector3.down, 2f, Utils.ms_iLayerMask_Terrain);
				if(rh.Length > 0)
				{
					RaycastHit brh = Utils.GetClosestRaycastHit(ref rh);
					marker.SetAt(X, Z, brh.point.y-0.05f);
					marker.SetOk(true);
					marker.SetVisible(true);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Matches the Unity object name exactly and returns null when there is no match. Only CropData
	/// cached in OnEnable is searched.
	/// </summary>
	public CropData GetCropDataByName(string sDataName)
	{
		for(int i=0; i<m_Datas.Length; ++i)
		{
			if(m_Datas[i].name == sDataName)
			{
				return m_Datas[i];
			}
		}
		return null;
	}

	public int GetCropDatasCount()
	{
		return m_Datas.Length;
	}

	/// <summary>
	/// idx must lie between 0 and GetCropDatasCount() − 1.
	/// </summary>
	public CropData GetCropData(int idx)
	{
		return m_Datas[idx];
	}

	public GrowingPlantObject GetGrowingPlantObjectByName(string sName)
	{
		for(int i=0; i<m_GrowingPlantPrefabs.Length; ++i)
		{
			if(m_GrowingPlantPrefabs[i].name == sName)
			{
				return m_GrowingPlantPrefabs[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Queues the cell once. Update then removes its vegetation on a later frame, and OnNewYear
	/// drops whatever is still queued.
	/// </summary>
	public void AddDelayedVSPRemoval(CropCell cc)
	{
		if(!m_DelayedVSPRemovalCells.Contains(cc))
		{
			m_DelayedVSPRemovalCells.Enqueue(cc);
		}
	}

	public CropCellMarker GetCellMarker()
	{
		return m_CropCellMarker;
	}

	/// <summary>
	/// Counts plants in active projectors whose source item matches. An iAmount of 0 or less is
	/// always satisfied.
	/// </summary>
	public bool HasGrowingPlant(ItemData itemData, int iAmount)
	{
		int iCount = 0;

		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				foreach(CropCell cc in m_FieldProjectors[i].GetCells())
				{
					if( cc.m_iGrowthType == CropCell.GrowthType.Plants && cc.m_GrowingPlant != null)
					{
						if(cc.m_GrowingPlant.SourceItemData == itemData)
						{
							iCount ++;
						}
					}
				}
			}
		}

		return (iCount >= iAmount);
	}

	/// <summary>
	/// Counts the same plants as HasGrowingPlant, but returns the count.
	/// </summary>
	public int GetGrowingPlantCount(ItemData itemData)
	{
		int iCount = 0;

		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				foreach(CropCell cc in m_FieldProjectors[i].GetCells())
				{
					if( cc.m_iGrowthType == CropCell.GrowthType.Plants && cc.m_GrowingPlant != null)
					{
						if(cc.m_GrowingPlant.SourceItemData == itemData)
						{
							iCount ++;
						}
					}
				}
			}
		}

		return iCount;
	}

	/// <summary>
	/// Clears a box centred on the building collider's world position. The box is the collider's
	/// local offset rotated by the building's rotation, with half extents 0.55 of its size, which
	/// is 10% larger than the collider. A collider 4 wide gives a half width of 2.2 instead of 2.
	/// </summary>
	public void OnBuildingPlaced(GameObject go)
	{
		Building bld = go.GetComponent<Building>();
		if(bld != null)
		{
			BuildingRecipie bldRec = bld.BuildingRec;
			if(bldRec != null)
			{
				OnCutDownArea(bld.transform.position + bld.transform.rotation * bldRec.PosOfCollider, bld.transform.right, bld.transform.forward, 0.55f*bldRec.SizeOfCollider.x, 0.55f*bldRec.SizeOfCollider.z, true);
			}
		}
	}

	/// <summary>
	/// Restores the same box that OnBuildingPlaced cleared when the building went up.
	/// </summary>
	public void OnBuildingDestroyed(GameObject go)
	{
		Building bld = go.GetComponent<Building>();
		if(bld != null)
		{
			BuildingRecipie bldRec = bld.BuildingRec;
			if(bldRec != null)
			{
				OnRestoreArea(bld.transform.position + bld.transform.rotation * bldRec.PosOfCollider, bld.transform.right, bld.transform.forward, 0.55f*bldRec.SizeOfCollider.x, 0.55f*bldRec.SizeOfCollider.z);
			}
		}
	}

	/// <summary>
	/// Toggles renderers on every active cell, then toggles patch visibility.
	/// </summary>
	public void Test_ToggleGrowingRenderers()
	{
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(!m_FieldProjectors[i].IsDeactivated())
			{
				foreach(CropCell cc in m_FieldProjectors[i].GetCells())
				{
					cc.Test_ToggleRenderers();
				}
			}
		}

		Test_ToggleCropPatches();
	}

	public void Test_ToggleCropPatches()
	{
		foreach(CropPatch cp in m_CropPatches)
		{
			cp.Test_ToggleVisibility();
		}
	}

	public void Test_ToggleCropsShadows()
	{
		foreach(CropPatch cp in m_CropPatches)
		{
			cp.Test_ToggleCastShadows();
		}
	}

	// ISaveManager
	public string SaveInformation()
	{
		string sReturn = "";

		// Save cells, only active within projectors
		StringBuilder sb =  new StringBuilder();
		sb.Append("Cells>");
		StringBuilder sbInner = new StringBuilder();
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			int iCount = m_FieldProjectors[i].GetActiveCells().GetNumberOfObjects;
			CropCell[] cells = m_FieldProjectors[i].GetActiveCellsObjects;
			for(int j=0; j<iCount; ++j)
			{
				// The separator goes in only once something follows the "Cells>" prefix, so the
				// first entry has none.
				if(sb.Length > "Cells>".Length)
					sb.Append("<");
				sb.Append("C>");
				// sbInner is handed to each cell as a shared scratch builder.
				sb.Append(cells[j].GetSaveData(sbInner));
			}
		}  
		sb.Append("<Cells");
		sReturn += sb.ToString();

		return sReturn;
	}

	public void LoadInformation(string info)
	{
		if(info.Contains("Cells>"))
		{
			// Strips the wrapper, then splits on '<', so each piece such as "C>a" builds one
			// CropCell. A cell's save text must therefore not contain '<'.
			string sRemain = info.Replace("Cells>","").Replace("<Cells","");
			if(sRemain.Length > 0 && sRemain.Contains("C>"))
			{
				string[] sCells = sRemain.Split('<');
				for(int i=0; i<sCells.Length; ++i)
				{
					CropCell cc = new CropCell(sCells[i]);
					for(int j=0; j<m_FieldProjectors.Length; ++j)
					{
						// Each loaded cell is offered to projectors in order until one accepts it.
						// A cell that no projector accepts is dropped.
						if(m_FieldProjectors[j].OnNewCropCellLoaded(cc))
						{
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Run after LoadInformation so every projector can act on the cells it accepted.
	/// </summary>
	public void PostLoad()
	{
		foreach(FieldProjector cfp in m_FieldProjectors)
		{
			cfp.OnPostLoad();
		}
	}

	public Transform GetGrowingParent()
	{
		return m_tGrowingParent;
	}

	/// <summary>
	/// Exact name match across all projectors, deactivated ones included. Returns null when none
	/// matches.
	/// </summary>
	public FieldProjector GetFieldProjector(string sName)
	{
		for(int i=0; i<m_FieldProjectors.Length; ++i)
		{
			if(m_FieldProjectors[i].name == sName)
			{
				return m_FieldProjectors[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Searches under the mask parent by name and returns null when nothing matches.
	/// </summary>
	public GameObject GetVSPMask(string sName)
	{
		Transform foundTransform = Utils.FindTransform(m_tVSPMasksParent, sName);
		if(foundTransform != null)
		{
			return foundTransform.gameObject;
		}

		return null;
	}

	// VAR
	[SerializeField]
	private CropCellMarker m_CropCellMarker;
	[SerializeField]
	private GameObject[] m_SpawnPrefabs;
	[SerializeField]
	private GameObject[] m_FXPrefabs;
	[SerializeField]
	private GrowingPlantObject[] m_GrowingPlantPrefabs;

	[Header("")]
	[SerializeField]
	private GameObject m_CellHighlightPrefab;
	[SerializeField]
	private Transform m_tHighlightsParent;
	[SerializeField]
	private Material m_CropHighlightMat_Crops;
	[SerializeField]
	private Material[] m_CropHighlightMat_Plants;

	[Header("")]
	[SerializeField]
	private Material m_FullFertilityHighlightMat;
	[SerializeField]
	private Material m_AverageFertilityHighlightMat;
	[SerializeField]
	private Material m_LowFertilityHighlightMat;
	[SerializeField]
	private GameObject m_CellAreaMarkerPrefab;
	[SerializeField]
	private Transform m_tCellAreaMarkersParent;

	[Header("")]
	[SerializeField]
	private Transform m_tVSPMasksParent;

	/// <summary>
	/// Filled and initialised in OnEnable, and its order defines the data index that
	/// ForceCropPatchRebuildNoRefresh passes to patches.
	/// </summary>
	private CropData[] m_Datas;
	/// <summary>
	/// Its alpha drives the highlight fade in Update. It is set to 2 when vision activates.
	/// </summary>
	private Color m_cFadeColor = new Color(1f, 1f, 1f, 1f);

	// Markers
	private int m_iCellAreaMarkersCount = 100;
	private List<CropCellMarker> m_CellAreaMarkers = new List<CropCellMarker>();

	// Patches
	private Vector3 m_vPrevCamPos = -Vector3.one * 10000;
	private Transform m_tCameraController;
	private Vector3 m_vCamDist = Vector3.zero;

	private Vector3 m_vTemp = Vector3.zero;
	private Quaternion m_qTemp = Quaternion.identity;

	/// <summary>
	/// Cells on each side of a patch centre, used to derive m_fPatchSize in Start.
	/// </summary>
	private int m_iPatchSpread = 15;
	private float m_fPatchSize = 150;
	private int m_iPatchCount = 2; // in each direction from camera

	/// <summary>
	/// Set once by ActivateProjectors, and it gates all patch work in Update.
	/// </summary>
	private bool m_bProjectorsInitialized = false;
	private FieldProjector[] m_FieldProjectors;

	private VegetationSystemPro m_VSP;

	private bool m_bForcedGrowth = false;
	
	/// <summary>
	/// Live patches around the camera, created and destroyed only by RefreshCropPatches.
	/// </summary>
	private List<CropPatch> m_CropPatches = new List<CropPatch>();
	private List<CropPatch> m_CropPatchesInUse = new List<CropPatch>();

	/// <summary>
	/// Cells waiting for vegetation removal. They are drained one every third frame by Update, and
	/// enqueueing skips duplicates.
	/// </summary>
	private Queue<CropCell> m_DelayedVSPRemovalCells =  new Queue<CropCell>();

	private Transform m_tWorldParent;
	private Transform m_tGrowingParent;

	/// <summary>
	/// Makes the automatic OnEnable that runs before Start do nothing.
	/// </summary>
	private bool _isInitialized = false;
	/// <summary>
	/// One-shot flag. It is spoken and cleared at the end of the next sow call.
	/// </summary>
	private bool m_bTooLateToSowWarning = false;

	/// <summary>
	/// Frames left before the next queued vegetation removal. It runs negative while the queue is
	/// empty.
	/// </summary>
	private int skipQueueCounter = 0;

	private static CropManager ms_Instance = null;
}
