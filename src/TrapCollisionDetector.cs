/*
 * Tints each assigned mesh renderer by writing the given color into its material's _Emission and
 * _Color properties.
 */
using UnityEngine;

public class TrapCollisionDetector : CollisionDetectorForSetupItems
{
	[SerializeField]
	private MeshRenderer[] _meshRenderers = new MeshRenderer[3];

	protected override void ChangeColor(Color c)
	{
		foreach (var meshRenderer in _meshRenderers)
		{
			var material = meshRenderer.material;
			material.SetColor("_Emission", c);
			material.SetColor("_Color", c);
			meshRenderer.material = material;
		}
	}
}
