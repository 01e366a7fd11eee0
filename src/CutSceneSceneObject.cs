/*
 * Marks a scene object with a string ID so a Cutscene can set it to a target local rotation and
 * later put it back.
 */
using UnityEngine;

public class CutSceneSceneObject : MonoBehaviour
{
    public string m_sID = "NoID";

    [SerializeField] bool m_bChangeRotation = false;
    [SerializeField] Vector3 m_vTargetLocalEulerAngles = Vector3.zero;
    Vector3 m_vRestoreLocalEulerAngles = Vector3.zero;

    void Start()
    {
        // The rotation to restore is the one the object has when its own Start runs.
        m_vRestoreLocalEulerAngles = transform.localEulerAngles;
    }

    public void Apply()
    {
        // Apply and Restore both do nothing unless m_bChangeRotation is set.
        if (m_bChangeRotation)
            transform.localEulerAngles = m_vTargetLocalEulerAngles;
    }

    public void Restore()
    {
        if (m_bChangeRotation)
            transform.localEulerAngles = m_vRestoreLocalEulerAngles;
    }
};
