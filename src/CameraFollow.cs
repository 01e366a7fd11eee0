/*
 * Eases the camera toward a position target on each physics step while the bike is upright. It
 * always aims the camera at the look target, so after a fall the camera stops moving but keeps
 * turning toward the target.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    #region Variables
    [SerializeField] private float smoothSpeed = 0.125f;
    [SerializeField] private Bike _bike;

    [SerializeField] private Transform cameraPositionTarget;

    /// <summary>
    /// point to which camera is looking 
    /// </summary>
    [SerializeField] private Transform target;
    #endregion
    private void Awake()
    {
        if (!_bike)
        {
            // Falls back to the first Bike in the scene when none is assigned in the inspector.
            _bike = FindObjectOfType<Bike>();
            if (!_bike)
            {
                Debug.LogWarning("Missing Player");
            }
        }
    }

    void FixedUpdate()
    {
        if (!_bike.HasFallen)
        {
            Vector3 desiredPosition = cameraPositionTarget.position; 
            // Lerp covers a fixed 12.5% of the remaining gap per physics step, not scaled by time.
            var smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);
            transform.position = smoothedPosition;
        }
        
        transform.LookAt(target);
    }
}
