/*
 * Measures how deep the character is in water by casting a ray downward from a fixed height on a
 * timer, and toggles swimming when submersion crosses 0.5. Entering water ends riding, snaps the
 * body below the hit surface, holsters equipment, may play a splash and zeroes the rigidbody.
 */
using UnityEngine;

public class SubmersionChecker : MonoBehaviour
{
	[SerializeField] private LayerMask m_iLayerMask;
	[SerializeField] private LayerMask m_iLayerMaskBottom;
	[SerializeField] private float m_fCheckInterval = 0.5f;
	[SerializeField] private float m_fMaxHeight = 1.8f;

	[SerializeField] private AudioClip[] m_acSwimStartSplashes;

	public string m_sDebug = "";


	private Transform _customTransform;
	private Player _player {get; set;}

	public float Submersion
	{
		get; private set;
	}
	public bool IsSwimming
	{
		get; set;
	}

	public float SwimmingY
	{
		get;set;
	}
	
	private float m_fCheckTimer;
	private Ray m_Ray;
	private RaycastHit m_Hit;

	private void Awake()
	{
		_player = GetComponent<Player>();
	}

	private void Start()
	{
		m_fCheckTimer = m_fCheckInterval;

		m_Ray.direction = Vector3.down;
	}

	private void Update()
	{
		m_fCheckTimer -= Time.deltaTime;
		if (m_fCheckTimer <= 0.0f)
		{
			m_fCheckTimer = m_fCheckInterval;
			Check();
		}

		// Each frame compares the last timed sample against 0.5: swimming turns off below it and
		// on at or above it.
		if (IsSwimming)
		{
			if (Submersion < 0.5f)
			{
				IsSwimming = false;
				Debug.Log("Swimming OFF");
			}
			else
			{
				if (_player)
				{
					_player.Inventory.HolsterEquippedItem();
				}
			}			
		}
		else
		{
			if (Submersion >= 0.5f)
			{
				IsSwimming = true;

				//END RIDING
				var ridingActivity = GetComponent<RidingFPPActivity>();
				if (ridingActivity)
				{
					ridingActivity.EndActivity();
				}

				// Places the body 0.6 of m_fMaxHeight below the last water hit, which is 1.08 with
				// the default 1.8.
				transform.position = new Vector3(transform.position.x, m_Hit.point.y - m_fMaxHeight * 0.6f, transform.position.z);
				SwimmingY = transform.position.y;

				if (_player)
				{
					_player.Inventory.HolsterEquippedItem();
				}

				var rb = GetComponent<Rigidbody>();

				//PLAY SPLASH SOUND
				if (_player)
				{
					// The splash plays only when entering faster than 1 unit per second, and
					// m_acSwimStartSplashes needs at least one clip.
					if (rb.velocity.magnitude > 1.0f)
					{
						_player.SpeakAbility.GetAudioSource().PlayOneShot(m_acSwimStartSplashes[UnityEngine.Random.Range(0, m_acSwimStartSplashes.Length)]);
					}
				}

				Utils.ZeroRigidbody(rb);

				Debug.Log("Swimming ON at " + SwimmingY);
			}
		}
	}

	public void MakeFasterChecking()
	{
		m_fCheckInterval = 0.1f;
	}

	public void BackToNormalChecking()
	{
		m_fCheckInterval = 0.5f;
	}

	public void SetCustomTransform(Transform t)
	{
		_customTransform = t;
	}

	public void ForceCheckNow()
	{
		m_fCheckTimer = m_fCheckInterval;
		Check();
	}

	private void Check()
	{
		// A custom transform, when set, replaces this object as the probe point.
		Transform t = _customTransform ? _customTransform : transform;

		m_Ray.origin = t.position + Vector3.up * m_fMaxHeight;
		
		Submersion = 0.0f;
		// The ray starts m_fMaxHeight above the probe and travels that far down, so with max 1.8,
		// a hit 0.45 below the origin gives (1.8-0.45)/1.8 = 0.75.
		if (Physics.Raycast(m_Ray, out m_Hit, m_fMaxHeight, m_iLayerMask, QueryTriggerInteraction.Ignore))
		{
			Submersion = Mathf.Clamp01((m_fMaxHeight - m_Hit.distance) / m_fMaxHeight);
		}
	}

	public float GetDirectionalWaterDrag(Vector3 vDir, float fOffsetY)
	{
		m_Ray.origin = transform.position + Vector3.up * m_fMaxHeight + vDir.normalized;
		float fHitY = transform.position.y;
		if (Physics.Raycast(m_Ray, out m_Hit, 10.0f, m_iLayerMaskBottom, QueryTriggerInteraction.Ignore))
		{
			fHitY = m_Hit.point.y;
		}

		// Returns 0.5 when the bottom one unit ahead lies more than fOffsetY below the body,
		// otherwise 1; no hit counts as level ground.
		if(fHitY < transform.position.y - fOffsetY)
		{
			return 0.5f;
		}
		else
		{
			return 1.0f;
		}
	}
}
