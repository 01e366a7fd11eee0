using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the world grid of WorldItemsManager, spanning Pos1 (lowest corner) to Pos2. It
/// keeps the spots where world items may stand (PositionsToSpawnSMALL and BIG), the spots taken
/// for the season (PositionsInUse) and, while the player is near, the items standing on them.
/// NeighbourCells: 0 down-left, 1 down, 2 down-right, 3 left, 4 right, 5 up-left, 6 up, 7 up-right;
/// null at the grid edge.
/// </summary>
public class SquareGrid
{
	public int ID { get; private set; }
	public Vector3 Pos1 { get; private set; }
	public Vector3 Pos2 { get; private set; }
	public Vector3 Center { get; private set; }
	public SquareGrid[] NeighbourCells { get; private set; } = new SquareGrid[8];
	public BiomCellScriptableObject TypeOfBiom { get; set; }
	public List<PossiblePositionToSpawn> PositionsToSpawnSMALL { get; private set; } = new List<PossiblePositionToSpawn>();
	public List<PossiblePositionToSpawn> PositionsToSpawnBIG { get; private set; } = new List<PossiblePositionToSpawn>();
	public List<ItemPositionRotation> PositionsInUse { get; private set; } = new List<ItemPositionRotation>();
	public bool IsActive { get; private set; }
	/// <summary>
	/// The forest this cell belongs to, -1 for none.
	/// </summary>
	public int ForestID { get; private set; } = -1;

	private WorldItemsManager _manager;
	private ItemBufor _itemBufor;
	private List<GameObject> _spawnedItems = new List<GameObject>();

	// Rays are cast down from this height, and reach this far, to find the ground of a spot.
	private const float _heightOfRaycast = 500f;
	private const float _lengthOfRaycast = 700f;
	// Random tries per wanted spot before the cell gives up on it.
	private const int _triesPerPosition = 10;

	public SquareGrid(Vector3 pos1, Vector3 pos2, WorldItemsManager manager, ItemBufor itemBufor, int id)
	{
		Pos1 = pos1;
		Pos2 = pos2;
		Center = 0.5f * (pos1 + pos2);
		_manager = manager;
		_itemBufor = itemBufor;
		ID = id;
	}

	public void SetForestID(int forestID)
	{
		ForestID = forestID;
	}

	/// <summary>
	/// Finds new spots on the ground of the cell: PositionPerCellSMALL small ones at least
	/// DistanceRequiredSmall apart and PositionsPerCellBIG big ones at least DistanceRequiredBig
	/// apart, none on the placement exception layer. Each stands upright on the ground normal
	/// with a random turn; tHandler is the helper used to work out that rotation.
	/// </summary>
	public void GeneratePositionsToUse(Transform tHandler)
	{
		PositionsToSpawnSMALL.Clear();
		PositionsToSpawnBIG.Clear();
		int iNextID = 0;
		GeneratePositions(tHandler, PositionsToSpawnBIG, BiomCellScriptableObject.ObjectsDensity.SizeOfItem.BIG, WorldItemsManager.PositionsPerCellBIG, WorldItemsManager.DistanceRequiredBig, ref iNextID);
		GeneratePositions(tHandler, PositionsToSpawnSMALL, BiomCellScriptableObject.ObjectsDensity.SizeOfItem.SMALL, WorldItemsManager.PositionPerCellSMALL, WorldItemsManager.DistanceRequiredSmall, ref iNextID);
	}

