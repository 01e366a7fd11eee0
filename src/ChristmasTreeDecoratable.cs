/*
 * A tree the player can decorate once by spending one decorations item. One boolean flag decides
 * whether every decoration object is shown. Decorate checks first whether the tree is already
 * decorated and then whether the item is in the inventory, and speaks a line if either check
 * fails. On success it consumes the item, updates the inventory count display, shows the
 * decorations and raises the tree-decorated quest event. SetDecorated and Reset let outside code
 * set the state without any cost.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChristmasTreeDecoratable : MonoBehaviour, IInteractive
{
    [SerializeField] private GameObject[] m_Decorations;
    [SerializeField] private ItemData m_DecorationsItemData;

    bool m_bDecorated;

    private void Awake()
    {
        // The flag starts false, so this hides all decorations when the object wakes.
        Refresh();
    }

    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Decorate", null, gameObject, Decorate));
    }

    void Decorate()
    {
        if (m_bDecorated)
        {
            Player.Instance.SpeakAbility.Speak("AlreadyDone");
            return;
        }
        if (!Player.Instance.Inventory.HasItem(m_DecorationsItemData, 1))
        {
            Player.Instance.SpeakAbility.Speak("NoDecorationsBox");
            return;
        }
        Player.Instance.Inventory.RemoveItem(m_DecorationsItemData, 1);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_DecorationsItemData.Icon, 1, false);
        m_bDecorated = true;
        Refresh();
        QuestManager.Instance.OnQuestEvent(Quest.Event.ChristmasTreeDecorated);
    }

    void Refresh()
    {
        foreach (GameObject go in m_Decorations)
        {
            go.SetActive(m_bDecorated);
        }
    }
    public void Reset()
    {
        SetDecorated(false);
    }
    public void SetDecorated(bool b)
    {
        m_bDecorated = b;
        Refresh();
    }
    public void SetVisible(bool b)
    {
        this.gameObject.SetActive(b);
    }

    public bool IsDecorated()
    {
        return m_bDecorated;
    }
}
