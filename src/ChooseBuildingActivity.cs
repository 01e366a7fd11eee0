/*
 * Opens the building-placement GUI for an interaction target. When BuildObject is given a record,
 * it first checks a box above the target for anything blocking. If the space is clear, it picks
 * one of the record's prefabs by the build place's variant index, spawns it on the target and
 * hands it to the target's BuildPlace. StartActivity stores the GUI and the target, and both
 * BuildObject and EndActivity use them. Ending the activity closes the GUI and removes the
 * component.
 */
using UnityEngine;

public class ChooseBuildingActivity : Activity
{
    private GUIPlaceBuilding _guiPlaceBuilding
    {
        get;
        set;
    }
    private GameObject _activityTarget
    {
        get;
        set;
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        // The GUI reference is cached here so EndActivity closes the same window that was opened.
        _guiPlaceBuilding = _guiManager.GUIPlaceBuilding;
        _guiPlaceBuilding.Open();
        _activityTarget = interaction.InteractionTarget;
    }

    private void Update()
    {
        // Checked every frame: any of the four control actions or Escape cancels placement without
        // building.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Journal) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Map) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Build) || Input.GetKeyDown(KeyCode.Escape))
        {
            EndActivity();
        }
    }

    public void BuildObject(PlaceBuildingScriptableObject rec)
    {
        // Starts from a mask of all layers except Terrain, then also drops Building below, so
        // ground and existing buildings never count as blocking.
        LayerMask groundLayer = ~LayerMask.GetMask("Terrain");
        groundLayer = groundLayer & ~LayerMask.GetMask("Building");
        // The box is centred 0.8 above the target with half-extents 0.7, in the target's rotated
        // frame, so it spans about 0.1 to 1.5 above the pivot; trigger colliders are ignored.
        Collider[] hitColliders = Physics.OverlapBox(_activityTarget.transform.position + (Vector3.up * 0.8f), new Vector3(0.7f, 0.7f, 0.7f), _activityTarget.transform.rotation, groundLayer, QueryTriggerInteraction.Ignore);
        if (hitColliders.Length > 0)
        {
            // Any non-trigger collider left in the box rejects the build: the player speaks a
            // refusal line and nothing is spawned.
            Player.Instance.SpeakAbility.Speak("Cant_Generic");
            return;
        }
        BuildPlace buildPlace = _activityTarget.GetComponent<BuildPlace>();
        GameObject prefabToUse;

        // Variants 0 to 3 map to Prefab, Prefab2, Prefab3 and Prefab4; for example variant 2 gives
        // Prefab3, and any other value falls back to Prefab.
        if (buildPlace.PrefabVariantToUse == 0)
        {
            prefabToUse = rec.Prefab;
        }
        else if (buildPlace.PrefabVariantToUse == 1)
        {
            prefabToUse = rec.Prefab2;
        }
        else if (buildPlace.PrefabVariantToUse == 2)
        {
            prefabToUse = rec.Prefab3;
        }
        else if (buildPlace.PrefabVariantToUse == 3)
        {
            prefabToUse = rec.Prefab4;
        }
        else
        {
            prefabToUse = rec.Prefab;
        }

        GameObject building = Instantiate(prefabToUse, _activityTarget.transform);
        // The true argument includes inactive children, so disabled parts of the building are
        // flagged too.
        ISaveObject[] saveObjects = building.GetComponentsInChildren<ISaveObject>(true);

        foreach (ISaveObject saveObject in saveObjects)
        {
            saveObject.IgnoreSave = true;
            saveObject.SaveID = -1;
        }

        // Sets the world pose explicitly, so the building lines up with the target whatever offset
        // the prefab root carries.
        building.transform.SetPositionAndRotation(_activityTarget.transform.position, _activityTarget.transform.rotation);
        buildPlace.ObjectToOutline = building;
        buildPlace.SetBuildPlace = true;
        buildPlace.SetBuildingGo = building;
        buildPlace.SetRec = rec;
        Door[] doors = building.GetComponentsInChildren<Door>();
        buildPlace.gameObject.layer = 2; // Ignore Raycast
        buildPlace.OnBuilt();

        // Runs after the building has been moved into place, so each door's joint is recalculated
        // at its final pose.
        foreach (Door door in doors)
        {
            door.RecalculateJoint();
        }

        EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();
        _guiPlaceBuilding.Close();
        // The component removes itself, so each placement session needs a fresh instance.
        Destroy(this);
    }
}
