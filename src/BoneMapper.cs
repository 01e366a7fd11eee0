/*
 * Drives this object's skeleton from another one with the same bone names. Init must run first. It
 * picks the source root, either a named child of a BodyConnect found under the parent or the
 * parent itself. It then pairs each transform under m_tMyRoot with a same-named source transform.
 * LateUpdate copies local position and rotation for each pair every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoneMapper : MonoBehaviour
{
    private List<Transform> m_SourceBones = new List<Transform>();
    private List<Transform> m_MyBones = new List<Transform>();
    [SerializeField] private Transform m_tMyRoot;
    [SerializeField] private string m_sTargetRootName;

    private void LateUpdate()
    {

        // Both lists grow together in Init, so equal indices always refer to a matching pair;
        // before Init the loop does nothing.
        for(int i=0;i<m_SourceBones.Count;i++ )
        {
            m_MyBones[i].localPosition = m_SourceBones[i].localPosition;
            m_MyBones[i].localRotation = m_SourceBones[i].localRotation;
        }
    }

    public void Init()
    {
        Transform tTargetRoot;
        BodyConnect bc = transform.parent.GetComponentInChildren<BodyConnect>();
        if(bc)
        {
            tTargetRoot = bc.transform.Find(m_sTargetRootName);
        }
        else
        {
            tTargetRoot = transform.parent;
        }
        Transform tSourceBone;

        // GetComponentsInChildren includes m_tMyRoot itself, and calling Init again appends a
        // second set of pairs.
        Transform[] myPool = m_tMyRoot.GetComponentsInChildren<Transform>();
        for(int i=0;i< myPool.Length;i++)
        {
            tSourceBone = Utils.FindTransform(tTargetRoot, myPool[i].name);
            if(tSourceBone)
            {
                m_MyBones.Add(myPool[i]);
                m_SourceBones.Add(tSourceBone);
            }
            else
            {
                Debug.LogWarning("Target not found: '" + myPool[i].name);
            }
        }
    }
    
}
