/*
 * Plays footstep one-shots chosen by the surface, the wetness and the submersion under a
 * character. Calls come from animation events, or in sin mode from Update, which turns horizontal
 * distance travelled into a sine wave and steps on each zero crossing. GetClip gives water and
 * swimming first priority, then raycasts down and tries terrain layers, TagFootsteps, renderer
 * textures and collider names. If nothing matches, it falls back to "Dirt". Volume comes from the
 * shared SettingsAudio steps volume, and pitch is randomised around the initial pitch.
 */
using UnityEngine;

public class Footsteps : MonoBehaviour
{
    [SerializeField]
    private bool m_bIsPlayer = false;

    [Header("Use this anywhere footsteps are required.", order = 0)]
	[Space(-10, order = 1)]
	[Header("Invoke proper functions from animations events", order = 2)]
	[Space(-10, order = 3)]
	[Header("PlayFootstepWalk - if object is walking", order = 4)]
	[Space(-10, order = 5)]
	[Header("PlayFootstepRun - if object is running", order = 6)]
	[Space(10, order = 7)]
	[Header("Shared audiosource for every footstep sound", order = 8)]
	[SerializeField]
	private AudioSource _audioSource;

	[Header("Data file with all textures and suitable audioclips", order = 9)]
	[SerializeField]
	private AudioTextureSet _audioClipSet;

    //For checking proper terrains
    private TerrainDetector _terrainDetector;
    private SubmersionChecker m_SubmersionChecker;


	//Surface settings
	private bool _isGroundWet;

	[Header("Additional pitch randomizer", order = 10)]
	[SerializeField]
	private float _randomizePitchRange = 0.1f;

	/// <summary>
	/// Pitch read from the AudioSource in Awake. Each step's random pitch is centred on it.
	/// </summary>
	private float _defaultPitch;

	[Space(10, order = 11), Header("Ground detection", order = 12)]
	[SerializeField]
	private bool m_bUseRaycast = true;
	[SerializeField]
    private LayerMask _walkable = ~0; // default is Everything
    [SerializeField]
    private float _maxDistanceOfGroundDetection = 0.2f; // max distance of foot detecting ground

	[Header("Sin mode")]
	[SerializeField]
	private bool _sinMode;
	[SerializeField]
	private float _baseStep = 1.0f;
	[SerializeField]
	private float _stepLengthIncreaseWithSpeed = 2.0f;
	/// <summary>
	/// Per-frame distance after scaling by speed. It also sets the radius of the gizmo sphere.
	/// </summary>
	private float _stepLength;

	/// <summary>
	/// Accumulated scaled distance that serves as the sine phase.
	/// </summary>
	private float _distanceWalked;
	/// <summary>
	/// Tracks which half of the sine wave the last step was in, so each zero crossing plays exactly
	/// one step.
	/// </summary>
	private bool _under = true;
	/// <summary>
	/// _distanceWalked wraps back to 0 once it passes this value, which keeps it bounded.
	/// </summary>
	private const float _distanceWalkedReset = 1e8f;

	private Vector3 _posFromLastFrame = Vector3.zero;

	public bool SneakingNow { get; set; }

	[Header("Debug"), SerializeField]
	private bool _debugMode;

	[SerializeField]
	private bool _spawnSpheres;

    public CustomAIPath SetCustomAIPath { set { _customAIPath = value; } }
	private CustomAIPath _customAIPath { get; set; }


	public bool SetDebugMode { set { _debugMode = value; } }
	public bool GetDebugMode { get { return _debugMode; } }

	private GUIStyle _guiStyle = new GUIStyle();
	[TextArea(10, 10), SerializeField]
	private string _debug;

	/// <summary>
	/// Number of steps counted in debug mode. DebugUpdate resets it every _timerResetTicks seconds.
	/// </summary>
	private int _ticks;
	private float _timerResetTicks = 10.0f;
	/// <summary>
	/// Starts at 0, so the first debug update resets the counter immediately.
	/// </summary>
	private float _timeleftResetTicks;

	private float _speed;
	/// <summary>
	/// Measured speed in units per second, refreshed every _timerCheckSpeed seconds. _speed eases
	/// toward it.
	/// </summary>
	private float _currSpeed;
	private float _distance;
	private float _timeLeftCheckSpeed = _timerCheckSpeed;
	private const float _timerCheckSpeed = 0.25f;

    private AmbientAudio m_AA;
    private SettingsAudio m_SA;

	private void Awake()
	{
        _defaultPitch = _audioSource.pitch;
        m_SubmersionChecker = GetComponent<SubmersionChecker>();

		_guiStyle.fontSize = 20; _guiStyle.richText = true;
	}

    private void Start()
    {
        _terrainDetector = TerrainDetector.Instance;
		_posFromLastFrame = transform.position;
        m_AA = AmbientAudio.Instance;
        m_SA = SettingsAudio.Instance;
	}

