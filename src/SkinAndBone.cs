/*
 * Serializable pairing of a skinned mesh renderer with a name.
 */
using UnityEngine;

[System.Serializable]
public struct SkinAndBone
{
	public SkinnedMeshRenderer SkinnedMeshRenderer;

	public string Name;
}
