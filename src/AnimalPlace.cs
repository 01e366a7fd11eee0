/*
 * Binds one named animal from AnimalDelayedBuffer to this spot in the scene. Once scene loading is
 * done, it fetches the animal, places it at this transform, sets it to guard within _radius and
 * activates it. After the first such placement, a coroutine checks every half second. It hands a
 * living animal back to the buffer when the animal is over 120 units from the player, and fetches
 * it again when this spot is within 120 units. AnimalDeadCallback records the death date in the
 * buffer and drops the reference.
 */
using System.Collections;
using UnityEngine;

//oznacza miejsce konkretnego zwierzecia, trzyma go w miejscu, ustawia go na scenie, usuwa jak trzeba etc.
public class AnimalPlace : MonoBehaviour
{
    [SerializeField]
    string _animalName;
    [SerializeField]
    float _radius;
    [SerializeField]
    CollisionDetector _playerDetector;

    [SerializeField]
    Transform _safePlace;


    GameObject _animal { get; set; }

    Transform _playerTransform { get; set; }

    bool FirstRefreshDone { get; set; }


    /// <summary>
    /// Refresh may run here before _playerTransform is set; the coroutine it starts waits half a
    /// second before reading it.
    /// </summary>
    private void Start()
    {
        if (MultiSceneManager.Instance.m_iMode == MultiSceneManager.Mode.Done)
        { //If already is  loaded - refresh
            Refresh();
        }
        else
        {
            MultiSceneManager.Instance.OnDelayedLodingDoneEvent += Refresh;
        }
        _playerTransform = Player.Instance.transform;
    }

    void Refresh()
    {
        _animal = AnimalDelayedBuffer.Instance.GetAnimalByName(_animalName);

        // When no animal comes back, nothing is placed; on the first call, the coroutine and the
        // detector callbacks are then not set up either.
        if (!_animal)
        {
            return;
        }

        AIAnimal2_0 animal2X = _animal.GetComponent<AIAnimal2_0>();
        animal2X.AnimalPlace = this;
        _animal.GetComponent<Animator>().enabled = true; //Do some fixing
        _animal.transform.position = transform.position;
        _animal.transform.forward = transform.forward;
        animal2X.SetGuard(transform, _radius);
        _animal.SetActive(true);

        // This runs once, so the distance-check coroutine and the detector callbacks are set up a
        // single time, however often the animal is fetched again.
        if (!FirstRefreshDone)
        {
            FirstRefreshDone = true;
            StartCoroutine(ActivateBaseOnPlayerPos());
            if (_playerDetector)
            {
                _playerDetector.OnCollisionEnter = animal2X.PlayerInsideChurchReaction;
                _playerDetector.OnCollisionExit = animal2X.PlayerOutsideChurchReaction;
                animal2X.SafePlace = _safePlace;
            }

        }

    }

    IEnumerator ActivateBaseOnPlayerPos()
    {
        while (true)
        {
            yield return new WaitForSeconds(.5f);
            if (_animal)
            {
                AIHealth health = _animal.GetComponent<AIHealth>();

                // A dead animal is never handed back by distance; it stays until
                // AnimalDeadCallback clears the reference.
                if (health.StateHealth != AIHealth.HealthState.Dead)
                {
                    if (Vector3.Distance(_animal.transform.position, _playerTransform.position) > 120f)
                    {
                        ReturnAnimal();
                    }
                }
            }
            else
            {
                if (Vector3.Distance(transform.position, _playerTransform.position) < 120f)
                {

                    Refresh();
                }
            }
        }
    }

    public void AnimalDeadCallback()
    {
        AnimalDelayedBuffer.Instance.SetDeadDateByString(_animalName, TimeController.Instance.CurrentDate);
        if (_animal)
        {
            _animal.GetComponent<AIAnimal2_0>().IgnoreSave = false;
        }
        _animal = null;
    }

    /// <summary>
    /// Clears the animal's link to this place before giving it back to the buffer under
    /// _animalName.
    /// </summary>
    void ReturnAnimal()
    {
        if (_animal != null)
        {
            _animal.GetComponent<AIAnimal2_0>().AnimalPlace = null;
        }
        _animal = null;

        AnimalDelayedBuffer.Instance.ReturnAnimal(_animalName);
    }
}
