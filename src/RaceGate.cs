/*
 * Builds one gate of a race course and reports when something passes through it. Refresh places
 * the two posts and the trigger box from the width and height, and shows the jump bar when the
 * gate is a jump-over. It runs on Awake, and also while the gate is selected in the editor. Each
 * trigger entry is handed to the parent Race, which records passing drivers through
 * AddVisitedDriverID. For jump-over gates, CheckForJumpOverFail slows an animal whose root sits
 * too low. Show(false) empties the visited record so the gate can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaceGate : MonoBehaviour
{
    [SerializeField]
    private Transform m_tLeftPost;
    [SerializeField]
    private Transform m_tRightPost;
    [SerializeField]
    private Transform m_tJumpBar;
    [SerializeField]
    private BoxCollider m_Trigger;
    [SerializeField]
    private int m_iSpeedID;
    [SerializeField]
    private float m_fCenterOffsetForAI;
    [SerializeField]
    private float m_fWidth = 10f;
    [SerializeField]
    private float m_fHeight = 2f;
    [SerializeField]
    private float m_fSpeedMul = 1f;
    [SerializeField]
    private float m_fTurnMul = 1f;
    [SerializeField]
    private bool m_bJumpOver;
    [SerializeField]
    private float m_fJumpHeight = 0.4f;
    [SerializeField]
    private float m_fJumpFailVelocityLoss = 0.6f;

    private Race m_Race;
    /// <summary>
    /// Driver IDs that have passed this gate. AddVisitedDriverID keeps each ID only once, and the
    /// list is cleared only by Show(false).
    /// </summary>
    private List<int> m_iVisitedDriverIDs = new List<int>();

    public float SpeedMul => m_fSpeedMul;

    public float TurnMul => m_fTurnMul;

    public int SpeedID => m_iSpeedID;

    private void Awake()
    {
        // The parent Race is looked up once here, and OnTriggerEnter relies on it.
        m_Race = GetComponentInParent<Race>();
        Refresh();
    }

    private void OnDrawGizmosSelected()
    {
        // Calling Refresh here makes width and height edits in the inspector move the posts and
        // trigger in the scene view.
        Refresh();
        Gizmos.DrawLine(
            transform.position + transform.right * m_fCenterOffsetForAI,
            transform.position + transform.right * m_fCenterOffsetForAI + Vector3.up * m_fHeight
        );
        if (m_bJumpOver)
        {
            Gizmos.DrawLine(
                transform.position - transform.right * (0.5f * m_fWidth) + Vector3.up * m_fJumpHeight,
                transform.position + transform.right * (0.5f * m_fWidth) + Vector3.up * m_fJumpHeight
            );
        }
    }

    public Vector3 GetCenterForAI()
    {
        return transform.position + transform.right * m_fCenterOffsetForAI;
    }

    private void OnTriggerEnter(Collider other)
    {
        m_Race.OnGateTriggeredBy(this, other);
    }

    private void Refresh()
    {
        // The posts sit symmetrically about the origin: a width of 10 gives local x of -5 and +5.
        m_tLeftPost.transform.localPosition = Vector3.left * 0.5f * m_fWidth;
        m_tRightPost.transform.localPosition = Vector3.right * 0.5f * m_fWidth;
        m_tLeftPost.localEulerAngles = m_tRightPost.localEulerAngles = Vector3.zero;
        // The trigger covers the full width and height with 0.5 depth. Its centre is raised by
        // half the height so its bottom sits at the gate origin: a height of 2 gives centre y 1,
        // spanning 0 to 2.
        m_Trigger.size = new Vector3(m_fWidth, m_fHeight, 0.5f);
        m_Trigger.center = Vector3.up * (0.5f * m_fHeight);
        if (m_tJumpBar != null)
        {
            m_tJumpBar.gameObject.SetActive(m_bJumpOver);
            m_tJumpBar.transform.localPosition = Vector3.up * m_fJumpHeight;
        }
    }

    public void Show(bool b)
    {
        gameObject.SetActive(b);
        // Forgetting visits on hide means the next showing starts with no driver recorded.
        if (!b)
        {
            m_iVisitedDriverIDs.Clear();
        }
    }

    public void AddVisitedDriverID(int iDriverID)
    {
        if (!m_iVisitedDriverIDs.Contains(iDriverID))
        {
            m_iVisitedDriverIDs.Add(iDriverID);
        }
    }

    public bool WasVisitedBy(int iDriverID)
    {
        return m_iVisitedDriverIDs.Contains(iDriverID);
    }

    public bool CheckForJumpOverFail(Collider c)
    {
        if (m_bJumpOver)
        {
            AIAnimal2_0 ai = c.GetComponent<AIAnimal2_0>();
            if (ai == null)
                ai = c.GetComponentInParent<AIAnimal2_0>();
            // Compares the animal's root position, not its collider bounds. With gate y 0 and jump
            // height 0.4, an animal at y 0.3 fails and one at y 0.5 clears.
            if (ai != null && ai.transform.position.y <= transform.position.y + m_fJumpHeight)
            {
                Rigidbody rb = ai.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // Scales the current velocity, so 0.6 turns 10 into 6. True is returned only
                    // when a Rigidbody was found and slowed.
                    rb.velocity = m_fJumpFailVelocityLoss * rb.velocity;
                    return true;
                }
            }
        }

        return false;
    }

    public float Width
    {
        get { return m_fWidth; }
    }

    public bool IsJumpOver
    {
        get { return m_bJumpOver; }
    }
}
