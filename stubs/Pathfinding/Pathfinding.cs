// Stand-in for the A* Pathfinding package: graphs, seekers, paths and movement scripts.
using UnityEngine;

namespace Pathfinding
{
	public class AstarPath : MonoBehaviour { }
	public class Seeker : MonoBehaviour { }
	public class AIPath : MonoBehaviour { }
	public class Path { }
	public class NavmeshCut : MonoBehaviour { }
	public class GraphUpdateScene : MonoBehaviour { }
}
namespace Pathfinding.Util { internal static class UtilNamespace { } }
namespace Pathfinding.RVO { internal static class RVONamespace { } }
