/*
 * A composter building that checks ground clearance at its own sample points and keeps
 * _activateAfterBuild switched off through setup and scaffolding. Its manure state is excluded
 * from its own saving and goes through the building's save string instead, with the visuals
 * refreshed a few frames after loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ComposterBuilding : Building
{
    [SerializeField] private List<Transform> _pointsToCheckGround;

    [SerializeField] private GameObject _activateAfterBuild;

    [SerializeField] private ManureContainer _manure;

    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);

        // One zero-filled entry per ground sample point, sized here so it matches the list later
        // passed to CheckGround.
        _distanceFromGround = new List<float>(new float[_pointsToCheckGround.Count]);
        _activateAfterBuild.SetActive(false);
        _manure.IgnoreSave = true;
    }
    public override void UpdateInActivity(bool snapped)
    {
        base.UpdateInActivity(snapped);
        _validHeight = CheckGround(_pointsToCheckGround, 0.6f, false);
    }
    
    public override void OnScaffolding(int activeSnapPointIndex, int forceID = -1, bool checkHeights = true, DataForDoubleSnap d = null)
    {
        base.OnScaffolding(activeSnapPointIndex, forceID, true);

        _activateAfterBuild.SetActive(false);
    }

    public override string GiveAdditionalInfoForSave()
    {
        return _manure.GiveAdditionalInfoSave();
    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
        _manure.ReadAdditionaInfoFromSave(info);
        StartCoroutine(PostLoad());
    }

    private IEnumerator PostLoad()
    {
        // Yielding 0 three times puts the visual refresh three frames after the load call.
        for (int i = 0; i < 3; i++)
            yield return 0;

        _manure.RefreshVisuals();
    }
}
