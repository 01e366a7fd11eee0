/*
 * Pairs a game object with the grid cell it belongs to.
 */
using UnityEngine;

public struct MemberShipUnit
{
	public GameObject GameObject;

	public SquareGrid Cell;
}
