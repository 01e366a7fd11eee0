/*
 * Forwards every collision it receives to the assigned Tester, passing itself along.
 */
using UnityEngine;

public class TesterCollider : MonoBehaviour
{
    public Tester m_Tester;

    private void OnCollisionEnter(Collision collision)
    {
        m_Tester.OnTestCollision(this);
    }
}
