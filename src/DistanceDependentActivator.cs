using TMPro;
using UnityEngine;

//This scripts activates or deactivates objects in the scene, depenging on the distance between 2 target objects in the scene
public class DistanceDependentActivator : MonoBehaviour
{

    [Header("Object to be activated or deactivated")]
    [SerializeField]
    private GameObject _target;

    [Header("Distance will be measured between this transforms")]
    [SerializeField]
    private Transform _compareA;
    [SerializeField]
    private Transform _compareB;

    [Header("If distance between A and B is SMALLER than limit,", order = 0)]
    [Header("objects will be deactivated, bigger -> activated again", order = 1)]
    [SerializeField]
    private float _limitDistance;

    void Update()
    {
        // Equal distance counts as near, so the target is hidden at exactly the limit.
        if (Vector3.Distance(_compareA.position, _compareB.position)
            <= _limitDistance)
        {
            // SetActive is called every frame whether or not the state changes.
            _target.SetActive(false);
        }
        else
        {
            _target.SetActive(true);
        }
    }
}
