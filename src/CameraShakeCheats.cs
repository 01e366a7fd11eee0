/*
 * Plays named camera shakes on demand. Each action gets the MilkShake.Shaker from the
 * CameraController singleton and loads a ShakePreset by key through SaveFileManager's resource
 * loader. It then copies the camera's current position and rotation into the shaker's offsets and
 * starts the shake. The four methods repeat these same steps and differ only in the preset key
 * string.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraShakeCheats : CheatCategory
{
    public override string GetNameOfCategory => "Camera Shake";

    public override List<(string, System.Action)> ReturnActions()
    {

        List<(string, System.Action)> voidList = new List<(string, System.Action)>();

        voidList.Add(("Roar", Roar));
        voidList.Add(("HitAxe", HitAxe));
        voidList.Add(("PunchFight", PunchFight));
        voidList.Add(("PunchFightSmall", PunchFightSmall));

        return voidList;
    }

    void Roar()
    {
        // The shaker is fetched with GetComponent on every call rather than cached, so a shaker
        // added or replaced later is still picked up.
        MilkShake.Shaker CameraShakeScript = CameraController.Instance.GetComponent<MilkShake.Shaker>();
        Transform CameraTransform = CameraController.Instance.transform;
        MilkShake.ShakePreset CameraShake = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("Roar");

        // The camera's current world position and its rotation as Euler angles are written into
        // the shaker's offsets before Shake starts the preset.
        CameraShakeScript.SetOffsetPosition = CameraTransform.position;
        CameraShakeScript.SetOffsetRotation = CameraTransform.rotation.eulerAngles;
        CameraShakeScript.Shake(CameraShake);
    }

    void HitAxe()
    {
        MilkShake.Shaker CameraShakeScript = CameraController.Instance.GetComponent<MilkShake.Shaker>();
        Transform CameraTransform = CameraController.Instance.transform;
        // The key is "AxeHit" while the menu label is "HitAxe", so presets are found by this key
        // string, not by the label.
        MilkShake.ShakePreset CameraShake = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("AxeHit");

        CameraShakeScript.SetOffsetPosition = CameraTransform.position;
        CameraShakeScript.SetOffsetRotation = CameraTransform.rotation.eulerAngles;
        CameraShakeScript.Shake(CameraShake);
    }

    void PunchFight()
    {
        MilkShake.Shaker CameraShakeScript = CameraController.Instance.GetComponent<MilkShake.Shaker>();
        Transform CameraTransform = CameraController.Instance.transform;
        MilkShake.ShakePreset CameraShake = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("PunchFight");

        CameraShakeScript.SetOffsetPosition = CameraTransform.position;
        CameraShakeScript.SetOffsetRotation = CameraTransform.rotation.eulerAngles;
        CameraShakeScript.Shake(CameraShake);
    }

    void PunchFightSmall()
    {
        MilkShake.Shaker CameraShakeScript = CameraController.Instance.GetComponent<MilkShake.Shaker>();
        Transform CameraTransform = CameraController.Instance.transform;
        // Differs from PunchFight only in the "PunchFightSmall" preset key.
        MilkShake.ShakePreset CameraShake = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("PunchFightSmall");

        CameraShakeScript.SetOffsetPosition = CameraTransform.position;
        CameraShakeScript.SetOffsetRotation = CameraTransform.rotation.eulerAngles;
        CameraShakeScript.Shake(CameraShake);
    }

}
