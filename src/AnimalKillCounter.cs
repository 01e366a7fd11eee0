/*
 * Counts down 300 seconds of scaled frame time, after which it enables the AIAnimal2_0 on the same
 * object every frame. When the barn opens, this component disables itself and the countdown stops.
 * When the player gets up, SetFireChickens is called if _goOnFire is set and a chicken component
 * is present.
 */
using UnityEngine;

public class AnimalKillCounter : MonoBehaviour, IOnPlayerSleepListener
{
    [SerializeField]
    private bool _goOnFire;

    private float _timeLeftToBeKilledBySmoke = 300;  //5 minutes

    private void Update()
    {
        _timeLeftToBeKilledBySmoke -= Time.deltaTime;
        if(_timeLeftToBeKilledBySmoke < 0)
        {
            GetComponent<AIAnimal2_0>().enabled = true;
        }
    }

    private void OnEnable()
    {
        BarnManager.Instance.OnOpened += DemoKill;
    }

    private void OnDisable()
    {
        BarnManager.Instance.OnOpened -= DemoKill;
    }

    void DemoKill()
    {
        enabled = false;
    }

    public void OnGetUp()
    {
        if (_goOnFire && GetComponent<AIChickenV2>())
        {
            GetComponent<AIChickenV2>().SetFireChickens();
        }
    }

    public void OnSleep(bool bInBed)
    {
    }

    public void OnSit()
    {
    }
}
