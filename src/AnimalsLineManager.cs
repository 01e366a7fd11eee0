/*
 * Draws fading lines from the player to each animal being led. RefreshLines starts a three-second
 * window, and Update fades the lines in during it and out after it. ActivateAnimalLineRenderers
 * keeps one pooled AnimalsLineRenderer per led animal, taken in order from the leading state, and
 * spawns more as needed. It passes one shared fade value between 0 and 1 to all of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalsLineManager : MonoBehaviour
{
    public static AnimalsLineManager Instance;

    [SerializeField]
    AnimalsLineRenderer _lineRendererPrefab;

    CharacterState_LeadingHorse _leadingState;
    List<AnimalsLineRenderer> _lineRenderers = new List<AnimalsLineRenderer>();
    Transform _playerTrans;

    bool _allDisabled;
    float _lerp;
    /// <summary>
    /// Fade rate per second; at 2, a full fade in or out takes half a second.
    /// </summary>
    const float _speedFading = 2f;

    float _timeLeft;
    const float _timer = 3f;
    
    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        _playerTrans = Player.Instance.transform;
        _leadingState = KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>();
    }

    private void Update()
    {
        // Example: after RefreshLines, the lines fade in over 0.5 seconds, stay for the rest of
        // the 3 seconds, then fade out over 0.5 seconds.
        if (_timeLeft >= 0f)
        {
            _timeLeft -= Time.deltaTime;
            ActivateAnimalLineRenderers(true);
        }
        else
        {
                ActivateAnimalLineRenderers(false);
        }
    }

    public void RefreshLines()
    {
        _timeLeft = _timer;
    }

    public void ActivateAnimalLineRenderers(bool b)
    {

        if (b)
        {
            _allDisabled = false;
        }
        LerpUpdate(b);

        for (int i = 0; i < _leadingState.Animals.Count; i++)
        {
            AIAnimal2_0 animal = _leadingState.Animals[i];
            AnimalsLineRenderer r = null;
            if (i >= _lineRenderers.Count)
            {
                r = SpawnLineRenderer();
                if (!b)
                {
                    r.gameObject.SetActive(false);
                }
            }
            else
            {
                r = _lineRenderers[i];
            }

            // During a fade-out the lines stay active and keep following their animals until the
            // fade reaches zero; after that, _allDisabled skips them.
            if (b || !_allDisabled)
            {
                r.gameObject.SetActive(true);
                r.UpdatePos(animal.transform.position, _playerTrans.position);
            }

        }

        // At zero every renderer in the pool is deactivated, including spare ones left from when
        // more animals were led.
        if (_lerp == 0f)
        {
            foreach (AnimalsLineRenderer item in _lineRenderers)
            {
                item.gameObject.SetActive(false);
            }
            _allDisabled = true;
        }
        else
        {
            foreach (AnimalsLineRenderer item in _lineRenderers)
            {
                item.UpdateLerp(_lerp);
            }
        }



    }

    void LerpUpdate(bool b)
    {
        if (b)
        {
            _lerp += Time.deltaTime * _speedFading;
        }
        else
        {
            _lerp -= Time.deltaTime * _speedFading;
        }

        _lerp = Mathf.Clamp(_lerp, 0f, 1f);
    }

    AnimalsLineRenderer SpawnLineRenderer()
    {
        GameObject go = Instantiate(_lineRendererPrefab.gameObject, transform);
        AnimalsLineRenderer lr = go.GetComponent<AnimalsLineRenderer>();
        _lineRenderers.Add(lr);
        return lr;
    }
}
