/*
 * Rescans the active A* pathfinding graph once, one second after Start.
 */
using System.Collections;
using UnityEngine;

public class RefreshGraphAStar : MonoBehaviour
{
    float HowLong = 1f;

    void Start()
    {
        StartCoroutine(RefreshGraph());
    }

    IEnumerator RefreshGraph()
    {
        yield return new WaitForSeconds(HowLong);
        AstarPath.active.Scan();
    }
}
