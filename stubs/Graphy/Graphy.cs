// Stand-in for the Graphy performance monitor package: its manager.
using UnityEngine;

namespace Tayx.Graphy
{
	public class GraphyManager : MonoBehaviour { }
}
namespace Tayx.Graphy.Utils { internal static class UtilsNamespace { } }
