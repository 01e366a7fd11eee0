using UnityEngine;

/// <summary>
/// Registers itself as a home target with NPCDelayedBuffer.
/// </summary>
public class NPCHome : MonoBehaviour
{
    private MultiSceneManager _multiSceneManager;
    private NPCDelayedBuffer _npcDelayedBuffer;

    private void Start()
    {
        _npcDelayedBuffer = NPCDelayedBuffer.Instance;
        // When the buffer is not there yet, it is fetched after all scene loading is done. This
        // path then registers the home.
        if (_npcDelayedBuffer == null)
        {
            _multiSceneManager = MultiSceneManager.Instance;
            _multiSceneManager.OnAllLoadingDoneEvent += delegate
            {
                _npcDelayedBuffer = NPCDelayedBuffer.Instance;
                _npcDelayedBuffer.AddHome(this);
            };
            return;
        }

        _npcDelayedBuffer.AddHome(this);
    }

    private void OnDestroy()
    {
        // Skipped while quitting, when the buffer may already be destroyed.
        if (QuitManager.GetIsApplicationQuitting == false)
        {
            _npcDelayedBuffer.RemoveNPCHome(this);
        }
    }

}
