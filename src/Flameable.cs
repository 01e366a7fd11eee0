/*
 * Lets an object catch fire and be put out, switching a FireEffect and an optional trigger
 * collider used as a danger zone. While burning, an object that also has a BuildingRepairElement
 * loses one element to fire every few seconds. A looping fire sound on a sibling object fades in
 * and out with the fire state. At start the object collects nearby Flameable objects as
 * neighbours, and it registers with BarnManager when it sits under that manager's transform.
 */
using System.Collections.Generic;
using UnityEngine;


public class Flameable : MonoBehaviour
{
    
    List<GameObject> _flameAbleNeighbours;
    Player _player;
    BuildingRepairElement _buildingRepairelement;
    AIAnimal2_0 _aIAnimalV2;
    Transform _fireSoundEffect;
    AudioSource _audioSource;

    [SerializeField]
    FireEffect _fireEffect;

    float _timeLeftDestroyElement;
    /// <summary>
    /// Seconds between building elements destroyed by fire. Update counts _timeLeftDestroyElement
    /// down from this value and resets it after each destruction.
    /// </summary>
    const float _timerDestroyElement = 4f;


    float _timeLeftSpread;
    const float _timerSpread = 150f;
    /// <summary>
    /// Fade level of the fire sound in [0,1], used directly as the AudioSource volume.
    /// </summary>
    float _lerpSound;

    bool _hasSound;
    bool _isBuilding;
    bool _musicIsPlaying;

    public bool IsOnFire;
    /// <summary>
    /// Set once playback has started for the current fire, so the random start offset and pitch are
    /// chosen only once per ignition.
    /// </summary>
    bool _playAudioOnce;

    Collider _dangerZone;
    void Awake()
    {
        //Not all have fire sound effects.
        if(transform.parent != null)
        {
            // The sound object is looked up by name among the parent's children, so siblings under
            // the same parent share it.
            _fireSoundEffect = transform.parent.Find("BuildingFireSoundEffect");
        }
        
        if (_fireSoundEffect)
        {
            _audioSource = _fireSoundEffect.GetComponent<AudioSource>();
        }
        _fireEffect = GetComponent<FireEffect>();
        _aIAnimalV2 = GetComponent<AIAnimal2_0>();
        _buildingRepairelement = GetComponent<BuildingRepairElement>();


        _timeLeftDestroyElement = _timerDestroyElement;
        _timeLeftSpread = _timerSpread;
        _isBuilding = (_buildingRepairelement) ? true : false;
        _hasSound = (_fireSoundEffect) ? true : false;

        // If several trigger colliders exist, the last one found becomes the danger zone.
        foreach (var coll in GetComponents<Collider>())
        {
            if (coll.isTrigger)
            {
                _dangerZone = coll;
            }
        }
        // On objects without AIAnimal2_0 the danger zone starts disabled and SetOnFire enables it.
        // Animals keep the zone's state from the scene.
        if(_dangerZone!=null && !_aIAnimalV2)
        {
            _dangerZone.enabled = false;
        }
        

    }

    void Start()
    {
        _player = Player.Instance;
        _flameAbleNeighbours = FindNeighbours();

        // Only objects inside the barn hierarchy are added to BarnManager.FlameAbleObjects.
        if (transform.IsChildOf(BarnManager.Instance.transform))
        {
            BarnManager.Instance.FlameAbleObjects.Add(gameObject);
        }
    }

    void Update()
    {
        /* Only builngs resist fire */
        if (_isBuilding && IsOnFire)
        {    
            // With the 4-second timer, a burning building destroys one element about every 4
            // seconds. While the fire is out the countdown pauses and keeps its value.
            if(_timeLeftDestroyElement < 0f)
            {
                _buildingRepairelement.DestroySingleOneWithFire();
                _timeLeftDestroyElement = _timerDestroyElement;
            }
            else
            {
                _timeLeftDestroyElement -= Time.deltaTime;
            }
        }
        UpdateSound();
    }

    public void SetOnFire()
    {
        
        if (!IsOnFire)
        {
            _fireEffect.ChangeFireState(FireEffect.State.On);
            IsOnFire = true;
        }
        // The danger zone is enabled on every call, even when the object was already burning.
        if (_dangerZone)
        {
            _dangerZone.enabled = true;
        }

    }

    public void ExtinguishTheFire()
    {
        _fireEffect.ChangeFireState(FireEffect.State.Off);
        IsOnFire = false;
        if (_dangerZone)
        {
            _dangerZone.enabled = false;
        }
        // When an AIAnimal2_0 is present, the AIChickenV2 on the same object is told the fire is
        // out.
        if (_aIAnimalV2)
        {
            GetComponent<AIChickenV2>().ExtinguishFireChicken();
        }
        
    }

    List<GameObject> FindNeighbours()
    {
        List<GameObject> tempList = new List<GameObject>();

        var pos = transform.position;
        var radius = 5f;
        // Physics.OverlapSphere also returns this object's own colliders, which is why the object
        // is removed from the list afterwards. Neighbours are gathered once at Start and are not
        // refreshed.
        Collider[] hitColliders = Physics.OverlapSphere(pos,radius);
        for(int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].gameObject.GetComponent<Flameable>())
            {
                tempList.Add(hitColliders[i].gameObject);
            }
        }

        tempList.Remove(this.gameObject);
        return tempList;
    }

    void SetOnFireAnotherNeighbor()
    {
        // Ignites at most one neighbour per call: the first one not already burning, skipping
        // buildings that are completely destroyed.
        foreach(var flame in _flameAbleNeighbours)
        {
            if (!flame.GetComponent<Flameable>().IsOnFire)
            {          
                if (flame.GetComponent<BuildingRepairElement>())
                {
                    if (!flame.GetComponent<BuildingRepairElement>().CompletelyDestroyed)
                    {
                        flame.GetComponent<Flameable>().SetOnFire();
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    flame.GetComponent<Flameable>().SetOnFire();
                    break;
                }
                
            }
        }
    }

    void UpdateSound()
    {
        if (_hasSound)
        {
            if (IsOnFire)
            {
                // On the first burning frame, playback starts from zero volume at a random offset
                // between 0 and 6 seconds, with a pitch between 0.9 and 1.2.
                if (!_playAudioOnce)
                {
                    _lerpSound = 0f;
                    var pitchFlutuation = Random.Range(0.9f, 1.2f);
                    var randTime = Random.Range(0f, 6f);
                    _audioSource.Play();
                    _musicIsPlaying = true;
                    _audioSource.time = randTime;
                    _audioSource.pitch = pitchFlutuation;
                    _playAudioOnce = true;
                }
                // Volume rises by deltaTime each frame, so a full fade-in takes about one second.
                // The fade-out below works the same way in reverse.
                _lerpSound += Time.deltaTime;
                _lerpSound = Mathf.Clamp01(_lerpSound);
                _audioSource.volume = _lerpSound;
               
            }
            else
            {
                // Playback stops only once the fade reaches zero. If the fire relights during a
                // fade-out, _playAudioOnce has already been cleared, so playback restarts with a
                // new offset and pitch.
                if(_lerpSound == 0f)
                {
                    if (_musicIsPlaying)
                    {
                        _fireSoundEffect.GetComponent<AudioSource>().Stop();
                        _musicIsPlaying = false;
                    }
                }
                else
                {
                    _lerpSound -= Time.deltaTime;
                    _lerpSound = Mathf.Clamp01(_lerpSound);
                    _playAudioOnce = false;
                    _audioSource.volume = _lerpSound;
                }
            }
        }
    }
}
