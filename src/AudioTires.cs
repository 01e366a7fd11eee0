/*
 * Plays a looping tire-rolling sound whose clip follows the surface under the vehicle and whose
 * volume and pitch follow its speed. Each physics step, FixedUpdate calls GetClip, which raycasts
 * straight down and chooses a terrain-layer, renderer-texture or collider-name lookup in the
 * AudioTextureSet. GetClip also records the chosen surface key in m_SurfaceName, and FixedUpdate
 * compares it with the previous step's key to decide whether to restart playback. Volume and pitch
 * are then scaled from whichever vehicle component on the same GameObject is found first.
 */
using UnityEngine;

public class AudioTires : MonoBehaviour
{
    [SerializeField]
    private AudioSource _audioSource;
    [SerializeField]
    private Transform m_tRayPoint = null;
    [SerializeField]
    private AudioTextureSet _audioClipSet;

	/// <summary>
	/// Volume set in the inspector, read once in Awake; it is the ceiling that the speed-based
	/// volume rises to.
	/// </summary>
	private float _originalVolume;

	/// <summary>
	/// At most one of these is expected to matter: FixedUpdate checks them in this order and uses
	/// only the first that is non-null.
	/// </summary>
	private Bike m_Bike;
	private SmallCart m_SmallCart;
	private Cart m_Cart;
	private Motorcycle m_Motor;
	private AnimalTrailer m_AnimalTrailer;

	[SerializeField]
	private LayerMask _ground = ~0; // default is Everything

	[SerializeField]
	private float _maxDistanceOfGroundDetection = 0.2f; // max distance of foot detecting ground

    private Vector3 m_RayOrigin = Vector3.zero;
    private Vector3 m_vOffset = Vector3.up * 0.1f;

	private RaycastHit m_RaycastHit;

	/// <summary>
	/// Key of the surface found by the latest GetClip, or null when nothing matched. FixedUpdate
	/// compares it across steps to detect surface changes.
	/// </summary>
	private string m_SurfaceName;

    private AmbientAudio m_AA;

    private void Awake()
    {
		_originalVolume = _audioSource.volume;

		m_Bike = GetComponent<Bike>();
		m_SmallCart = GetComponent<SmallCart>();
		m_Cart = GetComponent<Cart>();
		m_Motor = GetComponent<Motorcycle>();
		m_AnimalTrailer = GetComponent<AnimalTrailer>();
    }

    private void Start()
    {
        m_AA = AmbientAudio.Instance;
	}

