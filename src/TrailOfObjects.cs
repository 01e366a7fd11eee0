/*
 * Leaves a trail of objects behind a moving emitter, drawn from a fixed pool created in Start.
 * While emission is on, Update adds up the horizontal distance moved and calls SpawnNow each time
 * it reaches the spacing. SpawnNow places pooled objects around the emitter in ring-buffer order
 * and moves them under a shared world parent so they stay behind. Update then ages each active
 * object, growing it in and then sinking or shrinking it, and returns it to the emitter inactive
 * after its fade-out time.
 */
using UnityEngine;

public class TrailOfObjects: MonoBehaviour 
{
	public enum FadeOutMode {
		GoDown,
		ScaleDown,
	}

	public enum RotationMode {
		Random,
		RandomY,
		Forward,
		DontRotate
	}
	
	[SerializeField]
	GameObject[] m_PrefabPool;
	[SerializeField]
	int m_iMaxObjectCount = 10;
	[SerializeField]
	float m_fSpacing = 0.3f;
	[SerializeField]
	int m_iSpawnsPerStep = 1;
	[SerializeField]
	Vector3 m_vSpawnSpread = Vector3.zero;
	
	[SerializeField]
	float m_fTimeToFadeIn = 0.6f;
	[SerializeField]
	float m_fTimeToFadeOut = 5.0f;

	[SerializeField]
	FadeOutMode m_iFadeOutMode;
	[SerializeField]
	float m_fGoDownDistance = 0.5f;
	
	[SerializeField]
	RotationMode m_iRotationMode;
	[SerializeField]
	float m_fMinRandomScale = 0.8f;
	[SerializeField]
	float m_fMaxRandomScale = 1.2f;
	
	float m_fDistance;
	/// <summary>
	/// Fraction of the fade-out completed per second; a 5 second fade-out gives 0.2.
	/// </summary>
	float m_fFadeOutRate = 1.0f;
	Vector3 m_vPreviousPos = Vector3.zero; 
	
	GameObject[] m_Objects;
	float[] m_fLifeTimes;
	Vector3[] m_vScales;	
	/// <summary>
	/// Next pool slot to reuse; it wraps, so a fast emitter recycles the oldest objects even while
	/// they are still visible.
	/// </summary>
	int m_iObjectID;
	bool m_bEmit;
	/// <summary>
	/// Set by spawning and kept set while any object is active, so the aging loop stops once all
	/// objects are hidden.
	/// </summary>
	bool m_bDirty;
	Transform m_tWorldParent;
	// Use this for initialization
	void Start () 
	{
		m_fFadeOutRate = 1.0f / m_fTimeToFadeOut;

		m_Objects = new GameObject[m_iMaxObjectCount];
		m_fLifeTimes = new float[m_iMaxObjectCount];
		m_vScales = new Vector3[m_iMaxObjectCount];
		for(int i = 0; i < m_iMaxObjectCount; i++)
		{
			GameObject prefab = m_PrefabPool[ Random.Range(0, m_PrefabPool.Length) ];
			m_Objects[i] = Instantiate(prefab);

			//remove clone suffix
			m_Objects[i].name = prefab.name + "_" + i;

			m_Objects[i].transform.parent = transform;			
			m_Objects[i].SetActive(false);
			m_fLifeTimes[i] = 0;
			m_vScales[i] = Vector3.one;
		}

		m_vPreviousPos = transform.position;

		// Shared by all trails, found by name or created once; spawned objects are parented here
		// so they do not follow the emitter.
		GameObject proceduralGeometry = GameObject.Find("ProceduralGeometry");
		if (proceduralGeometry == null)
		{
			proceduralGeometry = new GameObject("ProceduralGeometry");
		}
		if (proceduralGeometry != null)
		{
			m_tWorldParent = proceduralGeometry.transform;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_bEmit)
		{
			Vector3 diff = transform.position - m_vPreviousPos;
			m_vPreviousPos = transform.position;
			// Only horizontal movement counts, so jumping or falling alone spawns nothing.
			diff.y = 0;
			float dist = diff.magnitude;
			m_fDistance +=dist;
			
			if (m_fDistance >= m_fSpacing)
			{
				// Any overshoot is dropped: moves of 0.2 then 0.15 with spacing 0.3 reach 0.35,
				// spawn once and restart at 0.
				m_fDistance = 0.0f;
				SpawnNow();
			}
		}

		if (m_bDirty)
		{
			m_bDirty = false;
			for(int i = 0; i < m_Objects.Length; ++i)
			{
				if(m_Objects[i].activeSelf)
				{
					m_bDirty = true;
					
					if (m_fLifeTimes[i] <= m_fTimeToFadeIn)
					{
						// Grows from zero to the object's random scale over m_fTimeToFadeIn
						// seconds.
						m_Objects[i].transform.localScale = Vector3.Lerp(Vector3.zero, m_vScales[i], m_fLifeTimes[i]/m_fTimeToFadeIn);
					}
					
					if (m_iFadeOutMode == FadeOutMode.GoDown)
					{
						// Sinks m_fGoDownDistance over the full m_fTimeToFadeOut.
						m_Objects[i].transform.position += Vector3.down * Time.deltaTime * m_fFadeOutRate * m_fGoDownDistance;
					}
					else if (m_iFadeOutMode == FadeOutMode.ScaleDown)
					{
						// Shrinks by one unit over m_fTimeToFadeOut seconds; during fade-in the
						// lerp above resets the scale each frame, so shrinking only takes hold
						// after it.
						m_Objects[i].transform.localScale -= Vector3.one * Time.deltaTime * m_fFadeOutRate;
					}

					m_fLifeTimes[i]+= Time.deltaTime;
				
					if (m_fLifeTimes[i] >= m_fTimeToFadeOut)
					{
						m_Objects[i].SetActive(false);
						// Returned under the emitter so it is ready for reuse.
						m_Objects[i].transform.parent = transform;
						m_Objects[i].transform.localPosition = Vector3.zero;
					}		
				}
			}
		}
	}
	
