/*
 * Enables the animal's AIAnimal2_0 once the barn door is open, polling every second from 3 seconds
 * after Start, then cancels the polling.
 */
using UnityEngine;

public class PanicFire : MonoBehaviour
{
    private Player _player;
    private BarnManager _barnManager;

    void Start()
    {
        _player = Player.Instance;
        _barnManager = BarnManager.Instance;

        InvokeRepeating("CheckDoorsState", 3, 1f);
    }

    private void CheckDoorsState()
    {
        if (_barnManager.IsDoorOpen)
        {
            GetComponent<AIAnimal2_0>().enabled = true;
            CancelInvoke("CheckDoorsState");
        }
    }
}
