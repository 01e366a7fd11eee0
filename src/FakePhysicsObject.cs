/*
 * Fakes a physical reaction by displacing this transform from its rest pose by an externally
 * supplied velocity, and can also tilt it. Awake stores the rest local position and rotation. Each
 * LateUpdate resets the transform to them before displacing it, so the effect never builds up.
 * AppliedVelocity is the only mode. The component starts disabled by default, so something must
 * enable it, and SetAppliedVelocity sets the value used until the next call.
 */
using UnityEngine;

//####################################################################
public class FakePhysicsObject : MonoBehaviour
//####################################################################
{
	public enum Mode
	{
		AppliedVelocity,
	}

	[SerializeField]
	Mode							m_iMode								= Mode.AppliedVelocity;
	[SerializeField]
	bool							m_bStartDisabled					= true;
	[SerializeField]
	float							m_fPositionMultiplier				= 1.0f;
	[SerializeField]
	bool							m_bRotation							= false;
	[SerializeField]
	float							m_fRotationMultiplier_Forward		= 0.0f;
	[SerializeField]
	float							m_fRotationMultiplier_Sideways		= 0.0f;
	[SerializeField]
	Transform						m_tRotationCoordParent				= null;

	Vector3							m_vInitLocalPos						= Vector3.zero;
	Quaternion						m_qInitRotation						= Quaternion.identity;
	Vector3							m_vAppliedVelocity					= Vector3.zero;

	//#################################################################
	void Awake()
	//#################################################################
	{
		m_vInitLocalPos					= transform.localPosition;
		m_qInitRotation					= transform.localRotation;

		if (m_bStartDisabled == true)
		{
			enabled						= false;
		}
	}

	//#################################################################
	void LateUpdate()
	//#################################################################
	{
		switch (m_iMode)
		{
			case Mode.AppliedVelocity		:
				transform.localPosition		= m_vInitLocalPos;
				// The offset is velocity times the multiplier in world space, with no frame time
				// involved. For example, a velocity of (0, 0, 2) with a multiplier of 0.1 puts the
				// object 0.2 units along world z from rest.
				transform.position			+= (m_vAppliedVelocity * m_fPositionMultiplier);

				if (m_bRotation == true)
				{
					transform.localRotation			= m_qInitRotation;
					float			fMag			= m_vAppliedVelocity.magnitude;
					// The velocity is split into components along the coordinate parent's forward
					// and right axes. Forward motion tilts the object about the right axis and
					// sideways motion about the forward axis. m_tRotationCoordParent must be set
					// when m_bRotation is on, and a zero velocity gives no tilt.
					float			fForwardSpeed	= Vector3.Dot(m_vAppliedVelocity.normalized, m_tRotationCoordParent.forward) * fMag;
					float			fSidewaysSpeed	= Vector3.Dot(m_vAppliedVelocity.normalized, m_tRotationCoordParent.right) * fMag;

					transform.Rotate(m_tRotationCoordParent.right * fForwardSpeed * m_fRotationMultiplier_Forward, Space.World);
					transform.Rotate(m_tRotationCoordParent.forward * fSidewaysSpeed * m_fRotationMultiplier_Sideways, Space.World);
				}
				break;

			default		:
				break;
		}
	}

	//#################################################################
	public void SetAppliedVelocity(Vector3 vVel)
	//#################################################################
	{
		m_vAppliedVelocity				= vVel;
	}
}
