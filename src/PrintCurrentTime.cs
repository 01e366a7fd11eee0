using UnityEngine;
using UnityEngine.UI;

// Prints current time to text component 
[RequireComponent(typeof(Text))]
public class PrintCurrentTime : MonoBehaviour
{
    private Text _text;
    
    private void Awake()
    {
        // RequireComponent normally guarantees the Text, so AddComponent only runs if it is
        // missing.
        _text = GetComponent<Text>() ?? gameObject.AddComponent<Text>();
    }

    private void Start()
    {
        // Subscribed in Start, after the singleton has had its Awake; the handler is
        // removed again in OnDestroy.
        TimeController.Instance.OnTimeChanged += OnTimeChange;
    }

    private void OnDestroy()
    {
        if (TimeController.Instance != null)
            TimeController.Instance.OnTimeChanged -= OnTimeChange;
    }

    private void OnTimeChange(System.TimeSpan timeSpan)
    {
        // The passed time span is ignored; the display always reads the controller's current date.
        _text.text = TimeController.Instance.CurrentDate.ToLongTimeString();
    }
}
