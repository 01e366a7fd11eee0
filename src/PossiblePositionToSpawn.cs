using UnityEngine;

/// <summary>
/// A spot of a world grid cell where a world item of the given size may stand, stored for good in
/// the grid save. IDPosition tells the spots of one cell apart, small and big alike.
/// </summary>
public class PossiblePositionToSpawn
{
	public int CellID;

	public int IDPosition;

	public BiomCellScriptableObject.ObjectsDensity.SizeOfItem Size;

	public Vector3 Position;

	public Vector3 EulerRotation;

	public PossiblePositionToSpawn()
	{
	}

	public PossiblePositionToSpawn(int cellID, int idPosition, BiomCellScriptableObject.ObjectsDensity.SizeOfItem size, Vector3 position, Vector3 eulerRotation)
	{
		CellID = cellID;
		IDPosition = idPosition;
		Size = size;
		Position = position;
		EulerRotation = eulerRotation;
	}
}
