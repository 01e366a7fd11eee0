// Stand-in for the Final IK package: the interaction system, interaction objects, full body biped IK and the
// grounder. Solving IK is not simulated: the components hold their settings and which interactions run.
using System.Collections.Generic;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public enum FullBodyBipedEffector { Body, LeftShoulder, RightShoulder, LeftThigh, RightThigh, LeftHand, RightHand, LeftFoot, RightFoot }

	/// <summary>An object the interaction system can reach for with an effector.</summary>
	public class InteractionObject : MonoBehaviour
	{
	}

	public class InteractionSystem : MonoBehaviour
	{
		readonly Dictionary<FullBodyBipedEffector, InteractionObject> m_Interactions = new Dictionary<FullBodyBipedEffector, InteractionObject>();
		readonly HashSet<FullBodyBipedEffector> m_Paused = new HashSet<FullBodyBipedEffector>();

		/// <summary>Starts an interaction of the effector with the object; false when the effector is busy and may not be interrupted.</summary>
		public bool StartInteraction(FullBodyBipedEffector effector, InteractionObject interactionObject, bool interrupt)
		{
			if (!enabled || interactionObject == null)
				return false;
			if (m_Interactions.ContainsKey(effector) && !interrupt)
				return false;
			m_Interactions[effector] = interactionObject;
			m_Paused.Remove(effector);
			return true;
		}

		/// <summary>Stops the effector's interaction; false when it had none.</summary>
		public bool StopInteraction(FullBodyBipedEffector effector)
		{
			m_Paused.Remove(effector);
			return m_Interactions.Remove(effector);
		}

		public void StopAll()
		{
			m_Interactions.Clear();
			m_Paused.Clear();
		}

		/// <summary>Resumes the paused interactions.</summary>
		public void ResumeAll()
		{
			m_Paused.Clear();
		}
	}

	public class IKConstraintBend
	{
		public float weight;
	}

	public class FBIKChain
	{
		public IKConstraintBend bendConstraint = new IKConstraintBend();
	}

	public class IKSolverFullBodyBiped
	{
		/// <summary>Body, left arm, right arm, left leg, right leg.</summary>
		public FBIKChain[] chain = { new FBIKChain(), new FBIKChain(), new FBIKChain(), new FBIKChain(), new FBIKChain() };
	}

	public class FullBodyBipedIK : MonoBehaviour
	{
		public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
	}

	public class Grounder : MonoBehaviour
	{
	}
}
