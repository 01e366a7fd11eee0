// Stand-in for the free-fly camera package: a camera script that flies from mouse and keyboard input.
using UnityEngine;

public class FreeFlyCamera : MonoBehaviour { }
