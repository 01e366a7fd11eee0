/*
 * Keeps a TextMeshPro label set to the localized text for its code. It re-reads the text on enable
 * and whenever LocalizedTexts tells its listeners the language changed.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextCodeToLabel : MonoBehaviour, IReloadLanguageListener
{
    [SerializeField]
    private string _textCode;

    private TextMeshProUGUI tmPro;

    public string SetTextCode
    {
        set
        {
            this._textCode = value;
        }
    }

    public string GetTextCode
    {
        get
        {
            return this._textCode;
        }
    }

    private void Awake()
    {
        this.tmPro = base.GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        LocalizedTexts.RegisterListener(this);
        this.ReloadLanguage();
    }

    private void OnDisable()
    {
        // Unregistering on disable means hidden labels are refreshed by OnEnable instead.
        LocalizedTexts.UnregisterListener(this);
    }

    public void ReloadLanguage()
    {
        // Fetches the component again when the cached reference is null.
        if (this.tmPro == null)
        {
            this.tmPro = base.GetComponent<TextMeshProUGUI>();
        }
        this.tmPro.text = LocalizedTexts.Get(this._textCode);
    }
}
