/*
 * A fence segment with a door that levels its main poles on the terrain during placement and keeps
 * the door at its prefab offset above the first pole. Each position update raycasts the poles and
 * levels them only if their shared height is in range. It then moves the door to match the first
 * pole. Scaffolding registers non-local buildings, levels again and recalculates door anchors
 * unless the building comes from the scene; no extra save data is written.
 */
using UnityEngine;

public class DoorFenceBuilding : FenceBuilding
{
    [SerializeField]
    protected Transform _doorTransform;
    public Transform GetDoorTransform { get => _doorTransform; }
    protected DoorFenceBuilding _doorFencePrefab { get; set; }
    protected float _doorHeight { get; set; }

    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);
        _doorFencePrefab = _buildingPrefab as DoorFenceBuilding;
        // The door's local height on the prefab serves as its offset above the pole base,
        // reapplied by SetDoorHeight.
        _doorHeight = _doorFencePrefab.GetDoorTransform.localPosition.y;
    }
    public override void AfterUpdatePositionInActivity()
    {
        base.AfterUpdatePositionInActivity();
        _validHeight = SetHeightForPoles(false);
        SetDoorHeight();
    }

    public override void UpdateInActivity(bool snapped)
    {
    }

    public override void OnScaffolding(int activeSnapPointID, int forceID = -1, bool checkHeights = true, DataForDoubleSnap d = null)
    {
        if (!IsLocal)
        {
            BuildingAdministrator.Instance.AddBuildingToList(this);
        }

        DisablePole(activeSnapPointID);
        SetHeightForPoles(false, checkHeights);

        SetDoorHeight();

        if (!FromScene)
        {
            RecalculateAnchorsInAllDoors();
        }

        var heatmapField = GetComponent<HeatmapInfoSender>();
        if (heatmapField)
            heatmapField.AddField();
    }

    public override string BakeInfoBeforeSave()
    {
        return null;
    }

    private void SetDoorHeight()
    {
        Vector3 doorPos = _doorTransform.localPosition;
        _doorTransform.localPosition = new Vector3(doorPos.x, MainPoles[0].transform.localPosition.y + _doorHeight, doorPos.z);
    }

    protected override bool SetHeightForPoles(bool snapped, bool checkHeights = true)
    {
        float[] yPositions = new float[MainPoles.Length];
        int iterator = 0;
        foreach (var pole in MainPoles)
        {
            var poleTransform = pole.transform;

            // The ray starts at height 600 and reaches 1000 down; a miss leaves that pole's entry
            // at 0.
            if (Physics.Raycast(new Ray(new Vector3(poleTransform.position.x, 600f, poleTransform.position.z), Vector3.down),
                                out RaycastHit hit,
                                1000f,
                                Utils.ms_iLayerMask_Terrain,
                                QueryTriggerInteraction.Ignore))
            {
                // Hits are converted into the pole's parent space so they compare directly with
                // the poles' local positions.
                Vector3 tmp = poleTransform.parent.InverseTransformPoint(hit.point);
                yPositions[iterator] = tmp.y;
            }
            iterator++;
        }

       // Only the first two poles decide the height, so at least two are needed. For example, hits
       // of 0.1 and -0.1 give 0.1, inside -0.2 to 0.3, so every pole moves to 0.1; a hit of 0.5
       // rejects the spot and leaves the poles as they were.
       float max = Mathf.Max(yPositions[0], yPositions[1]);
       if (max > 0.3f || max < -0.2f)
       {
            return false;
       }

        foreach (var pole in MainPoles)
        {
            var poleTransform = pole.transform;
            poleTransform.localPosition = new Vector3(poleTransform.localPosition.x, max, poleTransform.localPosition.z);
        }

        return true;
    }

    public override void LoadAddScaffolding(string info)
    {
        RefreshRepairState();
    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
    }

    public override string GiveAdditionalInfoForSave()
    {
        return null;
    }

    public override string GiveAdditionalInfoForScaffolding()
    {
        return null;
    }

}
