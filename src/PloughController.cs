/*
 * Drives a physics plough from the movement axes, relative to the main camera. Update turns input
 * into a wanted direction and facing and eases the rotation toward it, and FixedUpdate pushes the
 * rigidbody along that direction while a drag force opposes its velocity.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PloughController : MonoBehaviour
{
    #region Editor Fields
    [SerializeField] float _forwardMovementForce = 100;
    [SerializeField] float _moveDrag = 150;
    [SerializeField] float _agility = 3;
    [SerializeField] float _movePower = 300;
    #endregion

    #region Private Fields
    private Rigidbody _rigidbody;
    #endregion

    #region Properties
    public bool IsMoving { get; private set; }
    #endregion

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    Vector3 _wantedDirection = Vector3.zero;
    Quaternion _wantedRotation = Quaternion.identity;

    private void Update()
    {
        UpdateMovementInput();

        // Eases by a fraction of the remaining turn each frame, for example about 0.016 * 3 =
        // 0.048 per frame at 60 fps.
        transform.rotation = Quaternion.Lerp(transform.rotation, _wantedRotation, Time.smoothDeltaTime * _agility);
    }

    private void FixedUpdate()
    {
        if (_wantedDirection != Vector3.zero)
        {
            IsMoving = true;
        }
        else
        {
            IsMoving = false;
        }

        _rigidbody.AddForce(_wantedDirection * _movePower);
        // Push and drag balance at speed movePower / moveDrag, so full input settles near 300 /
        // 150 = 2 units per second, apart from other forces.
        _rigidbody.AddForce(-_rigidbody.velocity * _moveDrag);
    }

    private void UpdateMovementInput()
    {
        var movementDirection = Vector3.zero;

        var cameraForwardWithoutY = new Vector3(Camera.main.transform.forward.x, 0, Camera.main.transform.forward.z).normalized;

        movementDirection += Camera.main.transform.right * Input.GetAxis("Horizontal");
        movementDirection += cameraForwardWithoutY * Input.GetAxis("Vertical");

        movementDirection.y = 0;
        // Caps length at 1 so diagonal input is no faster than straight input, while partial stick
        // input keeps its smaller length.
        movementDirection = movementDirection.magnitude > 1 ? movementDirection.normalized : movementDirection;

        // The facing keeps its last value when input stops.
        if (movementDirection != Vector3.zero)
        {
            _wantedRotation = Quaternion.LookRotation(movementDirection, Vector3.up);
        }

        _wantedDirection = movementDirection;
    }
}
