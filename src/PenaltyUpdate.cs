/*
 * Toggles the walkability that this object's GraphUpdateScene writes, then, after a 0.1 second
 * delay, applies it to the A* graph only if an AstarPath is active at that moment.
 */
using System.Collections;
using Pathfinding;
using UnityEngine;

public class PenaltyUpdate : MonoBehaviour
{
    public void EnablePenalty()
    {
        GetComponent<GraphUpdateScene>().setWalkability = false;
        StartCoroutine(Scan());
    }

    public void DisablePenalty()
    {
        GetComponent<GraphUpdateScene>().setWalkability = true;
        StartCoroutine(Scan());
    }

    private IEnumerator Scan()
    {
        yield return new WaitForSeconds(0.1f);

        if (AstarPath.active != null)
        {
            GetComponent<GraphUpdateScene>().Apply();
        }
    }
}
