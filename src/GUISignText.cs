/*
 * Edits the text and colour of a SignText and, when it belongs to a BarSignboard, its font, size
 * and background. Init loads the sign; Open hooks controller confirm and cancel and locks
 * controller input checking. Confirm strips some characters, stores the text, ends the player's
 * sign activity and, for a bar signboard, renames the bar. Close and Cancel release the lock.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class GUISignText : GUIWindow {

    [SerializeField] private TMP_InputField _textMeshProInput;

    [SerializeField] private Image[] m_ColorButtons;

    [SerializeField] private GameObject m_Additional;

    [SerializeField] private TextMeshProUGUI m_FontID;
    [SerializeField] private TextMeshProUGUI m_FontSize;
    [SerializeField] private TextMeshProUGUI m_BackgroundID;

    SignText m_SignText;
    BarSignboard m_SignBoard;

    SetSignTextActivity _activity;

    public void Init(SignText st) {
        m_SignText = st;
        _textMeshProInput.text = m_SignText.GetText();

        // All colour buttons are hidden first, then one is shown per sign colour, up to the number
        // of buttons; for example, 3 colours and 5 buttons show the first 3.
        for (int i = 0; i < m_ColorButtons.Length; i++) m_ColorButtons[i].gameObject.SetActive(false);
        for (int i = 0; i < m_SignText.Colors.Length; i++) {
            if (i < m_ColorButtons.Length) {
                m_ColorButtons[i].gameObject.SetActive(true);
                m_ColorButtons[i].color = m_SignText.Colors[i];
            }
        }

        _activity = Player.Instance.GetComponent<SetSignTextActivity>();

        m_SignBoard = st.GetComponent<BarSignboard>();
        // The font, size and background controls only appear for bar signboards.
        m_Additional.SetActive(m_SignBoard != null);
    }

    public override void Open() {
        base.Open();

        ControllerSupport.Instance.OnConfirmActionEvent += Confirm;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
        // The lock is released again in Close, Cancel and Confirm.
        ControllerSupport.Instance.LockIputChecking(true);

        if (m_SignBoard)
        {
            m_FontSize.text = "" + m_SignBoard.FontSize;
            // IDs are zero-based and shown one-based, so font 0 reads "1".
            m_FontID.text = "" + (m_SignBoard.FontID+1);
            m_BackgroundID.text = "" + (m_SignBoard.BackgroundID+1);
        }

        nl.OnActivated();

        // Selects the input field 0.3 seconds later through Invoke by name.
        Invoke("SelectInputField", 0.3f);
    }

    public override void Close() {
        base.Close();

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnConfirmActionEvent -= Confirm;
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
            ControllerSupport.Instance.LockIputChecking(false);
        }
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Return)) Confirm();


        if (m_Additional.activeSelf && ControllerSupport.Instance.IsActive())
        {
            // Left raises the font index and right lowers it; up and down change the size.
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Left)) OnFontChanged(1);
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Right)) OnFontChanged(-1);
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Up)) OnFontSizeChanged(1);
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Down)) OnFontSizeChanged(-1);
        }
    }

    public void Cancel()
    {
        if (ControllerSupport.Instance)
            ControllerSupport.Instance.LockIputChecking(false);
        _activity.EndActivity();
    }

    public void RefreshText() {
        string signText = _textMeshProInput.text;

        // These seven characters are removed from the entered text before it is stored on the
        // sign.
        signText = signText.Replace("^", "");
        signText = signText.Replace(";", "");
        signText = signText.Replace("|", "");
        signText = signText.Replace("&", "");
        signText = signText.Replace(">", "");
        signText = signText.Replace("<", "");
        signText = signText.Replace(":", "");

        m_SignText.SetText(signText);
    }

    public void Confirm() {
        RefreshText();
        _activity.EndActivity();
        if (ControllerSupport.Instance)
            ControllerSupport.Instance.LockIputChecking(false);

        if (m_SignBoard != null && BarManager.Instance)
        {
            // The bar name is read back from the sign after SetText, so it carries the stripped
            // text.
            BarManager.Instance.OfficialName = m_SignText.GetText();
            QuestManager.Instance.OnQuestEvent(Quest.Event.BarRenamed, "");
        }
    }

    void OnGamepadCancel()
    {
        Close();
    }

    public void SelectInputField()
    {
        if(EventSystem.current)
            EventSystem.current.SetSelectedGameObject(null);
        _textMeshProInput.Select();
    }

    public void OnColorChanged(int iColorID) {
        m_SignText.SetColor(iColorID);
    }

    public void OnFontChanged(int iChange) {
        if (m_SignBoard == null) return;

        m_SignBoard.OnFontChanged(iChange);
        m_FontID.text = "" + (m_SignBoard.FontID + 1);
    }
    public void OnFontSizeChanged(int iChange) {
        if (m_SignBoard == null) return;

        m_SignBoard.OnFontSizeChanged(iChange);
        m_FontSize.text = "" + m_SignBoard.FontSize;
        // Both labels are redrawn from the board's values after a size change.
        m_FontID.text = "" + (m_SignBoard.FontID + 1);
    }
    public void OnBackgroundChanged(int iChange) {
        if (m_SignBoard == null) return;

        m_SignBoard.OnBackgroundModelChanged(iChange);
        m_BackgroundID.text = "" + (m_SignBoard.BackgroundID + 1);
    }
}
