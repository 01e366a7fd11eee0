/*
 * Picks teleport destinations from a fixed list of transforms by testing whether a small sphere
 * around each one is clear. CheckSomePositionsToTeleport returns the first clear position in list
 * order, while CheckAllPositions logs every position in green or red; both use CheckPos for the
 * test.
 */
using System.Collections.Generic;
using UnityEngine;

public class HardResetAnimalManager
{
    private List<Transform> _positions = new List<Transform>();
    /// <summary>
    /// Keeps the caller's list reference, so later changes the caller makes to that list show up
    /// here.
    /// </summary>
    public HardResetAnimalManager(List<Transform> posIN)
    {
        _positions = posIN;
    }
    /// <summary>
    /// Returns null when the list is empty or no position passes CheckPos.
    /// </summary>
    public Transform CheckSomePositionsToTeleport()
    {
        foreach (var pos in _positions)
        {
            if (CheckPos(pos.position))
                return pos;
        }

        return null;
    }
    public void CheckAllPositions()
    {
        foreach (var pos in  _positions)
        {
            if (CheckPos(pos.position))
                Utils.DebugGreen($"Hard reset pos corr,name: {pos.name}");
            else
                Utils.DebugRed($"Hard reset pos incorr,name: {pos.name}");
        }
    }
    public bool CheckPos(Vector3 pos)
    {
        // Collects colliders within radius 0.5 on every layer except Terrain and Building,
        // ignoring triggers, so ground and buildings never block a spot.
        var overlap = Physics.OverlapSphere(pos, 0.5f, ~LayerMask.GetMask("Terrain", "Building"), QueryTriggerInteraction.Ignore);

        bool status = true;

        foreach (var light in overlap)
        {
            // One overlapping collider without the "NoProblemForTeleport" tag is enough to block
            // the position; an empty overlap leaves it clear.
            if(light.tag!= "NoProblemForTeleport")
            {
                status = false;
                break;
            }
        }

        if (status)
            return true;
        else
            return false;
    }
}
