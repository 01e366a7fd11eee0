/*
 * Shows a customer order tray: one row per ordered item with its icon, name, price and ready mark,
 * plus the tip and a total that includes the tip. The player fills the order by dropping inventory
 * items onto the tray slot. OnItemAdded checks each item with the tray, puts accepted ones on,
 * removes them from the inventory and marks their row ready. Serving or cancelling tells the tray,
 * then closes both this window and the inventory, while Escape or the EQ action only closes the
 * window.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     GUI for showing the ordering entries of customers
/// </summary>
public class GUIBarOrderTray
    : GUIWindow, IReloadLanguageListener, IItemReceiver, IControllerNavigationWindow
{
    [SerializeField] private RectTransform[] m_Entries;

    public BarOrderTray Tray { get { return m_Tray; } }
    private BarOrderTray m_Tray;

    [SerializeField] private Text m_TotalName;
    [SerializeField] private Text m_TotalValue;

    [SerializeField] private Text m_TipName;
    [SerializeField] private Text m_TipValue;

    [SerializeField] private GUIItemSlot m_OnTraySlot;


    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) ||
            SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }

        if (ControllerSupport.Instance.IsActive())
        {
            // The gamepad X button cancels the order, unlike Escape, which closes the window
            // without telling the tray.
            if (ControllerSupport.Instance.IsButtonUp(ControllerSupport.Button.Gamepad_X))
            {
                OnCancel();
            }
        }
    }

    public void ReloadLanguage()
    {
        m_TotalName.text = LocalizedTexts.Get("Bar_TotalOrderName");
        m_TipName.text = LocalizedTexts.Get("Bar_TipName");
    }

    public override void Open()
    {
        base.Open();

        ControllerSupport.Instance.OnConfirmActionEvent += OnServe;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;

        GUIManager.Instance.Inventory.NavTarget = nl;
    }

    public override void Close()
    {
        base.Close();

        if (nl)
        {
            nl.OnDeactivated();
        }

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnConfirmActionEvent -= OnServe;
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public void Init(BarOrderTray tray)
    {
        m_Tray = tray;

        for (int i = 0; i < m_Entries.Length; i++)
        {
            // All rows are hidden first so that rows from a previously shown tray do not stay
            // visible; the tray's order count must not exceed the number of rows.
            m_Entries[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < tray.OrderCount; i++)
        {
            SetEntry(i, tray.GetOrderEntry(i), tray.IsOrderEntryReady(i));
        }

        m_TipValue.text = "" + tray.TipOrderValue;
        // The shown total includes the tip: an order worth 40 with a tip of 5 shows 45.
        m_TotalValue.text = "" + (tray.TotalOrderValue + tray.TipOrderValue);

        m_OnTraySlot.Receiver = gameObject;

        ReloadLanguage();
    }

    private void OnGamepadCancel()
    {
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened &&
            !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

    private void SetEntry(int idx, ItemData data, bool bReady)
    {
        RectTransform entry = m_Entries[idx];
        entry.gameObject.SetActive(true);

        // A heated variant's icon is used when one exists, and the name key drops the "_Heated"
        // suffix, so a heated item and its plain form share one name.
        entry.Find("Icon").GetComponent<Image>().sprite =
            data.HeatedVersion != null ? data.HeatedVersion.Icon : data.Icon;

        entry.Find("Name").GetComponent<Text>().text =
            LocalizedTexts.Get(data.name.Replace("_Heated", ""));

        entry.Find("Value").GetComponent<Text>().text = "" + data.Price;
        entry.Find("Ready").GetComponent<Image>().enabled = bReady;
    }

    public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
    {
        if (slotDroppedOn == m_OnTraySlot)
        {
            ItemData data = item.ItemData;

            if (m_Tray.CanApply(data))
            {
                // PutOn returns the row index of the order entry this item fills, and SetEntry
                // below marks that row ready.
                int idx = m_Tray.PutOn(data);

                ConsumableItem consumable = item.GetComponent<ConsumableItem>();

                if (consumable != null)
                {
                    consumable.OnEmptied();
                }

                MaturingItem maturing = item.GetComponent<MaturingItem>();

                if (maturing != null)
                {
                    maturing.OnEmptied();
                }

                // One unit is removed from the inventory, and only non-stackable items also have
                // their object destroyed.
                Player.Instance.Inventory.RemoveItem(data, 1);

                if (!data.IsStackable)
                {
                    Destroy(item.gameObject);
                }

                SetEntry(idx, data, true);
                GUIManager.Instance.Inventory.Refresh();
            }
            else
            {
                // When the tray's CheckForHeatedVersion is true for a rejected item, the player
                // speaks the not-heated line; otherwise the player speaks the not-part-of-order
                // line.
                if (m_Tray.CheckForHeatedVersion(data))
                {
                    Player.Instance.SpeakAbility.Speak("Bar_NotHeated");
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak("Bar_NotPartOfOrder");
                }
            }
        }

        // Returns false in every case, including after an item is put on the tray.
        return false;
    }

    public bool CanAddItem(ItemContainer sourceContainer)
    {
        return true;
    }

    public void OnServe()
    {
        m_Tray.OnServed();
        Close();
        GUIManager.Instance.Inventory.Close();
    }

    public void OnCancel()
    {
        m_Tray.OnCanceled();
        Close();
        GUIManager.Instance.Inventory.Close();
    }

    public bool OnBackAction()
    {
        return false;
    }

    public void OnActivated()
    {

    }

    public void OnDeactivated()
    {

    }

    public void OnReactivated()
    {

    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        // Gamepad transfers target the tray slot only for items the tray accepts and get null
        // otherwise.
        return m_Tray.CanApply(sourceSlot.Item.ItemData) ? m_OnTraySlot : null;
    }
}
