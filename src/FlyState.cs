/*
 * Flight state machine for a crow, driven by a private sub-state. Tick runs the per-frame logic of
 * each sub-state, while PhysicsTick adds the matching thrust and a speed-squared drag. A flight
 * starts in TakeOff toward the crow's FirstPositionInTheSky, then cruises kinematically at a high
 * and later a low height over the low-res height map. When a timer runs out it lands either on
 * terrain or on a free PlaceForBirds seat. Collisions reported through CheckingCollisionFlying
 * switch it to FallingDown only while _isCheckingCollision is set; a fall ends in IdleState on
 * terrain, or in EmergencyTakeOffState if the bird stops moving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlyState : BaseState
{
    /// <summary>
    /// StartState resets this to TakeOff, and only Tick and CheckingCollisionFlying change it.
    /// </summary>
    private enum State
    {
        TakeOff,
        Fly,
        FlyInTheSkyLow,
        Land,
        LandOnSomething,
        FallingDown // emergency situation
    }

    // Fly variables
    private AICrowV2 _aICrowV2;
    /// <summary>
    /// Fetched from the crow in Tick until non-null; it is the centre for seat searches, with the
    /// bird's own position used when it is unset.
    /// </summary>
    private Transform _centerMovementBird;
    /// <summary>
    /// Cruise speed in units per second for the kinematic Fly and FlyInTheSkyLow moves.
    /// </summary>
    private const float _speedFlyTransform = 5f;
    /// <summary>
    /// Force added per physics step only while speed is under the caps below; the drag in
    /// PhysicsTick still acts above them.
    /// </summary>
    private const float _accelerationFlyPhysics = 12f;
    private const float _maxTakeOffSpeed = 10f;
    private const float _maxLandSpeed = 10f;

    // Animator
    private int _fallBoolAniamtor = Animator.StringToHash("Falling");
    private int _landingTriggerAnimator = Animator.StringToHash("Landing");

    // Timers
    private float _timeLeftFlyLower = 0f;

    // Check under bird with randomizer and Raycast
    private int _randomizedFrame = 1;
    /// <summary>
    /// Reused by CheckUnder, which rewrites its origin and direction each time it runs.
    /// </summary>
    private Ray _rayCheckUnder;
    /// <summary>
    /// Position from the previous FallingDown tick, compared with the current one to detect a
    /// stalled fall.
    /// </summary>
    private Vector3 _pastPosition = Vector3.zero;

    // Variables from Falling
    private LayerMask _terrainLayer;
    private Vector3 _flyDirection = Vector3.zero;
    private float _timeLeftFalling = 0.0f; // check if bird doesn't move asssuming it stuck
    private const float _timerFailFalling = 0.7f; // time to decide bird is stucked asssuming it stuck
    /// <summary>
    /// Gate for CheckingCollisionFlying. It is off while cruising, on during both landing
    /// approaches, and set by CheckUnder during TakeOff.
    /// </summary>
    private bool _isCheckingCollision;
    /// <summary>
    /// Set at the first low-timer expiry; it selects the low cruise height in Fly and turns later
    /// expiries into landing decisions.
    /// </summary>
    private bool _isFlyingAlreadyLow = false;

    private HeightMapModel _model;
    private State _stateOfFlying;
    /// <summary>
    /// Seat reserved for this bird; its bird flag is set when chosen and cleared at the next
    /// TakeOff.
    /// </summary>
    public PlaceForBirds PlaceForBirds;

    public FlyState(GameObject gameObject) : base(gameObject)
    {
        ResetRandomTimerWalking();
        _aICrowV2 = gameObject.GetComponent<AICrowV2>();
        _terrainLayer = LayerMask.GetMask("Terrain");
        _model = TerrainHeightMapManager.Instance.GetLowResModel;
    }

    public override void StartState()
    {
        base.StartState();
        // Each flight starts in TakeOff at high altitude, with falling on collision disabled until
        // CheckUnder enables it.
        _isCheckingCollision = false;
        _stateOfFlying = State.TakeOff;
        _isFlyingAlreadyLow = false;
    }

    public override Type Tick()
    {
        if (!_centerMovementBird)
            _centerMovementBird = _aICrowV2.CenterOfBirdMovement;

        // Set on every tick: no drag, and the path follower disabled so it doesn't move the bird
        // during flight; the landing branches re-enable it before returning another state.
        _rigidbody.drag = 0;
        _customAIPath.CanMove = true;
        _customAIPath.enabled = false;

        Vector3 currPos = transform.position;
        switch (_stateOfFlying)
        {
            case State.TakeOff:
                {
                    // A dynamic body without gravity lets PhysicsTick's thrust along _flyDirection
                    // lift the bird.
                    _rigidbody.isKinematic = false;
                    _rigidbody.useGravity = false;

                    // reset bird 
                    if (_aIAnimal.Enemy)
                        ResetToSeeEnemy();

                    // reset place for birds
                    if (PlaceForBirds != null)
                    {
                        PlaceForBirds.bird = false;
                        PlaceForBirds = null;
                    }

                    // CheckUnder turns collision checks off while something lies within about 1.1
                    // units below, so the ground being left doesn't trigger FallingDown.
                    CheckUnder();

                    // rotation
                    _flyDirection = (_aICrowV2.FirstPositionInTheSky - transform.position).normalized;
                    // The thrust direction above is re-aimed every frame and read by PhysicsTick.
                    transform.LookAt(_aICrowV2.FirstPositionInTheSky);

                    // conditions to change state
                    if (currPos.y >= _aICrowV2.FirstPositionInTheSky.y)
                    {
                        // Only height is compared, so reaching the target y ends TakeOff even if
                        // x/z differ; the cruise target keeps the current height.
                        _aICrowV2.PosInFlyToGo = RandomPosInTheSky();
                        _stateOfFlying = State.Fly;
                        ResetTimerFlyLower();
                    }

                    break;
                }
            case State.Fly:
                {
                    _isCheckingCollision = false;
                    // Cruise is kinematic: movement comes from direct transform writes, not
                    // forces.
                    _rigidbody.isKinematic = true;

                    _timeLeftFlyLower -= Time.deltaTime;

                    // ReturnAnimalToBufor is called on each night-time cruise tick, and the rest
                    // of this branch still runs.
                    if (_animalsManager.IsNight)
                        _aICrowV2.ReturnAnimalToBufor();

                    // fly forward
                    transform.position += transform.forward * _speedFlyTransform * Time.deltaTime;

                    // The turn rate is 0.1 degrees per second toward PosInFlyToGo, so heading
                    // changes are very slow.
                    float tempAngleY = 0.1f;
                    Quaternion rot = Quaternion.LookRotation((_aICrowV2.PosInFlyToGo - transform.position).normalized);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, Time.deltaTime * tempAngleY);

                    // Pitch is cleared so forward motion stays horizontal; altitude is set
                    // separately below.
                    transform.rotation = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);

                    // The target height follows the terrain under the current x/z: terrain plus
                    // LowAboveGround once low, otherwise plus HighAboveGround.
                    float tempHeightY = _model.GetHeightForPos(new Vector2(currPos.x, currPos.z));
                    float finalPosLowY = tempHeightY + AIAnimal2_0.LowAboveGround;
                    float finalHighY = tempHeightY + AIAnimal2_0.HighAboveGround;

                    float posY = 0.0f;
                    if (_isFlyingAlreadyLow)
                        posY = finalPosLowY;
                    else
                        posY = finalHighY;

                    // Height eases toward the target at up to 10 units per second, twice the
                    // forward speed.
                    transform.position = Vector3.MoveTowards(
                        transform.position,
                        new Vector3(transform.position.x, posY, transform.position.z),
                        Time.deltaTime * 10f);

                    // The first expiry only starts the low phase; each later expiry makes a
                    // landing decision.
                    if (_timeLeftFlyLower < 0)
                    {
                        if (_isFlyingAlreadyLow)
                        {
                            ResetTimerFlyLower();
                            int randomDecision = UnityEngine.Random.Range(0, 2); // 0 - 1
                            switch (randomDecision)
                            {
                                case 0: // 50% 
                                    // Land then steers toward _aIAnimal.PosToGo.
                                    SearchingForTheRightRoad(RandomPosAroundCenter, 100);
                                    _stateOfFlying = State.Land;
                                    break;
                                case 1: // 50% 
                                    List<PlaceForBirds> allPosibleSeats = new List<PlaceForBirds>();
                                    foreach (PlaceForBirds seat in _animalsManager.BirdsSeats)
                                    {
                                        // A seat qualifies when it is within 60 units of the
                                        // movement centre (or the bird) and not already taken.
                                        if (Vector3.Distance(_centerMovementBird ? _centerMovementBird.position : transform.position, seat.transform.position) < 60f && !seat.bird)
                                            allPosibleSeats.Add(seat);
                                    }
                                    // With no free seat only the timer reset above takes effect,
                                    // so the bird keeps cruising low and decides again at the next
                                    // expiry.
                                    if (allPosibleSeats.Count > 0)
                                    {
                                        int random = UnityEngine.Random.Range(0, allPosibleSeats.Count);
                                        PlaceForBirds = allPosibleSeats[random];
                                        // Reserving the seat now keeps other birds from choosing
                                        // it during the approach.
                                        PlaceForBirds.bird = true;
                                        _aIAnimal.PosToGo = PlaceForBirds.transform.position;
                                        _stateOfFlying = State.LandOnSomething;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // change to fly in the sky
                            _stateOfFlying = State.FlyInTheSkyLow;
                            // Setting the flag here makes Fly aim for the low height once the
                            // descent ends.
                            _isFlyingAlreadyLow = true;
                            ResetTimerFlyLower();
                            ResetTimerFalling();
                        }
                    }

                    break;
                }
            case State.FlyInTheSkyLow:
                {
                    _isCheckingCollision = false;
                    // The fall timer constant doubles as the smoothing time: the lerp factor is
                    // deltaTime / 0.7, about 1/42 of the gap per frame at 60 fps.
                    float tempLook = _timerFailFalling;  // 0.7f
                    // A positive pitch of 20° points the nose down, so flying forward descends.
                    Quaternion rot = Quaternion.Euler(20f, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
                    transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime / tempLook);

                    // fly forward
                    transform.position += transform.forward.normalized * _speedFlyTransform * Time.deltaTime;

                    // back to fly
                    float tempHeightY = _model.GetHeightForPos(new Vector2(currPos.x, currPos.z));
                    float finalPosLowY = tempHeightY + AIAnimal2_0.LowAboveGround;
                    float backToFlyY = finalPosLowY;

                    // Once the bird is below terrain plus LowAboveGround, Fly takes over and, with
                    // _isFlyingAlreadyLow set, keeps it near that height.
                    if (transform.position.y < backToFlyY)
                        _stateOfFlying = State.Fly;

                    break;
                }
            case State.Land:
                {
                    // Landing is physics driven, and collisions can now trigger FallingDown.
                    _isCheckingCollision = true;
                    _rigidbody.isKinematic = false;

                    float landingLerp = 50f;
                    // Velocity more than about 18° off forward (dot below 0.95) is zeroed, so
                    // thrust restarts along the new heading.
                    float tempDot = Vector3.Dot(_rigidbody.velocity.normalized, transform.forward);
                    if (tempDot < 0.95f)
                        _rigidbody.velocity = Vector3.zero;
                    Vector3 toLookPos = _aIAnimal.PosToGo - transform.position;
                    // Guards LookRotation against a zero vector when the bird is exactly at the
                    // target.
                    if (toLookPos != Vector3.zero)
                    {
                        Quaternion rot = Quaternion.LookRotation(toLookPos);
                        // A factor of deltaTime × 50 makes the turn almost instant: at 60 fps it
                        // closes about 83% of the gap per frame.
                        transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime * landingLerp);
                    }

                    // Within 2.5 units the landing ends: gravity returns, the path follower
                    // resumes, pitch is cleared and IdleState takes over.
                    if (Vector3.Distance(transform.position, _aIAnimal.PosToGo) < 2.5f)
                    {
                        BasicLanding();
                        _customAIPath.enabled = true;
                        _rigidbody.useGravity = true;
                        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
                        return typeof(IdleState);
                    }
                    break;
                }
            case State.LandOnSomething:
                // Inside 2 units the bird is moved onto the seat kinematically; outside that range
                // it keeps turning toward the seat while PhysicsTick pushes it forward.
                if (Vector3.Distance(transform.position, _aIAnimal.PosToGo) < 2f)
                {
                    _isCheckingCollision = false;
                    _customAIPath.enabled = false;

                    _rigidbody.isKinematic = true;
                    transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
                    // A lerp factor of deltaTime × 3 closes about 5% of the gap per frame at 60
                    // fps until the 0.01 threshold below is met.
                    transform.position = Vector3.Lerp(transform.position, _aIAnimal.PosToGo, Time.deltaTime * 3f);
                    if (Vector3.Distance(transform.position, _aIAnimal.PosToGo) < 0.01f)
                    {
                        BasicLanding();
                        // The reservation is kept while seated.
                        PlaceForBirds.bird = true;
                        // Resetting the fly timer gives SitOnSomethingState a full countdown
                        // before the next take-off.
                        _aICrowV2.ResetTimerFly();
                        return typeof(SitOnSomethingState);
                    }
                }
                else
                {
                    _isCheckingCollision = true;
                    _rigidbody.isKinematic = false;

                    float landingLerp = 50f;
                    Quaternion rot = Quaternion.LookRotation(_aIAnimal.PosToGo - transform.position);
                    transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime * landingLerp);
                }

                break;
            case State.FallingDown:
                if (_customAIPath.CustomAnimationControl)
                {
                    _animator.SetBool(_fallBoolAniamtor, true);
                    _animator.SetInteger("state", 1);
                }
                // Stall check: if the bird moves less than 0.1 units per tick for 0.7 seconds, it
                // counts as stuck and EmergencyTakeOffState takes over.
                if (Vector3.Distance(transform.position, _pastPosition) < 0.1f)
                {
                    _timeLeftFalling -= Time.deltaTime;
                    if (_timeLeftFalling < 0f)
                        return typeof(EmergencyTakeOffState);
                }
                else
                    ResetTimerFalling();
                _pastPosition = transform.position;

                _rigidbody.isKinematic = false;
                _rigidbody.useGravity = true;
                // check if hit the ground
                Ray r = new Ray(transform.position + Vector3.up, Vector3.down);
                // The ray starts 1 unit above the bird and reaches 2 down, so only Terrain-layer
                // ground within 1 unit below the body ends the fall.
                float rayLength = 2.0f;
                RaycastHit hit;
                if (Physics.Raycast(r, out hit, rayLength, _terrainLayer))
                {
                    _customAIPath.enabled = true;
                    _rigidbody.velocity = Vector3.zero; // after drag
                    if (_customAIPath.CustomAnimationControl)
                        _animator.SetInteger("state", 0);
                    // Pitch and roll are cleared so the bird stands upright on the ground.
                    transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
                    return typeof(IdleState);
                }

                break;
        }

        return this.GetType();
    }

    /// <summary>
    /// Adds thrust for the active sub-state, then a drag opposite velocity scaled by speed/10,
    /// which is speed²/10 in size. At speed 10 the drag is 10 against a thrust of 12, but the
    /// 10-unit caps stop adding thrust there, so drag slows it back down.
    /// </summary>
    public override void PhysicsTick()
    {
        switch (_stateOfFlying)
        {
            case State.TakeOff:
                {
                    if (_rigidbody.velocity.magnitude < _maxTakeOffSpeed)
                        _rigidbody.AddForce((_flyDirection) * _accelerationFlyPhysics);
                    break;
                }
            case State.Land:
                {
                    // Beyond 30 units thrust pushes the bird forward; closer in no thrust is
                    // added, so the bird coasts under drag.
                    if (Vector3.Distance(transform.position, _aIAnimal.PosToGo) > 30f)
                    {
                        if (_rigidbody.velocity.magnitude < _maxLandSpeed)
                            _rigidbody.AddForce((transform.forward) * _accelerationFlyPhysics);
                    }
                    break;
                }
            case State.LandOnSomething:
                {
                    if (_rigidbody.velocity.magnitude < _maxLandSpeed)
                        _rigidbody.AddForce((transform.forward) * _accelerationFlyPhysics);
                    break;
                }
        }

        _rigidbody.AddForce(-_rigidbody.velocity * (_rigidbody.velocity.magnitude / _maxTakeOffSpeed));
    }

    /// <summary>
    /// Picks a cruise target with x and z within ±100 units of the movement centre (or the bird)
    /// and y equal to the current height; the y put into the vector is overwritten through index 1.
    /// </summary>
    private Vector3 RandomPosInTheSky()
    {
        float tempRandRange = 100f;
        Vector3 randomPosition;
        if (_aICrowV2.CenterOfBirdMovement)
        {
            randomPosition = _aICrowV2.CenterOfBirdMovement.position +
                new Vector3(UnityEngine.Random.Range(-tempRandRange, tempRandRange), transform.position.y, UnityEngine.Random.Range(-tempRandRange, tempRandRange));
            randomPosition[1] = transform.position.y;
        }
        else
        {
            randomPosition = gameObject.transform.position +
               new Vector3(UnityEngine.Random.Range(-tempRandRange, tempRandRange), transform.position.y, UnityEngine.Random.Range(-tempRandRange, tempRandRange));
            randomPosition[1] = transform.position.y;
        }

        return randomPosition;
    }

    /// <summary>
    /// Samples x and z within ±rangeWalk of the centre and drops a ray from height 1000 onto the
    /// Terrain layer; a miss returns Vector3.zero.
    /// </summary>
    protected Vector3 RandomPosAroundCenter(float rangeWalk, float accuracy)
    {
        Vector3 RandomPos = new Vector3();

        // simple
        Vector3 center = _aICrowV2.CenterOfBirdMovement ? _aICrowV2.CenterOfBirdMovement.position : transform.position;
        float tempX = UnityEngine.Random.Range(-rangeWalk, rangeWalk) + center.x;
        float tempZ = UnityEngine.Random.Range(-rangeWalk, rangeWalk) + center.z;
        Ray r = new Ray(new Vector3(tempX, 1000, tempZ), Vector3.down);
        RaycastHit hit;
        LayerMask groundAnimalLayer = LayerMask.GetMask("Terrain");
        if (Physics.Raycast(r, out hit, Mathf.Infinity, groundAnimalLayer))
            RandomPos = hit.point;

        return RandomPos;
    }

    /// <summary>
    /// Only flags FallingDown, which the next Tick and PhysicsTick then handle; further hits during
    /// a fall are ignored.
    /// </summary>
    public override void CheckingCollisionFlying(Collider coll)
    {
        if (_isCheckingCollision && _stateOfFlying != State.FallingDown)
        {
            if (_aICrowV2.DebugMode)
            {
                Debug.Log("FallingDown, I hit: " + coll.gameObject.name
                    + " ,gameObjectID: " + gameObject.GetInstanceID());
            }
            _stateOfFlying = State.FallingDown;
        }
    }

    /// <summary>
    /// Debug mode shortens the phase to 1 second; otherwise it lasts a random 15 to 40 seconds.
    /// </summary>
    private void ResetTimerFlyLower()
    {
        if (_aIAnimal.DebugMode)
        {
            _timeLeftFlyLower = 1f;
            return;
        }
        _timeLeftFlyLower = UnityEngine.Random.Range(15f, 40f);
    }

    /// <summary>
    /// Runs only on frames that are multiples of _randomizedFrame, then rerolls it to 5–59. The ray
    /// starts 0.4 above and spans 1.5, reaching 1.1 below, and layer 20 is excluded. A hit disables
    /// collision checks and no hit enables them; skipped frames keep the last value.
    /// </summary>
    private void CheckUnder()
    {
        if (Time.frameCount % _randomizedFrame == 0)
        {
            FrameRandomizer();
            _rayCheckUnder.origin = transform.position + (Vector3.up * 0.4f);
            _rayCheckUnder.direction = Vector3.down;
            int LayerMask = 1 << 20;
            LayerMask = ~LayerMask;
            float distance = 1.5f;
            RaycastHit hitInfoUnder;
            if (Physics.Raycast(_rayCheckUnder, out hitInfoUnder, distance, LayerMask))
            {
                _isCheckingCollision = false;
                return;
            }
            _isCheckingCollision = true;
        }
    }

    /// <summary>
    /// Common end of both landings: triggers the landing animation, stops the path follower and
    /// disables collision checks.
    /// </summary>
    private void BasicLanding()
    {
        if (_customAIPath.CustomAnimationControl)
            _animator.SetTrigger(_landingTriggerAnimator);
        _customAIPath.CanMove = false;
        _isCheckingCollision = false;
    }

    private void ResetToSeeEnemy()
    {
        _aIAnimal.Enemy = null;
        _aIAnimal.PosToGo = Vector3.zero;
    }

    private void FrameRandomizer()
    {
        _randomizedFrame = UnityEngine.Random.Range(5, 60);
    }

    private void ResetTimerFalling()
    {
        _timeLeftFalling = _timerFailFalling;
    }
}
