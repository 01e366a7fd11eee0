/*
 * Preset asset for MotorcycleDrivingActivity exposing two read-only values. One is a camera
 * profile used when the rider falls off. The other is an eject force multiplier defaulting to 2.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Driving motorcycle preset", menuName = "Activity/DrivingMotorcycle")]
public class MotorcycleDrivingActivityPreset : ActivityPreset
{
    [Header("Camera profile override if fallen off the bike")]
    [SerializeField] private CameraProfile _fallCameraProfile;
    [SerializeField] private float _ejectForceMul = 2;

    public override System.Type ActivityType => typeof(MotorcycleDrivingActivity);
    public CameraProfile FallCameraProfile => _fallCameraProfile;
    public float EjectForceMul => _ejectForceMul;
}