	private void GeneratePositions(Transform tHandler, List<PossiblePositionToSpawn> list, BiomCellScriptableObject.ObjectsDensity.SizeOfItem size, int iCount, float fDistance, ref int iNextID)
	{
		int iTries = iCount * _triesPerPosition;
		for (int t = 0; t < iTries && list.Count < iCount; t++)
		{
			Vector3 vStart = new Vector3(Random.Range(Pos1.x, Pos2.x), _heightOfRaycast, Random.Range(Pos1.z, Pos2.z));
			RaycastHit hit;
			if (!Physics.Raycast(new Ray(vStart, Vector3.down), out hit, _lengthOfRaycast, _manager.TerrainLayer | _manager.ExceptionMask, QueryTriggerInteraction.Ignore))
			{
				continue;
			}
			// The exception layer keeps its ground free of world items.
			if ((_manager.ExceptionMask.value & (1 << hit.collider.gameObject.layer)) != 0)
			{
				continue;
			}
			if (IsTooClose(hit.point, fDistance))
			{
				continue;
			}
			tHandler.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal) * Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
			list.Add(new PossiblePositionToSpawn(ID, iNextID, size, hit.point, tHandler.eulerAngles));
			iNextID++;
		}
	}

	private bool IsTooClose(Vector3 vPoint, float fDistance)
	{
		foreach (PossiblePositionToSpawn p in PositionsToSpawnBIG)
		{
			if (Vector3.Distance(p.Position, vPoint) < Mathf.Max(fDistance, WorldItemsManager.DistanceRequiredBig))
			{
				return true;
			}
		}
		foreach (PossiblePositionToSpawn p in PositionsToSpawnSMALL)
		{
			if (Vector3.Distance(p.Position, vPoint) < fDistance)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Takes spots for the current season: every density entry of the cell's biom whose season
	/// period holds the season gets Density free spots of its size, each with one of its prefabs
	/// picked at random. When the spots of a size run out, the rest are left out.
	/// </summary>
	public void SetObjectsToPositionsInUse()
	{
		if (TypeOfBiom == null)
		{
			return;
		}
		int iSeason = (int)_manager.GetCurrentSeason;
		List<PossiblePositionToSpawn> freeSmall = GetFreePositions(PositionsToSpawnSMALL);
		List<PossiblePositionToSpawn> freeBig = GetFreePositions(PositionsToSpawnBIG);
		foreach (BiomCellScriptableObject.ObjectsDensity density in TypeOfBiom.ListOfSpawn)
		{
			if (density.SpawnPrefab.Count == 0 || !Utils.CheckIfInSeasonPeriod(iSeason, (int)density.seasonBeginning, (int)density.seasongEnding))
			{
				continue;
			}
			List<PossiblePositionToSpawn> free = density.sizeOfItem == BiomCellScriptableObject.ObjectsDensity.SizeOfItem.BIG ? freeBig : freeSmall;
			for (int i = 0; i < density.Density && free.Count > 0; i++)
			{
				int iPick = Random.Range(0, free.Count);
				PossiblePositionToSpawn p = free[iPick];
				free.RemoveAt(iPick);
				GameObject prefab = density.SpawnPrefab[Random.Range(0, density.SpawnPrefab.Count)];
				AddObjectToPositionsInUse(new ItemPositionRotation(prefab, ID, p.Position, p.EulerRotation, p.IDPosition, false));
			}
		}
	}

	private List<PossiblePositionToSpawn> GetFreePositions(List<PossiblePositionToSpawn> positions)
	{
		List<PossiblePositionToSpawn> free = new List<PossiblePositionToSpawn>();
		foreach (PossiblePositionToSpawn p in positions)
		{
			if (!IsPositionInUse(p.IDPosition))
			{
				free.Add(p);
			}
		}
		return free;
	}

	private bool IsPositionInUse(int iIDPosition)
	{
		foreach (ItemPositionRotation item in PositionsInUse)
		{
			if (item.Index.Contains(iIDPosition))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds taken spots; spots of a prefab that already has an entry join that entry.
	/// </summary>
	public void AddObjectToPositionsInUse(ItemPositionRotation itemPositionRotation)
	{
		foreach (ItemPositionRotation item in PositionsInUse)
		{
			if (item.ItemToSpawn == itemPositionRotation.ItemToSpawn)
			{
				for (int i = 0; i < itemPositionRotation.Index.Count; i++)
				{
					item.Add(itemPositionRotation.Positions[i], itemPositionRotation.EulerRotations[i], itemPositionRotation.Index[i], itemPositionRotation.IsHarvested[i]);
				}
				return;
			}
		}
		PositionsInUse.Add(itemPositionRotation);
	}

	/// <summary>
	/// Puts an item from the pool on every taken spot. Each item knows its spot (SpawnerIndex and
	/// SpawnerCellID), so picking it up frees the spot and harvesting it marks the spot harvested;
	/// a harvested spot shows its item without the harvest.
	/// </summary>
	public void Activate()
	{
		if (IsActive)
		{
			return;
		}
		IsActive = true;
		foreach (ItemPositionRotation item in PositionsInUse)
		{
			if (item.ItemToSpawn == null)
			{
				continue;
			}
			for (int i = 0; i < item.Index.Count; i++)
			{
				GameObject go = _itemBufor.GetItem(item.ItemToSpawn);
				go.transform.position = item.Positions[i];
				go.transform.rotation = Quaternion.Euler(item.EulerRotations[i]);
				Item worldItem = go.GetComponent<Item>();
				if (worldItem != null)
				{
					worldItem.WorldItemsManager = _manager;
					worldItem.SpawnerIndex = item.Index[i];
					worldItem.SpawnerCellID = ID;
				}
				HarvestAble harvestAble = go.GetComponent<HarvestAble>();
				if (harvestAble != null)
				{
					harvestAble.SetObjectsHarvest(!item.IsHarvested[i]);
				}
				_spawnedItems.Add(go);
			}
		}
	}

	/// <summary>
	/// Gives the items still standing on their spots back to the pool. Items that left their spot
	/// (taken by the player, which clears their WorldItemsManager) or were destroyed are let go.
	/// </summary>
	public void Deactive()
	{
		IsActive = false;
		foreach (GameObject go in _spawnedItems)
		{
			Item worldItem = go != null ? go.GetComponent<Item>() : null;
			if (go == null || (worldItem != null && worldItem.WorldItemsManager == null))
			{
				_itemBufor.ReleaseItem(go);
			}
			else
			{
				_itemBufor.ReturnItem(go);
			}
		}
		_spawnedItems.Clear();
	}
}
