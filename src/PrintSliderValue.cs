/*
 * Mirrors a serialized slider's value into the attached Text as a whole number, once in Awake and
 * again on every change.
 */
using UnityEngine;
using UnityEngine.UI;

// Prints slider value to text component 
[RequireComponent(typeof(Text))]
public class PrintSliderValue : MonoBehaviour
{
    [SerializeField]
    private Slider _slider;
    private Text _text;
    
    private void Awake()
    {
        _text = GetComponent<Text>() ?? gameObject.AddComponent<Text>();
        
        if (!_slider)
        {
            Debug.LogWarning("Missing slider component reference");
            return;
        }

        _slider.onValueChanged.AddListener(OnSliderValueChange);
        // The cast truncates toward zero, so 3.9 shows as 3 and -2.7 as -2.
        _text.text = $"{(int) _slider.value}";
    }

    private void OnSliderValueChange(float value)
    {
        _text.text = $"{(int)value}";
    }
}
