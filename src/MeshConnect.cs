/*
 * Declares inspector slots for a mesh filter, a mesh renderer and addressable material references
 * on an addressable connector.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class MeshConnect : AddressableConnect
{
	[SerializeField]
	private MeshFilter _meshFilter;

	[SerializeField]
	private MeshRenderer _meshRenderer;

	[SerializeField]
	private AssetReference[] _materialsRefs;
}
