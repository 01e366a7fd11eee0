/*
 * Applies a frame-rate cap set in the inspector, once, on Start.
 */
using UnityEngine;

public class SetTargetFrameRate : MonoBehaviour
{
    [SerializeField] private int _targetFrameRate = 30;

    private void Start()
    {
        Application.targetFrameRate = _targetFrameRate;
    }
}
