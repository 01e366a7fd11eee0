/*
 * Cycles localized tips in a text label. Start counts the consecutive keys Tip_1, Tip_2 and so on
 * until one is missing, checking at most 100, and then shows the tip whose number equals that
 * count. Update moves to the next tip every m_fInterval seconds. ShowTip sets the text and resets
 * the timer, so calling OnNextTip or OnPreviousTip by hand also restarts the countdown, and
 * ReloadLanguage re-reads the current key.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUITipsAndTricks : MonoBehaviour, IReloadLanguageListener
{


    [SerializeField] private float m_fInterval = 4f;

    private int m_iTipID = -1;
    private int m_iTipsCount = 0;
    private float m_fTimer;

    private Text m_Text;

    private void Awake()
    {
        m_Text = transform.Find("Bkg/Text").GetComponent<Text>();
        LocalizedTexts.RegisterListener(this);
    }

    private void OnDestroy()
    {
        LocalizedTexts.UnregisterListener(this);
    }

    private void Start()
    {
        m_iTipsCount = 0;
        for (int i = 0; i < 100; i++)
        {
            if (!LocalizedTexts.Has(string.Concat("Tip_", i + 1)))
            {
                break;
            }

            m_iTipsCount++;
        }

        Debug.Log("Tips found: " + m_iTipsCount);
        if (m_iTipsCount > 0)
        {
            m_iTipID = m_iTipsCount;
            ShowTip(m_iTipID);
        }
    }

    private void Update()
    {
        m_fTimer += Time.deltaTime;
        if (m_fTimer >= m_fInterval)
        {
            OnNextTip();
        }
    }

    public void OnNextTip()
    {
        m_iTipID++;
        if (m_iTipID > m_iTipsCount)
        {
            m_iTipID = 0;
        }

        ShowTip(m_iTipID);
    }

    public void OnPreviousTip()
    {
        m_iTipID--;
        if (m_iTipID < 0)
        {
            m_iTipID = m_iTipsCount - 1;
        }

        ShowTip(m_iTipID);
    }

    public void ShowTip(int iTipID)
    {
        // Accepts IDs from 0 through m_iTipsCount inclusive; any other ID leaves the text, the
        // current ID and the timer unchanged.
        if (iTipID >= 0 && iTipID <= m_iTipsCount)
        {
            m_iTipID = iTipID;
            m_Text.text = LocalizedTexts.Get("Tip_" + m_iTipID);
            m_fTimer = 0f;
        }
    }

    public void ReloadLanguage()
    {
        m_Text.text = LocalizedTexts.Get("Tip_" + m_iTipID);
    }
}
