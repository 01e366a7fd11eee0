/*
 * Keeps a row of icons in sync with the character's active states and shows a name, description
 * and extra-info panel for the icon under the mouse. SetVisible adds or removes an icon cloned
 * from a template. Each clone is named after its state, so later lookups, flashing and
 * localization keys all work by that name. Each frame, while the cursor is unlocked, Update
 * raycasts the UI at the cursor and records which icon is hit; RefreshItemInfo then shows, hides
 * or refills the info panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUICharacterStates : MonoBehaviour
{
    [SerializeField] private RectTransform m_tParent;
    [SerializeField] private GameObject m_Template;
    [SerializeField] private GameObject m_StateInfo;

    /// <summary>
    /// Written by CheckForHoveredStateIcon and read by RefreshItemInfo; _lastHoveredState lets the
    /// panel's texts be rebuilt only when the hovered icon changes.
    /// </summary>
    private GameObject m_HoveredState;
    private GameObject _lastHoveredState;

    private TextMeshProUGUI m_uiItemInfoName;
    private TextMeshProUGUI m_uiItemInfoDescription;
    private TextMeshProUGUI m_uiAdditionalInfo;

    private List<GameObject> m_StateUIs = new();
    /// <summary>
    /// The pointer data and result list live across frames, so the per-frame raycast reuses them.
    /// </summary>
    private PointerEventData _pointerEventData;
    private List<RaycastResult> _raycastResults = new();
    public static GUICharacterStates Instance;
    private void Awake()
    {
        Instance = this;
        // The info panel needs direct children named Name, Description and AdditionalInfo, each
        // with a TextMeshProUGUI; if one is missing, Find returns null and the GetComponent call
        // throws.
        m_uiItemInfoName = m_StateInfo.transform.Find("Name").GetComponent<TextMeshProUGUI>();
        m_uiItemInfoDescription = m_StateInfo.transform.Find("Description").GetComponent<TextMeshProUGUI>();
        m_uiAdditionalInfo = m_StateInfo.transform.Find("AdditionalInfo").GetComponent<TextMeshProUGUI>();
        _pointerEventData = new PointerEventData(EventSystem.current)
        {
            pointerId = -1
        };
    }
    private void Start()
    {
        m_Template.SetActive(false);
    }

    private void Update()
    {
        // While the cursor is locked no raycast runs, so m_HoveredState keeps its last value.
        if (Cursor.lockState == CursorLockMode.None)
        {
            CheckForHoveredStateIcon();
        }
        RefreshItemInfo();
    }

    public void Flash(CharacterState state)
    {
        // There is no early exit, so every icon whose name equals the state's name flashes.
        foreach (var ui in m_StateUIs)
        {
            if (ui.name == state.name)
            {
                ui.GetComponent<GUIFlasher>().Flash();
            }
        }
    }

    public void SetVisible(CharacterState state, bool b)
    {
        if (b)
        {
            // The HasState check keeps this path to at most one icon per state name.
            if(!HasState(state))
            {
                AddState(state);
            }
            return;
        }

        if (HasState(state))
        {
            RemoveState(state);
        }
    }

    private bool HasState(CharacterState state)
    {
        foreach (var ui in m_StateUIs)
        {
            if (ui.name == state.name)
            {
                return true;
            }
        }
        return false;
    }

    private void AddState(CharacterState state)
    {
        var ui = Instantiate(m_Template);
        ui.name = state.name;
        // Clones go under the template's parent, not m_tParent; false keeps the template's local
        // layout values instead of its world position.
        ui.transform.SetParent(m_Template.transform.parent, false);
        // The template is hidden in Start, so each clone must be switched on.
        ui.SetActive(true);
        ui.GetComponent<Image>().sprite = state.Icon;
        m_StateUIs.Add(ui);
    }

    private void RemoveState(CharacterState state)
    {
        foreach (var stateUI in m_StateUIs)
        {
            if (stateUI.name == state.name)
            {
                // Returning right after Remove means the foreach never advances over the changed
                // list.
                m_StateUIs.Remove(stateUI);
                Destroy(stateUI);
                return;
            }
        }
    }

    private void CheckForHoveredStateIcon()
    {
        m_HoveredState = null;
        _pointerEventData.position = Input.mousePosition;
        EventSystem.current.RaycastAll(_pointerEventData, _raycastResults);

        GameObject hitObject = null;
        // The loop never breaks, so if several results are state icons the last one in the list
        // wins.
        for (int i = 0; i < _raycastResults.Count; i++)
        {
            hitObject = _raycastResults[i].gameObject;

            if(hitObject)
            {
                foreach (var stateUI in m_StateUIs)
                {
                    if(stateUI == hitObject)
                    {
                        m_HoveredState = hitObject;
                    }
                }
            }
        }
    }

    private void RefreshItemInfo()
    {
        if(m_HoveredState == null)
        {
            m_StateInfo.SetActive(false);
            _lastHoveredState = null;
            return;
        }
        
        if(m_HoveredState != _lastHoveredState)
        {
            m_StateInfo.SetActive(true);

            // The keys are the icon name and the name plus "_desc"; the extra line comes from
            // KazioStates, looked up by the same name.
            m_uiItemInfoName.text = LocalizedTexts.Get(m_HoveredState.name);
      
            m_uiItemInfoDescription.text = LocalizedTexts.Get(m_HoveredState.name + "_desc");

            m_uiAdditionalInfo.text = KazioStates.Instance.GetStateInfo(m_HoveredState.name);

            _lastHoveredState = m_HoveredState;
        }
    }
}
