/*
 * Represents one entry of the load-game list. Setup fills it from a save name: the date parsed
 * from the name becomes its label and sort key, quick info comes from the cloud database, and the
 * screenshot comes from a matching PNG or a random fallback. Pressing the delete ring, or a
 * forwarded gamepad X hold, fills that ring over half a second in Update. When the ring is full it
 * deletes all selected saves if there are any, otherwise only this save, and the list is rebuilt.
 * Pressing the selection area toggles the checkbox, and a release anywhere else loads the save.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.IO;
using System;


public class GUILoadGameListButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    TextMeshProUGUI m_uiNormalText = null;

    [SerializeField]
    TextMeshProUGUI m_uiHighText = null;

    [SerializeField]
    Image _deleteSaveButton = null;

    [SerializeField]
    Image m_DeleteDelayRing = null;

    [SerializeField]
    Image _cloudImage = null;

    [SerializeField]
    Image _betaImage = null;

    [SerializeField]
    Image _customModeImage = null;

    [SerializeField]
    Image m_SelectionArea = null;

    [SerializeField]
    Image m_SelectionBox = null;

    [SerializeField]
    Image m_SelectionTick = null;

    QuickAccessToSaveFileDataBase.QuickInfo _quickInfo;

    /// <summary>
    /// The save name passed to Setup. It is used for loading, for deletion and for deriving the
    /// screenshot name.
    /// </summary>
    public string m_sSaveFilePath = "";

    public QuickAccessToSaveFileDataBase.QuickInfo QuickInfo { get { return _quickInfo; } }

    GUILoadGameList m_LoadGameList;

    public System.DateTime m_Date;

    public Texture m_Screenshot;

    /// <summary>
    /// True while the delete ring is filling. It is set by a pointer press on the ring or by
    /// ForceDeletion.
    /// </summary>
    bool m_bDeletion;
    /// <summary>
    /// Marks a press that toggled selection, so that the following release does not load the save.
    /// </summary>
    bool m_bSelectionNow;
    bool m_bSelected;

    private void Update()
    {
        if (m_bDeletion)
        {
            // Fills at 2 per second, so the ring is full after 0.5 s.
            m_DeleteDelayRing.fillAmount += Time.deltaTime * 2;

            if (m_DeleteDelayRing.fillAmount >= 1)
            {
                m_DeleteDelayRing.fillAmount = 1;
                m_bDeletion = false;

                // If any entry is selected, the hold deletes the whole selected set, even when
                // this entry is not part of it.
                if (m_LoadGameList.GetSelectedCount() > 0)
                {
                    // Looked up before DeleteSelectedFiles rebuilds the list, while this object is
                    // still in the hierarchy.
                    ControllerNavigation cno = GetComponentInParent<ControllerNavigation>();

                    m_LoadGameList.DeleteSelectedFiles();

                    if (ControllerSupport.Instance.IsActive() && cno)
                        cno.OnGamepadInUse();
                }
                else
                {
                    SaveSystemGame.DeleteSaveFile(m_sSaveFilePath);

                    GetComponentInParent<GUIMainMenu>().RefreshContinueButton();
                    EventSystem.current.SetSelectedGameObject(null);

                    ControllerNavigation cn = GetComponentInParent<ControllerNavigation>();

                    // Destroy is deferred to the end of the frame, so the next line can still find
                    // the parent list.
                    Destroy(gameObject);
                    GetComponentInParent<GUILoadGameList>().RefreshButtonList();

                    if (ControllerSupport.Instance.IsActive() && cn)
                        cn.OnGamepadInUse();
                }
            }
        }
    }

    //================================================================================
    public void OnPointerEnter(PointerEventData eventData)
    {
        m_LoadGameList.OnListButtonHighlighted(this);

        //Highlight deletion button

        _deleteSaveButton.color = Color.red;
        _cloudImage.color = Color.black;
        _customModeImage.color = Color.black;

        m_SelectionBox.color = m_SelectionTick.color = Color.black;
    }
    //================================================================================
    public void OnPointerExit(PointerEventData eventData)
    {
        //Unhighlight deletion button

        _deleteSaveButton.color = Color.black;
        _cloudImage.color = Color.white;
        _customModeImage.color = Color.white;

        m_SelectionBox.color = m_SelectionTick.color = Color.white;
    }
    //================================================================================
    public void OnPointerDown(PointerEventData eventData)
    {
        // hovered holds every object under the pointer. A press on the ring starts deletion, and a
        // press on the selection area toggles the checkbox.
        foreach (GameObject go in eventData.hovered)
        {
            if (go == m_DeleteDelayRing.gameObject)
            {
                m_bDeletion = true;
            }
            else if(go == m_SelectionArea.gameObject)
            {
                ToggleSelection();
                m_bSelectionNow = true;
            }
        }
    }
    //================================================================================
    public void OnPointerUp(PointerEventData eventData)
    {   
        //M_selectionNow is used so that deleting with selection deos not load the saveGame
        if (!m_bDeletion && !m_bSelectionNow)
        {
            Debug.Log("LOADING SAVE FILE: " + m_sSaveFilePath);

            m_LoadGameList.OnListButtonClicked(this);
            return;
        }

        //Cancel new game deletion

        m_DeleteDelayRing.fillAmount = 0;
        // Releasing cancels an unfinished ring. If the ring already filled, Update has already
        // performed the deletion.
        m_bDeletion = m_bSelectionNow = false;
    }
    //================================================================================
    public void Setup(string sFilePath, GUILoadGameList ui)
    {
        m_LoadGameList = ui;
        m_sSaveFilePath = sFilePath;
        // The date is parsed from the name and serves both as the label and as the list's sort
        // key.
        m_Date = SaveSystemGame.NameOfFileToDate(sFilePath);
        name = m_sSaveFilePath;
        m_uiNormalText.text = m_Date.ToString();
        m_uiHighText.text = m_Date.ToString();

        m_uiNormalText.text = m_Date.ToString();
        m_uiHighText.text = m_Date.ToString();

        string fileName = Path.GetFileName(sFilePath);
        // The quick info is looked up by the file-name part only.
        _quickInfo = SteamCloud.Instance.QuickAccessToSaveFileDataBase.GetQuickDataByName(fileName);



        string screenShotPath = sFilePath;
        // Example: "abc.save" becomes PathImages + "/abc.png".
        screenShotPath = screenShotPath.Replace(".save", ".png");
        screenShotPath = SaveSystemGame.PathImages + "/" + screenShotPath;

        //Load texture from path
        m_Screenshot = ui.GetScreenShotFromFile(screenShotPath);

        _cloudImage.gameObject.SetActive(_quickInfo.GetCloud);
        _betaImage.gameObject.SetActive(_quickInfo.GetBeta);
        _customModeImage.gameObject.SetActive(_quickInfo.GetCustomMode);

        if (m_Screenshot == null)
            m_Screenshot = ui.GetRandomScreenshot();


        // RefreshButtonList reorders the siblings by date afterwards anyway.
        transform.SetAsFirstSibling();

        //deselect
        Select(false);

        ControllerNavigationElement _nav = GetComponent<ControllerNavigationElement>();
    }
    //================================================================================


    //================================================================================
    public void ForceDeletion(bool b)
    {
        // Called every frame with the X state. True keeps the ring filling, and false empties it.
        if (b)
        {
            m_bDeletion = true;
        }
        else
        {
            m_DeleteDelayRing.fillAmount = 0;
            m_bDeletion = false;
        }
    }
    //================================================================================
    public void Select(bool b)
    {
        // Every change refreshes the list's delete-selected button, so m_LoadGameList must be set
        // before the first call, as Setup does.
        m_bSelected = b;
        m_SelectionTick.gameObject.SetActive(b);

        m_LoadGameList.RefreshDeleteSelectedButton();
    }
    //================================================================================
    public void ToggleSelection()
    {
        Select(!m_bSelected);
    }
    //================================================================================
    public bool IsSelected()
    {
        return m_bSelected;
    }
    //================================================================================
    public void OnSelectedWithController()
    {
        // Uses the same black as mouse hover, so the controller highlight looks the same.
        m_SelectionBox.color = m_SelectionTick.color = Color.black;
    }
    //================================================================================

    public void OnDeselectedWithController()
    {
        m_SelectionBox.color = m_SelectionTick.color = Color.white;
    }
    //================================================================================
}
