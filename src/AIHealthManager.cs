/*
 * Holds up to 4000 AIHealth entries in one database and ticks each one every frame with the frame
 * delta, dropping any entry whose Tick returns false. Entries join through AddToBase, which
 * ignores duplicates, and leave through RemoveFromBase or by failing a tick.
 */
using UnityEngine;

public class AIHealthManager : MonoBehaviour
{
    public static AIHealthManager Instance;
    private EfficientDatabase<AIHealth> _healthDataBase;
    private const int _maxItems = 4000;
    private void Awake()
    {
        Instance = this;
        _healthDataBase = new EfficientDatabase<AIHealth>(_maxItems, "too many AI health");
    }

    private void Update()
    {
        int numberOfHealths = _healthDataBase.GetNumberOfObjects;
        float deltaTime = Time.deltaTime;
        // Walks backwards so that removing entry i does not shift the entries still to be visited.
        for(int i = numberOfHealths - 1; i >= 0; i--)
        {
            if (_healthDataBase[i].Tick(deltaTime) == false)
                _healthDataBase.RemoveFromDatabaseAtIndex(i);
        }
    }

    public void AddToBase(AIHealth health)
    {
        if (!_healthDataBase.Contains(health))
            _healthDataBase.AddToDatabase(health);
    }

    public void RemoveFromBase(AIHealth health)
    {        
        _healthDataBase.RemoveFromDatabase(health);
    }
}
