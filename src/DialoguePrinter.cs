/*
 * Shows one line of dialogue text at a time and clears it after a delay. The first instance to
 * wake becomes the shared Instance, and later copies destroy their own objects. Each PrintMessage
 * overload restarts the hide timer, so the newest message always gets its full duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialoguePrinter : MonoBehaviour
{
    [SerializeField] private float _maxTextVisibilityDuration = 8f;
    [SerializeField] private Text _text;

    public static DialoguePrinter Instance
    {
        get;
        private set;
    }

    private Color m_DefaultColor = Color.white;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // The text's colour from the scene is kept, so overloads without a colour can restore
            // it after a coloured message.
            m_DefaultColor = _text.color;
        }
        else if (Instance != this)
        {
            GameObject.Destroy(gameObject);
        }
    }

    public void PrintMessage(string text)
    {
        // Cancelling the pending hide first matters. A message printed 5 s into an 8 s one is
        // hidden at 13 s, not cut off at 8 s.
        CancelInvoke("HideText");
        _text.text = text;
        _text.color = m_DefaultColor;
        Invoke("HideText", _maxTextVisibilityDuration);
    }

    public void PrintMessage(string text, float fDuration)
    {
        CancelInvoke("HideText");
        _text.text = text;
        _text.color = m_DefaultColor;
        Invoke("HideText", fDuration);
    }

    public void PrintMessage(string text, Color color)
    {
        CancelInvoke("HideText");
        _text.text = text;
        _text.color = color;
        Invoke("HideText", _maxTextVisibilityDuration);
    }

    public void PrintMessage(string text, float fDuration, Color color)
    {
        CancelInvoke("HideText");
        _text.text = text;
        _text.color = color;
        Invoke("HideText", fDuration);
    }

    /// <summary>
    /// Only the text is cleared. The colour stays as it was until the next message sets it.
    /// </summary>
    public void HideText()
    {
        _text.text = "";
    }
}
