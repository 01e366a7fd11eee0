/*
 * Runs a crow that registers take-off, emergency take-off, emergency climb, flying and perching
 * states, and keeps the fly state so perching and collisions can reach it. ForceTutorialMode
 * perches the bird on a PlaceForBirds through a coroutine. That coroutine claims the place, waits
 * briefly, snaps the crow there, makes its rigidbody kinematic, enters the sitting state and,
 * after 30 frames, starts its animation at a random point. Collisions are forwarded to the fly
 * state's collision check, and MoveToSky sends the crow into the emergency climb, optionally after
 * a delay.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using static BaseState;

public class AICrowV2 : AIAnimal2_0
{
    private FlyState _flyState = null;

    private Vector3 _dirOfLine = Vector3.zero;

    private float _x = 0;

    public bool GetTutorialMode => _tutorialMode;
    private bool _tutorialMode = false;

    protected override void Awake()
    {
        base.Awake();

        ResetTimerFly();
    }

    protected override void Start()
    {
        base.Start();

        // Rebinding resets the animator to its default pose and parameters once the base start has
        // run.
        _animator.Rebind();
    }

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(TakeOffState), new TakeOffState(gameObject));
        _avaibleStates.Add(typeof(EmergencyTakeOffState), new EmergencyTakeOffState(gameObject));
        _avaibleStates.Add(typeof(EmergencyGoToSky), new EmergencyGoToSky(gameObject));
        _avaibleStates.Add(typeof(FlyState), new FlyState(gameObject));
        _avaibleStates.Add(typeof(SitOnSomethingState), new SitOnSomethingState(gameObject));

        _flyState = _avaibleStates[typeof(FlyState)] as FlyState;
    }
    protected override void Update()
    {
        if (UpdateHealth()) 
        {
            CheckUpdateSound();
        }

        base.Update();
    }

    public void MoveToSkyWithDelay(float delay = 0.1f) 
    {
        // Invoke looks up MoveToSky by its name string, so renaming that method breaks this delay
        // without a compile error.
        Invoke("MoveToSky", delay);
    }
    public void MoveToSky()
    {
        SwitchToNewState(typeof(EmergencyGoToSky));
    }

    public void ForceTutorialMode(PlaceForBirds p)
    {
        _tutorialMode = true;
        StartCoroutine(ArtificialSitOnSomething(p));
    }
    public IEnumerator ArtificialSitOnSomething(PlaceForBirds p) 
    {
        // The place is marked as taken before the wait.
        p.bird = true;
        yield return new WaitForSeconds(0.1f);
        // The fly state is given the place before the switch to sitting.
        _flyState.PlaceForBirds = p;
        transform.position = p.transform.position;
        // A kinematic rigidbody is not moved by physics, so the crow stays on the perch.
        Rigidbody.isKinematic = true;
        _animator.Rebind();
        SwitchToNewState(typeof(SitOnSomethingState));
        // Waits 30 frames; yield return 0 resumes on the next frame, as yield return null does.
        for (int i = 0; i < 30; i++) 
        {
            yield return 0;
        }

        // A random normalized start time offsets where the animation begins.
        _animator.Play(0, -1, Random.Range(0f, 1f));
    }

    private void OnCollisionEnter(Collision collision)
    {
        BaseState flyState;
        // TryGetValue skips collisions when the state table has no fly state.
        if (_avaibleStates.TryGetValue(typeof(FlyState), out flyState))
        {
            flyState.CheckingCollisionFlying(collision.collider);
        }
    }

    private IEnumerator Test() 
    {
        while (true)
        {
            yield return new WaitForSeconds(0.2f);
            float x = 90;
            if (_x > x)
            {
                _x = -x;
            }
            else
            {
                _x += 5f;
            }

            _dirOfLine = transform.forward + new Vector3(0, 1f, 0);
            _dirOfLine = Quaternion.Euler(0, _x, 0) * _dirOfLine;
        }
    }
}
