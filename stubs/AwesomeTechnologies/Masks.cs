// Stand-in for the Vegetation Studio Pro package: vegetation masks (areas where vegetation is removed), the
// manager that holds the masks added from code and the quality component.
using System.Collections.Generic;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

namespace AwesomeTechnologies
{
	public class VegetationMask : MonoBehaviour
	{
		[System.Serializable]
		public class Node
		{
			public Vector3 Position;
		}

		/// <summary>The corner points of the mask, in the object's local space.</summary>
		public List<Node> Nodes = new List<Node>();

		/// <summary>The corner points in world space, put on the ground by the game's hook once it is set up.</summary>
		public List<Vector3> GetWorldSpaceNodePositions()
		{
			List<Vector3> positions = new List<Vector3>(Nodes.Count);
			foreach (Node node in Nodes)
				positions.Add(VSLinker.GetPosition(transform.TransformPoint(node.Position)));
			return positions;
		}
	}

	public class VegetationMaskArea : VegetationMask
	{
	}

	/// <summary>A mask area made from code and given to the vegetation studio manager.</summary>
	public class BaseMaskArea
	{
		public string VegetationItemID = "";
		public VegetationType VegetationType;
		public bool RemovePlants = true;
		public bool RemoveTrees = true;
		public bool RemoveObjects = true;
		public bool RemoveLargeObjects = true;

		public bool Initialized { get; private set; }

		public virtual void Init()
		{
			Initialized = true;
		}

		public virtual void Dispose()
		{
			Initialized = false;
		}
	}

	public class CircleMaskArea : BaseMaskArea
	{
		public float Radius;
		public Vector3 Position;
	}
}

namespace AwesomeTechnologies.VegetationStudio
{
	public class VegetationStudioManager : MonoBehaviour
	{
		static VegetationStudioManager s_Instance;
		static readonly List<BaseMaskArea> s_Masks = new List<BaseMaskArea>();

		public static VegetationStudioManager Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = FindObjectOfType<VegetationStudioManager>();
				return s_Instance;
			}
		}

		public static void AddVegetationMask(BaseMaskArea maskArea)
		{
			if (maskArea != null && !s_Masks.Contains(maskArea))
				s_Masks.Add(maskArea);
		}

		public static void RemoveVegetationMask(BaseMaskArea maskArea)
		{
			s_Masks.Remove(maskArea);
		}

		public void Instance_RemoveVegetationMask(BaseMaskArea maskArea)
		{
			RemoveVegetationMask(maskArea);
		}
	}

	/// <summary>The component on the vegetation system that applies a quality level to the vegetation settings.</summary>
	public class QualityManager : MonoBehaviour
	{
		public int QualityLevel;

		public void SetQualityLevel(int qualityLevel, bool apply)
		{
			QualityLevel = qualityLevel;
		}
	}
}
