/*
 * Rotates its object every frame by m_vSpeeds degrees per second on each axis, in local or world
 * space.
 */
using UnityEngine;

    public class SimpleRotator : MonoBehaviour
    {
        [SerializeField] bool m_bLocalSpace = true;
        [SerializeField] Vector3 m_vSpeeds = Vector3.zero;

        void Update()
        {
            transform.Rotate(m_vSpeeds * Time.smoothDeltaTime, m_bLocalSpace ? Space.Self : Space.World);
        }
    }
