/*
 * Test driver that every _timer seconds drops the assigned AIHorseV2_0 onto the terrain at a
 * random point within 10 units of this object, with a new random heading, and optionally zeroes
 * its rigidbody velocities. Does nothing while no horse is assigned.
 */
using UnityEngine;

public class HorseTester : MonoBehaviour
{
    [SerializeField]
    private AIHorseV2_0 _aiHorse;
    [SerializeField]
    private float _timer = 10f;
    [SerializeField]
    private bool _zeroRB = true;
    private float _timeLeft;

    private void Awake()
    {
        _timeLeft = _timer;
    }

    private void Update()
    {
        if (!_aiHorse)
            return;

        _timeLeft -= Time.deltaTime;

        if (_timeLeft < 0f)
        {
            _timeLeft = _timer;
            // The ray starts 500 units up and is cast down up to 1000 against the terrain layer;
            // if it misses, the horse stays where it is but its velocities are still zeroed.
            Vector3 pos = transform.position + new Vector3(Random.Range(-10f, 10f), 500f, Random.Range(-10f, 10f));
            if (Physics.Raycast(new Ray(pos, Vector3.down), out RaycastHit hit, 1000f, Utils.ms_iLayerMask_Terrain))
            {
                _aiHorse.transform.position = hit.point;
                // The rotation adds up on this tester object over time, and the horse copies the
                // tester's forward.
                transform.Rotate(new Vector3(0f, Random.Range(-180f, 180f), 0f));
                _aiHorse.transform.forward = transform.forward;
            }    

            if (_zeroRB)
            {
                _aiHorse.Rigidbody.velocity = Vector3.zero;
                _aiHorse.Rigidbody.angularVelocity = Vector3.zero;
            }
        }
    }
}
