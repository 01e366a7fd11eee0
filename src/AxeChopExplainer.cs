/*
 * Holds a comment ID string set in the inspector and returns it on request.
 */
using UnityEngine;

public class AxeChopExplainer : MonoBehaviour
{
    [SerializeField] string m_sCommentID = "";

    public string GetCommentID()
    {
        return m_sCommentID;
    }
}
