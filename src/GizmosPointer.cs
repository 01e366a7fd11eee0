/*
 * Spawns a scene object that draws a red sphere of radius 3 as an editor gizmo at a given
 * position, and can remove itself after a set time.
 */
using UnityEngine;

public class GizmosPointer : MonoBehaviour
{
    private float _radius = 3f;

    public float TimeLeft { get; set; }

    public bool StartTimer { get; set; } = false;

    public Color Color { get; set; }

    public static void SpawnPointer(Vector3 pos, Color color, float time = 0)
    {
        GameObject go = new GameObject("Gizmo pointer");

        GizmosPointer gizmosP = go.AddComponent<GizmosPointer>();
        gizmosP.Color = color;

        // A time of 0 leaves the timer off, so the pointer stays. With time 2, Update destroys it
        // once the remaining time drops below zero, just after 2 seconds.
        if(time != 0)
        {
            gizmosP.TimeLeft = time;
            gizmosP.StartTimer = true;
        }

        go.transform.position = pos;
    }

    private void Update()
    {
        if(StartTimer)
        {
            TimeLeft -= Time.deltaTime;

            if(TimeLeft < 0)
            {
                Destroy(gameObject);
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, _radius);
    }
}
