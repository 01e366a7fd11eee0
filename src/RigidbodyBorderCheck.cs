/*
 * Finds objects that lie more than 10000 units from the origin on any axis, logs their name and
 * instance ID in red, and moves them to the origin. CheckRbs tests only objects that carry a
 * Rigidbody, while CheckAllObjects tests every Transform. Both methods search the scene with
 * FindObjectsOfType on each call, so their cost grows with the object count.
 */
using UnityEngine;

public class RigidbodyBorderCheck : MonoBehaviour
{
    /// <summary>
    /// The test is strict on each axis: a coordinate of exactly 10000 or -10000 passes, while
    /// 10000.5 or -10001 triggers a reset.
    /// </summary>
    private const float _rangeAboveFloat = 10000f;

    public void CheckRbs()
    {
        // FindObjectsOfType without arguments returns only active objects, so disabled ones are
        // never checked.
        Rigidbody[] rbs = FindObjectsOfType<Rigidbody>();
        foreach (Rigidbody rb in rbs)
        {
            var trans   = rb.transform;
            var pos     = trans.position;
            bool xPart  = (pos.x > _rangeAboveFloat || pos.x < -_rangeAboveFloat);
            bool yPart  = (pos.y > _rangeAboveFloat || pos.y < -_rangeAboveFloat);
            bool zPart  = (pos.z > _rangeAboveFloat || pos.z < -_rangeAboveFloat);

            if (xPart || yPart || zPart)
            {
                Utils.DebugRed($"Item name above float range: {trans.name}, trans instanceID: {trans.GetInstanceID()}. Move to vec: 0,0,0");
                trans.position = Vector3.zero;
            }
        }
    }

    public void CheckAllObjects()
    {
        // Positions are world positions; moving a parent moves its children with it, so a child's
        // result can depend on the order in which the two are visited.
        Transform[] objects = FindObjectsOfType<Transform>();
        foreach (Transform trans  in objects)
        {
            var pos = trans.position;
            bool xPart = (pos.x > _rangeAboveFloat || pos.x < -_rangeAboveFloat);
            bool yPart = (pos.y > _rangeAboveFloat || pos.y < -_rangeAboveFloat);
            bool zPart = (pos.z > _rangeAboveFloat || pos.z < -_rangeAboveFloat);

            if (xPart || yPart || zPart)
            {
                Utils.DebugRed($"Transform name above float range: {trans.name}, trans instanceID: {trans.GetInstanceID()}. Move to vec: 0,0,0");
                trans.position = Vector3.zero;
            }
        }
    }
}
