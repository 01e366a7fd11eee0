/*
 * While the left mouse button is held, lowers the mould board half a unit. Each physics step, it
 * drops a PloughedArea at the board's pose once the board no longer overlaps the last patch
 * dropped, and releasing the button raises the board back. A second spawn path places a patch at a
 * raycast hit, snapped next to a nearby patch and tilted to the surface normal.
 */
using System.Linq;
using UnityEngine;

public class PloughedAreaSpawner : MonoBehaviour
{
    [SerializeField] PloughedArea _ploughedAreaPrefab;
    [SerializeField] Transform _mouldBoard;

    PloughedArea _lastSpawnedPloughedArea;

    bool _canSpawn = true;

    [SerializeField] LayerMask _groundLayerMask;

    private void FixedUpdate()
    {
        if (!Input.GetMouseButton(0))
        {
            _mouldBoard.localPosition = Vector3.zero;
            return;
        }
        _mouldBoard.localPosition = -Vector3.up / 2;

        // Half extents of 0.5 make a one-unit cube around the board.
        var checkBox = Physics.OverlapBox(_mouldBoard.position, Vector3.one / 2);

        if (_lastSpawnedPloughedArea != null)
        {
            // A new patch spawns only once the board has left the last patch, so patches chain
            // without stacking. The flag is set again once the last patch is gone.
            _canSpawn = !checkBox.Any(p => p.gameObject == _lastSpawnedPloughedArea.gameObject);
        }
        else
        {
            _canSpawn = true;
        }

        if (_canSpawn)
        {
            SpawnPloughedArea();
        }
    }

    private void SpawnPloughedArea()
    {
        var ploughedArea = Instantiate(_ploughedAreaPrefab, _mouldBoard.position, _mouldBoard.rotation);
        // Remembered so later FixedUpdate calls can wait until the board leaves this patch.
        _lastSpawnedPloughedArea = ploughedArea;
    }

    private void SpawnPloughedArea(PloughedArea ploughedAreaPrefab, RaycastHit raycastHit)
    {
        Vector3 newPosition = raycastHit.point;
        float radius = 5f;
        // Searches 5 units around the hit for an existing patch and takes the first one found;
        // with none, the patch goes at the hit point itself.
        var raySphereCasts = Physics.SphereCastAll(raycastHit.point, radius, Vector3.down);
        PloughedArea ploughedAreaPlaced = null;
        foreach (var item in raySphereCasts)
        {
            ploughedAreaPlaced = item.collider.GetComponent<PloughedArea>();
            if (ploughedAreaPlaced)
            {
                break;
            }
        }

        if (ploughedAreaPlaced)
        {
            Vector3 otherPloughedAreaLocalPosition = raycastHit.point;
            Vector3 localPositionOfWantedInstantiatePosition = ploughedAreaPlaced.transform.InverseTransformPoint(otherPloughedAreaLocalPosition);

            // Right & Left
            var leftOrRight = Mathf.Abs(localPositionOfWantedInstantiatePosition.x) > Mathf.Abs(localPositionOfWantedInstantiatePosition.z);
            // The larger local axis picks the side. A hit at local (3, 0, 1) has |x| > |z| and x >
            // 0, so the patch goes 5 units along the other's right; local (1, 0, -4) puts it 5
            // units backward.
            if (leftOrRight)
            {
                if (localPositionOfWantedInstantiatePosition.x > 0f)
                {
                    newPosition = ploughedAreaPlaced.transform.position + ploughedAreaPlaced.transform.right * radius;
                }
                else
                {
                    newPosition = ploughedAreaPlaced.transform.position - ploughedAreaPlaced.transform.right * radius;
                }
            }
            // Forward && Backward
            else
            {
                if (localPositionOfWantedInstantiatePosition.z > 0f)
                {
                    newPosition = ploughedAreaPlaced.transform.position + ploughedAreaPlaced.transform.forward * radius;
                }
                else
                {
                    newPosition = ploughedAreaPlaced.transform.position - ploughedAreaPlaced.transform.forward * radius;
                }
            }
        }

        // Spawned with no rotation, then turned so its up matches the surface normal.
        var ploughedArea = Instantiate(_ploughedAreaPrefab, newPosition, Quaternion.identity);
        ploughedArea.transform.up = raycastHit.normal;
    }
}
