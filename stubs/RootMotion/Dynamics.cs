// Stand-in for the PuppetMaster package: the puppet, its muscles and the puppet behaviour. The ragdoll is not
// simulated; the puppet behaviour passes through its states in time (it loses balance, lies, gets up).
using UnityEngine;
using UnityEngine.Events;

namespace RootMotion.Dynamics
{
	[System.Serializable]
	public class Muscle
	{
		public Rigidbody rigidbody;
		public Collider[] colliders = new Collider[0];
	}

	public class PuppetMaster : MonoBehaviour
	{
		public enum Mode { Active = 0, Disabled = 2 }
		public enum State { Alive, Dead }

		public Mode mode = Mode.Active;
		public State state = State.Alive;
		public Muscle[] muscles = new Muscle[0];
		public Transform targetRoot;

		public void SwitchToActiveMode()
		{
			mode = Mode.Active;
		}

		public void SwitchToDisabledMode()
		{
			mode = Mode.Disabled;
		}

		public void Kill()
		{
			state = State.Dead;
		}

		/// <summary>Moves the puppet and its target at once to the position and rotation.</summary>
		public void Teleport(Vector3 position, Quaternion rotation, bool moveToTarget)
		{
			Transform root = targetRoot != null ? targetRoot : transform;
			root.position = position;
			root.rotation = rotation;
		}
	}

	[System.Serializable]
	public class PuppetEvent
	{
		public UnityEvent unityEvent = new UnityEvent();

		public void Trigger()
		{
			unityEvent.Invoke();
		}
	}

	public class BehaviourPuppet : MonoBehaviour
	{
		public enum State { Puppet, Unpinned, GetUp, Unbalanced }

		/// <summary>Seconds lying before getting up, and seconds of getting up.</summary>
		public float getUpDelay = 2f;
		public float getUpTime = 1.5f;

		public PuppetEvent onLoseBalance = new PuppetEvent();
		public PuppetEvent onGetUpProne = new PuppetEvent();
		public PuppetEvent onGetUpSupine = new PuppetEvent();
		public PuppetEvent onRegainBalance = new PuppetEvent();

		public State state { get; private set; }

		float m_StateTime;

		public void SetState(State newState)
		{
			if (state == newState)
				return;
			bool lost = state == State.Puppet && (newState == State.Unpinned || newState == State.Unbalanced);
			state = newState;
			m_StateTime = 0f;
			if (lost)
				onLoseBalance.Trigger();
			else if (newState == State.GetUp)
				onGetUpProne.Trigger();
			else if (newState == State.Puppet)
				onRegainBalance.Trigger();
		}

		void Update()
		{
			if (state == State.Puppet)
				return;
			m_StateTime += Time.deltaTime;
			if ((state == State.Unpinned || state == State.Unbalanced) && m_StateTime >= getUpDelay)
				SetState(State.GetUp);
			else if (state == State.GetUp && m_StateTime >= getUpTime)
				SetState(State.Puppet);
		}
	}
}
