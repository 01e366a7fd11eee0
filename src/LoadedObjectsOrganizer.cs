/*
 * Moves objects that are loaded into an area into free slots of a box laid out relative to this
 * transform. TryToPlace queues an object and disables its collider and ItemStack. Update takes one
 * queued object at a time and calls TryToPlaceNow, which walks a grid of candidate positions and
 * overlap-tests each one. When a free slot is found, an IncomingItem blends the object into it.
 * Once the blend finishes, Update turns the collider and ItemStack back on. If no slot is free, or
 * the object has no BoxCollider, it is restored where it lies. Only one object moves at a time,
 * and the queue waits while m_IncomingItem is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadedObjectsOrganizer : MonoBehaviour
{
    [SerializeField]
    private float m_fBaseHalfWidth = 1.0f;
    [SerializeField]
    private float m_fBaseLength = 2.0f;
    [SerializeField]
    private float m_fMaxHeight = 1.0f;
    [SerializeField]
    private float m_fStep = 0.1f;
    [SerializeField]
    private LayerMask m_LayerMask;

    /// <summary>
    /// Objects waiting for placement; TryToPlace checks Contains so the same object is never queued
    /// twice.
    /// </summary>
    private List<GameObject> m_Queue = new List<GameObject>();
    /// <summary>
    /// The object currently moving; while non-null, Update does not take anything from the queue.
    /// </summary>
    private IncomingItem m_IncomingItem = null;

    /// <summary>
    /// Scratch array for OverlapBoxNonAlloc; only the returned hit count is used.
    /// </summary>
    private Collider[] m_Buffer = new Collider[128];

    /// <summary>
    /// Blends one object from its start local position and world rotation to its target slot.
    /// </summary>
    private class IncomingItem
    {
        public GameObject m_GO;
        public float m_fFade;

        public Vector3 m_vTargetLocalPos = Vector3.zero;
        public Vector3 m_vStartLocalPos = Vector3.zero;
        public Quaternion m_qTargetRot = Quaternion.identity;
        public Quaternion m_qStartRot = Quaternion.identity;

        public IncomingItem(GameObject go,
                            Vector3 vStartPos,
                            Quaternion qStartRot,
                            Vector3 vTargetPos,
                            Quaternion qTargetRot)
        {
            m_GO = go;
            m_vStartLocalPos = vStartPos;
            m_qStartRot = qStartRot;
            m_vTargetLocalPos = vTargetPos;
            m_qTargetRot = qTargetRot;
            m_fFade = 0.0f;
        }

        public bool Update()
        {
            // At 2.5 per second the blend takes 0.4 s; the clamp makes the last frame land exactly
            // on the target.
            m_fFade += Time.deltaTime * 2.5f;
            if (m_fFade > 1.0f) m_fFade = 1.0f;

            // Position is in the parent's local space, so the target moves with the parent while
            // the blend runs.
            m_GO.transform.localPosition = Vector3.Lerp(m_vStartLocalPos, m_vTargetLocalPos, m_fFade);
            m_GO.transform.rotation = Quaternion.Lerp(m_qStartRot, m_qTargetRot, m_fFade);

            return m_fFade >= 1.0f;
        }

        /// <summary>
        /// Anything within 0.1 units of the target counts as the same slot.
        /// </summary>
        public bool IsTargetPos(Vector3 v)
        {
            return Vector3.Distance(v, m_vTargetLocalPos) <= 0.1f;
        }
    }

    public void Update()
    {
        if (m_IncomingItem != null)
        {
            // A destroyed object compares equal to null in Unity, so a move whose object vanished
            // is dropped.
            if (!m_IncomingItem.m_GO)
            {
                m_IncomingItem = null;
                return;
            }

            // Turning the collider back on makes the settled object block later overlap tests.
            if (m_IncomingItem.Update())
            {
                m_IncomingItem.m_GO.GetComponent<Collider>().enabled = true;
                ItemStack stack = m_IncomingItem.m_GO.GetComponent<ItemStack>();
                if (stack != null)
                {
                    stack.enabled = true;
                }
                m_IncomingItem = null;
            }

        }
        else if (m_Queue.Count > 0)
        {
            // At most one queued object is tried per frame; destroyed ones are discarded.
            GameObject go = m_Queue[0];
            m_Queue.RemoveAt(0);
            if (go)
            {
                TryToPlaceNow(go);
            }
        }
    }

    /// <summary>
    /// Draws the placement volume: the base rectangle in white and the same rectangle at maximum
    /// height in red.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position - transform.right * m_fBaseHalfWidth,
                        transform.position + transform.right * m_fBaseHalfWidth);
        Gizmos.DrawLine(transform.position - transform.right * m_fBaseHalfWidth,
                        transform.position - transform.right * m_fBaseHalfWidth + transform.forward * m_fBaseLength);
        Gizmos.DrawLine(transform.position + transform.right * m_fBaseHalfWidth,
                        transform.position + transform.right * m_fBaseHalfWidth + transform.forward * m_fBaseLength);
        Gizmos.DrawLine(transform.position - transform.right * m_fBaseHalfWidth + transform.forward * m_fBaseLength,
                        transform.position + transform.right * m_fBaseHalfWidth + transform.forward * m_fBaseLength);

        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position - transform.right * m_fBaseHalfWidth + transform.up * m_fMaxHeight,
                        transform.position + transform.right * m_fBaseHalfWidth + transform.up * m_fMaxHeight);
        Gizmos.DrawLine(transform.position - transform.right * m_fBaseHalfWidth + transform.up * m_fMaxHeight,
                        transform.position - transform.right * m_fBaseHalfWidth + transform.forward * m_fBaseLength + transform.up * m_fMaxHeight);
        Gizmos.DrawLine(transform.position + transform.right * m_fBaseHalfWidth + transform.up * m_fMaxHeight,
                        transform.position + transform.right * m_fBaseHalfWidth + transform.forward * m_fBaseLength + transform.up * m_fMaxHeight);
        Gizmos.DrawLine(transform.position - transform.right * m_fBaseHalfWidth + transform.up * m_fMaxHeight + transform.forward * m_fBaseLength,
                        transform.position + transform.right * m_fBaseHalfWidth + transform.forward * m_fBaseLength + transform.up * m_fMaxHeight);
    }

    public void TryToPlace(GameObject go)
    {
        // Dead animals and woodwork items are never organized.
        if (go.GetComponent<DeadAnimalItem>() != null)
            return;

        if (go.GetComponent<WoodworkItem>() != null)
            return;

        if (!m_Queue.Contains(go))
        {
            m_Queue.Add(go);
            // The object stays inert until RestoreAndLeave runs or its blend completes. A Collider
            // component is required here.
            go.GetComponent<Collider>().enabled = false;
            ItemStack stack = go.GetComponent<ItemStack>();
            if (stack != null)
            {
                stack.enabled = false;
            }
        }
    }


    /// <summary>
    /// Undoes TryToPlace's disabling for an object that will not be moved.
    /// </summary>
    private void RestoreAndLeave(GameObject go)
    {
        go.GetComponent<Collider>().enabled = true;
        ItemStack stack = go.GetComponent<ItemStack>();
        if (stack != null)
        {
            stack.enabled = true;
        }
    }

    public void TryToPlaceNow(GameObject go)
    {
        Vector3 vSize = Vector3.zero;
        Vector3 vCenter = Vector3.zero;

        Collider col = go.GetComponent<Collider>();

        // Only a BoxCollider can be measured; its size and center are scaled by localScale.x
        // alone.
        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box != null)
        {
            vSize = box.size * go.transform.localScale.x;
            vCenter = box.center * go.transform.localScale.x;
        } else
        {
            Debug.Log(string.Format("LOO: unable to measure go: '{0}'", go.name));
            RestoreAndLeave(go);
            return;
        }

        col.enabled = false;

        // Every placed object takes the organizer's orientation.
        Quaternion qFinaleRotation = Quaternion.LookRotation(transform.forward, transform.up);
        Vector3 vBaseForward = transform.forward;
        Vector3 vBaseRight = transform.right;
        Vector3 vBaseUp = transform.up;
        Vector3 vChecker = Vector3.zero;

        // vStart is the first candidate, at the back-left corner of the base, lifted 0.01 above
        // it. E.g. half-width 1 and box width 0.4 with zero center shifts it 0.8 to the left,
        // putting the box's left face on the edge.
        Vector3 vStart = transform.position;
        vStart += vBaseForward * (vSize.z * 0.5f - vCenter.z);
        vStart -= vBaseRight * (m_fBaseHalfWidth - (vSize.x * 0.5f - vCenter.x));
        vStart += vBaseUp * (vSize.y * 0.5f + 0.01f);

        // Counts of steps along forward (X), right (Y) and up (Z). E.g. length 2, depth 0.5 and
        // step 0.1 give ceil(15) = 15. An object larger than the area gives a count of zero or
        // less, so nothing is tried and the object is restored.
        int nXCount = Mathf.CeilToInt((m_fBaseLength - vSize.z) / m_fStep);
        int nYCount = Mathf.CeilToInt((m_fBaseHalfWidth * 2.0f - vSize.x) / m_fStep);
        int nZCount = Mathf.CeilToInt((m_fMaxHeight - vSize.y) / m_fStep);

        Vector3 vPos;

        for (int i = 0; i < m_Buffer.Length; ++i )
        {
            m_Buffer[i] = null;
        }

        // Forward is the outer loop, then height, then width, so a row is filled across before
        // stacking upward, and stacking happens before moving forward.
        for (int x = 0; x < nXCount; ++x)
        {
            for (int z = 0; z < nZCount; ++z)
            { 
                for (int y = 0; y < nYCount; ++y)
                {
                    vPos = vStart + (y * m_fStep) * vBaseRight + (x * m_fStep) * vBaseForward + z * m_fStep * vBaseUp;
                    // The target in the parent's local space, with the collider center offset
                    // removed, so it is where the transform itself must go. This requires the
                    // object to have a parent.
                    vChecker = go.transform.parent.InverseTransformPoint(vPos - vBaseUp * vCenter.y - vBaseForward * vCenter.z - vBaseRight * vCenter.x);

                    if (CheckForFreeSpace(vPos, vSize, qFinaleRotation, vChecker))
                    {
                        col.enabled = false;

                        // The blend starts from the object's current local position and rotation.
                        m_IncomingItem = new IncomingItem(go,
                                                          go.transform.parent.InverseTransformPoint(go.transform.position),
                                                          go.transform.rotation,
                                                          vChecker,
                                                          qFinaleRotation);
                        return;
                    }
                }
            }
        }

        // No free slot was found, so the object stays where it is, working normally again.
        RestoreAndLeave(go);
    }

    private bool CheckForFreeSpace(Vector3 vPos, Vector3 vSize, Quaternion qRot, Vector3 vFinal)
    {
        // The slot claimed by the moving object counts as taken, since its disabled collider would
        // not show up in the overlap test.
        if (m_IncomingItem != null && m_IncomingItem.IsTargetPos(vFinal))
        {
            return false;
        }

        // We need to use more complicated OverlapBox, since problems with Physics.autosyncTransforms
        int nCount = Physics.OverlapBoxNonAlloc(vPos, vSize * 0.5f, m_Buffer, qRot, m_LayerMask, QueryTriggerInteraction.Ignore);

        // The slot is free only if no non-trigger collider on m_LayerMask overlaps it. Because any
        // hit rejects, the 128-entry buffer cap does not matter.
        return nCount == 0;
    }

    /// <summary>
    /// Draws the 12 edges of an oriented box for 3 seconds. Each edge spans from -vSize to +vSize,
    /// so vSize acts as half extents.
    /// </summary>
    private void DrawDebugCube(Vector3 vPos, Vector3 vSize, Quaternion qRot)
    {
        Vector3 vF = qRot * Vector3.forward;
        Vector3 vR = qRot * Vector3.right;
        Vector3 vU = qRot * Vector3.up;

        Debug.DrawLine(vPos - vF * vSize.z - vR * vSize.x - vU * vSize.y, vPos + vF * vSize.z - vR * vSize.x - vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos - vF * vSize.z + vR * vSize.x - vU * vSize.y, vPos + vF * vSize.z + vR * vSize.x - vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos - vF * vSize.z - vR * vSize.x + vU * vSize.y, vPos + vF * vSize.z - vR * vSize.x + vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos - vF * vSize.z + vR * vSize.x + vU * vSize.y, vPos + vF * vSize.z + vR * vSize.x + vU * vSize.y, Color.white, 3.0f);

        Debug.DrawLine(vPos - vF * vSize.z - vR * vSize.x + vU * vSize.y, vPos - vF * vSize.z - vR * vSize.x - vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos - vF * vSize.z + vR * vSize.x + vU * vSize.y, vPos - vF * vSize.z + vR * vSize.x - vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos + vF * vSize.z - vR * vSize.x + vU * vSize.y, vPos + vF * vSize.z - vR * vSize.x - vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos + vF * vSize.z + vR * vSize.x + vU * vSize.y, vPos + vF * vSize.z + vR * vSize.x - vU * vSize.y, Color.white, 3.0f);

        Debug.DrawLine(vPos - vF * vSize.z - vR * vSize.x - vU * vSize.y, vPos - vF * vSize.z + vR * vSize.x - vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos + vF * vSize.z - vR * vSize.x - vU * vSize.y, vPos + vF * vSize.z + vR * vSize.x - vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos - vF * vSize.z - vR * vSize.x + vU * vSize.y, vPos - vF * vSize.z + vR * vSize.x + vU * vSize.y, Color.white, 3.0f);
        Debug.DrawLine(vPos + vF * vSize.z - vR * vSize.x + vU * vSize.y, vPos + vF * vSize.z + vR * vSize.x + vU * vSize.y, Color.white, 3.0f);
    }
}
