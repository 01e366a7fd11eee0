/*
 * Exposes a UI switch and lets callers recolor its text label.
 */
using UnityEngine;
using Michsky.UI.Dark;
using TMPro;

public class LegendLabel : MonoBehaviour
{
    [SerializeField] private SwitchManager _switchManager;
    [SerializeField] private TextMeshProUGUI _label;

    public SwitchManager GetSwitchManager { get => _switchManager; }
    public void SetLabelColor(Color c)
    {
        _label.color = c;
    }
}
