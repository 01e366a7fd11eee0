/*
 * A fence gate that accepts a placement only when the terrain under each of its two main poles
 * lies within 0.2 of the matching snap point's height. Setup sizes the ground distance list and
 * copies the recipe's custom pivot. Scaffolding registers non-local buildings, recalculates door
 * anchors unless the gate comes from the scene, and adds a heatmap field when that component
 * exists. Loading only refreshes repair state, and no extra save data is written.
 */
using System.Collections.Generic;
using UnityEngine;

public class GateFenceBuilding : FenceBuilding
{
    [SerializeField]
    private Transform[] _doors;
    private Vector3 _pivot { get; set; }

    [SerializeField]
    private List<Transform> _pointsToCheckGround;

    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);

        _distanceFromGround = new List<float>(new float[_pointsToCheckGround.Count]);
        _pivot = _buildingRec.CustomPivot;
    }

    public override string BakeInfoBeforeSave()
    {
        return null;
    }

    public override void OnScaffolding(int activeSnapPointIndex, int forceID = -1, bool checkHeights = true, DataForDoubleSnap d = null)
    {
        if (!IsLocal)
        {
            BuildingAdministrator.Instance.AddBuildingToList(this);
        }

        if (!FromScene)
        {
            RecalculateAnchorsInAllDoors();
        }

        var heatmapField = GetComponent<HeatmapInfoSender>();
        if (heatmapField)
            heatmapField.AddField();
    }

    public override void UpdateInActivity(bool snapped)
    {

    }

    public override void AfterUpdatePositionInActivity()
    {
        base.AfterUpdatePositionInActivity();

        _validHeight = CheckValidHeight();
    }

    private bool CheckValidHeight()
    {
        //0 - MainPoles[0]
        //1 - MainPoles[1]

        float[] positionsY = new float[2];

        for (int i = 0; i < 2; ++i)
        {
            Transform mainPole = MainPoles[i].transform;
            // Rays start at world height 600 and reach 800 down, covering terrain from 600 to
            // -200.
            if (Physics.Raycast(new Ray(new Vector3(mainPole.position.x, 600f, mainPole.position.z), Vector3.down),
                                out RaycastHit hit,
                                800f,
                                Utils.ms_iLayerMask_Terrain,
                                QueryTriggerInteraction.Ignore))
            {
                positionsY[i] = hit.point.y;
            }
            else
            {
                // A miss stores the lowest float, so the distance check below exceeds 0.2 and the
                // spot is rejected.
                positionsY[i] = float.MinValue;
            }
        }



        // World-space gaps: a snap point at 5.1 over terrain at 5.0 gives 0.1, which passes.
        float distanceLeftSidePosY = Mathf.Abs(_snapPoints[0].position.y - positionsY[0]);
        float distanceRightSidePosY = Mathf.Abs(_snapPoints[1].position.y - positionsY[1]);

        if (distanceLeftSidePosY > 0.2f || distanceRightSidePosY > 0.2f)
        {
            return false;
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
