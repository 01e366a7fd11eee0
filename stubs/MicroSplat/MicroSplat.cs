// Stand-in for the MicroSplat terrain shader package: its terrain component and per-texture property data.
using UnityEngine;

public class MicroSplatPropData : ScriptableObject { }
public class MicroSplatObject : MonoBehaviour { }
