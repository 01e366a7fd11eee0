// Stand-in for the free-fly camera package: a camera script that flies from mouse and keyboard input. Flying
// is not simulated; the scripts only turn it on and off.
using UnityEngine;

public class FreeFlyCamera : MonoBehaviour
{
}
