// Stand-in for the Malbers Animations package: its helper methods (child search and layers).
using UnityEngine;

/// <summary>In the global namespace, as scripts call it both with and without a MalbersAnimations using.</summary>
public static class MalbersAnimationsExtensions
{
	/// <summary>Finds a descendant of any depth by name, depth first; null when there is none.</summary>
	public static Transform FindGrandChild(this Transform parent, string name)
	{
		if (parent == null) return null;
		foreach (Transform child in parent)
		{
			if (child.name == name) return child;
			Transform found = FindGrandChild(child, name);
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>Sets the layer of an object and, when asked, of all its descendants.</summary>
	public static void SetLayer(this GameObject gameObject, int layer, bool children)
	{
		if (gameObject == null) return;
		gameObject.layer = layer;
		if (!children) return;
		foreach (Transform child in gameObject.transform)
		{
			SetLayer(child.gameObject, layer, true);
		}
	}
}

namespace MalbersAnimations.Utilities
{
	public static class MTools
	{
	}
}
