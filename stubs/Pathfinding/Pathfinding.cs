// Stand-in for the A* Pathfinding package: paths, seekers, nodes, constraints, graph masks, navmesh cuts,
// graph updates and the AIPath movement script. Paths run straight (see AstarPath); movement is not simulated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	/// <summary>A node of a graph.</summary>
	public class GraphNode
	{
		public Vector3 position;
		public bool Walkable = true;

		public GraphNode(Vector3 position) { this.position = position; }
	}

	/// <summary>Result of a nearest node query.</summary>
	public struct NNInfo
	{
		public GraphNode node;
		public Vector3 position;

		public NNInfo(GraphNode node, Vector3 position)
		{
			this.node = node;
			this.position = position;
		}
	}

	/// <summary>Which graphs a search may use, one bit per graph.</summary>
	public struct GraphMask
	{
		public int value;

		public GraphMask(int value) { this.value = value; }

		public static implicit operator GraphMask(int value) { return new GraphMask(value); }

		public static GraphMask everything { get { return new GraphMask(-1); } }
	}

	/// <summary>Rules a nearest node query follows.</summary>
	public class NNConstraint
	{
		public GraphMask graphMask = GraphMask.everything;
		public bool constrainTags = true;
		public int tags = -1;
		public bool constrainWalkability = true;
		public bool distanceXZ;

		public static NNConstraint Default { get { return new NNConstraint(); } }
		public static NNConstraint None { get { return new NNConstraint { constrainTags = false, constrainWalkability = false }; } }
	}

	/// <summary>A calculated path.</summary>
	public class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		public List<GraphNode> path = new List<GraphNode>();
		public bool error;
		public string errorLog = "";

		readonly List<object> m_Claimed = new List<object>();

		/// <summary>Keeps the path from being pooled while the object uses it.</summary>
		public void Claim(object o)
		{
			if (o == null) throw new ArgumentNullException("o");
			if (m_Claimed.Contains(o)) throw new ArgumentException("The path has already been claimed by that object");
			m_Claimed.Add(o);
		}

		/// <summary>Gives up a claim made with Claim.</summary>
		public void Release(object o, bool silent = false)
		{
			if (o == null) throw new ArgumentNullException("o");
			if (!m_Claimed.Remove(o) && !silent)
				throw new ArgumentException("The path was not claimed by that object");
		}
	}

	/// <summary>Searches paths for its object. A request is answered on the seeker's next frame.</summary>
	public class Seeker : MonoBehaviour
	{
		public GraphMask graphMask = GraphMask.everything;
		public int traversableTags = -1;

		Path m_Pending;
		OnPathDelegate m_PendingCallback;

		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback, GraphMask mask)
		{
			Path p = new Path();
			if (AstarPath.active == null)
			{
				p.error = true;
				p.errorLog = "No AstarPath object found in the scene";
			}
			else
			{
				p.vectorPath.Add(start);
				p.vectorPath.Add(end);
				p.path.Add(new GraphNode(start));
				p.path.Add(new GraphNode(end));
			}
			m_Pending = p;
			m_PendingCallback = callback;
			return p;
		}

		/// <summary>Drops the request not yet answered.</summary>
		public void CancelCurrentPathRequest(bool pool = true)
		{
			m_Pending = null;
			m_PendingCallback = null;
		}

		void Update()
		{
			if (m_Pending == null)
				return;
			Path p = m_Pending;
			OnPathDelegate callback = m_PendingCallback;
			m_Pending = null;
			m_PendingCallback = null;
			if (callback != null)
				callback(p);
		}
	}

	/// <summary>The package's movement script. It holds its destination; the agent is not moved here.</summary>
	public class AIPath : MonoBehaviour
	{
		public static NNConstraint cachedNNConstraint = NNConstraint.Default;

		public float endReachedDistance = 0.2f;

		Vector3 m_Destination = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

		public Vector3 destination
		{
			get { return m_Destination; }
			set { m_Destination = value; }
		}

		/// <summary>True when the agent stands within endReachedDistance of its destination.</summary>
		public bool reachedEndOfPath
		{
			get
			{
				if (float.IsPositiveInfinity(m_Destination.x))
					return false;
				return Vector3.Distance(transform.position, m_Destination) <= endReachedDistance;
			}
		}
	}

	/// <summary>Cuts a hole in the navmesh around its object.</summary>
	public class NavmeshCut : MonoBehaviour
	{
		public Vector3 center;
		public float height = 1f;
		public Vector2 rectangleSize = new Vector2(1f, 1f);
		public float updateDistance = 0.4f;
		public float updateRotationDistance = 10f;
	}

	/// <summary>Changes the graph nodes inside its shape when applied.</summary>
	public class GraphUpdateScene : MonoBehaviour
	{
		public bool setWalkability;

		/// <summary>Times it was applied.</summary>
		public int applyCount;

		public void Apply()
		{
			applyCount++;
		}
	}
}

namespace Pathfinding.Util
{
	/// <summary>Converts between world space and a movement plane.</summary>
	public interface IMovementPlane
	{
		Vector2 ToPlane(Vector3 p);
		Vector3 ToWorld(Vector2 p, float elevation = 0);
	}

	/// <summary>A graph's transform; only the identity (the XZ plane, Y up) is used.</summary>
	public class GraphTransform : IMovementPlane
	{
		public static readonly GraphTransform identityTransform = new GraphTransform();

		public Vector2 ToPlane(Vector3 p)
		{
			return new Vector2(p.x, p.z);
		}

		public Vector3 ToWorld(Vector2 p, float elevation = 0)
		{
			return new Vector3(p.x, elevation, p.y);
		}
	}
}

namespace Pathfinding.RVO
{
	/// <summary>The local avoidance agent of the package.</summary>
	public class RVOController : MonoBehaviour
	{
	}
}
