/*
 * Drives two UI fill images, each clamped to 0–1, so 1.4 shows as full.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiBar : MonoBehaviour {
    [SerializeField] Image fulfilment;
    [SerializeField] Image _additionalBar;
    public void UpdateValue(float value) {
        fulfilment.fillAmount = Mathf.Clamp01(value);
    }
    public void UpdateAdditionalBar(float value) {
        _additionalBar.fillAmount = Mathf.Clamp01(value);
    }
}
