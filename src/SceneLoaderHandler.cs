/*
 * Toggles two inspector lists of objects to switch the scene between its normal state and a
 * graph-generating state. PrepairForGraphGenerating and UnloadPrepairedElements are exact inverses
 * of each other. The last two methods touch only the disable list and leave the enable list as it
 * is.
 */
using UnityEngine;

public class SceneLoaderHandler : MonoBehaviour
{
    [SerializeField] private GameObject[] _gameobjectsToDisable;
    [SerializeField] private GameObject[] _gameobjectsToEnable;

    public void PrepairForGraphGenerating()
    {
        foreach (var item in _gameobjectsToDisable)
            item.SetActive(false);

        foreach (var item in _gameobjectsToEnable)
            item.SetActive(true);
    }

    public void UnloadPrepairedElements()
    {
        foreach (var item in _gameobjectsToDisable)
            item.SetActive(true);

        foreach (var item in _gameobjectsToEnable)
            item.SetActive(false);
    }

    public void DisableElementsForGraph()
    {
        foreach (var item in _gameobjectsToDisable)
            item.SetActive(false);
    }

    public void EnableElementsForGraph()
    {
        foreach (var item in _gameobjectsToDisable)
            item.SetActive(true);
    }
}
