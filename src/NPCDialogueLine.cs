/*
 * Holds one choosable dialogue line: Setup writes the same text to every label and stores the
 * action, item and extra data, which the handler reads back through the getters.
 */
using TMPro;
using UnityEngine;

public class NPCDialogueLine : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI[] m_Labels;

    public enum Action
    {
        None,
        GeneralTalk,
        EndTalk,
        Gift,
        MaxRelationsCheck,
        BuyUniqueItem,
        WifeFlirt,
        WifeProposal,
        RevertClothing,
        BuybackItem,
        _MAX
    } 
    private Action m_iAction;
    private string m_sData = "";
    private ItemData m_ItemData;

    public void Setup(string sContent, bool bLocalized, Action action, ItemData itemData = null, string sData = "")
    {
        m_iAction = action;
        m_ItemData = itemData;
        m_sData = sData;
        foreach (TextMeshProUGUI label in m_Labels)
        {
            // bLocalized true means the text is shown as given; false means it is a key passed
            // through LocalizedTexts.
            label.text = bLocalized ? sContent : LocalizedTexts.Get(sContent);
        }
    }

    public Action GetAction()
    {
        return m_iAction;
    }

    public ItemData GetItemData()
    {
        return m_ItemData;
    }

}