	void Update()
	{
		if (_sinMode)
        {
			Vector3 currentPos = this.transform.position;
			// Only horizontal movement counts, so moving vertically produces no steps.
			float dist = (new Vector2(_posFromLastFrame.x, _posFromLastFrame.z) - new Vector2(currentPos.x, currentPos.z)).magnitude;

			_distance += dist;

			_posFromLastFrame = currentPos;

			// Faster movement shrinks the phase advance, which lengthens the strides. With
			// _stepLengthIncreaseWithSpeed 2 and speed 2, a 1 m move advances the phase by only
			// 0.2.
			_stepLength = dist / (1.0f + _speed * _stepLengthIncreaseWithSpeed);
			_distanceWalked += _stepLength;

			// Smoothing eases _speed toward the measured speed at up to 10 units per second.
			_speed = Mathf.MoveTowards(_speed, _currSpeed, Time.deltaTime * 10.0f);


			// There are two crossings per period. With _baseStep 1 and speed 0, a step plays about
			// every π ≈ 3.14 m of travel.
			float step = Mathf.Sin(_distanceWalked * (1.0f / _baseStep));

			if (_under && step > 0)
			{
				_under = false;
				PlayFootstepWalk();
			}
			else if (!_under && step < 0)
			{
				_under = true;
				PlayFootstepWalk();
			}

			if (_distanceWalked > _distanceWalkedReset)
				_distanceWalked = 0;

			CheckSpeed();
			DebugUpdate();
		}

		if (EnviroManager.Instance)
		{
			// The wet flag only changes while an EnviroManager instance exists. Otherwise it keeps
			// its last value, which starts as false.
			_isGroundWet = EnviroManager.Instance.Wetness > 0.6f;
		}
	}

	private void CheckSpeed()
	{
		_timeLeftCheckSpeed -= Time.deltaTime;

		if (_timeLeftCheckSpeed < 0.0f)
		{
			// Distance over the fixed window gives speed: 0.5 m gathered in 0.25 s means 2 units
			// per second.
			_currSpeed = _distance / _timerCheckSpeed;
			_timeLeftCheckSpeed = _timerCheckSpeed;
			_distance = 0.0f;
		}
	}

	/// <summary>
	/// Only sin mode updates _currSpeed, so outside it this keeps returning the last measured
	/// value, which starts at 0.
	/// </summary>
	public bool IsMoving() { return (_currSpeed > 1.0f); }

	private void OnGUI()
	{
		if (_debugMode)
			GUILayout.Label("<color=green>" + _debug + "</color>", _guiStyle);
	}

	/// <summary>
	/// Calls AnimationEvent to play specified sounds when player is walking
	/// </summary>
	public void PlayFootstepWalk(string textureName = null)
	{
		// Steps are suppressed while an assigned AI path reports that it cannot move.
		if (!CheckCustomAIPath())
			return;

		if (_debugMode)
			_ticks++;


		AudioClip clip = null;

		//texture override
		//now this is for footprints
		if (textureName != null)
		{
			if (_isGroundWet)
			{
				clip = _audioClipSet.GetRandomClip(SoundType.WeakWet, textureName);
			}
			else
			{
				clip = _audioClipSet.GetRandomClip(SoundType.WeakDry, textureName);
			}
		}
		else//default
		{
			if (_isGroundWet)
			{
				clip = GetClip(SoundType.WeakWet);
			}
			else
			{
				clip = GetClip(SoundType.WeakDry);
			}
		}


		if (clip)
		{
			_audioSource.pitch = GetRandomPitch();
			// Sneaking drops the gain to 0.2, otherwise it is 0.8. Either value is multiplied by
			// the global steps volume.
			_audioSource.PlayOneShot(clip, (SneakingNow ? 0.2f : 0.8f) * m_SA.steps_volume);
		}

		SpawnDebugSphere();
	}

	/// <summary>
	/// Calls AnimationEvent to play specified sounds when player is running
	/// </summary>
	public void PlayFootstepRun()
	{
		if (!CheckCustomAIPath())
			return;



		AudioClip clip;

		if (_isGroundWet)
		{
			clip = GetClip(SoundType.PowerfulWet);
		}
		else
		{
			clip = GetClip(SoundType.PowerfulDry);
		}

		if (clip)
		{
			_audioSource.pitch = GetRandomPitch();
			// Running steps are louder than walking steps, at 1.2 instead of 0.8, unless the
			// character is sneaking.
			_audioSource.PlayOneShot(clip, (SneakingNow ? 0.2f : 1.2f) * m_SA.steps_volume);
		}

		SpawnDebugSphere();
	}

	private void DebugUpdate()
	{
		if (_debugMode)
		{
			_timeleftResetTicks -= Time.deltaTime;

			if (_timeleftResetTicks < 0.0f)
			{
				// The tick count is reset at the start of each _timerResetTicks window.
				_timeleftResetTicks = _timerResetTicks;
				_ticks = 0;
			}


			_debug = "Speed: " + _speed + "\n";
			_debug += "StepLength: " + _stepLength + "\n";
			_debug += "Ticks: " + _ticks + "\n";
		}
	}

