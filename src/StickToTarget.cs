/*
 * Copies a target's position and rotation onto this object in exactly one update phase, chosen in
 * the inspector, with LateUpdate as the default so it follows movement done earlier in the frame.
 * A target must be assigned before any update runs.
 */
using UnityEngine;

public class StickToTarget : MonoBehaviour
{
    private enum UpdateMode
    {
        Standard,
        Fixed,
        Late
    }

    [SerializeField]
    private Transform _target;

    [SerializeField]
    private UpdateMode _updateMode = UpdateMode.Late;

    private void Update()
    {
        if (_updateMode != UpdateMode.Standard)
            return;

        transform.position = _target.position;
        transform.rotation = _target.transform.rotation;
    }

    private void FixedUpdate()
    {
        if (_updateMode != UpdateMode.Fixed)
            return;

        transform.position = _target.position;
        transform.rotation = _target.transform.rotation;

    }

    private void LateUpdate()
    {
        if (_updateMode != UpdateMode.Late)
            return;

        transform.position = _target.position;
        transform.rotation = _target.transform.rotation;
    }

    /// <summary>
    /// Changes the followed transform; the next update in the chosen phase snaps to it.
    /// </summary>
    public void SetStickToTarget(Transform target)
    {
        _target = target;
    }


}
