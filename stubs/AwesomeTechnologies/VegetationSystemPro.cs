// Stand-in for the Vegetation Studio Pro package: the vegetation system, its packages, item settings and the
// hook the game set up for mask positions. Rendering is not simulated. The instances are those stored in the
// persistent storage (spawning by rules is rendering work and is not done), and range queries search them.
using System;
using System.Collections.Generic;
using AwesomeTechnologies.Vegetation.PersistentStorage;
using UnityEngine;

namespace AwesomeTechnologies.VegetationSystem
{
	public enum VegetationType { Grass = 0, Tree = 2, Objects = 3, LargeObjects = 4 }

	[Serializable]
	public class SerializedControllerProperty
	{
		public string PropertyName;
		public float FloatValue;
		public Color ColorValue;
	}

	[Serializable]
	public class ShaderControllerSettings
	{
		public List<SerializedControllerProperty> ControlerPropertyList = new List<SerializedControllerProperty>();
	}

	/// <summary>Settings of one vegetation item of a package.</summary>
	[Serializable]
	public class VegetationItemInfoPro
	{
		public string Name = "";
		public string VegetationItemID = Guid.NewGuid().ToString();
		public GameObject VegetationPrefab;
		public bool EnableRuntimeSpawn = true;
		public Vector3 ScaleMultiplier = Vector3.one;
		public ShaderControllerSettings ShaderControllerSettings = new ShaderControllerSettings();
		public float BillboardLeafness = 1f;
		public Color BillboardLeavesColor = Color.white;
		public float BillboardSnowAmount;
		public Color BillboardSnowColor = Color.white;
	}

	public class VegetationPackagePro : ScriptableObject
	{
		public List<VegetationItemInfoPro> VegetationInfoList = new List<VegetationItemInfoPro>();
	}

	[Serializable]
	public class VegetationSettings
	{
		public bool GrassShadows;
	}

	[Serializable]
	public class EnvironmentSettings
	{
		public float SnowAmount;
	}

	public class VegetationSystemPro : MonoBehaviour
	{
		public List<VegetationPackagePro> VegetationPackageProList = new List<VegetationPackagePro>();
		public VegetationSettings VegetationSettings = new VegetationSettings();
		public EnvironmentSettings EnvironmentSettings = new EnvironmentSettings();

		/// <summary>Times the materials were refreshed, the caches cleared and the system refreshed.</summary>
		public int RefreshMaterialsCount;
		public int ClearCacheCount;
		public int RefreshCount;
		public bool CellsPreloaded;

		/// <summary>The item of that ID in any package; null when there is none.</summary>
		public VegetationItemInfoPro GetVegetationItemInfo(string vegetationItemID)
		{
			foreach (VegetationPackagePro package in VegetationPackageProList)
			{
				if (package == null) continue;
				foreach (VegetationItemInfoPro info in package.VegetationInfoList)
				{
					if (info.VegetationItemID == vegetationItemID) return info;
				}
			}
			return null;
		}

		public void ClearCache(string vegetationItemID)
		{
			ClearCacheCount++;
		}

		public void RefreshMaterials()
		{
			RefreshMaterialsCount++;
		}

		public void RefreshVegetationSystem()
		{
			RefreshCount++;
		}

		public void PreloadAllVegetationCells()
		{
			CellsPreloaded = true;
		}

		/// <summary>Adds to the list the positions of the instances within the radius of the origin, on the ground
		/// plane, whose direction from the origin lies within half the angle (degrees) of the forward direction.</summary>
		public void GetInstancesInRange(Vector3 origin, float radius, Vector3 forward, float angle, ref List<Vector3> positions)
		{
			Vector2 fwd = new Vector2(forward.x, forward.z).normalized;
			foreach (Vector3 p in StoredPositions())
			{
				Vector2 d = new Vector2(p.x - origin.x, p.z - origin.z);
				if (d.magnitude > radius) continue;
				if (d.sqrMagnitude > 0f && fwd.sqrMagnitude > 0f && Vector2.Angle(fwd, d) > angle * 0.5f) continue;
				positions.Add(p);
			}
		}

		/// <summary>Adds to the list the positions of the instances inside the rectangle around the centre, on the
		/// ground plane, spanned by the right and forward directions and the half width and half depth.</summary>
		public void GetInstancesInRange(Vector3 center, Vector3 right, Vector3 forward, float halfWidth, float halfDepth, ref List<Vector3> positions)
		{
			Vector2 r = new Vector2(right.x, right.z).normalized;
			Vector2 f = new Vector2(forward.x, forward.z).normalized;
			foreach (Vector3 p in StoredPositions())
			{
				Vector2 d = new Vector2(p.x - center.x, p.z - center.z);
				if (Mathf.Abs(Vector2.Dot(d, r)) > halfWidth) continue;
				if (Mathf.Abs(Vector2.Dot(d, f)) > halfDepth) continue;
				positions.Add(p);
			}
		}

		IEnumerable<Vector3> StoredPositions()
		{
			PersistentVegetationStorage storage = GetComponent<PersistentVegetationStorage>();
			if (storage == null)
				yield break;
			foreach (PersistentVegetationStorage.Instance instance in storage.Instances)
				yield return instance.Position;
		}
	}

	/// <summary>The hook through which the vegetation system asks the game for the ground position of a mask point.</summary>
	public static class VSLinker
	{
		public static Func<Vector3, Vector3> OnGetPosition;
		public static bool SetupDone;

		/// <summary>The point on the ground the game gives, or the point itself before the game set the hook up.</summary>
		public static Vector3 GetPosition(Vector3 position)
		{
			if (SetupDone && OnGetPosition != null)
				return OnGetPosition(position);
			return position;
		}
	}
}

namespace AwesomeTechnologies.VegetationSystem.Biomes
{
	public enum BiomeType { Default }
}
