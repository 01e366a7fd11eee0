/*
 * Adds font, size and background-model choices to a sign text, each changed by a signed step from
 * the caller. Font and background indices wrap at both ends, and size moves two points per step
 * within a range. Color is applied both to the text and to the font material. The whole look,
 * including the attached Paintable's mode, is packed into one colon-separated string by
 * GetSaveData and restored by SetupFromData.
 */
using UnityEngine;

public class BarSignboard : SignText
{
    [Header("Signboard")]
    [SerializeField]
    int m_iMinFontSize = 10;
    [SerializeField]
    int m_iMaxFontSize = 50;

    [SerializeField]
    Font[] m_Fonts;
    [SerializeField]
    Material[] m_FontMaterials;
    [SerializeField]
    GameObject[] m_BackgroundModels;

    int m_iFontSize = 50;
    int m_iFontID;
    int m_iBackgroundID;

    MeshRenderer m_FontRenderer;
    Paintable m_Paintable;

    public int FontSize { get { return m_iFontSize; } }
    public int FontID { get { return m_iFontID; } }
    public int BackgroundID { get { return m_iBackgroundID; } }

    void Awake()
    {
        m_FontRenderer = m_Text3D.GetComponent<MeshRenderer>();
        m_Paintable = GetComponent<Paintable>();
        // The paint mode is saved in this signboard's own data instead.
        m_Paintable.IgnoreSave = true;
        m_iFontSize = m_Text3D.fontSize;

        SetBackground( 0 );
    }

    public void OnFontChanged(int iChange)
    {
        m_iFontID += iChange;
        // Wraps at both ends: with four fonts, stepping -1 from font 0 gives font 3.
        if (m_iFontID < 0)
            m_iFontID = m_Fonts.Length - 1;
        else if (m_iFontID >= m_Fonts.Length)
            m_iFontID = 0;

        SetFont(m_iFontID);
    }

    public void OnFontSizeChanged(int iChange)
    {
        // Each step is two points. With a range of 10 to 50 and a size of 50, a step of +1 stays
        // at 50 and a step of -3 gives 44.
        m_iFontSize = Mathf.Clamp( m_iFontSize + iChange * 2, m_iMinFontSize, m_iMaxFontSize);
        m_Text3D.fontSize = m_iFontSize;
    }

    public void OnBackgroundModelChanged( int iChange)
    {
        m_iBackgroundID += iChange;
        if (m_iBackgroundID < 0)
            m_iBackgroundID = m_BackgroundModels.Length - 1;
        else if (m_iBackgroundID >= m_BackgroundModels.Length)
            m_iBackgroundID = 0;

        SetBackground(m_iBackgroundID);
    }

    void SetFont(int iFontID)
    {
        m_Text3D.font = m_Fonts[iFontID];
        m_FontRenderer.material = m_FontMaterials[iFontID];
        // The color is reapplied because a new material was just assigned.
        SetColor(m_iColorID);
    }

    public override void SetColor(int iColorID)
    {
        m_iColorID = iColorID;
        m_Text3D.color = m_Colors[iColorID];

        // The material's color is set as well as the text color.
        m_FontRenderer.material.SetColor("_Color", m_Colors[iColorID]);
    }

    public void SetBackground( int iID)
    {
        m_iBackgroundID = iID;
        for (int i = 0; i < m_BackgroundModels.Length; i++)
        {
            if (m_BackgroundModels[i])
                m_BackgroundModels[i].SetActive(i == m_iBackgroundID);
        }
    }

    public string GetSaveData()
    {
        // Format is color:font:size:background:paintMode.
        return m_iColorID + ":" + m_iFontID + ":" + m_iFontSize + ":" + m_iBackgroundID + ":" + (int)m_Paintable.CurrentMode;
    }
    public void SetupFromData( string data)
    {
        string[] split = data.Split(new char[] { ':' });
        m_iColorID        = int.Parse(split[0]);
        m_iFontID         = int.Parse(split[1]);
        m_iFontSize       = int.Parse(split[2]);
        // Data with only three fields leaves the background and paint mode as they are.
        if(split.Length > 3)
            m_iBackgroundID   = int.Parse(split[3]);
        if (split.Length > 4)
        {
            Paintable.PaintMode pm = (Paintable.PaintMode)int.Parse(split[4]);
            m_Paintable.CurrentMode = pm;
            m_Paintable.ApplyNow();
        }

        // These calls also clamp the loaded size and wrap an out-of-range background index. A step
        // of 0 changes nothing else.
        SetFont(m_iFontID);
        OnFontSizeChanged(0);
        OnBackgroundModelChanged(0);
    }
}
