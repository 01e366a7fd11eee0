// Stand-in for the Graphy performance monitor package: its manager, which shows the FPS and RAM modules. It
// holds the state of each module.
using UnityEngine;

namespace Tayx.Graphy
{
	public class GraphyManager : MonoBehaviour
	{
		public enum ModuleState { FULL = 0, OFF = 4 }

		public ModuleState FpsModuleState = ModuleState.FULL;
		public ModuleState RamModuleState = ModuleState.FULL;
	}
}

namespace Tayx.Graphy.Utils
{
	/// <summary>A component whose one instance is kept across scenes.</summary>
	public class G_Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
	}
}
