/*
 * Keeps the children in a straight, evenly spaced line between the first and last child, and draws
 * them with the LineRenderer. Start caches the ends and sizes the line, Update places the inner
 * children, and FixedUpdate copies every child's position into the line.
 */
using UnityEngine;

public class ChainTest : MonoBehaviour
{
    GameObject start;
    GameObject end;
    LineRenderer ropeLineRenderer;

    int numberOfChildren;

    // Start is called before the first frame update
    void Start()
    {
        ropeLineRenderer = GetComponent<LineRenderer>();
        numberOfChildren = transform.childCount;

        start = transform.GetChild(0).gameObject;
        end = transform.GetChild(numberOfChildren - 1).gameObject;

        ropeLineRenderer.positionCount = numberOfChildren;
    }

    // Update is called once per frame
    void Update()
    {
        // The span is split into childCount minus one steps: with 5 children 4 units apart, the
        // inner ones land at 1, 2 and 3 units from the start.
        Vector3 dir = (end.transform.position - start.transform.position) / (transform.childCount - 1);
        for (int i=1; i<numberOfChildren-1; i++)
        {
            Vector3 pos = start.transform.position + i * dir;
            transform.GetChild(i).transform.position= pos;
        }
    }

    private void FixedUpdate()
    {
        // Line points refresh on physics steps, not render frames.
        for (int i = 0; i < numberOfChildren; i++)
        {
            ropeLineRenderer.SetPosition(i, transform.GetChild(i).transform.position);
            
        }
    }
}
