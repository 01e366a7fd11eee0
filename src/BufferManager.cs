/*
 * Base for components that track animal pathfinders. Update calls the subclass's DebugUpdate only
 * while _debugMode is set, and DebugUpdate fills the _debug inspector text.
 */
using UnityEngine;

public abstract class BufferManager : MonoBehaviour
{
    [TextArea(3, 50)] [SerializeField] protected string _debug;
    [SerializeField] protected bool _debugMode;

    public abstract void AddCustomAIPathToBase(CustomAIPath animalCustomAIPath);
    public abstract void RemoveCustomAIPathFromBase(CustomAIPath animalCustomAIPath);
    protected abstract void DebugUpdate();

    protected virtual void Update()
    {
        if(_debugMode)
            DebugUpdate();
    }
}
