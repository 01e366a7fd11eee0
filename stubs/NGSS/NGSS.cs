// Stand-in for the NGSS shadows package: its directional light and frustum shadow components.
using UnityEngine;

public class NGSS_Directional : MonoBehaviour { }
public class NGSS_FrustumShadows : MonoBehaviour { }
