/*
 * Maps each Scene value to a scene path set in the inspector and loads it with SceneManager, which
 * replaces the current scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public enum Scene
    {
        MainMenu,
        KazekValley
    }

    [SerializeField] private string _mainMenuScenePath = "Scenes/MainMenu";
    [SerializeField] private string _kazekValleyScenePath = "Scenes/Kazek Valley";

    public SceneLoader Instance { get; private set; }

    public void LoadScene(Scene scene)
    {
        // A value with no case here loads nothing.
        switch (scene)
        {
            case Scene.MainMenu:
                SceneManager.LoadScene(_mainMenuScenePath);
                break;
            case Scene.KazekValley:
                SceneManager.LoadScene(_kazekValleyScenePath);
                break;
        }
    }
}
