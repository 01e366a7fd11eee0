/*
 * Adds a ground check to placement: Setup gives one distance slot per check point, and every
 * in-activity update recomputes _validHeight from those points.
 */
using System.Collections.Generic;
using UnityEngine;

public class OuthouseBuilding : Building
{
    [SerializeField] private List<Transform> _pointsToCheckGround;
    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);
        _distanceFromGround = new List<float>(new float[_pointsToCheckGround.Count]);
    }

    public override void UpdateInActivity(bool snapped)
    {
        base.UpdateInActivity(snapped);
        _validHeight = CheckGround(_pointsToCheckGround, 1f, false);
    }
}
