/*
 * Treats a row of buttons as one single choice. Clicking a button stores its index, reports it
 * through OnClickedEvent and recolors every button and its first child's icon to mark the
 * selection. Each button needs an Image and a first child with an Image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GUIMultiSelector : MonoBehaviour
{
    [SerializeField] private Button[] m_Buttons = null;
    /// <summary>
    /// Setting this directly does not recolor the buttons; SetSelection does. An index outside the
    /// button range leaves every button in default colors.
    /// </summary>
    public int Selection { get; set; }
    public Action<int> OnClickedEvent { get; set; } = null;

    [SerializeField] private Color m_cMainColorDefault = Color.black;
    [SerializeField] private Color m_cMainColorSelected = Color.white;
    [SerializeField] private Color m_cIconColorDefault = Color.white;
    [SerializeField] private Color m_cIconColorSelected = Color.black;

    private void                        Awake()
    {
        for (int i = 0; i < m_Buttons.Length; i++)
        {
            // Copy of the loop index for the lambda; capturing i directly would give every
            // listener the final value of i.
            int id = i;
            m_Buttons[i].onClick.AddListener(() => OnClicked(id));
        }
    }

    private void                        Start()
    {
        RefreshSelection();
    }

    /// <summary>
    /// Recolors on every enable, so a selection changed while hidden shows correctly.
    /// </summary>
    private void                        OnEnable()
    {
        RefreshSelection();
    }

    private void                        OnClicked(int id)
    {
        Selection = id;
        OnClickedEvent?.Invoke(Selection);
        RefreshSelection();
    }

    private void                        RefreshSelection()
    {
        for (int i = 0; i < m_Buttons.Length; i++)
        {
            if(i == Selection)
            {
                m_Buttons[i].GetComponent<Image>().color = m_cMainColorSelected;
                m_Buttons[i].transform.GetChild(0).GetComponent<Image>().color = m_cIconColorSelected;
            }
            else
            {
                m_Buttons[i].GetComponent<Image>().color = m_cMainColorDefault;
                m_Buttons[i].transform.GetChild(0).GetComponent<Image>().color = m_cIconColorDefault;
            }
        }
    }

    public void                         SetSelection(int iSel)
    {
        Selection = iSel;
        RefreshSelection();
    }
}
