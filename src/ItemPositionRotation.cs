using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The spots of one grid cell taken by one world item prefab. Positions, EulerRotations, Index
/// (the spot's IDPosition) and IsHarvested are parallel lists, one entry a spot.
/// </summary>
public class ItemPositionRotation
{
	public GameObject ItemToSpawn;

	public int CellID;

	public List<Vector3> Positions = new List<Vector3>();

	public List<Vector3> EulerRotations = new List<Vector3>();

	public List<int> Index = new List<int>();

	public List<bool> IsHarvested = new List<bool>();

	public ItemPositionRotation(GameObject returnedPrefab, int cellIndex, Vector3 pos, Vector3 rot, int poitionID, bool isHarvesed)
	{
		ItemToSpawn = returnedPrefab;
		CellID = cellIndex;
		Add(pos, rot, poitionID, isHarvesed);
	}

	public void Add(Vector3 pos, Vector3 rot, int poitionID, bool isHarvesed)
	{
		Positions.Add(pos);
		EulerRotations.Add(rot);
		Index.Add(poitionID);
		IsHarvested.Add(isHarvesed);
	}
}
