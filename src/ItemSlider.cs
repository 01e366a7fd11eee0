/*
 * Connects the item grabber to the shared amount slider window. The constructor subscribes to the
 * slider's confirm and cancel events and to the shop window's close event, and ShowAmountSlider
 * opens the window while blanking the grabber's icon and text. On confirm, the chosen value is
 * written into the grabber and the grabber's current mode finishes the transfer; the window then
 * closes and the grabber is cleared. On cancel or shop close, only the closing and clearing
 * happen.
 */
using System;
using UnityEngine.UI;
using TMPro;

public class ItemSlider
{
    private GUIItemGrabber _guiItemGrabber;
    private GUIAmountSlider m_AmountSlider;//Gui item slider
    private Image _icon;
    private TextMeshProUGUI _text;

    public ItemSlider(GUIItemGrabber guiItemGrabber, Image icon, TextMeshProUGUI text)
    {
        _guiItemGrabber = guiItemGrabber;
        _icon = icon;
        _text = text;
        m_AmountSlider = GUIManager.Instance.GUIAmountSlider;
        m_AmountSlider.OnConfirmEvent += delegate
        {
            OnConfirmAmountSlider();
        };
        m_AmountSlider.OnCancelEvent += delegate
        {
            OnCancelAmountSlider();
        };

        //Cancel the amount slider when the shop gets closed
        // Closing the shop cancels any pending amount choice so a purchase cannot be confirmed
        // after the shop is gone.
        GUIManager.Instance.Shop.OnCloseEvent += delegate
        {
            OnCancelAmountSlider();
        };
    }

    public void ShowAmountSlider(int iMin, int iMax, ItemData itemData, int cost, GUIContainerWindow sourceContainer)
    {
        GUIManager.Instance.OpenAmountSlider(iMin, iMax, itemData, cost, sourceContainer);
        // The grabber's icon and count text are blanked while the amount is being chosen.
        _icon.enabled = false;
        _text.text = "";
    }

    private void HideAmountSlider()
    {
        GUIManager.Instance.CloseAmountSlider();
    }

    private void OnConfirmAmountSlider()
    {
        // The value must be stored before OnConfirmSlider reads it through GetDuplicates. Clear
        // comes last because the mode still reads the item and source window from the grabber.
        _guiItemGrabber.SetDuplicates = GUIManager.Instance.GUIAmountSlider.GetValue();
        _guiItemGrabber.GetCurrentMode.OnConfirmSlider();
        HideAmountSlider();
        _guiItemGrabber.Clear();
    }

    private void OnCancelAmountSlider()
    {
        HideAmountSlider();
        // Cancelling only discards the grab: the modes here move items only on confirm, so nothing
        // has left the source yet.
        _guiItemGrabber.Clear();
    }

    public bool IsAmountSliderOpened()
    {
        return m_AmountSlider.IsOpened;
    }
}
