// Stand-in for the Vegetation Studio Pro package: the vegetation system, its packages and items.
using UnityEngine;

namespace AwesomeTechnologies.VegetationSystem
{
	public class VegetationSystemPro : MonoBehaviour { }
	public class VegetationItemInfoPro { }
	public enum VegetationType { Grass, Plant, Tree, Objects, LargeObjects }
}
namespace AwesomeTechnologies
{
	public class VegetationMask : MonoBehaviour { }
	public class VegetationMaskArea : VegetationMask { }
	public class BaseMaskArea { }
}
namespace AwesomeTechnologies.Vegetation.PersistentStorage
{
	public class PersistentVegetationStorage : MonoBehaviour { }
}
namespace AwesomeTechnologies.Vegetation
{
	public class VegetationItemInstanceInfo { }
}
namespace AwesomeTechnologies.Vegetation.Masks { internal static class MasksNamespace { } }
namespace AwesomeTechnologies.VegetationSystem.Biomes { internal static class BiomesNamespace { } }
namespace AwesomeTechnologies.VegetationStudio { internal static class VegetationStudioNamespace { } }
