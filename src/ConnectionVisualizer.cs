/*
 * Draws two stripes, left and right, that run from a root transform to connection points on a
 * target and sag like loose straps. SetTarget must be called first: it parents this object under
 * the root, stores the target and spread, and looks up each stripe's start, middle and end child
 * transforms along with the target's connection points. Until then m_Target is null and Update
 * does nothing. Each frame, Update measures how the target is turned relative to this object, and
 * UpdateStripes places every stripe point from that.
 */
using UnityEngine;

//###########################################################
public class ConnectionVisualizer : MonoBehaviour
//###########################################################
{
	[SerializeField]
	Transform			m_StripeLeft						= null;
	[SerializeField]
	Transform			m_StripeRight						= null;
	[SerializeField]
	AnimationCurve		m_StripeHangCurve					= null;
	[SerializeField]
	AnimationCurve		m_StripeBendCurve					= null;

	GameObject			m_Target							= null;
	Transform			m_tRoot								= null;
	Transform			m_StripeStartpoint_L				= null;
	Transform			m_StripeStartpoint_R				= null;
	Transform			m_StripeEndpoint_L					= null;
	Transform			m_StripeEndpoint_R					= null;
	Transform			m_StripeMidpoint_L					= null;
	Transform			m_StripeMidpoint_R					= null;
	Transform			m_CollarConnection_L				= null;
	Transform			m_CollarConnection_R				= null;
	/// <summary>
	/// Unsigned angle in degrees, from 0 to 180, between the two horizontal forward directions.
	/// </summary>
	float				m_fTargetAngle						= 0.0f;
	/// <summary>
	/// Dot product of the target's forward with this object's right, between -1 and 1. Multiplying
	/// it by the angle gives the input to the bend curve, for example 90 * 1 = 90.
	/// </summary>
	float				m_fTargetAngularDot					= 0.0f;
	/// <summary>
	/// Half the distance between the two stripe start points. The default 0.1 places them 0.2
	/// apart.
	/// </summary>
	float				m_fSpread							= 0.1f;
		
	//===========================================================
	void Start()
	//===========================================================
	{
	}

	//===========================================================
	void Update()
	//===========================================================
	{
		if (m_Target != null)
		{
			Vector3				vP1 = m_Target.transform.forward;
			Vector3				vP2 = this.transform.forward;
			// Zeroing y keeps pitch out of the measurement, so only the difference in heading
			// counts.
			vP1.y				= vP2.y = 0.0f;
			m_fTargetAngle		= Vector3.Angle(vP1.normalized, vP2.normalized);

			Vector3				vRight = this.transform.right;
			vRight.y			= 0.0f;
			Vector3 vDiff		= m_Target.transform.position - this.transform.position;
			vDiff.y				= 0.0f;
			m_fTargetAngularDot	= Vector3.Dot(vP1.normalized, vRight.normalized);

			UpdateStripes();
		}
	}

	//===========================================================
	public void SetTarget(GameObject target, Transform tRoot, string sTargetConnectionName, float fSpread)
	//===========================================================
	{
		m_tRoot					= tRoot;
		m_Target				= target;
		m_fSpread				= fSpread;

		SetupStripes(sTargetConnectionName);
	}

	//===========================================================
	void SetupStripes(string sTargetConnectionName)
	//===========================================================
	{
		this.transform.parent			= m_tRoot;

		// The chained assignment zeroes both the local position and the local rotation, so this
		// object sits exactly on the root.
		this.transform.localPosition	= 
		this.transform.localEulerAngles	= Vector3.zero;

		m_StripeStartpoint_L			= Utils.FindTransform(m_StripeLeft, "Stripe_Start");
		m_StripeEndpoint_L				= Utils.FindTransform(m_StripeLeft, "Stripe_Target");
		m_StripeMidpoint_L				= Utils.FindTransform(m_StripeLeft, "Stripe_Mid");
		// A child named Connection_L under the named connection point is preferred. When there is
		// none, the connection point itself is used, so both stripes can end at the same spot.
		m_CollarConnection_L			= Utils.FindTransform(m_Target.transform, sTargetConnectionName).Find("Connection_L");
		if (m_CollarConnection_L == null)
		{
			m_CollarConnection_L		= Utils.FindTransform(m_Target.transform, sTargetConnectionName);
		}

		m_StripeStartpoint_R			= Utils.FindTransform(m_StripeRight, "Stripe_Start");
		m_StripeEndpoint_R				= Utils.FindTransform(m_StripeRight, "Stripe_Target");
		m_StripeMidpoint_R				= Utils.FindTransform(m_StripeRight, "Stripe_Mid");
		m_CollarConnection_R			= Utils.FindTransform(m_Target.transform, sTargetConnectionName).Find("Connection_R");
		if (m_CollarConnection_R == null)
		{
			m_CollarConnection_R		= Utils.FindTransform(m_Target.transform, sTargetConnectionName);
		}
	}

	//===========================================================
	void UpdateStripes()
	//===========================================================
	{
		// vBend is taken from this object's right before the LookAt below turns it, while the
		// start points further down use the right after turning. vBend is zero when this object
		// and the target face the same way.
		Vector3					vBend = 0.5f * (m_Target.transform.right - this.transform.right);
		this.transform.LookAt(m_Target.transform, Vector3.up);

		//LEFT STRIPE
		{
			Vector3				vTargetPos = m_CollarConnection_L.position;
			m_StripeLeft.LookAt(vTargetPos, Vector3.up);

			m_StripeEndpoint_L.position		= vTargetPos;
			// The midpoint starts halfway between the stripe origin and the target, then is pushed
			// sideways by vBend scaled by the bend curve. The right stripe feeds the negated input
			// and adds the bend instead, so the two stripes mirror each other.
			m_StripeMidpoint_L.position		= 0.5f * (m_StripeLeft.position + vTargetPos) - vBend * m_StripeBendCurve.Evaluate(m_fTargetAngle * m_fTargetAngularDot);
			// Length is measured along the path through the midpoint, and the hang curve turns it
			// into a downward sag, so the curve's shape decides how much longer stripes droop.
			float				fLength		= Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, vTargetPos);
			m_StripeMidpoint_L.position		+= m_StripeHangCurve.Evaluate(fLength) * Vector3.down;
			// The start point sits m_fSpread to the left of the root along this object's right
			// axis, and the right stripe's start sits the same distance to the other side.
			m_StripeStartpoint_L.position	= m_tRoot.position - this.transform.right * m_fSpread;
		}

		//RIGHT STRIPE
		{
			Vector3				vTargetPos = m_CollarConnection_R.position;
			m_StripeRight.LookAt(vTargetPos, Vector3.up);

			m_StripeEndpoint_R.position		= vTargetPos;
			m_StripeMidpoint_R.position		= 0.5f * (m_StripeRight.position + vTargetPos) + vBend * m_StripeBendCurve.Evaluate(-m_fTargetAngle * m_fTargetAngularDot);
			float				fLength		= Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, vTargetPos);
			m_StripeMidpoint_R.position		+= m_StripeHangCurve.Evaluate(fLength) * Vector3.down;
			m_StripeStartpoint_R.position	= m_tRoot.position +  this.transform.right * m_fSpread;
		}
	}
}
