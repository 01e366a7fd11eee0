/*
 * Measures how far a hinge joint's transform has turned about the joint axis since construction,
 * as a signed angle in degrees.
 */
using UnityEngine;

public class HingeJointAngleCalculator
{
    Vector3 _axis;
    Vector3 _vectorInRotationPlane;
    Quaternion _initialRotationInverse;
    Transform _transform { get; set; }

    public float Angle
    {
        get
        {
            // Rotation since construction; the result lies in -180..180 around the axis.
            Quaternion r = _initialRotationInverse * _transform.localRotation;
            return Vector3.SignedAngle(_vectorInRotationPlane, r * _vectorInRotationPlane, _axis);
        }
    }

    public HingeJointAngleCalculator(HingeJoint hingeJoint)
    {
        _transform = hingeJoint.transform;
        _axis = hingeJoint.axis;
        _vectorInRotationPlane = Vector3.right;
        // Normalizes the axis and bends Vector3.right to be perpendicular to it, which gives a
        // reference vector in the hinge's plane of rotation.
        Vector3.OrthoNormalize(ref _axis, ref _vectorInRotationPlane);
        // Captured once, so Angle is measured relative to the local rotation at construction.
        _initialRotationInverse = Quaternion.Inverse(_transform.localRotation);
    }
}
