/*
 * A quest letter item driven by a small state machine. While Waiting it checks the camera's
 * distance every half second. Once the camera is in range it stops time, hides the HUD, disables
 * player movement and the camera script, turns the camera toward the letter over one second, and
 * after three seconds shows the letter screen. OnFinished restores time, control and HUD, and on a
 * first read sends the LetterRead quest event and adds the letter to the inventory. Position,
 * rotation and state are saved as tagged text.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainQuestLetter : Item
{
    public enum State
    {
        Waiting,
        NoticingLetter,
        ShowingLetterContents,
        Done,
        _MAX
    };

    [SerializeField]
    private int m_iMainQuestID;

    [SerializeField]
    private float m_fPlayerDetectionRange = 6.0f;

    [SerializeField]
    private string m_sNoticingTalkID = "";

    [SerializeField]
    private string m_sFinishingTalkID = "";

    [SerializeField]
    private AudioClip m_acPickUpSound;

    [SerializeField]
    private AudioClip m_acMusic;

    /// <summary>
    /// Starts at one second, so the first range check happens a second after spawn; CheckForPlayer
    /// then resets it to half a second.
    /// </summary>
    private float m_fCheckTimer = 1.0f;

    /// <summary>
    /// Seconds since the letter was noticed: values 0 to 1 drive the camera turn, and the letter
    /// opens once the value passes 3.
    /// </summary>
    private float m_fFade = 0;

    private Vector3 m_vInitialLookDir = Vector3.forward;
    private Vector3 m_vTargetLookDir = Vector3.forward;

    private bool m_bAlreadyRead = false;

    private State m_iState = State.Waiting;

    // PUBLIC INTERFACE
    public int ID { get { return m_iMainQuestID; } }
    public AudioClip Music { get { return m_acMusic; } }

    protected override void Awake()
    {
        base.Awake();
    }

    public void SetActive(bool b)
    {
        gameObject.SetActive(b);
    }

    private void Update()
    {
        switch (m_iState)
        {
            case State.Waiting:
                {
                    m_fCheckTimer -= Time.deltaTime;
                    if (m_fCheckTimer <= 0)
                    {
                        CheckForPlayer();
                    }
                    break;
                }

            case State.NoticingLetter:
                {
                    m_fFade += Time.deltaTime;

                    CameraController cc = CameraController.Instance;
                    // The clamp finishes the turn after one second and holds the camera on target
                    // for the remaining two.
                    cc.transform.forward = Vector3.Lerp(m_vInitialLookDir, m_vTargetLookDir, Mathf.Clamp01(m_fFade));

                    if (m_fFade > 3.0f)
                    {
                        ShowContents();
                    }
                    break;
                }
        }
    }

    private void CheckForPlayer()
    {
        m_fCheckTimer = 0.5f;

        if (Vector3.Distance(transform.position, CameraController.Instance.transform.position) <= m_fPlayerDetectionRange)
        {
            OnPlayerInRange();
        }
    }

    private void OnPlayerInRange()
    {
        Debug.Log("PLAYER IN LETTER RANGE, id: " + m_iMainQuestID);

        // When this is reached from the Read interaction, the state is already
        // ShowingLetterContents, so the letter counts as read and neither the noticing line nor
        // the quest event repeats.
        m_bAlreadyRead = m_iState == State.ShowingLetterContents;

        m_iState = State.NoticingLetter;
        TimeController tc = TimeController.Instance;
        tc.SetTimePassMode(TimePassMode.Stop);

        GUIManager gui = GUIManager.Instance;
        gui.CloseAllWindows();
        gui.SetHUDVisible(false, false);
        gui.GUICutscene.Open();
        // Movement and the camera script are disabled so the scripted look direction is not
        // overwritten; OnFinished enables them again.
        Player.Instance.InputBasedMovementController.enabled = false;
        CameraController.Instance.enabled = false;

        m_fFade = 0;
        m_vInitialLookDir = CameraController.Instance.transform.forward;
        // The target direction is taken once, from the camera to the letter.
        m_vTargetLookDir = (transform.position - CameraController.Instance.transform.position).normalized;

        if (!m_bAlreadyRead && m_sNoticingTalkID != "")
        {
            Player.Instance.SpeakAbility.Speak(m_sNoticingTalkID);
        }
    }

    // NOTE: This is called when the item is read in the inventory screen.
    public void ReadViaEq()
    {
        // Marked read first so OnFinished neither adds the letter to the inventory again nor
        // resends the quest event; the event is sent at the end of this method instead.
        m_bAlreadyRead = true;

        TimeController tc = TimeController.Instance;
        tc.SetTimePassMode(TimePassMode.Stop);

        GUIManager gui = GUIManager.Instance;
        gui.CloseAllWindows();
        gui.SetHUDVisible(false, false);
        Player.Instance.InputBasedMovementController.enabled = false;
        CameraController.Instance.enabled = false;
        gui.GUICutscene.Open();

        ShowContents();
        m_iState = State.ShowingLetterContents;

        QuestManager.Instance.OnQuestEvent(Quest.Event.LetterRead, m_iMainQuestID + "");
    }

    private void ShowContents()
    {
        m_iState = State.ShowingLetterContents;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acPickUpSound);
        GUIManager gui = GUIManager.Instance;
        gui.GUIMainQuestLetters.ShowLetter(this);
        gui.SetHUDVisible(false, false);
    }

    /// <summary>
    /// On a first read, the quest event, the inventory add and the finishing line happen here.
    /// Windows are closed only when bCallGUIManager is true; time, control and HUD are always
    /// restored.
    /// </summary>
    public void OnFinished(bool bCallGUIManager)
    {
        if (!m_bAlreadyRead)
        {
            QuestManager.Instance.OnQuestEvent(Quest.Event.LetterRead, m_iMainQuestID + "");

            // NOTE: This is called when the item is read without being added into MQ inventory.
            // So we need to add this item to inventory here. Hide the item in InventoryItem.cs 
            // that it doesn't appear in majorquest inventory. It would be very complicated 
            // to change the architecture to handle these items in a more straightforward 
            // manner

            Player.Instance.Inventory.AddItemToInventory(this, 1);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(this.ItemData.Icon, 1, true);

            if (m_sFinishingTalkID != "")
            {
                Player.Instance.SpeakAbility.Speak(m_sFinishingTalkID);
            }
        }

        TimeController tc = TimeController.Instance;
        tc.SetTimePassMode(TimePassMode.Normal);

        Player.Instance.InputBasedMovementController.enabled = true;
        CameraController.Instance.enabled = true;

        GUIManager gui = GUIManager.Instance;
        if (bCallGUIManager)
        {
            gui.CloseAllWindows();
        }

        gui.SetHUDVisible(true, true);
    }


    public override void GetInteractions(List<Interaction> list)
    {
        // Read and the base interactions are offered only after the letter has been shown; before
        // that the letter offers no interactions.
        if (m_iState == State.ShowingLetterContents)
        {
            list.Add(new Interaction("Read", null, gameObject, Read));

            base.GetInteractions(list);
        }
    }

    private void Read()
    {
        OnPlayerInRange();
    }

    public override string GiveAdditionalInfoSave()
    {
        // Produces Basic>x:y:z|qx:qy:qz:qw<Basic followed by State>n<State. For example, position
        // (1,2,3) with identity rotation in ShowingLetterContents gives
        // Basic>1:2:3|0:0:0:1<BasicState>2<State.
        string sRes = "";

        string sTmp = "Basic>";
        Vector3 v = transform.position;
        sTmp += v.x + ":" + v.y + ":" + v.z + "|";
        Quaternion q = transform.rotation;
        sTmp += q.x + ":" + q.y + ":" + q.z + ":" + q.w;
        sTmp += "<Basic";

        string sTmp1 = "State>";
        sTmp1 += ((int)m_iState).ToString();
        sTmp1 += "<State";

        sRes += sTmp;
        sRes += sTmp1;

        return sRes;

    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        base.ReadAdditionaInfoFromSave(info);

        // Expects the Basic block with a | between position and rotation, as written by
        // GiveAdditionalInfoSave.
        string[] sa = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
        string[] sap = sa[0].Split(':');
        Vector3 vpos = new Vector3(Utils.GetFloat(sap[0]), Utils.GetFloat(sap[1]), Utils.GetFloat(sap[2]));
        string[] saq = sa[1].Split(':');
        Quaternion qr = new Quaternion(Utils.GetFloat(saq[0]), Utils.GetFloat(saq[1]), Utils.GetFloat(saq[2]), Utils.GetFloat(saq[3]));
        transform.position = vpos;
        transform.rotation = qr;

        // Without a State block, or with an empty one, the current state is kept.
        if (info.Contains("State>"))
        {
            string s = Utils.ExtractString(info, "State>", "<State");
            if (s != "")
            {
                m_iState = (State)int.Parse(s);
            }
        }

        return null;
    }
}
