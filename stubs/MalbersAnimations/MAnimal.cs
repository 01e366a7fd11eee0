// Stand-in for the Malbers Animations package: the animal controller. It holds the movement input, speed and
// state it is given; moving the body is the animator's work and is not simulated, but Teleport places it.
using UnityEngine;

namespace MalbersAnimations.Controller
{
	public class MAnimal : MonoBehaviour
	{
		[SerializeField] int m_SpeedCount = 4;
		[SerializeField] int m_CurrentSpeedIndex = 1;

		Animator m_Anim;

		/// <summary>The animator on the animal (looked up on first use).</summary>
		public Animator Anim
		{
			get
			{
				if (m_Anim == null) m_Anim = GetComponentInChildren<Animator>();
				return m_Anim;
			}
			set { m_Anim = value; }
		}

		/// <summary>Index of the current speed of the speed set (1 = the slowest).</summary>
		public int CurrentSpeedIndex
		{
			get { return m_CurrentSpeedIndex; }
			set { m_CurrentSpeedIndex = Mathf.Clamp(value, 0, m_SpeedCount); }
		}

		/// <summary>Movement input in the animal's local space.</summary>
		public Vector3 MovementAxis { get; set; }

		public Vector3 MovementAxisSmoothed { get; set; }

		/// <summary>Movement direction in world space.</summary>
		public Vector3 MoveDirection { get; private set; }

		/// <summary>ID of the state last activated.</summary>
		public int ActiveStateID { get; private set; }

		/// <summary>Moves the animal towards a world-space direction.</summary>
		public void Move(Vector3 move)
		{
			MoveDirection = move;
			MovementAxis = transform.InverseTransformDirection(move);
		}

		/// <summary>Moves the animal from an input axis (x = turn, z or y = forward).</summary>
		public void MoveWorld(Vector3 move)
		{
			MovementAxis = move;
			MoveDirection = transform.TransformDirection(move);
		}

		public void StopMoving()
		{
			MovementAxis = Vector3.zero;
			MovementAxisSmoothed = Vector3.zero;
			MoveDirection = Vector3.zero;
		}

		public void SpeedUp()
		{
			CurrentSpeedIndex = CurrentSpeedIndex + 1;
		}

		public void SpeedDown()
		{
			CurrentSpeedIndex = Mathf.Max(1, CurrentSpeedIndex - 1);
		}

		public void State_Activate(int stateID)
		{
			ActiveStateID = stateID;
		}

		/// <summary>Places the animal at a position at once.</summary>
		public void Teleport(Vector3 position)
		{
			transform.position = position;
		}

		/// <summary>Places the animal at the position and rotation of a transform at once.</summary>
		public void TeleportRot(Transform target)
		{
			transform.position = target.position;
			transform.rotation = target.rotation;
		}
	}
}

namespace MalbersAnimations
{
	/// <summary>IDs of the animal states.</summary>
	public static class StateEnum
	{
		public const int Jump = 2;
	}
}
