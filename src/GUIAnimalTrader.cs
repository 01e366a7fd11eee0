/*
 * Runs the livestock trade window for an AnimalShop. Init stores the shop and the player
 * inventory, then opens the window. Open fills a container with one slot per sale animal and per
 * sale cage, and Update keeps a detail panel in step with whichever slot is hovered or
 * gamepad-selected. Each slot holds an inactive, non-saved copy of a shop trade item; the copies
 * are tracked in m_TempLTIs and destroyed on Close. The inventory's first option button switches
 * between plain inventory view (ShowEQ) and the sale list (ShowAnimalsForSale), and the sale slots
 * are linked into the inventory only while the list is shown.
 */
using Michsky.UI.Dark;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIAnimalTrader : GUIWindow, IControllerNavigationWindow
{
    [SerializeField]
    private GameObject m_Hint;
    [SerializeField]
    private GUIContainerWindow m_AnimalsForSaleContainer;

    [SerializeField]
    private GameObject m_AnimalInfo;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_AnimalName;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_AnimalDesc;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_AnimalWeight;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_AnimalWeightPercent;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_AnimalDirt;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_AnimalDirtPercent;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_AnimalPrice;


    private AnimalShop m_AnimalShop;
    /// <summary>
    /// Recomputed every frame while the sale list is visible. It can point at a slot in another
    /// window, such as the player inventory, which is why RefreshAnimalInfo checks IsMySlot.
    /// </summary>
    protected GUIItemSlot m_HoveredSlot;
    private GUIInventory m_PlayerInventory;
    private List<LivestockTradeItem> m_TempLTIs = new List<LivestockTradeItem>();     // this temporary tradeItems are used in the AnimalShop. We make temporary copies of the LTIs and destroy them on UI closed
    /// <summary>
    /// A new list is built on every fill, and the inventory holds a reference to whichever list was
    /// last linked, so any refill must be followed by a relink.
    /// </summary>
    public List<GUIItemSlot> GUIItemSlots { get; protected set; }

    void Update()
    {
        // Runs every frame before the close check, so the window is refreshed even on the frame it
        // closes.
        Refresh();

        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
            Close();

        // Hover tracking and the detail panel update only while the sale list is visible.
        if (m_AnimalsForSaleContainer.gameObject.activeSelf)
        {
            CheckForHoveredGuiItemSlot();

            RefreshAnimalInfo();
        }
    }

    public override void Open()
    {
        base.Open();

        // ShowEQ runs before the container is filled, so the window always opens in inventory view
        // with option button 0 set to show the sale list.
        Refresh();

        GUIManager.Instance.Inventory.HideSleepButton();

        ShowEQ();
        GUIManager.Instance.Shop.ShowEQ();

        // Needs m_AnimalShop, so Open only works after Init has set it.
        FillAnimalsContainer();
        m_AnimalInfo.SetActive(false);
        m_Hint.SetActive(false);


        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();

        // Guarded because the controller singleton may already be destroyed when Close runs, for
        // example during teardown.
        if (ControllerSupport.Instance)
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;

        if (m_AnimalShop != null)
        {
            // The shop is notified before the copies are destroyed. A copy sold through
            // OnAnimalBoughtFromPlayer was already taken out of m_TempLTIs, so it is not destroyed
            // here.
            m_AnimalShop.OnUIClosed();
            foreach (LivestockTradeItem lti in m_TempLTIs)
            {
                GameObject.Destroy(lti.gameObject);
            }
            m_TempLTIs.Clear();
        }
    }

    public override void Refresh()
    {
        base.Refresh();
    }

    /// <summary>
    /// Entry point for showing the window: Open and FillAnimalsContainer depend on both fields set
    /// here.
    /// </summary>
    public void Init(AnimalShop animalShop)
    {
        m_AnimalShop = animalShop;
        m_PlayerInventory = GUIManager.Instance.Inventory;
        Open();
    }

    public void ShowAnimalsForSale()
    {
        m_AnimalsForSaleContainer.gameObject.SetActive(true);
        GUIManager.Instance.Inventory.SetMainVisibility(false);

        if (GUIManager.Instance.GUICart.IsOpened)
            GUIManager.Instance.GUICart.Close();


        // Makes the sale slots the inventory's external slots and rebinds option button 0 to
        // ShowEQ, so the same button toggles back.
        m_PlayerInventory.LinkExternalItemSlots(GUIItemSlots);
        m_PlayerInventory.SetOptionButton(0, true, "Sawmill_ShowEQ", ShowEQ);
        m_Hint.SetActive(true);
        GUIManager.Instance.Inventory.HideSleepButton();
    }

    public void ShowEQ()
    {
        GUIManager.Instance.Inventory.SetMainVisibility(true);

        if (GUIManager.Instance.GUICart.IsOpened)
            GUIManager.Instance.GUICart.Close();

        // Reverses ShowAnimalsForSale: unlinks the sale slots and rebinds the button to show them
        // again.
        m_PlayerInventory.LinkExternalItemSlots(null);
        m_PlayerInventory.SetOptionButton(0, true, "AnimalTrader_SellAnimals", ShowAnimalsForSale);
        m_AnimalsForSaleContainer.gameObject.SetActive(false);
        m_Hint.SetActive(false);
        GUIManager.Instance.Inventory.HideSleepButton();
    }

    void FillAnimalsContainer()
    {
        // Old slot objects are destroyed along with the container's children, so any previously
        // linked list now refers to removed slots.
        GUIItemSlots = new List<GUIItemSlot>();
        Utils.DestroyChildrenOf(m_AnimalsForSaleContainer.Content);

        ///////// We have to make temporary items because livestockTradeItem is a disabled gameObject/prefab and GUIItemSlot will enable the items on Init - this does not work

        // add animals
        for (int aIndex = 0; aIndex < m_AnimalShop.GetAnimalsForSaleCount(); aIndex++)
        {
            // The slot ID is the animal's index in the shop's sale list, and RefreshAnimalInfo
            // feeds it back into GetAnimalForSale. Animals with no trade item get no slot: with
            // three animals where index 1 has none, the slots carry IDs 0 and 2.
            AIAnimal2_0 animal = m_AnimalShop.GetAnimalForSale(aIndex);
            LivestockTradeItem lti = m_AnimalShop.GetLivestockItemFromAnimal(animal);

            if (lti != null)
            {
                GUIItemSlot itemSlot = GameObject.Instantiate(m_AnimalsForSaleContainer.GUIItemSlotPrefab, m_AnimalsForSaleContainer.Content);
                itemSlot.ID = aIndex;
                LivestockTradeItem copy = GameObject.Instantiate(lti);
                // The copy sits at the origin, stays disabled and is excluded from saving. It
                // lives only as long as this window, because Close destroys everything in
                // m_TempLTIs.
                copy.transform.position = Vector3.zero;
                copy.gameObject.SetActive(false);
                copy.IgnoreSave = true;
                copy.name = "TEMP_" + aIndex;
                m_TempLTIs.Add(copy);
                itemSlot.Initialize(copy);
                GUIItemSlots.Add(itemSlot);
            }
        }

        // add cages
        for (int cIndex = 0; cIndex < m_AnimalShop.GetCagesForSaleCount(); cIndex++)
        {
            // Cage slot IDs are cage indices, so they overlap with animal IDs; the CAGE_ name set
            // below is what tells them apart.
            AnimalCage ac = m_AnimalShop.GetCageForSale(cIndex);
            // As in the animal loop, a cage whose spawn prefab has no trade item is skipped, so
            // IDs can have gaps.
            LivestockTradeItem lti = m_AnimalShop.GetLivestockItemFromAnimal(ac.SpawnPrefab.GetComponent<AIAnimal2_0>());
            if (lti == null)
                continue;
            GUIItemSlot itemSlot = GameObject.Instantiate(m_AnimalsForSaleContainer.GUIItemSlotPrefab, m_AnimalsForSaleContainer.Content);
            itemSlot.ID = cIndex;
            LivestockTradeItem copy = GameObject.Instantiate(lti);
            copy.transform.position = Vector3.zero;
            copy.gameObject.SetActive(false);
            copy.IgnoreSave = true;
            copy.name = "CAGE_" + cIndex;
            m_TempLTIs.Add(copy);
            itemSlot.Initialize(copy);
            GUIItemSlots.Add(itemSlot);
            // Only cage slots are renamed; RefreshAnimalInfo looks for this prefix to decide
            // whether the ID indexes cages or animals.
            itemSlot.name = copy.name;
        }

        // Runs once all slots exist, so gamepad navigation covers both animals and cages.
        ControllerSupport.MakeListControllerFriendly(GUIItemSlots);
    }

    public bool CanAddItem(ItemContainer sourceContainer)
    {
        // Accepts from any source; this window adds no restriction of its own.
        return true;
    }

    protected void CheckForHoveredGuiItemSlot()
    {
        // Cleared first, so when nothing is found the slot stays null and RefreshAnimalInfo hides
        // the panel.
        m_HoveredSlot = null;

        // With a gamepad the EventSystem's current selection counts as hovered; otherwise the UI
        // under the mouse is raycast.
        if (ControllerSupport.Instance.IsActive())
        {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                GUIItemSlot slot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();

                if (slot)
                {
                    m_HoveredSlot = slot;
                    return;
                }
            }
        }
        else
        {
            // Uses the mouse pointer id at the current mouse position; the first raycast hit in
            // the returned order that carries a GUIItemSlot wins.
            PointerEventData pointer = new PointerEventData(EventSystem.current) { pointerId = -1 };
            pointer.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);

            for (int i = 0; i < raycastResults.Count; i++)
            {
                GUIItemSlot slot = raycastResults[i].gameObject.GetComponent<GUIItemSlot>();
                if (slot)
                {
                    m_HoveredSlot = slot;
                    return;
                }
            }
        }
    }

    void RefreshAnimalInfo()
    {
        if (m_HoveredSlot == null || m_HoveredSlot.IsEmpty)
        {
            m_AnimalInfo.SetActive(false);
            return;
        }

        // A slot from another window leaves the panel untouched, so it keeps showing whatever it
        // showed before.
        if (!IsMySlot(m_HoveredSlot))
            return;

        m_AnimalInfo.SetActive(true);

        // Cage path: no dirt value is read here, af stays 0, and the dirt text shows 100 in white.
        if (m_HoveredSlot.name.Contains("CAGE_"))
        {
            AnimalCage ac = m_AnimalShop.GetCageForSale(m_HoveredSlot.ID);
            m_AnimalName.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name);

            if (LocalizedTexts.Has(m_HoveredSlot.Item.ItemData.name + "_desc"))
                m_AnimalDesc.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name + "_desc");
            else
                m_AnimalDesc.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name.Replace("Livestock","") + "_desc");

            // The text is rounded up but the colour tests the raw value. Fatness 24.3 shows "25"
            // in red, and 25.6 shows "26" in white.
            m_AnimalWeight.text = "" + Mathf.CeilToInt(ac.GetFatness);
            m_AnimalWeight.color = m_AnimalWeightPercent.color = ac.GetFatness > 25 ? Color.white : Color.red;

            float af = 0;
            m_AnimalDirt.text = "" + (100 - Mathf.CeilToInt(af));
            m_AnimalDirt.color = m_AnimalDirtPercent.color = (af < 75) ? Color.white : Color.red;

            m_AnimalPrice.text = "" + GetSellPriceForCage(ac, m_HoveredSlot.Item.ItemData);

            return;
        }

        // Not a cage slot, so the ID indexes the shop's animal list.
        AIAnimal2_0 animal = m_AnimalShop.GetAnimalForSale(m_HoveredSlot.ID);

        // A personal name takes priority. Otherwise the item name is looked up, and if it has no
        // text, the same key with "Livestock" removed is used; the description uses the same
        // fallback.
        if (string.IsNullOrEmpty(animal.GetPersonalName))
        {
            if (LocalizedTexts.Has(m_HoveredSlot.Item.ItemData.name))
                m_AnimalName.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name);
            else
                m_AnimalName.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name.Replace("Livestock", ""));
        }
        else
        {
            m_AnimalName.text = animal.GetPersonalName;

        }
        if (LocalizedTexts.Has(m_HoveredSlot.Item.ItemData.name + "_desc"))
            m_AnimalDesc.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name + "_desc");
        else
            m_AnimalDesc.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name.Replace("Livestock","") + "_desc");

        AIHealth hlth = animal.GetComponent<AIHealth>();
        m_AnimalWeight.text = "" + Mathf.CeilToInt(hlth.GetFatness);
        m_AnimalWeight.color = m_AnimalWeightPercent.color = hlth.GetFatness > 25 ? Color.white : Color.red;

        // Shown as 100 minus dirt rounded up: dirt 30.2 shows 69 in white, and dirt 75 shows 25 in
        // red.
        m_AnimalDirt.text = "" + (100 - Mathf.CeilToInt(animal.Dirt));
        m_AnimalDirt.color = m_AnimalDirtPercent.color = (animal.Dirt < 75) ? Color.white : Color.red;

        m_AnimalPrice.text = "" + GetSellPriceForAnimal(animal, m_HoveredSlot.Item.ItemData);



    }

    /// <summary>
    /// Both price helpers only forward to the shop, so they need Init to have run.
    /// </summary>
    public int GetSellPriceForAnimal(AIAnimal2_0 animal, ItemData itemData)
    {
        return m_AnimalShop.GetSellPriceForAnimal(animal, itemData);
    }

    public int GetSellPriceForCage(AnimalCage ac, ItemData itemData)
    {
        return m_AnimalShop.GetSellPriceForCage(ac, itemData);
    }

    private bool IsMySlot(GUIItemSlot slot)
    {
        // GetComponentInParent also checks the slot itself, so this is true only for slots placed
        // under this window.
        return slot.GetComponentInParent<GUIAnimalTrader>() == this;
    }

    public int OnAnimalBoughtFromPlayer(int iAnimalID, LivestockTradeItem lti)
    {
        // Removed before the shop call so that Close does not destroy the copy the shop now
        // receives.
        m_TempLTIs.Remove(lti);
        int price = m_AnimalShop.OnAnimalBoughtFromPlayer(iAnimalID, lti);
        // Unlinked before the refill destroys the old slots, then relinked to the freshly built
        // list.
        m_PlayerInventory.LinkExternalItemSlots(null);
        FillAnimalsContainer();    // we do not refresh, but must fill again the container (also item has to be removed from there)
        m_PlayerInventory.LinkExternalItemSlots(GUIItemSlots);

        // select slot
        if (ControllerSupport.Instance.IsActive())
        {
            // Moves gamepad focus off the removed slot: to the first remaining sale slot, or to
            // the inventory's bottom option button when the list is now empty.
            if (GUIItemSlots.Count == 0)
            {
                m_PlayerInventory.SelectBottomOptionButton();
            }
            else
            {
                m_PlayerInventory.SelectFirstExternalSlot();
            }
        }
        // The price comes from the shop unchanged.
        return price;
    }

    public void OnAnimalCageDestroyed(AnimalCage ac)
    {
        // Forwarded only once Init has set a shop.
        if (m_AnimalShop != null)
        {
            m_AnimalShop.OnAnimalCageDestroyed(ac);
        }
    }

    private void OnGamepadCancel()
    {
        // Ignored while the item context menu or amount slider is open, so a cancel aimed at them
        // does not also close this window.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

    public bool OnBackAction()
    {
        // Always declines the back action.
        return false;
    }

    public void OnActivated()
    {
        // Gamepad navigation for this window is run by the Shop window's ControllerNavigation.
        GUIManager.Instance.Shop.GetComponent<ControllerNavigation>().OnActivated();
    }

    public void OnDeactivated()
    {
        GUIManager.Instance.Shop.GetComponent<ControllerNavigation>().OnDeactivated();
    }

    public void OnReactivated() { }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        // No quick-transfer target: every transfer attempt gets null.
        return null;
    }
}
