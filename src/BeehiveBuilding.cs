/*
 * A placeable building that keeps a child object hidden until it is built and checks its height
 * against the ground at several marker points on each placement update. It passes its save data
 * through the HarvestAble component on that hidden child.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeehiveBuilding : Building
{
    [SerializeField] private List<Transform> _pointsToCheckGround; 
    [SerializeField] private GameObject _activateAfterBuild;

    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);
        // One distance slot per ground check point, so this list has the same length as
        // _pointsToCheckGround.
        _distanceFromGround = new List<float>(new float[_pointsToCheckGround.Count]);
        _activateAfterBuild.SetActive(false);
    }

    public override void UpdateInActivity(bool snapped)
    {
        base.UpdateInActivity(snapped);
        _validHeight = CheckGround(_pointsToCheckGround, 1f, false);
    }

    public override void OnScaffolding(int activeSnapPointIndex, int forceID = -1, bool checkHeights = true, DataForDoubleSnap d = null)
    {
        base.OnScaffolding(activeSnapPointIndex, forceID);
        _activateAfterBuild.SetActive(false);
    }

    public override string GiveAdditionalInfoForSave()
    {
        return _activateAfterBuild.GetComponent<HarvestAble>().GiveAdditionalInfoSave();
    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
        _activateAfterBuild.GetComponent<HarvestAble>().ReadAdditionaInfoFromSave(info);
    }
}
