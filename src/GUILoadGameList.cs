/*
 * Drives the load-game panel. After a short frame delay it builds one button per entry in the
 * quick-access save database, sorts them newest first, links them for controller navigation, and
 * shows the stats and screenshot of the highlighted entry. Mouse input arrives through each
 * button's pointer handlers. Gamepad input is polled in Update: a Y tap toggles one entry, a
 * one-second Y hold toggles all, and the X state is passed to the selected button to fill its
 * delete ring. Selection state lives on the buttons; this class counts it when it needs to, and
 * rebuilds the list after deletions.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;




public class GUILoadGameList : MonoBehaviour, IControllerNavigationWindow
{
    //Prefab button that contains the buttons used for loading a game
    [SerializeField]

    //Select the list button

    GameObject m_ListButtonPrefab = null;

    [SerializeField]
    RawImage m_uiScreenshot = null;

    [SerializeField]

    //Inscribe the main menu !!!
    GUIMainMenu m_MainMenu = null;

    //The gameobject of the ScrollView in the Load Game UI
    [SerializeField]
    RectTransform m_rtList = null;
    [SerializeField]
    Image m_SelectAllTick = null;

    [SerializeField]
    Image m_SelectAllRing = null;

    [SerializeField]
    GameObject m_DeleteSelectedButton = null;

    [SerializeField]
    TextMeshProUGUI m_DeleteConfirmationMessage = null;

    [Header("Stats")]
    [SerializeField]
    TextMeshProUGUI m_uiStatsNames = null;
    [SerializeField]
    TextMeshProUGUI m_uiStatsValues = null;
        
    [SerializeField]
    TextMeshProUGUI _autoSaveUI = null;

    [SerializeField]
    TextMeshProUGUI _cloudUI = null;

    [SerializeField]
    TextMeshProUGUI _customMode = null;

    /// <summary>
    /// Taken from the SteamCloud singleton in Start. Its ListOfSaveInfo decides how many buttons
    /// RefreshButtonList creates.
    /// </summary>
    QuickAccessToSaveFileDataBase _quickAccessSave;

    //List of random possible screenshots
    [SerializeField]
    Texture[] m_TempScreenshots = null;

    //The navigator for the game
    ControllerNavigation m_CN;
    ScrollRect m_ListScrollRect;
    RectTransform m_ListViewport;

    /// <summary>
    /// Last select-all state. ToggleSelectAll flips it, and a successful bulk delete resets it to
    /// false.
    /// </summary>
    bool m_bSelectAll;
    /// <summary>
    /// Seconds the gamepad Y button has been held, clamped at 1. It is mirrored into the select-all
    /// ring's fill.
    /// </summary>
    float m_fHoldYTimer;

    void Awake()
    {
        // Makes sure the save and image folders exist before any list entry tries to read from
        // them. CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(SaveSystemGame.Path);
        Directory.CreateDirectory(SaveSystemGame.PathImages);

        // The list content's parent is taken as the viewport, and the ScrollRect is found by
        // searching upward from there.
        m_ListViewport = m_rtList.parent.GetComponent<RectTransform>();
        m_ListScrollRect = m_ListViewport.GetComponentInParent<ScrollRect>();

        m_CN = GetComponent<ControllerNavigation>();
    }

    void Start()
    {
        _quickAccessSave = SteamCloud.Instance.QuickAccessToSaveFileDataBase;
        StartCoroutine(SetupWithDelay());
    }

    IEnumerator SetupWithDelay()
    {
        // Waits 25 frames before building the list, because each yield of 0 resumes on the next
        // frame.
        for (int i = 0; i < 25; i++)
        {
            yield return 0;
        }

        RefreshButtonList();

        // Hides these only after the list is built, so the panel opens with nothing selected.
        m_SelectAllTick.gameObject.SetActive(false);
        m_DeleteSelectedButton.SetActive(false);
    }

    void Update()
    {
        // Escape returns to main menu panel 0 whether or not a controller is active.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            m_MainMenu.PanelAnim(0);
        }

        if(ControllerSupport.Instance.IsActive())
        {
            if(m_CN.enabled)
            {
                // Auto-scrolling must run before UpdateDeletion, because UpdateDeletion reads the
                // m_SelectedOnList value cached here in the same frame.
                UpdateScrollToSelected(m_ListScrollRect, m_rtList, m_ListViewport); 
                UpdateDeletion();
            }
            
            // Tap versus hold: if Y is released after 0.4 s, the timer is 0.4, so only the
            // highlighted entry is toggled. If Y is held past 1 s, the timer clamps at 1 with the
            // ring full, and release toggles every entry. Both cases reset the timer and the ring
            // on release.
            if (ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_Y))
            {
                m_fHoldYTimer += Time.deltaTime;
                if (m_fHoldYTimer > 1)
                    m_fHoldYTimer = 1;

                m_SelectAllRing.fillAmount = m_fHoldYTimer;
            }
            else
            {
                if(m_fHoldYTimer >= 1)
                {
                    ToggleSelectAll();

                    m_fHoldYTimer = 0;
                }
                else if(m_fHoldYTimer > 0)
                {
                    ToggleSelectedEntrySelection();
                }

                m_fHoldYTimer = m_SelectAllRing.fillAmount = 0;
            }
        }
    } 

    void RefreshUIFrom(GUILoadGameListButton but)
    {
        // A null button clears the values text and hides the three badges. The names text and the
        // screenshot are left unchanged.
        if(but == null)
        {
            m_uiStatsValues.text = "";
        
            _autoSaveUI.gameObject.SetActive(false);
            _cloudUI.gameObject.SetActive(false);
            _customMode.gameObject.SetActive(false);

            return;
        }

        QuickAccessToSaveFileDataBase.QuickInfo quickInfo = but.QuickInfo;

        //Set game time
        float gameTime = quickInfo.GetGameTime;

        // Example: 5430 s gives hours 1 and mins (5430 - 3600) / 60 = 30, shown as "1 h 30 m".
        // Under one minute shows "1 m". With zero hours the null prefix concatenates as an empty
        // string.
        int hours = (int)(gameTime / 3600);
        int mins = ((int)gameTime - (hours * 3600)) / 60;
        
        string hoursPref = hours > 0 ? hours + " h" : null;
        string minsPref = mins > 0 ? mins +" m" : 1 + " m";

        DateTime inGameTime = quickInfo.GetDateInGame;

        //Set Stats names
        m_uiStatsNames.text = LocalizedTexts.Get("SaveStats_DateInGame") + "<br>"
            + LocalizedTexts.Get("SaveStats_TotalTime") + "<br>"
            + LocalizedTexts.Get("SaveStats_Money") + "<br>"
            + LocalizedTexts.Get("Age");

        // The stored in-game date is shifted by TimeController.ms_iDisplayedYearsAdd years before
        // it is formatted.
        m_uiStatsValues.text = Utils.DateTimeToStringUniversal(inGameTime.AddYears(
            TimeController.ms_iDisplayedYearsAdd)) + "<br>"
            + hoursPref + " " 
            + minsPref + "<br>"
            +quickInfo.GetMoney + "<br>"
            +quickInfo.GetAge;



        //Set Screenshot
        m_uiScreenshot.texture = but.m_Screenshot;

        _autoSaveUI.gameObject.SetActive(quickInfo.GetAutoSave);
        _cloudUI.gameObject.SetActive(quickInfo.GetCloud);
        _customMode.gameObject.SetActive(quickInfo.GetCustomMode);

        //Refresh overlays when using controller
        if(ControllerSupport.Instance.IsActive())
        {

            // Every button first loses the controller highlight, so that only the passed button
            // ends up marked.
            GUILoadGameListButton[] buttons = m_ListScrollRect.GetComponentsInChildren<GUILoadGameListButton>();

            foreach (GUILoadGameListButton button in buttons)
                button.OnDeselectedWithController();

            but.OnSelectedWithController();
        }
    }
    public void RefreshButtonList()
    {
        // The list is rebuilt from scratch, and the old buttons are destroyed along with their
        // navigation elements.
        Utils.DestroyChildrenOf(m_rtList);

        List<GUILoadGameListButton> buttons = new List<GUILoadGameListButton>();

        //Step 1: create gameObjects & set savePath
        int saveCount = _quickAccessSave.ListOfSaveInfo.Count;
        for (int i = 0; i < saveCount; i++)
        {
            GameObject button = Instantiate(m_ListButtonPrefab);
            button.transform.SetParent(m_rtList);

            button.transform.localPosition = Vector3.zero;
            button.transform.localScale = Vector3.one;

            GUILoadGameListButton but = button.GetComponent<GUILoadGameListButton>();
            // A save whose Setup throws is logged and skipped. It is unparented first because
            // Destroy only takes effect at the end of the frame, and the loops below index
            // m_rtList's children.
            try
            {
                but.Setup( _quickAccessSave.ListOfSaveInfo[i].GetName, this);
            }
            catch(Exception e)
            {
                Debug.LogError("LOG ERROR: GUI Load Game List: "+ e.Message);
                button.transform.SetParent(null);
                Destroy(button);
                continue;
            }
            
            buttons.Add(but);
        }

        // Content height is 70 units per save, so the scroll range grows with the number of saves.
        m_rtList.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, saveCount * 70);
       
        //Step 2: physically sort gameObjects by most recent date
        buttons.Sort((x,y)=>
        {
            return y.m_Date.CompareTo(x.m_Date);
        });

        // Finds each sorted button among the children and moves it to sibling index i, so the
        // on-screen order matches the sorted list.
        for (int i = 0; i < buttons.Count; i++)
        {
            for (int j = 0; j < buttons.Count; j++)
            {
                Transform listChild = m_rtList.GetChild(j);
                if (buttons[i].transform == listChild)
                {
                    listChild.SetSiblingIndex(i);
                    break;
                }
            }
        }

        //Step3: Create controller navigation for buttons
        ControllerNavigationElement prev = null;
        // Builds a vertical chain: each element's up link is the previous element, and the
        // previous element's down link points back. The first element is flagged m_bFirst. The
        // ends do not wrap around.
        for (int i = 0; i < m_rtList.childCount; i++)
        {
            Transform child = m_rtList.GetChild(i);

            ControllerNavigationElement elem = child.gameObject.AddComponent<ControllerNavigationElement>();
            if(i == 0)
            {
                elem.m_bFirst = true;
            }

            GUILoadGameListButton lb = child.GetComponent<GUILoadGameListButton>();
            // lb is declared inside the loop, so each lambda captures its own button. Confirm
            // loads that save, and select refreshes the stats.
            elem.OnConfirmEvent += () => { OnListButtonClicked(lb); };
            elem.OnSelectEvent += () => { OnListButtonHighlighted(lb); };

            elem.m_NextUp = prev;

            if (prev != null)
            {
                prev.m_NextDown = elem;
            }

            prev = elem;
        }

        // The stats start cleared until an entry is highlighted.
        RefreshUIFrom(null);
    }

 

    public void OnListButtonClicked(GUILoadGameListButton but)
    {
        // The chosen save name is stored in GameManager's static field before the parent menu's
        // LoadGame is called.
        GameManager.ms_sSelectedSavefileName = but.m_sSaveFilePath;
        GetComponentInParent<GUIMainMenu>().LoadGame();    
    }

    public void OnListButtonHighlighted(GUILoadGameListButton but)
    {
        RefreshUIFrom(but);         
    }

    //Returns a random screenshot when there is no picture available for the save game
    public Texture GetRandomScreenshot()
    {
        // The integer Random.Range excludes its max, so any index from 0 to Length - 1 can be
        // picked. The array needs at least one texture.
        return m_TempScreenshots[UnityEngine.Random.Range(0, m_TempScreenshots.Length)];
    }

    //Loads texture for the screenshot from a file (that should be png)
    public Texture GetScreenShotFromFile(string filePath)
    {
        // Returns null when the file is missing; the list button then falls back to
        // GetRandomScreenshot.
        Texture2D loadTexture = null;

        if (File.Exists(filePath))
        {
            byte[] fileData = File.ReadAllBytes(filePath);
            // 2x2 is only a placeholder size; LoadImage replaces the size and format with those of
            // the image data.
            loadTexture = new Texture2D(2, 2, TextureFormat.RGB24, false);
            loadTexture.LoadImage(fileData); //..this will auto-resize the texture dimensions.
        }

        else
            Debug.Log("This path doesnt exists: " + filePath);

        return loadTexture;
    }


    GameObject m_SelectedOnList;
    RectTransform m_SelectedRectTransform;
    /// <summary>
    /// Used as a Lerp factor times deltaTime. At 60 fps this is about 1.67, which Lerp clamps to 1,
    /// so the scroll snaps in a single frame.
    /// </summary>
    float scrollSpeed = 100;

    void UpdateScrollToSelected(ScrollRect scrollRect, RectTransform contentRectTransform, RectTransform viewportRectTransform)
    {
        m_SelectedOnList = EventSystem.current.currentSelectedGameObject;
        if (m_SelectedOnList == null)
            return;

        // Only children of the list content are scrolled to. A selection anywhere else leaves the
        // scroll position alone.
        if (m_SelectedOnList.transform.parent != contentRectTransform.transform)
            return;
        m_SelectedRectTransform = m_SelectedOnList.GetComponent<RectTransform>();

        // Converts the selected item into a Y value measured the same way as contentScrollY.
        // contentScrollY is the normalized scroll (0 at bottom) times the scrollable height, which
        // is content height minus viewport height.
        var itemPosition = viewportRectTransform.localPosition - m_SelectedRectTransform.localPosition;
        var contentSize = contentRectTransform.rect.height - viewportRectTransform.rect.height;
        float itemCurrentY = contentRectTransform.rect.height - itemPosition.y;

        var contentScrollY = (scrollRect.normalizedPosition.y * contentSize);

        // The item's centre must stay between half an item height above the visible bottom and
        // half an item height below the visible top.
        float itemTopEdgeToBe = contentScrollY - m_SelectedRectTransform.rect.height / 2 + viewportRectTransform.rect.height;
        float itemBottomEdgeToBe = contentScrollY + m_SelectedRectTransform.rect.height / 2;

        // An overshoot past either edge is added to the current offset and normalized again.
        // Example: contentSize 700, contentScrollY 350 and an overshoot of 35 give a target of 385
        // / 700 = 0.55.
        if (itemCurrentY > itemTopEdgeToBe)
        {
            float scrollDeviation = itemCurrentY - itemTopEdgeToBe;
            scrollDeviation = (contentScrollY + scrollDeviation) / contentSize;
            scrollRect.normalizedPosition = Vector2.Lerp(scrollRect.normalizedPosition, new Vector2(0, scrollDeviation), scrollSpeed * Time.deltaTime);
        }
        else if (itemCurrentY < itemBottomEdgeToBe)
        {
            float scrollDeviation = itemCurrentY - itemBottomEdgeToBe;
            scrollDeviation = (contentScrollY + scrollDeviation) / contentSize;
            scrollRect.normalizedPosition = Vector2.Lerp(scrollRect.normalizedPosition, new Vector2(0, scrollDeviation), scrollSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Runs every frame, so releasing X passes false and cancels the ring fill on the selected
    /// button.
    /// </summary>
    void UpdateDeletion()
    {
        //Always require to press and HOLD the X button on controller 
        if (ControllerSupport.Instance.IsActive())
        {
            if (m_SelectedOnList)
            {
                ControllerNavigationElement sc = m_SelectedOnList.GetComponent<ControllerNavigationElement>();
                if (sc && sc.IsSelected())
                {
                    sc.GetComponent<GUILoadGameListButton>().ForceDeletion(ControllerSupport.Instance.IsButton("Gamepad_X"));
                }
            }
        }
    }

    //================================================================================
    //Toggling deletion
    public void ToggleSelectAll()
    {
        // GetComponentsInChildren with true also includes inactive buttons, so hidden entries
        // follow the select-all state too.
        m_bSelectAll = !m_bSelectAll;
        m_SelectAllTick.gameObject.SetActive(m_bSelectAll);

        GUILoadGameListButton[] buttons = m_ListScrollRect.GetComponentsInChildren<GUILoadGameListButton>(true);
        foreach (var but in buttons)
        {
            but.Select(m_bSelectAll);
        }

        RefreshDeleteSelectedButton();
    }
    //================================================================================
    public void RefreshDeleteSelectedButton()
    {
        // While a controller is active, the delete-selected button stays hidden, and deletion goes
        // through the held X ring instead.
        if(ControllerSupport.Instance.IsActive())
        {
            m_DeleteSelectedButton.SetActive(false);
            return;
        }

        int count = 0;
        GUILoadGameListButton[] buttons = m_ListScrollRect.GetComponentsInChildren<GUILoadGameListButton>(true);
        foreach (var but in buttons)
        {
            if(but.IsSelected())
                count++;
        }

        m_DeleteSelectedButton.SetActive(count > 0);
        // Example: three selected entries show the localized prompt followed by "(3)" on a new
        // line.
        m_DeleteConfirmationMessage.text = LocalizedTexts.Get("Confirm_DeleteSelected") + "<br>(" + count + ")";
    }
    //================================================================================
    public void DeleteSelectedFiles()
    {
        // Deletes every selected save. Only when at least one was deleted does it refresh the
        // continue button, clear the UI selection and rebuild the list.
        GUILoadGameListButton[] buttons = m_ListScrollRect.GetComponentsInChildren<GUILoadGameListButton>(true);

        int count = 0;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].IsSelected())
            {
                count++;
                SaveSystemGame.DeleteSaveFile(buttons[i].m_sSaveFilePath);
            }
        }

        Debug.Log("Deleted files: " + count);
        if(count > 0)
        {
            GetComponentInParent<GUIMainMenu>().RefreshContinueButton();
            // Clears the current selection before the rebuild destroys the selected object.
            EventSystem.current.SetSelectedGameObject(null);
            RefreshButtonList();

            m_DeleteSelectedButton.SetActive(false);
            m_SelectAllTick.gameObject.SetActive(false);
            m_bSelectAll = false;
        }
    }
    //================================================================================
    void ToggleSelectedEntrySelection()
    {
        // Toggles only the first button whose navigation element reports itself selected, then
        // stops.
        GUILoadGameListButton[] buttons = m_ListScrollRect.GetComponentsInChildren<GUILoadGameListButton>(true);

        for (int i = 0; i < buttons.Length; i++)
        {
            if(buttons[i].GetComponent<ControllerNavigationElement>().IsSelected())
            {
                buttons[i].ToggleSelection();
                return;
            }
        }
    }
    //================================================================================

    public int GetSelectedCount()
    {
        GUILoadGameListButton[] buttons = m_ListScrollRect.GetComponentsInChildren<GUILoadGameListButton>(true);

        int count = 0;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].IsSelected())
            {
                count++;
            }
        }

        return count;
    }
    //================================================================================

    public bool OnBackAction()
    {
        // Does the same as Escape, and also drops the cached selection so UpdateDeletion has
        // nothing to act on.
        m_MainMenu.PanelAnim(0);

        m_SelectedOnList = null;
        return true;
    }
    //================================================================================

    public void OnActivated ()
    {
    }
    //================================================================================

    public void OnDeactivated ()
    {
    }
    //================================================================================

    public void OnReactivated ()
    {
    }
    //================================================================================

    public GUIItemSlot OnItemTransferAttempt (GUIItemSlot sourceSlot)
    {
        // This panel holds no item slots, so there is nothing to transfer to.
        return null;
    }

}
