// Stand-in for the MilkShake camera shake package: shakers and shake presets.
using UnityEngine;

namespace MilkShake
{
	public class Shaker : MonoBehaviour { }
	public class ShakePreset : ScriptableObject { }
}
