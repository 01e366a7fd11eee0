/*
 * Tracks the solid colliders that overlap a placement preview and, through the subclass's
 * ChangeColor, tints it white when nothing overlaps and red otherwise. Trigger enters and exits
 * that pass CheckCollider add and remove colliders in a 200-slot store. Each frame Update
 * recolours the preview, records whether it is clear, and prunes disabled or distant colliders.
 * Subclasses supply ChangeColor and may extend Setup, which Awake calls after creating the store.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.CompilerServices;

public abstract class CollisionDetectorForSetupItems : MonoBehaviour {

    public GameObject GameObjectToSetup;

    //It could be raw more optimalize list
    protected EfficientDatabase<Collider> _colliders;
    /// <summary>
    /// Holds the GameObjects matching the tracked colliders; only the trigger handlers update it,
    /// and the pruning in Update does not.
    /// </summary>
    protected List<GameObject> _listCollideObjects = new List<GameObject>();
    [SerializeField]
    bool _checkTerrain = true;

    public int CollisionCounter { get { return _collisionCounter; } }

    /// <summary>
    /// The number of tracked colliders; zero means the preview is clear.
    /// </summary>
    protected int _collisionCounter { get { return _colliders.GetNumberOfObjects; } }

    public bool IsNotColliding { get => _isNotColliding; }


    Transform[] _transformsToCheckPos;
    /// <summary>
    /// Set by SetupTransforms; when true, pruning measures distance from those transforms instead
    /// of from this object.
    /// </summary>
    bool _customTransformsChecking;

    bool _isNotColliding;

    [SerializeField]
    bool _debugMode;

    [SerializeField]
    bool _reportMode;

    void Awake() {
        _colliders = new EfficientDatabase<Collider>(200, "");

        Setup();
    }

    protected virtual void Setup() { }

    protected abstract void ChangeColor(Color c);

    /// <summary>
    /// Returns true only when no colliders are tracked; both tints use alpha 0.03.
    /// </summary>
    protected bool ChangeColorDependCollision() {

        bool _isNotColliding = false;

        float alpha = 0.03f;

        if (CollisionCounter == 0) {

            ChangeColor(new Color(1f, 1f, 1f, alpha));
            _isNotColliding = true;
        }

        else {

            ChangeColor(new Color(1f, 0f, 0f, alpha));

        }

        return _isNotColliding;
    }

    protected void Update() {

        _isNotColliding = ChangeColorDependCollision();

        CheckIsClearNeeded();

    }

    void CheckIsClearNeeded() {

        int collidersCount = _colliders.GetNumberOfObjects;

        //Optimalize
        if (collidersCount <= 5) {
            // Going backwards keeps a removal at index i from affecting entries not yet checked.
            for (int i = collidersCount - 1; i >= 0; i--) {

                Collider col = _colliders[i];

                // Null entries are skipped, not removed.
                if (col == null) continue;

                if (col.enabled) {

                    if (_customTransformsChecking) {

                        // A collider is dropped only if it is 1.5 m or more from every custom
                        // transform; e.g. distances of 2.0 and 1.2 keep it.
                        bool distIsTooBigForAll = true;

                        foreach (Transform trans in _transformsToCheckPos) {

                            Vector3 p = trans.position;
                            Vector3 closestP = col.ClosestPoint(p);

                            float dist = Vector3.Distance(p, closestP);

                            if (dist < 1.5f) {
                                distIsTooBigForAll = false;
                            }

                        }

                        if (distIsTooBigForAll) {
                            _colliders.RemoveFromDatabaseAtIndex(i);
                        }



                    }

                    else {

                        Vector3 p = transform.position;
                        Vector3 closestP = col.ClosestPoint(p);

                        float dist = Vector3.Distance(p, closestP);

                        // Without custom transforms, a collider is dropped once its closest point
                        // is more than 1.5 m from this object.
                        if (dist > 1.5f) {
                            _colliders.RemoveFromDatabaseAtIndex(i);
                        }

                    }

                }

                else {
                    // Disabled colliders are dropped regardless of distance.
                    _colliders.RemoveFromDatabaseAtIndex(i);
                }

            }
        }

    }

    protected void OnTriggerEnter(Collider other) {

        if (CheckCollider(other, true)) {

            _colliders.AddToDatabase(other);
            _listCollideObjects.Add(other.gameObject);

            if (_debugMode)
                Utils.DebugGreen(string.Format("Coll enter: {0},  InstanceID: {1}", other.gameObject.name, other.gameObject.GetInstanceID()));

        }

    }

    protected void OnTriggerExit(Collider other) {

        if (CheckCollider(other, false)) {

            _colliders.RemoveFromDatabase(other);
            _listCollideObjects.Remove(other.gameObject);

            if (_debugMode)
                Utils.DebugRed(string.Format("Coll exit: {0},  InstanceID: {1}", other.gameObject.name, other.gameObject.GetInstanceID()));

        }

    }

    /// <summary>
    /// Accepts a collider only if it is not a trigger, not on the Terrain layer (when _checkTerrain
    /// is set), not on the WorldItemsException or Character layers, not the object being placed,
    /// not a weather zone, and not named AudioListener or MainCameraTarget. Exits run the same test
    /// so they match enters; goIn only gates the debug report.
    /// </summary>
    protected bool CheckCollider(Collider other, bool goIn) {

        bool rayResult = false;
        bool layerResult = false;

        rayResult = _checkTerrain ? other.gameObject.layer != LayerMask.NameToLayer("Terrain") : true;
        layerResult = other.gameObject.layer != LayerMask.NameToLayer("WorldItemsException");

        if (rayResult && !other.isTrigger && layerResult && other.gameObject != GameObjectToSetup && other.gameObject.layer != LayerMask.NameToLayer("Character") &&
            !other.GetComponent<DigitalRuby.WeatherMaker.WeatherMakerWeatherZoneScript>() && other.transform.name != "AudioListener" && other.transform.name != "MainCameraTarget") {

            if(goIn && _debugMode && _reportMode)
             Utils.DebugGreen("Collision is correct");

            return true;

        }
        else {
            if (goIn && _debugMode && _reportMode)
                Utils.DebugRed( "CollisionRaport: " +
                string.Format("Terrain res: {0}, is trigger: {1}, worldItemsException: {2}\n", rayResult, !other.isTrigger, layerResult) +
                string.Format("GO setup: {0}, Character: {1}, WeatherZone: {2}\n", (other.gameObject != GameObjectToSetup), (other.gameObject.layer != LayerMask.NameToLayer("Character")),
                (!other.GetComponent<DigitalRuby.WeatherMaker.WeatherMakerWeatherZoneScript>())) +
                string.Format("Audio listener: {0}", (other.transform.name != "AudioListener")));
        }

        return false;

    }

    /// <summary>
    /// Switches pruning to distances from the given transforms; the array is stored by reference.
    /// </summary>
    public void SetupTransforms(Transform[] transIn) {
        _customTransformsChecking = true;
        _transformsToCheckPos = transIn;
    }


    /// <summary>
    /// Tints the preview red only until the next Update recolours it from the collider count.
    /// </summary>
    public void ForceColliding() {
        ChangeColor(new Color(1f, 0f, 0f, .03f));
    }
}
