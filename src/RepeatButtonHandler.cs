/*
 * Reloads the active scene by its build index whenever the Button on this object is clicked,
 * adding a Button first if none is present.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RepeatButtonHandler : MonoBehaviour
{
    private Button button;

    void Start()
    {
        button = GetComponent<Button>() ?? gameObject.AddComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

    }
}
