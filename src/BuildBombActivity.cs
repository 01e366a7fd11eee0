/*
 * Runs a bomb-building session at a portable crafting station. StartActivity freezes the player's
 * movement and the station's physics, fixes the camera above the station, opens the bomb-building
 * window and locks the other GUI. EndActivity undoes the movement and GUI locks and hands the
 * player back to the portable crafting activity on the same target. CheckReqItems checks the
 * inventory for the ingredients and ends the session when they are missing.
 */
using UnityEngine;

public class BuildBombActivity : Activity
{
    CameraController _cameraController;
    CraftingStationPortable _craftingStationPortable;
    GameObject _target;
    GameObject _bombContent;
    Rigidbody _rb;

    InputBasedMovementController _input;
    Vector3 _craftingStationPos;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        _cameraController = CameraController.Instance;

        _target = interaction.InteractionTarget;
        _craftingStationPortable = _target.GetComponent<CraftingStationPortable>();
        _rb = _target.GetComponent<Rigidbody>();
        
        
        _input = GetComponent<InputBasedMovementController>();

        
        _cameraController.OverrideProfile(SaveFileManager.Instance.LoadAssetsFromResource.SearchCameraProfileByName("BuildBomb","Activities"));
        _craftingStationPos = _craftingStationPortable.transform.position;
        // Puts the camera 0.8 units above the station and 0.2 units back along the station's
        // forward axis, so it looks down onto the workbench.
        _cameraController.transform.position = _target.transform.position + Vector3.up * .8f-_target.transform.forward*.2f;
        _input.ForceStopMovement=true;
        _rb.isKinematic = true;
        GUIManager.Instance.GUIBuildingBomb.Open();
        // Gives the window a reference back to this activity, so the GUI can call into it while it
        // is open.
        GUIManager.Instance.GUIBuildingBomb.SetBuildBombActivity = this;
        LockAllOtherGUI(true);
    }

    void Update()
    {
        // The Cancel prompt is registered again every frame, so it stays current for as long as
        // this component lives.
        GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", GetType(), this.gameObject, EndActivity));
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            EndActivity();
        }
    }


    public override void EndActivity()
    {
        base.EndActivity();

        LockAllOtherGUI(false);
        _input.ForceStopMovement = false;


        Player player = Player.Instance;
        GUIManager.Instance.GUIBuildingBomb.Close();
        GUIInteractions.Instance.SetupAllIcons(false);
        if (_bombContent)
        {
            Destroy(_bombContent);
        }
        // Unity defers Destroy until the end of the frame, so the camera reset and activity switch
        // below still run.
        Destroy(this);

        _cameraController.ResetToDefault();

        player.ForceSetActivity(typeof(CraftingProtableActivity), _target);
    }
    public bool CheckReqItems()
    {
        ItemData landMine = SaveFileManager.Instance.GetItemDataByString("LandMine");
        ItemData russianGrenade = SaveFileManager.Instance.GetItemDataByString("RussianGrenade");
        ItemData germanGrenade = SaveFileManager.Instance.GetItemDataByString("GermanGrenade");
        ItemData junk = SaveFileManager.Instance.GetItemDataByString("Junk");

        var inventory = Player.Instance.Inventory;
        // Needs at least 3 land mines plus one each of the two grenades and junk; any shortfall
        // makes the player speak and ends the whole activity before returning false.
        if (!inventory.Contains(landMine, 3f) || !inventory.Contains(russianGrenade, 1f) ||
            !inventory.Contains(germanGrenade, 1f) || !inventory.Contains(junk, 1f))
        {
            Player.Instance.SpeakAbility.Speak("Build_MissingMaterial");
            EndActivity();
            return false;
        }
        return true;
    }
}
