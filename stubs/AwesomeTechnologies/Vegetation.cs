// Stand-in for the Vegetation Studio Pro package: instance info on vegetation colliders, item masks and the
// persistent instance storage (which holds its instances for real).
using System.Collections.Generic;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

namespace AwesomeTechnologies.Vegetation
{
	/// <summary>Put on the run-time collider of a vegetation instance: which item it is and where.</summary>
	public class VegetationItemInstanceInfo : MonoBehaviour
	{
		public string VegetationItemID = "";
		public VegetationType VegetationType;
		public Vector3 Position;
		public Quaternion Rotation = Quaternion.identity;
		public Vector3 Scale = Vector3.one;
	}
}

namespace AwesomeTechnologies.Vegetation.Masks
{
	/// <summary>Hides one vegetation instance.</summary>
	public class VegetationItemMask : MonoBehaviour
	{
		public string VegetationItemID = "";
		public VegetationType VegetationType;
		public Vector3 Position;

		public void SetVegetationItemInstanceInfo(AwesomeTechnologies.Vegetation.VegetationItemInstanceInfo info)
		{
			SetVegetationItemInstanceInfo(info.Position, info.VegetationType, info.VegetationItemID);
		}

		public void SetVegetationItemInstanceInfo(Vector3 position, VegetationType vegetationType, string vegetationItemID)
		{
			Position = position;
			VegetationType = vegetationType;
			VegetationItemID = vegetationItemID;
		}
	}
}

namespace AwesomeTechnologies.Vegetation.PersistentStorage
{
	/// <summary>Vegetation instances placed by hand or by code, kept apart from those spawned by rules.</summary>
	public class PersistentVegetationStorage : MonoBehaviour
	{
		public struct Instance
		{
			public string VegetationItemID;
			public Vector3 Position;
			public Vector3 Scale;
			public Quaternion Rotation;
			public byte VegetationSourceID;
		}

		readonly List<Instance> m_Instances = new List<Instance>();

		public IReadOnlyList<Instance> Instances { get { return m_Instances; } }

		public void AddVegetationItemInstance(string vegetationItemID, Vector3 worldPosition, Vector3 scale, Quaternion rotation,
			bool applyMeshRotation, byte vegetationSourceID, float minimumDistance, bool clearCellCache)
		{
			if (minimumDistance > 0f)
			{
				foreach (Instance existing in m_Instances)
				{
					if (existing.VegetationItemID == vegetationItemID && Vector3.Distance(existing.Position, worldPosition) < minimumDistance)
						return;
				}
			}
			m_Instances.Add(new Instance
			{
				VegetationItemID = vegetationItemID,
				Position = worldPosition,
				Scale = scale,
				Rotation = rotation,
				VegetationSourceID = vegetationSourceID
			});
		}

		/// <summary>Removes the instances of the item within the distance of the position.</summary>
		public void RemoveVegetationItemInstance(string vegetationItemID, Vector3 worldPosition, float minimumDistance)
		{
			m_Instances.RemoveAll(i => i.VegetationItemID == vegetationItemID && Vector3.Distance(i.Position, worldPosition) <= minimumDistance);
		}
	}
}
