/*
 * At startup, passes this object to the Day01 barn's ConnectTrophies when that barn exists.
 */
using UnityEngine;

public class TrophiesLinker : MonoBehaviour
{
    private void Start()
    {
        BarnManager barn = GameManager.Instance.Day01.Barn;

        if (barn != null)
        {
            barn.ConnectTrophies(gameObject);
        }
    }
}
