// Stand-in for the Malbers Animations package: the footstep manager (sounds and tracks of an animal's steps).
using UnityEngine;

namespace MalbersAnimations
{
	public class StepsManager : MonoBehaviour
	{
		public bool Active = true;
	}
}
