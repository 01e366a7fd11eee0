using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerRot : MonoBehaviour
{
    private float MouseSensitivity = 2f;
    public bool goRot = false;

    Rigidbody Rigid; 

    void Start()
    {
        StartCoroutine(enableRot());
    }
    private void Update()
    {
        if (goRot)
        {
            // Read in Update, so each frame's mouse delta is applied exactly once.
            transform.Rotate(new Vector3(0f, Input.GetAxis("Mouse X") * MouseSensitivity, 0f));
        }

    }

    /// <summary>
    /// Mouse rotation stays off for the first second after Start.
    /// </summary>
    public IEnumerator enableRot()
    {
        yield return new WaitForSeconds(1);
        goRot = true;
    }
}
