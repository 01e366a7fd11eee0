/*
 * Makes its object a clickable button, adding a Button if none exists, so that one click starts
 * the bike demo game and hides the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartButtonHandler : MonoBehaviour
{
    private Button button;

    void Start()
    {
        button = GetComponent<Button>() ?? gameObject.AddComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        GameManagerOfBikeDemo.Instance.StartGame();
        gameObject.SetActive(false);
    }
}
