// Stand-in for the RootMotion PuppetMaster package: the puppet, its behaviours and muscles.
using UnityEngine;

namespace RootMotion.Dynamics
{
	public class PuppetMaster : MonoBehaviour { }
	public class BehaviourPuppet : MonoBehaviour { }
	public class Muscle { }
}
