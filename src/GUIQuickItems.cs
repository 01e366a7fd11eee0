/*
 * Drives the quick-item bar from a gamepad. While the controller is active and no window is open,
 * D-pad left and right move the selected slot and D-pad up uses it. Controller activation events
 * turn the component and its slot selection on and off. Window open and close events hide and show
 * the bar, and Refresh rebuilds every slot from the inventory's quick-bar data. Selection and use
 * share m_iCurrentSlotID, so Use acts on the slot last selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GUIQuickItems : MonoBehaviour
{
    [SerializeField]
    private GUIQuickItemSlot[] m_Slots;

    [SerializeField]
    private GameObject m_Main;

    public static GUIQuickItems Instance;
    
    private int m_iCurrentSlotID = 0;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // Update runs only while a gamepad is active; the activation events below keep this in
        // step afterwards.
        enabled = ControllerSupport.Instance.IsActive();

        ControllerSupport.Instance.OnActivatedEvent += OnGamepadInUse;
        ControllerSupport.Instance.OnDeactivatedEvent += OnKeyboardInUse;

        GUIManager.Instance.OnAnyWindowOpenEvent += RefreshVisibility;
        GUIManager.Instance.OnAnyWindowCloseEvent += RefreshVisibility;

        // Restores the highlight on the stored slot when a gamepad is already active at start.
        if (enabled)
            OnGamepadInUse();
    }

    void Update()
    {
        if (!GUIManager.Instance.IsAnyWindowOpened && ControllerSupport.Instance.IsActive())
        {
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Left))
            {
                // Left moves to the next higher slot index and right moves to the lower one.
                ChangeSelection(1);
            }
            else if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Right))
            {
                ChangeSelection(-1);
            }
            else if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Up))
            {
                Use();
            }
        }
    }
    
    private void OnDestroy()
    {
        ControllerSupport.Instance.OnActivatedEvent -= OnGamepadInUse;
        ControllerSupport.Instance.OnDeactivatedEvent -= OnKeyboardInUse;
        
        GUIManager.Instance.OnAnyWindowOpenEvent -= RefreshVisibility;
        GUIManager.Instance.OnAnyWindowCloseEvent -= RefreshVisibility;
    }

    void OnGamepadInUse()
    {
        enabled = true;
        Select(m_iCurrentSlotID);
    }

    void OnKeyboardInUse()
    {
        enabled = false;
        ClearSelection();
    }

    private void RefreshVisibility()
    {
        m_Main.SetActive(!GUIManager.Instance.IsAnyWindowOpened);
    }

    private void Show(bool b)
    {
        m_Main.SetActive(b);
    }

    private void ChangeSelection(int iDir)
    {
        // Input is ignored while the player's current activity claims the D-pad.
        if(Player.Instance.CurrentActivity != null && Player.Instance.CurrentActivity.LocksControllerDPad())
            return;

        m_iCurrentSlotID += iDir;

        // Wraps in both directions: with four slots, 3 + 1 gives 0 and 0 - 1 gives 3.
        if (m_iCurrentSlotID < 0)
            m_iCurrentSlotID = m_Slots.Length - 1;
        else if (m_iCurrentSlotID >= m_Slots.Length)
            m_iCurrentSlotID = 0;

        Select(m_iCurrentSlotID);
    }

    private void Use()
    {
        Player.Instance.Inventory.UseQuickItem(m_iCurrentSlotID);
    }

    public void Refresh()
    {
        GUIInventory inv = GUIManager.Instance.Inventory;
        Inventory playerInv = Player.Instance.Inventory;
        for (int i = 0; i < m_Slots.Length; ++i)
        {
            ItemData data = inv.GetQuickBarItemData(i);
            m_Slots[i].SetItemData(data, false);
            // Replaces the availability set by SetItemData. An item counts as available if it is
            // equipped or has at least one copy in the backpack.
            m_Slots[i].SetItemAvailable(playerInv.IsItemEquipped(data) || playerInv.GetNumberOfItemsInBackpack(data) > 0);
        }
    }

    private void Select(int iSlotID)
    {
        m_iCurrentSlotID = iSlotID;
        m_Slots[m_iCurrentSlotID].Select();
    }

    private void ClearSelection()
    {
        for (int i = 0; i < m_Slots.Length; ++i)
        {
            m_Slots[i].ClearSelection();
        }
        // Also clears the EventSystem selection, so no UI element stays highlighted after
        // switching to keyboard.
        EventSystem.current.SetSelectedGameObject(null);
    }
}
