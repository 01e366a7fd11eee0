// Stand-in for the MilkShake camera shake package: the shaker on a camera and the shake presets. Shaking is an
// effect and is not simulated; the shaker keeps the shakes started and its offsets.
using System.Collections.Generic;
using UnityEngine;

namespace MilkShake
{
	public class ShakePreset : ScriptableObject
	{
	}

	/// <summary>One running shake.</summary>
	public class ShakeInstance
	{
		public ShakePreset Preset;
		public int Seed;

		public ShakeInstance(ShakePreset preset, int seed)
		{
			Preset = preset;
			Seed = seed;
		}
	}

	public class Shaker : MonoBehaviour
	{
		readonly List<ShakeInstance> m_Shakes = new List<ShakeInstance>();

		/// <summary>Position and rotation (euler angles) the shake is added to.</summary>
		public Vector3 SetOffsetPosition { get; set; }
		public Vector3 SetOffsetRotation { get; set; }

		public ShakeInstance Shake(ShakePreset preset, int? seed = null)
		{
			ShakeInstance instance = new ShakeInstance(preset, seed ?? 0);
			m_Shakes.Add(instance);
			return instance;
		}
	}
}
