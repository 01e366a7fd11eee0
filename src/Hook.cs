/*
 * Drives a fishing hook that rests kinematic under its rod until Throw detaches it and pushes it
 * with physics. While it is in flight, FixedUpdate casts a short ray down onto layer 4. On a hit
 * the hook becomes kinematic again, snaps to that water's WaterLevel, gives the WaterFishing
 * component to the FishingRod on _parent and starts the rod's catch coroutine. Reset puts the hook
 * back on the rod at the local pose recorded in Awake.
 */
using UnityEngine;

public class Hook : MonoBehaviour
{
    [SerializeField] Rigidbody _rigidBody;
    [SerializeField] Transform _parent;
    GameObject _player;
    const float _offsetHeightCheckWater = 0.3f;
    const float _maxDistanceCheckWater = 1f;
    const float _offsetAboveWater = 0.1f;
    Quaternion _originLocalRotation;
    Vector3 _originLocalPosition;
    public FishingRod FishingRod => _parent.GetComponent<FishingRod>();


    private void Awake()
    {
        // Recorded once, before any throw, so Reset can restore this exact local pose.
        _originLocalPosition = transform.localPosition;
        _originLocalRotation = transform.localRotation;
    }

    private void Start()
    {
        _player = Player.Instance.gameObject;
    }

    private void FixedUpdate()
    {
        CheckWaterWithWaterHeight();
    }

    public void AttachFish(GameObject fish)
    {
        // Because worldPositionStays is true, the hook keeps its world position and then moves
        // with the fish.
        transform.SetParent(fish.transform, true);
        fish.GetComponent<Fish>().Hook = this;
    }

    public void Throw(float f)
    {        
        Vector3 playerPos = _player.transform.position;
        Vector3 fromPlayerToHook = (transform.position - playerPos).normalized;

        Vector3 camForward = CameraController.Instance.transform.forward;
        camForward.y = 0;
        camForward = camForward.normalized;

        Debug.DrawLine(playerPos, playerPos + camForward * 2, Color.red, 4f);
        Debug.DrawLine(playerPos, playerPos + fromPlayerToHook * 2, Color.blue, 4f);

        // This is the angle, from 0 to 180 degrees, between the flattened camera forward and the
        // direction from the player to the hook.
        float angle = Vector3.Angle(camForward, fromPlayerToHook);

        // Detaching before physics is enabled makes the hook fly on its own instead of moving with
        // the rod.
        transform.SetParent(null, true);

        _rigidBody.isKinematic = false;

        Debug.Log("Angle: " + angle);

        float firstAboveAngle = 80;
        float solidProjection = 103;

        Vector3 force = Vector3.zero;

        // For angle 40, liftCoef is 0.5, so 2.75 upward is added to the hook's own forward before
        // normalizing; at angle 0 it is 5.5.
        if (angle < firstAboveAngle)
        {
            float liftCoef = 1 - (angle / firstAboveAngle);
            Vector3 up_calc = (transform.forward + 5.5f * liftCoef * Vector3.up).normalized;
            force = up_calc * f;

            _rigidBody.AddForce(force);
        }
        else if (angle > solidProjection)
        {
            // For angle 120, fallCoef is 1, so a full unit is subtracted upward; at 180 it is
            // 2.25, and this band also pushes 1.4 times harder.
            float fallCoef = Mathf.Pow(angle / 120, 2);
            Vector3 up_calc = (transform.forward - 1 * fallCoef * Vector3.up).normalized;
            force = up_calc * f * 1.4f;
            _rigidBody.AddForce(force);
        }
        else
        {
            // For angles from 80 to 103 the force is a straight push along the hook's forward at
            // 1.5 times f.
            force = 1.5f * f * transform.forward.normalized;
            _rigidBody.AddForce(force);
        }
    }

    public void Reset()
    {
        _rigidBody.isKinematic = true;
        transform.SetParent(_parent, true);
        transform.localScale = Vector3.one;
        transform.localPosition = _originLocalPosition;
        transform.localRotation = _originLocalRotation;
    }

    void CheckWaterWithRaycast()
    {
        if(!_rigidBody.isKinematic)
        {
            Ray ray = new Ray(transform.position + Vector3.up * _offsetHeightCheckWater, Vector3.down);

            RaycastHit hit;
            float distance = _maxDistanceCheckWater;
            int layer = 1 << 4;

            Debug.DrawLine(ray.origin, ray.origin + ray.direction * distance, Color.red);
            if (Physics.Raycast(ray, out hit, distance, layer))
            {            
                _rigidBody.isKinematic = true;
                transform.position = hit.point;
                transform.position += new Vector3(0, _offsetAboveWater, 0);
                _parent.GetComponent<FishingRod>().WaterFishing = hit.collider.GetComponent<WaterFishing>();
                transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }    
    }

    void CheckWaterWithWaterHeight()
    {
        if (!_rigidBody.isKinematic)
        {
            // The ray starts 0.3 above the hook and is 1 unit long, so it finds water from 0.3
            // above the hook down to 0.7 below it.
            Ray ray = new Ray(transform.position + Vector3.up * _offsetHeightCheckWater, Vector3.down);

            RaycastHit hit;
            float distance = _maxDistanceCheckWater;
            // 1 << 4 selects layer 4, Unity's built-in Water layer.
            int layer = 1 << 4;

            Debug.DrawLine(ray.origin, ray.origin + ray.direction * distance, Color.red);
            if (Physics.Raycast(ray, out hit, distance, layer))
            {
                // Becoming kinematic also stops the checks on later steps, because this method
                // acts only while the hook is non-kinematic.
                _rigidBody.isKinematic = true;
                WaterFishing w = hit.collider.GetComponent<WaterFishing>();
                FishingRod fr = _parent.GetComponent<FishingRod>();
                
                fr.WaterFishing = w;
                fr.ActivateCatchFishCouroutine();
                // The height comes from the water's WaterLevel rather than the ray hit, and the
                // rotation is reset to identity.
                Vector3 hitPos = new Vector3(transform.position.x, w.WaterLevel, transform.position.z);
                transform.SetPositionAndRotation(hitPos, Quaternion.Euler(0,0,0));
            }
        }
    }
}
