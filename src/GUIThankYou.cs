/*
 * Shows the end-of-demo window. On each enable it refreshes the localized texts and shows the
 * free-roam button only when the version data enables it. Both actions run their optional callback
 * and then close the window.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIThankYou : GUIWindow
{
    private const string _thankYouCode = "DemoFinishMsg";
    private const string _hintCode = "Hint_PressSpaceToQuit";

    [SerializeField] private TextMeshProUGUI _thankYouText;
    [SerializeField] private TextMeshProUGUI _hintText;
    [SerializeField] private GameObject m_FreeRoamButton;

    #region Public properties

    public Action OnFreeRoamEvent { get; set; }
    public Action OnReturnToMainMenu { get; set; }

    #endregion

    private void OnEnable()
    {
        _thankYouText.text = LocalizedTexts.Get(_thankYouCode);
        _hintText.text = LocalizedTexts.Get(_hintCode);

        m_FreeRoamButton.SetActive( Version.Instance.GetVersionData.EnableFreeRoam );
    }

    public void ReturnToMainMenu()
    {
        OnReturnToMainMenu?.Invoke();
        Close();
    }

    public void FreeRoam()
    {
        OnFreeRoamEvent?.Invoke();
        Close();
    }

    public override void Open()
    {
        base.Open();

        nl.OnActivated();
    }
}
