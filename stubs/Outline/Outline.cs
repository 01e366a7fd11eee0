// Stand-in for the outline effect package: the component that draws an outline around a mesh.
using UnityEngine;

public class Outline : MonoBehaviour
{
	public enum Mode { OutlineAll, OutlineVisible, OutlineHidden, OutlineAndSilhouette, SilhouetteOnly }
}
