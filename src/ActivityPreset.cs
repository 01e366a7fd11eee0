/*
 * Abstract ScriptableObject base for activity configuration assets. It holds two optional camera
 * profiles, exposed read-only, and each subclass reports the activity component type it
 * configures.
 */
using System;
using UnityEngine;

public abstract class ActivityPreset : ScriptableObject
{
    [Header("Camera profile override, Leave null to keep default camera profile")]
    [SerializeField]
    private CameraProfile _customCameraProfile;

    [Header("TPP camera profile")]
    [SerializeField]
    private CameraProfile _tppCameraProfile;

    public CameraProfile CustomCameraProfile
    {
        get
        {
            return _customCameraProfile;
        }
    }

    public CameraProfile TPPCameraProfile
    {
        get
        {
            return _tppCameraProfile;
        }
    }

    public abstract Type ActivityType { get; }

}
