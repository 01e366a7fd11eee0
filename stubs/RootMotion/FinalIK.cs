// Stand-in for the RootMotion Final IK package: interaction system, full body biped IK and grounder.
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class InteractionSystem : MonoBehaviour { }
	public class InteractionObject : MonoBehaviour { }
	public class FullBodyBipedIK : MonoBehaviour { }
	public enum FullBodyBipedEffector { Body, LeftShoulder, RightShoulder, LeftThigh, RightThigh, LeftHand, RightHand, LeftFoot, RightFoot }
	public class Grounder : MonoBehaviour { }
}