    void FixedUpdate()
	{
		// GetClip raycasts once per physics step; the clip is swapped only when the surface changes,
		// and a null result (nothing hit) stops playback by assigning null.
		string previousSurface = m_SurfaceName;
		AudioClip clip = GetClip(SoundType.WeakDry);
		// The second test catches changes between silence and sound that a surface-name change
		// alone would miss, for example when the ray stops hitting while the name was already
		// null.
		if (m_SurfaceName != previousSurface || (clip == null) != (_audioSource.clip == null))
		{
			_audioSource.clip = clip;
			_audioSource.Play();
		}

		if (m_Bike != null)
		{
			// Speed is normalised against 10, so 5 gives t = 0.5, which is half the original
			// volume and pitch 1.0. Speeds of 10 or more give full volume and pitch 1.2. With no
			// vehicle component found, volume and pitch are left unchanged.
			_audioSource.volume = Mathf.Lerp(0f, _originalVolume, Mathf.Clamp01(m_Bike.GetFlatVelocity() / 10f));
			_audioSource.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.Clamp01(m_Bike.GetFlatVelocity() / 10f));
		}
		else if (m_SmallCart != null)
		{
			_audioSource.volume = Mathf.Lerp(0f, _originalVolume, Mathf.Clamp01(m_SmallCart.GetFlatVelocity() / 10f));
			_audioSource.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.Clamp01(m_SmallCart.GetFlatVelocity() / 10f));
		}
		else if (m_Cart != null)
		{
			_audioSource.volume = Mathf.Lerp(0f, _originalVolume, Mathf.Clamp01(m_Cart.GetFlatVelocity() / 10f));
			_audioSource.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.Clamp01(m_Cart.GetFlatVelocity() / 10f));
		}
		else if (m_Motor != null)
		{
			// The motorcycle reports km/h and is normalised against 30, so 15 km/h gives t = 0.5.
			_audioSource.volume = Mathf.Lerp(0f, _originalVolume, Mathf.Clamp01(m_Motor.GetVelocityValKMH() / 30f));
			_audioSource.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.Clamp01(m_Motor.GetVelocityValKMH() / 30f));
		}
		else if (m_AnimalTrailer != null)
		{
			_audioSource.volume = Mathf.Lerp(0f, _originalVolume, Mathf.Clamp01(m_AnimalTrailer.GetFlatVelocity() / 10f));
			_audioSource.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.Clamp01(m_AnimalTrailer.GetFlatVelocity() / 10f));
		}
	}

	void OnDisable()
	{
		// Keeps the AudioSource's enabled state matched to this component's.
		_audioSource.enabled = false;
	}

	void OnEnable()
	{
		_audioSource.enabled = true;
	}

	private AudioClip GetClip(SoundType soundType)
	{
		// Cleared first so that every path that finds no surface leaves the name null.
		m_SurfaceName = null;
        if (m_tRayPoint == null)
        {
            m_RayOrigin = this.transform.position + m_vOffset;
        }
        else
        {
            m_RayOrigin = m_tRayPoint.position;
        }


        // The extra 0.1 covers the height the default origin is lifted by, so the ground can still
        // be hit up to _maxDistanceOfGroundDetection below the transform.
        if (Physics.Raycast(m_RayOrigin, Vector3.down, out m_RaycastHit, this._maxDistanceOfGroundDetection + 0.1f, this._ground))
		{
			if (m_RaycastHit.transform.gameObject.GetComponent<Terrain>())
			{
				return GetClipForTerrain(soundType, m_RaycastHit.transform.gameObject.GetComponent<Terrain>());
			}

			// Non-terrain hits fall back to the renderer's texture or the collider's name.
			return GetClipForUnderneethTexture(soundType, m_RaycastHit);
		}

		return null;
	}

	private AudioClip GetClipForUnderneethTexture(SoundType soundType, RaycastHit raycastHit)
	{
		AudioClip clip = null;
		Renderer rend = raycastHit.transform.gameObject.GetComponent<Renderer>();

		if (rend)
		{
			// The material's "_MainTex" texture name is the key into the clip set. If there is no
			// such texture, both the clip and the surface name stay null.
			Texture mainTexture = rend.sharedMaterial.GetTexture("_MainTex");
			if (mainTexture)
			{
				clip = _audioClipSet.GetRandomClipOrDefault(soundType, mainTexture.name);
				m_SurfaceName = mainTexture.name;
			}
		}
		else
		{
			// Without a renderer, colliders whose names contain "Road" or "Pond" both use the
			// "Dirt" clips. Any other collider gives silence.
			if (raycastHit.collider.name.Contains("Road"))
			{
				clip = _audioClipSet.GetRandomClipOrDefault(soundType, "Dirt");
				m_SurfaceName = "Dirt";
			}
			else if (raycastHit.collider.name.Contains("Pond"))
			{
				clip = _audioClipSet.GetRandomClipOrDefault(soundType, "Dirt");
				m_SurfaceName = "Dirt";
			}
		}

		return clip;
	}

	private AudioClip GetClipForTerrain(SoundType soundType, Terrain terrain)
	{
		//variables for selecting proper terrain
		Texture mainTexture = TerrainDetector.Instance.GetActiveTerrainTextureIdx(_audioSource.transform.position, terrain);
		AudioClip clip = null;

		if (mainTexture) { clip = _audioClipSet.GetRandomClipOrDefault(soundType, mainTexture.name); m_SurfaceName = mainTexture.name; }

		return clip;
	}
}
