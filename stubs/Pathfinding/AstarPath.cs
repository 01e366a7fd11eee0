// Stand-in for the A* Pathfinding package: the pathfinding core. No graph is built from a scene here, so the
// world is one open walkable graph: every point is on it and every path is the straight line to its end.
using Pathfinding;
using UnityEngine;

/// <summary>In the global namespace, as in the package.</summary>
public class AstarPath : MonoBehaviour
{
	/// <summary>The active pathfinding object of the scene; null when there is none.</summary>
	public static AstarPath active;

	public float maxNearestNodeDistance = 100f;

	/// <summary>Times the graphs were scanned.</summary>
	public int scanCount;

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this)
			active = null;
	}

	/// <summary>Rebuilds the graphs (nothing to rebuild here).</summary>
	public void Scan()
	{
		scanCount++;
	}

	public NNInfo GetNearest(Vector3 position)
	{
		return GetNearest(position, NNConstraint.None);
	}

	/// <summary>The nearest walkable point: the point itself, on the open graph.</summary>
	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		return new NNInfo(new GraphNode(position), position);
	}
}
