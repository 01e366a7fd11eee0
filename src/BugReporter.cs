/*
 * Collects in-game bug reports through one persistent instance that records every log message for
 * the whole session. When its hidden form is shown and submitted, a coroutine checks the
 * description and can capture a screenshot. It then uploads the screenshot, the collected log and
 * the latest save, and sends a message built from the form fields and the links the server
 * returns. The coroutine and LateUpdate share a flag, so the screenshot is taken in LateUpdate
 * while the coroutine waits one frame. Each step reports its outcome through OnError, which stores
 * the error and replaces the form with a message box.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class BugReporter : MonoBehaviour
{
    [Header("Recipient email addresses")]
    [SerializeField] string[] m_sRecipientAddresses;

    [Header("Screenshot camera (will use Camera.main if empty)")]
    [SerializeField] Camera m_Camera;

    [Header("Game title (eg. Ratchet & Clank)")]
    [SerializeField] string m_sGameTitle = "Untitled";

    [Header("Game name for server (eg. RatchetAndClank)")]
    [SerializeField] string m_sServerName = "Unnamed";

    [Header("UI references")]
    [SerializeField] GameObject m_Canvas;
    [SerializeField] GameObject m_Main;
    [SerializeField] GameObject m_MessageBox;
    [SerializeField] GameObject m_Errors;
    [SerializeField] Text m_Header;
    [SerializeField] InputField m_Username;
    [SerializeField] Dropdown m_Category;
    [SerializeField] InputField m_Description;
    [SerializeField] Toggle m_IncludeScreenshot;
    [SerializeField] Toggle m_IncludeLog;
    [SerializeField] Toggle m_IncludeSavegame;
    [SerializeField] GameObject m_Submit;
    [SerializeField] GameObject m_WorkInProgress;
    [SerializeField] Text m_Message;
    [SerializeField] Text m_ErrorsCount;

    [Header("Displaying log error count")]
    [SerializeField] bool m_bDisplayErrorCounter = true;

    /// <summary>
    /// Links built from the upload responses; CR_SendEmail reads them to list the attached files in
    /// the message.
    /// </summary>
    string m_sLinkToScreenShot = "";
    string m_sLinkToLog = "";
    string m_sLinkToSavegame = "";

    public static string ms_sVersion = "1.0";
    public static string ms_sPath = "";
    public static string ms_sLogPath = "";

    /// <summary>
    /// Static and kept for the whole session; each received log message is appended, so the
    /// uploaded log covers everything since the handler was registered.
    /// </summary>
    static List<string> ms_sLogLines = new List<string>();

    public enum BugCategory
    {
        General,
        Savegame,
        Visual,
        Audio,
        /// <summary>
        /// _MAX ends the loop in FillCategories, so new categories must go above it to keep the
        /// dropdown index equal to the enum value.
        /// </summary>
        _MAX,
    };

    public enum Error
    {
        None,
        NoDescription,
        SubmissionError,
        CancelledByUser,
        NoCameraForScreenshot,
    }
    /// <summary>
    /// Counts Error and Exception log messages and drives the on-screen error counter.
    /// </summary>
    public int ErrorCount { get; private set; }

    public static BugReporter Instance = null;

    string m_sChars = "abcdefghijklmnopqrstuxyvwzABCDEFGHIJKLMNOPQRSTUXYVWZ0123456789";

    string m_sMsg_Error_None                    = "Bug submitted successfully.\nThank you for your feedback!";
    string m_sMsg_Error_NoDescription           = "Description is empty. We need at least few words of information.";
    string m_sMsg_Error_SubmissionError         = "There was an error submitting the bug. Please try again later.";
    string m_sMsg_Error_CancelledByUser         = "Operation canceled by user.";
    string m_sMsg_Error_NoCameraForScreenshot   = "Camera for the screenshot was not found!";

    BugCategory m_iBugCategory;
    /// <summary>
    /// Last error passed to OnError; it is reset to None at the start of each submission and shown
    /// when the submission ends.
    /// </summary>
    Error m_iCurrentError;

    string m_sUniqueID = "";

    Coroutine m_Coroutine;

    /// <summary>
    /// Set by the submit coroutine after it points the camera at a temporary texture, and cleared
    /// by GrabScreenshotNow once the PNG bytes are in m_ByteArray.
    /// </summary>
    bool    m_bTakeScreenShotOnNextFrame;
    byte[]  m_ByteArray;

    void Awake()
    {
        // Keeps one reporter alive: a later copy is destroyed before it edits the header or
        // subscribes to log messages, so each message is counted once.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        m_Header.text += " " + ms_sVersion;

        ms_sPath = Application.persistentDataPath + "/Feedback";
        ms_sLogPath = Application.persistentDataPath + "/Player.log";

        // From here on, every log message passes through OnLogMessageReceived of the surviving
        // instance.
        Application.logMessageReceived += OnLogMessageReceived;
    }

    // Start is called before the first frame update
    void Start()
    {
        m_Main.SetActive(true);
        m_MessageBox.SetActive(false);
        m_WorkInProgress.SetActive(false);
        m_Errors.SetActive(false);

        // The selected dropdown index becomes the bug category through DropdownValueChanged.
        m_Category.onValueChanged.AddListener(delegate {
            DropdownValueChanged(m_Category);
        });

        Load();
        FillCategories();

        // Starts hidden; Show(false) also disables the component, so LateUpdate is not called
        // until the form is shown.
        Show(false);
    }

    public void Show(bool b)
    {
        m_Canvas.SetActive(b);
        // Enabling follows visibility, which also decides whether LateUpdate, and so screenshot
        // capture, runs.
        enabled = b;
    }

    public void OnSubmit()
    {
        // The handle is kept so OnCancelInProgress can stop this submission.
        m_Coroutine = StartCoroutine(CR_SubmitNow());
    }

    public void OnCancel()
    {
        Close();
    }

    public void OnCancelInProgress()
    {
        // Stopping the stored routine halts the remaining upload steps; OnError then shows the
        // cancellation text, and Clear drops any captured screenshot bytes.
        StopCoroutine(m_Coroutine);
        m_Coroutine = null;
        m_WorkInProgress.SetActive(false);
        ShowMain(true);
        ShowMessageBox(false);
        OnError(Error.CancelledByUser);
        Clear();
    }

    public void OnMessageboxOK()
    {
        ShowMessageBox(false);
        ShowMain(true);
    }

    void LateUpdate()
    {
        // LateUpdate runs after this frame's coroutine step, so a flag set by CR_SubmitNow is
        // handled before the coroutine resumes in the next frame.
        if (m_bTakeScreenShotOnNextFrame)
        {
            GrabScreenshotNow();
        }
    }

    public void DropdownValueChanged(Dropdown change)
    {
        m_iBugCategory = (BugCategory)change.value;
    }

    void FillCategories()
    {
        List<Dropdown.OptionData> lList = new List<Dropdown.OptionData>();
        // Enum values from General up to but not including _MAX are turned into their names by
        // string concatenation, so option 0 is General, option 1 is Savegame and so on.
        for (BugCategory i = 0; i < BugCategory._MAX; i++)
        {
            lList.Add(new Dropdown.OptionData(i + ""));
        }
        m_Category.AddOptions(lList);
    }

    void Close()
    {
        Save();

        Show(false);
    }

    void Load()
    {
        if(PlayerPrefs.HasKey("BugReporter_Username"))
        {
            m_Username.text = PlayerPrefs.GetString("BugReporter_Username");
        }
    }

    void Save()
    {
        // An empty name is not stored, so clearing the field keeps the name saved earlier.
        if (m_Username.text != "")
        {
            PlayerPrefs.SetString("BugReporter_Username", m_Username.text);
        }
    }

    void ShowMain(bool b)
    {
        m_Main.SetActive(b);
    }

    void ShowMessageBox(bool b)
    {
        m_MessageBox.SetActive(b);
    }

   IEnumerator CR_SubmitNow()
    {
        m_iCurrentError = Error.None;

        // Validation failures end the routine before the progress view appears, leaving only the
        // message box.
        if (m_Description.text.Length <= 0)
        {
            OnError(Error.NoDescription);
            yield break;
        }

        if (m_IncludeScreenshot.isOn)
        {
            // Falls back to Camera.main when no camera is assigned in the inspector.
            if (m_Camera == null)
                GrabCamera();

            if (m_Camera == null)
            {
                // screenshot camera still missing, abort.
                OnError(Error.NoCameraForScreenshot);
                yield break;
            }
        }

        // One ID is made per submission, and the screenshot, log and save uploads all use it as
        // their file name.
        GenerateUniqueID();

        m_WorkInProgress.SetActive(true);
        ShowMain(false);
        ShowMessageBox(false);

        if (m_IncludeScreenshot.isOn)
        {
            // A screen-sized temporary texture with a 24-bit depth buffer; GrabScreenshotNow reads
            // it and then releases it.
            m_Camera.targetTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 24);
            m_bTakeScreenShotOnNextFrame = true;
        }

        // Yielding a plain value waits one frame; LateUpdate in this frame takes the screenshot,
        // so m_ByteArray is filled when the routine continues.
        yield return m_bTakeScreenShotOnNextFrame;

        if (m_IncludeScreenshot.isOn)
        {
            // Each upload step reports its own failure through OnError and ends only itself. This
            // routine goes on with the next steps, and because OnError stored the error, the final
            // message shows the submission error.
            yield return CR_UploadScreenshot();
        }

        if (m_IncludeLog.isOn)
        {
            yield return CR_UploadLog();
        }

        if (m_IncludeSavegame.isOn)
        {
            yield return CR_UploadSavegame();
        }

        yield return CR_SendEmail();

        m_WorkInProgress.SetActive(false);

        // Shows the success text when no step stored an error, otherwise the last stored error.
        OnError(m_iCurrentError);
        Clear();
    }

    void SetupMessage(Error error)
    {
        switch(error)
        {
            case Error.None:                    m_Message.text = m_sMsg_Error_None; break;
            case Error.NoDescription:           m_Message.text = m_sMsg_Error_NoDescription; break;
            case Error.SubmissionError:         m_Message.text = m_sMsg_Error_SubmissionError; break;
            case Error.CancelledByUser:         m_Message.text = m_sMsg_Error_CancelledByUser; break;
            case Error.NoCameraForScreenshot:   m_Message.text = m_sMsg_Error_NoCameraForScreenshot; break;
        }
    }

    /// <summary>
    /// Every outcome, success (Error.None) included, goes through here: the form is hidden and the
    /// message box shows the matching text.
    /// </summary>
    void OnError(Error error)
    {
        m_iCurrentError = error;
        ShowMain(false);
        ShowMessageBox(true);
        SetupMessage(error);
    }

    void GenerateUniqueID()
    {
        m_sUniqueID = "";
        // Sixteen characters, each picked with Random.Range(0, length), whose upper bound is
        // exclusive for ints, so every index is valid.
        for(int i = 0; i < 16; i++)
        {
            int lIndex = UnityEngine.Random.Range(0, m_sChars.Length);
            m_sUniqueID += m_sChars.Substring(lIndex, 1);
        }
    }

    void GrabCamera()
    {
        m_Camera = Camera.main;
    }

    void GrabScreenshotNow()
    {
        RenderTexture lCameraRT = m_Camera.targetTexture;

        // RGB24 with no mipmaps, sized to the temporary texture so ReadPixels below copies the
        // whole render.
        Texture2D image = new Texture2D(lCameraRT.width, lCameraRT.height, TextureFormat.RGB24, false);

        Camera cam = m_Camera;
        // Both the screenshot camera and its child named "CameraInHand", when present, are rendered
        // into the same texture, so the held-item layer appears in the shot.
        Transform lInHand = cam.transform.Find("CameraInHand");
        Camera camInHand = lInHand != null ? lInHand.GetComponent<Camera>() : null;
        cam.targetTexture = lCameraRT;
        if (camInHand != null) camInHand.targetTexture = lCameraRT;
        // ReadPixels copies from the active render texture, so it has to be set before reading.
        RenderTexture.active = lCameraRT;
       
        Rect rect = new Rect(0, 0, lCameraRT.width, lCameraRT.height);
        cam.Render();
        if (camInHand != null) camInHand.Render();

        image.ReadPixels(rect, 0, 0);
        image.Apply();

        // Camera targets and the active texture are reset before the temporary texture is
        // released, so nothing still points at a released texture.
        if (camInHand != null) camInHand.targetTexture = null;
        cam.targetTexture = null;
        RenderTexture.active = null;

        m_ByteArray = image.EncodeToPNG();
        RenderTexture.ReleaseTemporary(lCameraRT);

        m_Camera.targetTexture = null;
        // Clearing the flag stops LateUpdate from capturing again.
        m_bTakeScreenShotOnNextFrame = false;
    }

    IEnumerator CR_UploadScreenshot()
    {
        Debug.Log("Uploading screenshot...");
        WWWForm form = new WWWForm();
        // The PNG bytes are sent in the "file" field under the unique ID followed by .png.
        form.AddBinaryData("file", m_ByteArray, m_sUniqueID + ".png", "image/png");

        string sURL = "https://feedback.example/PHPs/upload_screenshot.php?name=" + m_sServerName;
        WWW www = new WWW(sURL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log(www.error);
            OnError(Error.SubmissionError);
            yield break;
        }
        else
        {
            Debug.Log("Done " + www.text);
            // The server response is appended to the base path to form the link listed in the
            // message, with spaces stripped out.
            m_sLinkToScreenShot = "https://feedback.example/PHPs/" + www.text;
            m_sLinkToScreenShot = m_sLinkToScreenShot.Replace(" ", "");
        }
    }

    IEnumerator CR_UploadLog()
    {
        Debug.Log("Uploading log contents....");

        string s = "";
        // Joins every captured log entry, one per line, including the stack traces added to
        // errors.
        foreach (string sLine in ms_sLogLines)
        {
            s += sLine + "\n";
        }

        byte[] lByte = Encoding.UTF8.GetBytes(s);

        WWWForm form = new WWWForm();
        form.AddField("file", "file");
        form.AddBinaryData("file", lByte, m_sUniqueID + ".log", "text/plain");

        string sURL = "https://feedback.example/PHPs/upload_log.php?name=" + m_sServerName;
        WWW www = new WWW(sURL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log(www.error);
            OnError(Error.SubmissionError);
            yield break;
        }
        else
        {
            Debug.Log("Done " + www.text);
            m_sLinkToLog = "https://feedback.example/PHPs/" + www.text;
            m_sLinkToLog = m_sLinkToLog.Replace("   ", "");
        }
    }

    IEnumerator CR_UploadSavegame()
    {
        m_sLinkToSavegame = "";

        // check latest savegame and upload that one
        string sSaveGameFileNameUsingReserveFirst;
        // Only runs when the save manager reports a file to continue; otherwise the link stays
        // empty and the message leaves out the savegame line.
        if (SaveFileManager.CheckIfThereIsFileToContinue(out sSaveGameFileNameUsingReserveFirst))
        {
            Debug.Log("Uploading latest save... " + sSaveGameFileNameUsingReserveFirst);

            string sPath = SaveSystemGame.Path;

            // Read  Latest save
            byte[] lByte = System.IO.File.ReadAllBytes(sPath + "/" + sSaveGameFileNameUsingReserveFirst);

            // The whole save file is read into memory above and sent under a .save name built from
            // the unique ID.
            WWWForm form = new WWWForm();
            form.AddField("file", "file");
            form.AddBinaryData("file", lByte, m_sUniqueID + ".save", "text/plain");

            string sURL = "https://feedback.example/PHPs/upload_log.php?name=" + m_sServerName;
            WWW www = new WWW(sURL, form);

            yield return www;

            if (www.error != null)
            {
                Debug.Log(www.error);
                OnError(Error.SubmissionError);
                yield break;
            }
            else
            {
                Debug.Log("Done " + www.text);
                m_sLinkToSavegame = "https://feedback.example/PHPs/" + www.text;
                m_sLinkToSavegame = m_sLinkToSavegame.Replace("   ", "");
            }
        }
    }

    IEnumerator CR_SendEmail()
    {
        Debug.Log("Sending email...");

        string sMsg = "";
        // The message body uses <br> line breaks, and the free-text description is percent-escaped
        // so its characters cannot break the query string.
        sMsg += "" + "Version: " + Version.Instance.CurrentAsString + "<br><br>";
        sMsg += "" + "Username: " + m_Username.text + "<br>";
        sMsg += "" + "Category: " + m_iBugCategory + "<br><br>";
        sMsg += "Description:<br>";
        sMsg += "" + Uri.EscapeDataString(m_Description.text) + "<br><br>";
        if (m_IncludeScreenshot.isOn)
        {
            sMsg += "Screenshot: " + m_sLinkToScreenShot + "<br>";
        }
        if (m_IncludeLog.isOn)
        {
            sMsg += "Log: " + m_sLinkToLog + "<br>";
        }

        // The savegame line also needs a link, since CR_UploadSavegame leaves it empty when there
        // is no save.
        if (m_IncludeSavegame.isOn && m_sLinkToSavegame != "")
        {
            sMsg += "Savegame: " + m_sLinkToSavegame + "<br>";
        }

        // The whole message travels in the URL query, so spaces are encoded. Ampersands, hashes
        // and equals signs outside the escaped description are replaced or removed, since they
        // would otherwise end the message parameter or the URL.
        sMsg = sMsg.Replace(" ", "%20");
        sMsg = sMsg.Replace("&", "and");
        sMsg = sMsg.Replace("   ", "");
        sMsg = sMsg.Replace("#", "");
        sMsg = sMsg.Replace("=", "");

        string lRecipients = "";
        // Builds a comma-joined list with no trailing comma, so three addresses give two commas.
        for (int i = 0; i < m_sRecipientAddresses.Length; i++)
        {
            lRecipients += m_sRecipientAddresses[i];

            if (i < m_sRecipientAddresses.Length - 1)
            {
                lRecipients += ",";
            }
        }

        string sSender = "User feedback (" + m_sGameTitle + ")";
        sSender = sSender.Replace(" ", "%20");

        string sURL = "https://feedback.example/PHPs/user_feedback.php?mail=" + lRecipients + "&sender=" + sSender + "&message=" + sMsg.Replace(" ", "%20");

        Debug.Log("Sending: '" + sURL + "'");

        // A request without form data is sent as a GET.
        WWW www = new WWW(sURL);
        yield return www;

        if (www.error != null)
        {
            Debug.Log(www.error);
            OnError(Error.SubmissionError);
            yield break;
        }
        else
        {
            Debug.Log("Done.");
        }
    }

    void Clear()
    {
        m_ByteArray = null;
    }

    void OnLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        string s = logString;
        if(type == LogType.Error || type == LogType.Exception)
        {
            // Only Error and Exception entries raise the count and get their stack trace appended.
            ErrorCount++;

            if (m_bDisplayErrorCounter)
            {
                m_Errors.SetActive(true);
                m_ErrorsCount.text = "Errors: " + ErrorCount;
            }
            
            s += "\n" + stackTrace;
        }

        ms_sLogLines.Add(s);
    }

    public void SetErrorBoxVisible(bool b)
    {
        m_bDisplayErrorCounter = b;

        // Hiding turns the box off at once; showing brings it back only when at least one error
        // has been logged, with a refreshed count.
        if (!b && m_Errors.activeSelf)
        {
            m_Errors.SetActive(false);
            return;
        }

        if (b && !m_Errors.activeSelf && ErrorCount > 0)
        {
            m_Errors.SetActive(true);
            m_ErrorsCount.text = "Errors: " + ErrorCount;
        }
    }
}
