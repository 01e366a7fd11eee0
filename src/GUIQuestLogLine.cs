/*
 * Drives one row of the quest log. Setup or SetupCompleted binds a quest to the row and sets its
 * title, state icons and indent. The row then swaps between a normal and a highlighted canvas
 * group as the pointer enters and leaves, or as the log selects it. The selection flag keeps the
 * highlight on after the pointer leaves, and OnHovered clears the quest's new mark.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIQuestLogLine : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField]
    TextMeshProUGUI[] m_Names;
    [SerializeField]
    GameObject m_Completed;
    [SerializeField]
    GameObject m_New;
    [SerializeField]
    Image m_Expand;
    [SerializeField]
    Button m_ExpandButton;
    [SerializeField]
    Image m_Collapse;
    [SerializeField]
    CanvasGroup m_NormGroup;
    [SerializeField]
    CanvasGroup m_HighGroup;
    [SerializeField]
    Image m_SelectedBkg;
    [SerializeField]
    Color m_MainColor = Color.yellow;

    Quest m_Quest;
    Image m_Image;
    /// <summary>
    /// While true, OnPointerExit leaves the highlight on.
    /// </summary>
    bool m_bSelected;

    /// <summary>
    /// iLevel is the nesting depth the log passes: 0 for top-level quests, 1 and up for sub-quests.
    /// </summary>
    public void Setup(Quest q, int iLevel) {
        m_Quest = q;
        m_Image = GetComponent<Image>();

        foreach (TextMeshProUGUI txtMesh in m_Names) {
            txtMesh.text = LocalizedTexts.Get(q.name + "_Title");

            // Font sizes grow by 2 at level 0, stay the same at level 1 and shrink by 2 at level 2
            // or deeper. The change is relative, so it assumes a freshly created row.
            if (iLevel == 0) {
                txtMesh.fontSize += 2.0f;
            }
            else if (iLevel >= 2) {
                txtMesh.fontSize -= 2.0f;
            }
        }

        m_Completed.SetActive(q.IsCompleted());
        m_New.SetActive(q.IsNew() && !q.IsCompleted());
        m_Expand.enabled = !q.IsExpanded() && q.GetSubQuestCount() > 0;
        m_Collapse.enabled = q.IsExpanded();
        m_ExpandButton.enabled = q.GetSubQuestCount() > 0;
        m_SelectedBkg.enabled = m_bSelected;
        // Rows start in the normal look; the highlight appears only on hover or selection.
        transform.Find("Offset/Highlighted").GetComponent<CanvasGroup>().alpha = 0.0f;

        if (q.IsMain()) {
            transform.Find("Offset/Normal").GetComponentInChildren<TextMeshProUGUI>().color = m_MainColor;
        }

        // Indents 25 units per level; e.g. level 2 moves the content 50 units right.
        transform.Find("Offset").GetComponent<RectTransform>().anchoredPosition += Vector2.right * 25.0f * iLevel;
    }

    /// <summary>
    /// Completed rows are greyed, cannot expand and show no new mark, whatever the quest's own
    /// flags say.
    /// </summary>
    public void SetupCompleted(Quest q) {
        m_Quest = q;
        m_Image = GetComponent<Image>();

        foreach (TextMeshProUGUI txtMesh in m_Names) {
            txtMesh.text = LocalizedTexts.Get(q.name + "_Title");
            txtMesh.color = Color.gray;
        }

        m_Completed.SetActive(true);
        m_New.SetActive(false);
        m_Expand.enabled = false;
        m_Collapse.enabled = false;
        m_ExpandButton.enabled = false;
        m_SelectedBkg.enabled = m_bSelected;
        transform.Find("Offset/Highlighted").GetComponent<CanvasGroup>().alpha = 0.0f;
    }

    public virtual void OnPointerEnter(PointerEventData eventData) {
        m_NormGroup.alpha = 0;
        m_HighGroup.alpha = 1;
        // The icons take the color of the first name text here and of the second on exit, so
        // m_Names needs at least two entries.
        m_Expand.color = m_Collapse.color = m_Names[0].color;
    }

    public virtual void OnPointerExit(PointerEventData eventData) {
        if (m_bSelected) {
            return;
        }

        m_NormGroup.alpha = 1;
        m_HighGroup.alpha = 0;
        m_Expand.color = m_Collapse.color = m_Names[1].color;
    }

    /// <summary>
    /// Clears the new mark on the quest itself, so the log does not show it again after a rebuild.
    /// </summary>
    public void OnHovered() {
        m_Quest.SetNew(false);
        m_New.SetActive(false);
    }

    /// <summary>
    /// Sets the flag before calling the pointer handlers so OnPointerExit does not return early
    /// when deselecting; the handlers never read their null event argument.
    /// </summary>
    public void SetSelected(bool b) {
        m_bSelected = b;
        if (b) {
            OnPointerEnter(null);
        }
        else {
            OnPointerExit(null);
        }
        m_SelectedBkg.enabled = m_bSelected;
    }

    public Quest GetQuest() {
        return m_Quest;
    }

    public Button ExpandButton { get { return m_ExpandButton; } }
}
