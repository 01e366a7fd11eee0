/*
 * Shows the bar's guest book: its name, reputation stars and fill, daily and annual earnings,
 * daily provision and a list of recent customer visits, all read from BarManager each time Refresh
 * runs. Open refreshes the window and subscribes to the gamepad cancel event, and Close removes
 * that subscription again. Escape or the EQ action closes the window from Update. Caption labels
 * come from localized keys and are reloaded on a language change without rereading bar data.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     GUI for showing the guests of the bar.
/// </summary>
public class GUIBarGuestBook
    : GUIWindow, IReloadLanguageListener
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) ||
            SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }
    }

    public override void Open()
    {
        base.Open();
        Refresh();

        // Each Open adds this handler and Close removes it, so Open and Close must stay paired, or
        // one cancel press would reach the handler more than once.
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();

        // Unity object truthiness makes this skip unsubscribing when the support instance is
        // missing or destroyed.
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        // Refresh names
        RefreshNames();

        BarManager bm = BarManager.Instance;

        // Bar name
        m_BarName.text = bm.OfficialName;

        // Reputation
        for (int i = 0; i < m_StarsOn.Length; i++)
        {
            // A star is lit when its index is below the reputation level, so with level 3 and five
            // stars, stars 0 to 2 light and 3 and 4 stay off.
            m_StarsOn[i].SetActive(i < bm.ReputationLevel);
        }

        // Reputation fill
        m_RepFill.fillAmount = bm.ReputationFillRatio;
        m_RepFillValue.text = "" + bm.ReputationFill;

        // Entries
        m_DailyEarningsValue.text = "" + bm.DailyEarnings;
        m_AnnualEarningsValue.text = "" + bm.AnnualEarnings;
        m_ProvisionValue.text = "" + bm.DailyProvision;

        for (int i = 0; i < m_CustomerEntries.Length; i++)
        {
            // Rows are filled newest first by reading the list from its end: with 3 entries and 5
            // rows, rows 0, 1 and 2 show entries 2, 1 and 0, while rows 3 and 4 get negative
            // indices and are hidden.
            int idx = bm.CustomerEntries.Count - 1 - i;
            if (idx >= 0)
            {
                BarManager.CustomerEntry entry = bm.CustomerEntries[idx];

                m_CustomerEntries[i].gameObject.SetActive(true);
                m_CustomerEntries[i].Find("Name").
                    GetComponent<Text>().text = LocalizedTexts.Get(entry.m_sCustomerNameID);

                int rep = entry.m_iRep;
                m_CustomerEntries[i].Find("Rep").
                    GetComponent<Text>().text = "" + rep;

                m_CustomerEntries[i].Find("GoingUp").gameObject.SetActive(rep > 0);
                m_CustomerEntries[i].Find("GoingDown").gameObject.SetActive(rep < 0);

                m_CustomerEntries[i].Find("Paid").
                    GetComponent<Text>().text = "" + entry.m_iCash;

                string sComment = entry.m_sCommentID;
                // An empty comment ID gives an empty text without a lookup.
                m_CustomerEntries[i].Find("Comment").
                    GetComponent<Text>().text = sComment != "" ? LocalizedTexts.Get(sComment) : "";
            }
            else
            {
                m_CustomerEntries[i].gameObject.SetActive(false);
            }
        }
    }


    public void ReloadLanguage()
    {
        RefreshNames();
    }

    private void RefreshNames()
    {
        m_AnnualEarningsName.text = LocalizedTexts.Get("Bar_AnnualEarnings");
        m_DailyEarningsName.text = LocalizedTexts.Get("Bar_DailyEarnings");
        m_ProvisionName.text = LocalizedTexts.Get("Bar_Provision");
    }
    private void OnGamepadCancel()
    {
        // Cancel closes the window only while neither the item context menu nor the amount slider
        // is open.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened &&
            !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }



    [SerializeField] private GameObject[] m_StarsOn;
    [SerializeField] private Text m_BarName;

    [SerializeField] private Image m_RepFill;
    [SerializeField] private Text m_RepFillValue;

    [SerializeField] private Transform[] m_CustomerEntries;

    [SerializeField] private Text m_DailyEarningsName;
    [SerializeField] private Text m_DailyEarningsValue;

    [SerializeField] private Text m_AnnualEarningsName;
    [SerializeField] private Text m_AnnualEarningsValue;

    [SerializeField] private Text m_ProvisionName;
    [SerializeField] private Text m_ProvisionValue;
}
