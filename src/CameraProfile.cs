/*
 * Data asset describing one camera mode: offset and distance, horizontal-axis limits, fixed or
 * overridden pose, allowed rotations, field-of-view source, sensitivity and transition speed,
 * outline, crosshair and aiming options, and player mesh visibility. Only GetFov contains logic;
 * everything else is stored for the camera code to read. The setters change the asset instance
 * itself, so every user of the same profile sees the change.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Camera Profile", menuName = "Camera/Camera Profile")]
public class CameraProfile : ScriptableObject
{
    [SerializeField] private Vector3 _offset;
    [SerializeField] private bool _boundariesXAxisOverride;
    /// <summary>
    /// Min and max for the horizontal axis, paired with the override flag above; this class only
    /// exposes them.
    /// </summary>
    [SerializeField] private Vector2 _boundariesXAxisMinMax;

    [Header("Fixed rotation only if free look disabled")]
    [SerializeField] private Vector3 _fixedEulerRotation;

    [Header("Override position")]
    [SerializeField] private bool _overrideTransform;
    /// <summary>
    /// A fixed position and rotation that go together with _overrideTransform.
    /// </summary>
    [SerializeField] private Vector3 _overridePosition, _overrideEulerAngles;

    [SerializeField] private bool _allowHorizonstalRotation = true;
    [SerializeField] private bool _allowVerticalRotation = true;

    /// <summary>
    /// When true, _fov is ignored and the value comes from game settings.
    /// </summary>
    [SerializeField] private bool _fovFromSettings = true;
    [SerializeField] private float _fov = 60.0f;
    [Header("X axis")]
    [SerializeField] private bool _boundariesXAxis = true;
    /// <summary>
    /// Also read by CameraProfileDistanceDependentDeactivator, which hides its object when this is
    /// at or below its limit.
    /// </summary>
    [SerializeField] private float _distance = 3.0f;
    [SerializeField] private float _transitionSpeed = 1f;
    [SerializeField] private float _sensitivity = 20f;
    [Header("Outline")]
    [SerializeField] private bool _allowOutline = true;
    /// <summary>
    /// Distance threshold for outlines, exposed read-only.
    /// </summary>
    [SerializeField] private float _maxDistanceToTriggerOutline = 2.0f;
    [Header("Aiming")]
    [SerializeField] private bool _enableCrosshair;
    [SerializeField] private bool _allowAiming = true;


    [Header("Player")]
    [SerializeField] private bool _enablePlayersMesh;

    [SerializeField] private bool _useTargetRotation;
    [SerializeField] private bool _targetApplyRotation;
    [SerializeField] private bool _smoothMovement;

    public Vector3 Offset { get => _offset; set => _offset = value; }
    public Vector3 FixedEulerRotation { get => _fixedEulerRotation; set => _fixedEulerRotation = value; }
    public float TransitionSpeed { get => _transitionSpeed; set => _transitionSpeed = value; }

    /// <summary>
    /// Settings are read on each call, so a changed field of view applies on the next call without
    /// touching the profile.
    /// </summary>
    public float GetFov()
    {
        if (_fovFromSettings)
        {
            return SettingsGame.Instance.field_of_view;
        }
        return _fov;
    }

    public bool BoundariesXAxis { get => _boundariesXAxis; }
    public bool BoundariesXAxisOverride { get => _boundariesXAxisOverride; }
    public Vector2 BoundariesXAxisMinMax { get => _boundariesXAxisMinMax; }
    public float Distance { get => _distance; set => _distance = value; }
    public float Sensitivity { get => _sensitivity; set => _sensitivity = value; }
    public bool OverrideTransform { get => _overrideTransform; }
    public Vector3 OverridePosition { get => _overridePosition; }
    public Vector3 OverrideEulerAngles { get => _overrideEulerAngles; }
    public bool AllowOutline { get => _allowOutline; set => _allowOutline = value; }
    public bool EnableCrosshair { get => _enableCrosshair; set => _enableCrosshair = value; }
    public bool AllowAiming { get => _allowAiming;  set => _allowAiming = value; }

    public float MaxDistanceToTriggerOutline => _maxDistanceToTriggerOutline;

    public bool AllowHorizonstalRotation => _allowHorizonstalRotation;

    public bool AllowVerticalRotation => _allowVerticalRotation;

    public bool EnablePlayersMesh => _enablePlayersMesh;
    public bool UseTargetRotation => _useTargetRotation;
    public bool TargetApplyRotation => _targetApplyRotation;
    public bool SmoothMovement => _smoothMovement;
}
