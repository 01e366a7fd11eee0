/*
 * Ticks each registered ColliderScaler once per frame with the frame's delta time and drops any
 * whose Tick returns false. Scalers join through AddToBase and leave through RemoveFromBase, up to
 * 15000 entries.
 */
using UnityEngine;

public class ColliderScalerManager : MonoBehaviour {

    public static ColliderScalerManager Instance;


    EfficientDatabase<ColliderScaler> _colliderDataBase;
    ColliderScaler[] _colliderScalers;

    const int _maxItems = 15000;

    void Awake() {

        Instance = this;

        _colliderDataBase = new EfficientDatabase<ColliderScaler>(_maxItems, "Too many collider scalers");
        // The backing array is fetched once here and indexed directly each frame.
        _colliderScalers = _colliderDataBase.GetObjects;
    }



    void Update() {

        int numberOfColliderScalers = _colliderDataBase.GetNumberOfObjects;
        float deltaTime = Time.deltaTime;


        // Going backwards means a removal at index i cannot disturb entries not yet visited.
        for (int i = numberOfColliderScalers - 1; i >= 0; i--) {

            if (!_colliderScalers[i].Tick(deltaTime)) {
                _colliderDataBase.RemoveFromDatabaseAtIndex(i);
            }

        }


    }

    public void AddToBase(ColliderScaler cs) {

        // The Contains check keeps a scaler from being registered twice.
        if (!_colliderDataBase.Contains(cs))
            _colliderDataBase.AddToDatabase(cs);

    }

    public void RemoveFromBase(ColliderScaler cs) {

        _colliderDataBase.RemoveFromDatabase(cs);

    }

}
