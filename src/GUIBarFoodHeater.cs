/*
 * Drives the window for a bar food heater and the stove that heats it. Init must run before the
 * window is shown, because Refresh reads the stove and heater every frame. Those reads toggle the
 * start-fire, add-fuel and take buttons and update the fire stats, firewood and portion counts,
 * and heating progress. Items dropped on the two slots reach OnItemAdded: fuel becomes firewood by
 * burn value, and heatable food becomes portions of a single kind. Gamepad handlers are subscribed
 * on Open and removed on Close, and hovering the mouse over the stove opens its door.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GUIBarFoodHeater : GUIWindow, IItemReceiver, IControllerNavigationWindow
{
    [SerializeField]
    private Button m_StartFireButton;
    [SerializeField]
    private Button m_AddFuelButton;
    [SerializeField]
    private TextMeshProUGUI m_FireStats;
    [SerializeField]
    private TextMeshProUGUI m_FirewoodLeft;

    [SerializeField]
    private GUIItemSlot m_FoodSlot;
    [SerializeField]
    private GUIItemSlot m_FirewoodSlot;


    [SerializeField]
    private TextMeshProUGUI m_ProductName;
    [SerializeField]
    private Image m_ProductIcon;
    [SerializeField]
    private TextMeshProUGUI m_PortionCount;
    [SerializeField]
    private GameObject m_TakeButton;

    [SerializeField]
    private Image m_ProgressFill;
    [SerializeField]
    private Text m_ProgressValue;
    [SerializeField]
    private Color m_cCold;
    [SerializeField]
    private Color m_cHot;

    private BarFoodHeater m_Heater;
    private Stove m_Stove;


    void Update()
    {
        Refresh();
        CheckForHoveredFields();

        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
            Close();
    }

    public void Init(BarFoodHeater heater)
    {
        m_Heater = heater;
        m_Stove = heater.GetStove();
        // Both slots report drops to this object, which is how OnItemAdded receives them.
        m_FoodSlot.Receiver = m_FirewoodSlot.Receiver = gameObject;
    }

    public override void Open()
    {
        base.Open();

        GUIManager.Instance.Inventory.HideSleepButton();

        // Gamepad navigation moves to this window's nl, and the inventory's own navigation is
        // switched off after a delay.
        nl.OnActivated();

        ControllerSupport.Instance.OnDownActionEvent += OnGamepadDown;
        ControllerSupport.Instance.OnUpActionEvent += OnGamepadUp;
        ControllerSupport.Instance.OnConfirmActionEvent += OnGamepadConfirm;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;

        GUIManager.Instance.Inventory.NavTarget = nl;
        GUIManager.Instance.Inventory.GetComponent<ControllerNavigation>().OnDeactivateDelayed();
    }

    public override void Close()
    {
        base.Close();

        // The heater is told the window closed even when the window is torn down; nl may already
        // be gone, hence the check.
        if (m_Heater != null)
            m_Heater.OnUIClosed();

        if (nl)
            nl.OnDeactivated();

        // remove gamepad listeners
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnDownActionEvent -= OnGamepadDown;
            ControllerSupport.Instance.OnUpActionEvent -= OnGamepadUp;
            ControllerSupport.Instance.OnConfirmActionEvent -= OnGamepadConfirm;
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        // Button visibility follows the stove's state each frame.
        m_StartFireButton.gameObject.SetActive(m_Stove.CanStart());
        m_AddFuelButton.gameObject.SetActive(m_Stove.CanAddFuel());

        m_FireStats.text = m_Stove.GetBurnStats();
        m_FirewoodLeft.text = "" + m_Heater.GetFirewoodLeft();
        m_PortionCount.text = "" + m_Heater.GetPortionCount();
        m_TakeButton.SetActive(m_Heater.CanTakePortion());

        if (!m_Heater.IsEmpty())
        {
            m_ProductIcon.enabled = true;
            m_ProductIcon.sprite = m_Heater.GetHeatedFood().Icon;
            m_ProductName.enabled = true;
            m_ProductName.text = m_Heater.GetHeatedFood().NameLocalized;
        }
        else
        {
            m_ProductName.enabled = m_ProductIcon.enabled = false;
        }

        m_ProgressFill.fillAmount = m_Heater.GetProgress();
        // For progress 0.456 the bar fills to 0.456 and the text reads "45%", because the cast
        // truncates.
        m_ProgressValue.text = "" + (int)(m_Heater.GetProgress() * 100) + "%";
        m_ProgressFill.color = m_ProgressValue.color = m_Heater.IsHotEnough() ? m_cHot : m_cCold;
    }

    public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
    {
        // Firewood path: burn value times amount is added, so BurnValue 2 with fAmount 3 adds 6
        // and removes 3 items. This is the only path that returns true.
        if (slotDroppedOn == m_FirewoodSlot)
        {
            if (item.ItemData.BurnValue > 0)
            {
                m_Heater.AddFirewood(item.ItemData.BurnValue * fAmount);
                sourceContainer.RemoveItem(item, (int)fAmount, false);
                return true;
            }
        }
        else if (slotDroppedOn == m_FoodSlot)
        {
            // Food path: the item needs a heated version, the heater needs room, and the heater
            // must be empty or already hold this same item data. Otherwise a line is spoken and
            // nothing is removed; this path always returns false.
            if (item.ItemData.HeatedVersion != null)
            {
                if (m_Heater.CanAddPortion())
                {
                    if (m_Heater.IsEmpty() || m_Heater.GetHeatedFood() == item.ItemData)
                    {
                        m_Heater.AddPortion(item.ItemData);
                        // Adds one portion and removes one item from the source.
                        sourceContainer.RemoveItem(item, 1, false);
                    }
                    else
                        Player.Instance.SpeakAbility.Speak("Bar_HeaterNoMixing");
                }
                else
                    Player.Instance.SpeakAbility.Speak("Bar_HeaterFull");
            }
            else
                Player.Instance.SpeakAbility.Speak("Bar_CannotHeatThis");
        }
        return false;
    }

    public bool CanAddItem(ItemContainer sourceContainer)
    {
        return true;
    }

    public void OnTake()
    {
        m_Heater.TransferFoodToPlayer();
        // The take button is updated from the new portion count before the full Refresh.
        m_TakeButton.SetActive(m_Heater.GetPortionCount() > 0);
        Refresh();
        GUIManager.Instance.Inventory.Refresh();
    }

    public void OnStartFire()
    {
        if (!m_Stove.TryToStartFire())
        {
            // Random.Range with ints excludes the maximum, so with 3 failure lines it picks
            // StoveFail_1 to StoveFail_3.
            int iAmount = LocalizedTexts.GetCount("StoveFail_");
            Player.Instance.GetComponent<SpeakAbility>().SpeakLocalized(
                LocalizedTexts.Get("StoveFail_" + UnityEngine.Random.Range(1, iAmount + 1)), 3);
        }
        else
        {
            if (ControllerSupport.Instance.IsActive())
            {
                // Refresh first so the add-fuel button is already active when it is selected.
                Refresh();
                nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
            }
        }
    }

    public void OnAddFuel()
    {
        // Moves one unit from the heater to the stove, and only while firewood left is above zero.
        if (m_Heater.GetFirewoodLeft() > 0.0f)
        {
            m_Stove.AddFuel(1);
            m_Heater.RemoveFirewood(1);
        }
    }

    [SerializeField] private ControllerNavigation nl;

    // Open/close stove door with mouse hover on/off
    private void CheckForHoveredFields()
    {

        // Re-evaluated every frame, with or without a gamepad: the door is open while any UI hit
        // under the mouse is named "Stove", and closed otherwise.
        bool bHovered = false;
        PointerEventData pointer = new PointerEventData(EventSystem.current) { pointerId = -1 };
        pointer.position = Input.mousePosition;
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycastResults);

        for (int i = 0; i < raycastResults.Count; i++)
        {
            if (raycastResults[i].gameObject.name == "Stove")
            {
                bHovered = true;
            }
        }

        m_Stove.SetMainDoorOpen(bHovered);
    }

    private void SelectProperStartButton()
    {
        // Prefers the start-fire button, then add-fuel; if neither is visible, nothing is
        // selected.
        if (m_StartFireButton.gameObject.activeSelf)
            nl.Select(m_StartFireButton.GetComponent<ControllerNavigationElement>());
        else if (m_AddFuelButton.gameObject.activeSelf)
            nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
    }

    private void OnGamepadDown()
    {
        ControllerNavigationElement elementSelected = nl.GetSelectedElement();

        if (elementSelected == null)
            return;

        GameObject go = elementSelected.gameObject;

        // Down moves from either fire button to the take button, but only while the take button is
        // visible.
        if (go == m_AddFuelButton.gameObject || go == m_StartFireButton.gameObject)
        {
            if (m_TakeButton.activeSelf)
            {
                nl.Select(m_TakeButton.GetComponent<ControllerNavigationElement>());
            }
        }
    }

    private void OnGamepadUp()
    {
        ControllerNavigationElement elementSelected = nl.GetSelectedElement();

        if (elementSelected == null)
            return;

        // Up from the take button goes to start-fire if visible, otherwise to add-fuel.
        if (elementSelected.gameObject == m_TakeButton.gameObject)
        {
            if (m_StartFireButton.gameObject.activeSelf)
            {
                nl.Select(m_StartFireButton.GetComponent<ControllerNavigationElement>());
                return;
            }

            if (m_AddFuelButton.gameObject.activeSelf)
            {
                nl.Select(m_AddFuelButton.GetComponent<ControllerNavigationElement>());
                return;
            }
        }
    }

    private void OnGamepadConfirm()
    {
        // Confirm takes a portion whatever element is selected, unless the context menu or amount
        // slider is open.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            OnTake();
        }
    }

    private void OnGamepadCancel()
    {
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

    public bool OnBackAction()
    {
        return false;
    }

    public void OnActivated()
    {
        if (ControllerSupport.Instance.IsActive())
        {
            SelectProperStartButton();
        }
    }

    public void OnDeactivated()
    {
        if (nl)
        {
            // Guarded because nl may already be destroyed.
            nl.ClearAllSelections();
        }
    }

    public void OnReactivated()
    {
        // Reactivation repeats the activation selection.
        OnActivated();
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        Item item = sourceSlot.Item;

        // Burn value is checked first, so an item that both burns and is food goes to the firewood
        // slot; any other item gets null.
        if (item.ItemData.BurnValue > 0)
        {
            return m_FirewoodSlot;
        }
        else if (item.ItemData.ConsumableType == ConsumableType.Food)
        {
            return m_FoodSlot;
        }

        return null;
    }
}
