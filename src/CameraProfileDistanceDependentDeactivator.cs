/*
 * Hides an object when the active camera profile's distance is at or below a limit. It shows the
 * object again once the camera is actually farther than that limit from its target. Otherwise the
 * object keeps its current state, for example while a far profile is still moving in from close
 * range.
 */
using UnityEngine;

public class CameraProfileDistanceDependentDeactivator : MonoBehaviour
{
    [SerializeField] private float _limitDistance = 0.5f;

    [Header("Object to be activated or deactivated")]
    [SerializeField] private GameObject _target;

    void Update()
    {
        if(CameraController.Instance.CurrentCameraProfile.Distance <= _limitDistance)
        {
            _target.SetActive(false);
            return;
        }
        Vector3 cameraPosition = CameraController.Instance.transform.position;
        Vector3 targetPosition = CameraController.Instance.CurrentCameraTarget.transform.position;
        if (Vector3.Distance(cameraPosition, targetPosition) > _limitDistance)
        {
            _target.SetActive(true);
        }
    }
}
