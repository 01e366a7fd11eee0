/*
 * Keeps a static flag that is cleared on Awake and set when the application quits, so other code
 * can check whether shutdown is under way.
 */
using UnityEngine;

public class QuitManager : MonoBehaviour
{
    private static bool _isApplicationQuitting { get; set; }
    public static bool GetIsApplicationQuitting { get { return _isApplicationQuitting; } }
    public static bool SetIsApplicationQuitting { set { _isApplicationQuitting = value; } }

    private void Awake()
    {
        _isApplicationQuitting = false;

    }

    private void OnApplicationQuit()
    {
        _isApplicationQuitting = true;
    }

}
