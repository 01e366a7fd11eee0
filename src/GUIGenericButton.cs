/*
 * Sets a button's label and click action. Each call clears earlier listeners, so a click runs only
 * the latest callback.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class GUIGenericButton : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _label;
    private Button button;

    public void Initialize(string label, System.Action onButtonClick)
    {
        if(!button)
            button = GetComponent<Button>() == null ? gameObject.AddComponent<Button>() : GetComponent<Button>();

        _label.text = label;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => onButtonClick());
    }
}