	void SpawnNow()
	{
		for(int i = 0; i < m_iSpawnsPerStep; ++i)
		{
			m_fLifeTimes[m_iObjectID] = 0.0f;
			m_Objects[m_iObjectID].SetActive(true);
			m_Objects[m_iObjectID].transform.position = transform.position;
				
			m_Objects[m_iObjectID].transform.position += transform.forward * Random.Range(-m_vSpawnSpread.z,m_vSpawnSpread.z);
			m_Objects[m_iObjectID].transform.position += transform.right * Random.Range(-m_vSpawnSpread.x,m_vSpawnSpread.x);
			m_Objects[m_iObjectID].transform.position += transform.up * Random.Range(-m_vSpawnSpread.y,m_vSpawnSpread.y);
				
			if (m_iRotationMode == RotationMode.Random)
			{
				m_Objects[m_iObjectID].transform.rotation = Random.rotation;
			}
			else if (m_iRotationMode == RotationMode.RandomY)
			{
				// Rotate adds to the current rotation, so a reused object turns further from its
				// previous rotation; DontRotate leaves that rotation unchanged.
				m_Objects[m_iObjectID].transform.Rotate(Vector3.up * Random.Range(0.0f,360.0f));
			}
			else if (m_iRotationMode == RotationMode.Forward)
			{
				m_Objects[m_iObjectID].transform.forward = transform.forward;
			}
			
			m_vScales[m_iObjectID] = Vector3.one * Random.Range(m_fMinRandomScale, m_fMaxRandomScale);
				
			// Starts invisible, and Update grows it in.
			m_Objects[m_iObjectID].transform.localScale = Vector3.zero;

			m_Objects[m_iObjectID].transform.parent = m_tWorldParent;

			++m_iObjectID;
			if (m_iObjectID >= m_Objects.Length)
			{
				m_iObjectID = 0;
			}
			m_bDirty = true;
		}
	}
	
	public void SetEmission(bool b)
	{
		if (b)
		{
			if (!m_bEmit)
			{
				// Resets the reference point when emission starts so distance moved while off is
				// not counted; the accumulated distance itself is kept.
				m_vPreviousPos = transform.position;	
			}
		}

		m_bEmit = b;
	}
}
