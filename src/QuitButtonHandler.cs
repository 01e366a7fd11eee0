/*
 * Hooks a Button on this object, adding one if needed, so that a click quits the application.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitButtonHandler : MonoBehaviour
{
    private Button button;

    private void Start()
    {
        button = GetComponent<Button>() ?? gameObject.AddComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        Application.Quit();
    }

}