	private void SpawnDebugSphere()
	{
		if (_debugMode && _spawnSpheres)
		{
			GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			sphere.transform.position = this.transform.position;
			// The collider is disabled so that debug markers do not block movement or later ground
			// raycasts.
			sphere.GetComponent<Collider>().enabled = false;
		}
	}

	private bool CheckCustomAIPath()
	{
		// The implicit Unity object check treats an unassigned path as no restriction, so steps
		// always play in that case.
		return !_customAIPath || _customAIPath.CanMove;
	}

	private AudioClip GetClip(SoundType soundType)
    {
        // Any submersion takes priority over ground detection. Swimming uses "Swim", submersion of
        // at most 3.0 uses "Water", and anything deeper while not swimming is silent.
        if (m_SubmersionChecker != null && m_SubmersionChecker.Submersion > 0.0f)
        {
            if (m_SubmersionChecker.IsSwimming)
            {
                return _audioClipSet.GetRandomClip(soundType, "Swim");
            }
            else if (m_SubmersionChecker.Submersion <= 3.0f)
            {
                return _audioClipSet.GetRandomClip(soundType, "Water");
            }
            else
            {
                return null;
            }
        }
        else
        {
            if (m_bUseRaycast)
            {
                RaycastHit hit;

                // The ray starts 0.1 above the feet and reaches the configured distance below
                // them.
                if (Physics.Raycast(new Vector3(this.transform.position.x, this.transform.position.y + .1f, this.transform.position.z), Vector3.down, out hit, this._maxDistanceOfGroundDetection + 0.1f, this._walkable))
                {
                    if (hit.transform.gameObject.GetComponent<Terrain>())
                    {
                        return GetClipForTerrain(soundType, hit.transform.gameObject.GetComponent<Terrain>());
                    }

                    //maybe entity has tag?
                    TagFootsteps tagFootsteps = hit.transform.gameObject.GetComponent<TagFootsteps>();
                    // A TagFootsteps component overrides texture detection with its own surface
                    // name.
                    if (tagFootsteps)
                    {
                        return _audioClipSet.GetRandomClipOrDefault(soundType, tagFootsteps.GetNameOfTexture);
                    }

                    return GetClipForUnderneethTexture(soundType, hit);
                }
                else
                {
                    // Both a missed ray and turning the raycast off fall back to the "Dirt" clips.
                    return GetRandomDefaultClip(soundType);
                }
            }
            else
            {
                return GetRandomDefaultClip(soundType);
            }
        }
    }

	private AudioClip GetClipForUnderneethTexture(SoundType soundType, RaycastHit raycastHit)
	{
		AudioClip clip = null;
		Renderer rend = raycastHit.transform.gameObject.GetComponent<Renderer>();

        if(rend == null)
        {
            // Unlike the tire version, this lookup also searches child objects for a renderer
            // before falling back to the collider name.
            rend = raycastHit.transform.gameObject.GetComponentInChildren<Renderer>();
        }

		if (rend)
		{
			Texture mainTexture = rend.sharedMaterial.GetTexture("_MainTex");
			if (mainTexture)
			{
				clip = _audioClipSet.GetRandomClipOrDefault(soundType, mainTexture.name);
			}
		}
		else
		{
			if (raycastHit.collider.name.Contains("Road"))
			{
				clip = _audioClipSet.GetRandomClipOrDefault(soundType, "Dirt");
			}
            else if(raycastHit.collider.name.Contains("Pond"))
            {
				clip = _audioClipSet.GetRandomClipOrDefault(soundType, "Dirt");
            }
		}

		return clip;
	}

	private AudioClip GetClipForTerrain(SoundType soundType, Terrain terrain)
	{
		//variables for selecting proper terrain
		Texture mainTexture = _terrainDetector.GetActiveTerrainTextureIdx(_audioSource.transform.position, terrain);
		AudioClip clip = null;

		if (mainTexture) 
		{
            clip = _audioClipSet.GetRandomClipOrDefault(soundType, mainTexture.name);

            //report with ambient audio
            if (m_bIsPlayer)
                m_AA.OnTerrainTextureChanged(mainTexture.name);
        }
		

		return clip;
    }

	private AudioClip GetRandomDefaultClip(SoundType soundType)
	{
		return _audioClipSet.GetRandomClipOrDefault(soundType, "Dirt");
	}

	private float GetRandomPitch()
	{
		// Random.Range for floats includes both ends, so with pitch 1 and a range of 0.1 the
		// result lies in [0.9, 1.1].
		return _defaultPitch + Random.Range(-_randomizePitchRange, _randomizePitchRange);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, _stepLength);
	}
}
