/*
 * Shows the interactions available for the object in view and turns Interact and InteractMore
 * input into selections. Callers push interactions in through the SetInteractions overloads,
 * either as lists or gathered from a GameObject's IInteractive components. Each call replaces the
 * current list and redraws the header, default prompt and more-interactions prompt. Update then
 * reads input every frame and raises OnInteractionSelected with the first or second entry, or
 * opens the radial menu when there are three or more. HideInteractions silences prompts and input
 * but keeps the list so UnHideInteractions can redraw it, and key labels are rebuilt whenever
 * controller support is switched on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIInteractions : MonoBehaviour
{
    /// <summary>
    /// Returns the stored list itself, not a copy, so changing it changes what Update selects from.
    /// </summary>
    public List<Interaction> CurrentInteractions
    {
        get
        {
            return this._currentInteractions;
        }
    }

    /// <summary>
    /// Raised for Interact (entry 0), for InteractMore when exactly two entries exist (entry 1),
    /// and for radial menu picks; if it is null, selections are dropped.
    /// </summary>
    public Action<Interaction> OnInteractionSelected { get; set; }

    public bool IsInteractionsMenuOpened
    {
        get
        {
            return this._radiasUICanvasManager.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one exposed.
    /// </summary>
    public static GUIInteractions Instance { get; private set; }

    /// <summary>
    /// The list is created here, before Start, because Start calls ClearInteractions, which calls
    /// Clear on it.
    /// </summary>
    private void Awake()
    {
      GUIInteractions.Instance = this;
      this._interactionHeaderLabel.text = "";
      this._currentInteractions = new List<Interaction>();
      // Every button-prompt layout starts hidden until a caller shows it.
      this.SetupAllIcons(false);
    }

    /// <summary>
    /// Caches the SettingsControls and GUIManager singletons, so both must exist by now; Update and
    /// CanUseInteractionsNow depend on them.
    /// </summary>
    private void Start()
    {
      this.m_SC = SettingsControls.Instance;
      this.m_GM = GUIManager.Instance;
      this.ClearInteractions("Start");
      this._radiasUICanvasManager.gameObject.SetActive(false);
      // Radial picks are routed back through OnRadialInteractionSelected, so listeners only
      // subscribe to this class.
      this._radiasUICanvasManager.OnInteractionSelected += new Action<Interaction>(this.OnRadialInteractionSelected);
      this._moreInteractionsName.text = LocalizedTexts.Get("MoreInteractions");
      this._SpaceAction.transform.Find("Key").GetComponent<Text>().text = LocalizedTexts.Get("Key_Space");
      this.RefreshBindings();
      // Both controller events rebuild the labels, so they switch between keyboard key names and
      // gamepad sprites as the input device changes.
      ControllerSupport.Instance.OnActivatedEvent += new Action(this.RefreshBindings);
      ControllerSupport.Instance.OnDeactivatedEvent += new Action(this.RefreshBindings);
    }

    /// <summary>
    /// Handles three exclusive states in priority order: radial menu open, prompts hidden, normal
    /// input; only the last reacts to the interact bindings.
    /// </summary>
    private void Update()
    {
      if (this._radiasUICanvasManager.gameObject.activeInHierarchy)
      {
        // Escape only closes the radial menu; no selection is raised.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
          this._radiasUICanvasManager.gameObject.SetActive(false);
        }
        if (this.m_bShowDebug)
        {
          this.m_uiDebug.text = "RADIAL active";
          return;
        }
      }
      else if (this._areInteractionsHidden)
      {
        if (this.m_bShowDebug)
        {
          this.m_uiDebug.text = "HIDDEN";
          return;
        }
      }
      else
      {
        // Interact is checked before InteractMore, so if both are down in one frame, entry 0 fires
        // first and the InteractMore branch still runs.
        if (this.m_SC.IsInputActionDown(SettingsControls.InputAction.Interact) && this._currentInteractions.Count > 0 && this.CanUseInteractionsNow())
        {
          Action<Interaction> onInteractionSelected = this.OnInteractionSelected;
          if (onInteractionSelected != null)
          {
            onInteractionSelected(this._currentInteractions[0]);
          }
        }
        // Example: with [Take, Eat], InteractMore fires Eat directly; with [Take, Eat, Drop], it
        // opens the radial menu instead.
        if (this.m_SC.IsInputActionDown(SettingsControls.InputAction.InteractMore) && this.CanUseInteractionsNow() && this._currentInteractions.Count > 1)
        {
          if (this._currentInteractions.Count > 2)
          {
            this._radiasUICanvasManager.gameObject.SetActive(true);
            // The radial menu receives the same list reference, not a copy.
            this._radiasUICanvasManager.SetInteractions(this._currentInteractions);
            return;
          }
          Action<Interaction> onInteractionSelected2 = this.OnInteractionSelected;
          if (onInteractionSelected2 != null)
          {
            onInteractionSelected2(this._currentInteractions[1]);
            return;
          }
        }
      }
    }

    /// <summary>
    /// Removing a newly built delegate works because delegate equality compares target and method.
    /// </summary>
    private void OnDestroy()
    {
      ControllerSupport.Instance.OnActivatedEvent -= new Action(this.RefreshBindings);
      ControllerSupport.Instance.OnDeactivatedEvent -= new Action(this.RefreshBindings);
    }

    /// <summary>
    /// Collects entries from every IInteractive component into the reused m_TempInteractions
    /// buffer, which then becomes the current list by reference. The next call to this overload
    /// therefore clears and refills the list that is current. For example, two components that add
    /// one entry each produce a two-entry list, and the prompt shows the second entry's name.
    /// </summary>
    public void SetInteractions(GameObject interactiveGameObject)
    {
      this.m_TempInteractions.Clear();
      foreach (IInteractive interactive in interactiveGameObject.GetComponents<IInteractive>())
      {
        interactive.GetInteractions(this.m_TempInteractions);
      }
      this.SetInteractions(this.m_TempInteractions);
    }

    /// <summary>
    /// Stores a copy, so the caller may keep changing its own list. The Force variants differ from
    /// the plain ones only by the Player reset call.
    /// </summary>
    public void ForceSetInteractions(List<Interaction> interactions)
    {
      List<Interaction> interactionsCopy = new List<Interaction>();
      interactionsCopy.AddRange(interactions);
      this.SetInteractions(interactionsCopy);
      Player.Instance.ResetLastTimeObjectSeen();
    }

    public void ForceSetInteraction(Interaction interaction)
    {
      List<Interaction> list = new List<Interaction>(1);
      list.Add(interaction);
      this.SetInteractions(list);
      Player.Instance.ResetLastTimeObjectSeen();
    }

    public void SetInteraction(Interaction interaction)
    {
      List<Interaction> list = new List<Interaction>(1);
      list.Add(interaction);
      this.SetInteractions(list);
    }

    /// <summary>
    /// Stores the caller's list by reference. When prompts are visible and the list is non-empty,
    /// the header text ends up empty. The header is only shown when prompts are hidden and the
    /// first entry has a null Action. In that case, _currentHeaderLabel is reused.
    /// </summary>
    public void SetInteractions(List<Interaction> interactions)
    {
      this._currentInteractions = interactions;
      if (interactions.Count > 0 && interactions[0].Action == null)
      {
        this._currentHeaderLabel = this.GetHeaderLabel(interactions[0].InteractionTarget);
        this._interactionHeaderLabel.text = this._currentHeaderLabel;
      }
      if (interactions.Count > 0 && !this._areInteractionsHidden)
      {
        this._currentHeaderLabel = this.GetHeaderLabel(interactions[0].InteractionTarget);
        this._interactionHeaderLabel.text = "";
        this._defaultInteraction.SetActive(true);
        // An empty Name yields blank text and disables the key glyph instead of looking up an
        // empty id.
        this._defaultInteractionName.text = ((interactions[0].Name != "") ? LocalizedTexts.Get(interactions[0].Name) : "");
        this._defaultInteractionKey.enabled = (interactions[0].Name != "");
        this._moreInteractions.SetActive(interactions.Count > 1);
      }
      else
      {
        this._interactionHeaderLabel.text = ((interactions.Count > 0 && interactions[0].Action == null) ? this._currentHeaderLabel : "");
        this._defaultInteraction.SetActive(this.m_bShowDefaultAction);
        this._moreInteractions.SetActive(false);
      }
      // activeSelf is true only when the visible branch ran with two or more entries. Exactly two
      // entries show the second entry's own name; three or more show the generic label.
      if (this._moreInteractions.activeSelf)
      {
        if (interactions.Count == 2)
        {
          this._moreInteractionsName.text = LocalizedTexts.Get(interactions[1].Name);
        }
        else
        {
          this._moreInteractionsName.text = LocalizedTexts.Get("MoreInteractions");
        }
      }
      if (this.m_bShowDebug)
      {
        this.m_uiDebug.text = "SetInteractions(List<Interaction>)\n";
        for (int i = 0; i < interactions.Count; i++)
        {
          this.m_uiDebug.text = string.Concat(new object[]
          {
              this.m_uiDebug.text,
              i,
              ". ",
              interactions[i].Name,
              "\n"
          });
        }
      }
    }

    /// <summary>
    /// Clearing the current list also empties any list a caller passed to a non-Force
    /// SetInteractions. sReason is only shown in the debug text.
    /// </summary>
    public void ClearInteractions(string sReason)
    {
      this._currentInteractions.Clear();
      this._interactionHeaderLabel.text = "";
      // The default prompt stays visible after clearing if SetDefaultActionStayVisible(true) was
      // called.
      this._defaultInteraction.SetActive(this.m_bShowDefaultAction);
      this._moreInteractions.SetActive(false);
      if (this.m_bShowDebug)
      {
        this.m_uiDebug.text = "ClearInteractions( " + sReason + " )";
      }
    }

    /// <summary>
    /// The list is kept so UnHideInteractions can redraw it; Update ignores interact input while
    /// this flag is set.
    /// </summary>
    public void HideInteractions()
    {
      this._areInteractionsHidden = true;
      this._interactionHeaderLabel.text = "";
      this._defaultInteraction.SetActive(this.m_bShowDefaultAction);
      this._moreInteractions.SetActive(false);
    }

    public void UnHideInteractions()
    {
      this._areInteractionsHidden = false;
      // Redraws through the full SetInteractions path using the stored list.
      this.SetInteractions(this._currentInteractions);
    }

    public List<Interaction> GetInteractions()
    {
      return this._currentInteractions;
    }

    /// <summary>
    /// An Item with ItemData gives the item's name, and an Item without data gives the GameObject
    /// name. A ChopAble gives the fixed, unlocalized "Tree", and anything else gives the GameObject
    /// name. The Item check comes first, so an object with both components is labelled as an Item.
    /// </summary>
    private string GetHeaderLabel(GameObject interactiveObject)
    {
      string headerLabel = "";
      // Uses Unity's object-to-bool conversion, which is false when the component is missing.
      if (interactiveObject.GetComponent<Item>())
      {
        Item item = interactiveObject.GetComponent<Item>();
        if (item != null && item.ItemData != null)
        {
          headerLabel = item.ItemData.Name;
        }
        else
        {
          headerLabel = interactiveObject.name;
        }
      }
      else if (interactiveObject.GetComponent<ChopAble>())
      {
        headerLabel = "Tree";
      }
      else
      {
        headerLabel = interactiveObject.name;
      }
      return headerLabel;
    }

    private void OnRadialInteractionSelected(Interaction selectedInteraction)
    {
      // The radial canvas is not closed here; any closing is left to the radial manager or the
      // listener.
      Action<Interaction> onInteractionSelected = this.OnInteractionSelected;
      if (onInteractionSelected == null)
      {
        return;
      }
      onInteractionSelected(selectedInteraction);
    }

    /// <summary>
    /// The flag is also read by ClearInteractions, HideInteractions and the hidden branch of
    /// SetInteractions, so it decides whether the default prompt survives those calls.
    /// </summary>
    public void SetDefaultActionStayVisible(bool stayVisible)
    {
      this.m_bShowDefaultAction = stayVisible;
      this._defaultInteraction.SetActive(stayVisible);
    }

    public void SetupDefaultAction(string sLocStringID)
    {
      // Overwritten by the next SetInteractions call that takes the visible branch.
      this._defaultInteractionName.text = LocalizedTexts.Get(sLocStringID);
    }

    public void ShowLMBAction(bool bShow)
    {
      this._LMBAction.SetActive(bShow);
    }

    public void ShowRMBAction(bool show)
    {
      this._RMBAction.SetActive(show);
    }

    public void ShowScrollAction(bool show)
    {
      this._ScrollAction.SetActive(show);
    }

    public void ShowMoveAndUpAction(bool show)
    {
      this._moveUpDownAction.SetActive(show);
    }

    public void SetupLMBAction(string sLocStringID)
    {
      this._LMBActionName.text = LocalizedTexts.Get(sLocStringID);
    }

    public void SetupRMBAction(string sLocStringID)
    {
      this._RMBActionName.text = LocalizedTexts.Get(sLocStringID);
    }

    public void SetupScrollAction(string sLocStringID)
    {
      this._ScrollActionName.text = LocalizedTexts.Get(sLocStringID);
    }

    public void SetupMoveUpDownAction(string sLocStringID)
    {
      this._moveUpDownActionName.text = LocalizedTexts.Get(sLocStringID);
    }

    public void ShowSpaceAction(bool bShow)
    {
      this._SpaceAction.SetActive(bShow);
    }

    public void SetupSpaceAction(string sLocStringID)
    {
      this._SpaceActionName.text = LocalizedTexts.Get(sLocStringID);
    }

    public bool IsSpaceActionSet()
    {
      // activeSelf reflects only the prompt's own flag, not whether its parents are active.
      return this._SpaceAction.activeSelf;
    }

    public void ShowShiftAction(bool show)
    {
      this._shiftAction.SetActive(show);
    }

    public void SetupShiftAction(string stringID)
    {
      this._shiftActionName.text = LocalizedTexts.Get(stringID);
    }

    public void SetupAllIcons(bool show)
    {
      this.ShowLMBAction(show);
      this.ShowRMBAction(show);
      this.ShowSpaceAction(show);
      this.ShowShiftAction(show);
      this.ShowMoveAndUpAction(show);
      this.ShowScrollAction(show);
    }

    public int GetInteractionsCount()
    {
      // Returns 0 rather than throwing when no list is held.
      if (this._currentInteractions != null)
      {
        return this._currentInteractions.Count;
      }
      return 0;
    }

    public void ShowDebug(bool show)
    {
      // The flag controls whether Update, SetInteractions and ClearInteractions write to the debug
      // text.
      this.m_uiDebug.gameObject.SetActive(show);
      this.m_bShowDebug = show;
    }

    /// <summary>
    /// On gamepad, each label becomes a TextMesh Pro sprite tag naming the platform button, or "??"
    /// when that action has no gamepad binding. On keyboard, only three labels are set from the
    /// primary key. The UseItem, UseItemAdditional and Sprint button labels keep whatever gamepad
    /// text they last had. Sprint uses _shiftButton on gamepad but _shiftKey on keyboard.
    /// </summary>
    public void RefreshBindings()
    {
      SettingsControls settingsControls = SettingsControls.Instance;
      // Unity's bool check on the instance guards against ControllerSupport being absent or
      // destroyed before IsActive is called.
      if (ControllerSupport.Instance && ControllerSupport.Instance.IsActive())
      {
        if (settingsControls.GetBinding(SettingsControls.InputAction.Interact).m_sGamepadInput != "")
        {
          this._defaultInteractionKey.text = "<sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(settingsControls.GetBinding(SettingsControls.InputAction.Interact).m_sGamepadInput) + ">";
        }
        else
        {
          this._defaultInteractionKey.text = "??";
        }
        if (settingsControls.GetBinding(SettingsControls.InputAction.InteractMore).m_sGamepadInput != "")
        {
          this._moreInteractionsKey.text = "<sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(settingsControls.GetBinding(SettingsControls.InputAction.InteractMore).m_sGamepadInput) + ">";
        }
        else
        {
          this._moreInteractionsKey.text = "??";
        }
        if (settingsControls.GetBinding(SettingsControls.InputAction.UseItem).m_sGamepadInput != "")
        {
          this._useItemKey.text = "<sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(settingsControls.GetBinding(SettingsControls.InputAction.UseItem).m_sGamepadInput) + ">";
        }
        else
        {
          this._useItemKey.text = "??";
        }
        if (settingsControls.GetBinding(SettingsControls.InputAction.UseItemAdditional).m_sGamepadInput != "")
        {
          this._useMoreKey.text = "<sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(settingsControls.GetBinding(SettingsControls.InputAction.UseItemAdditional).m_sGamepadInput) + ">";
        }
        else
        {
          this._useMoreKey.text = "??";
        }
        if (settingsControls.GetBinding(SettingsControls.InputAction.Sprint).m_sGamepadInput != "")
        {
          this._shiftButton.text = "<sprite name=" + ControllerSupportGUI.PlatformDependentButtonName(settingsControls.GetBinding(SettingsControls.InputAction.Sprint).m_sGamepadInput) + ">";
          return;
        }
        this._shiftButton.text = "??";
        return;
      }
      else
      {
        this._defaultInteractionKey.text = LocalizedTexts.NameOfKey(settingsControls.GetBinding(SettingsControls.InputAction.Interact).m_iPrimary);
        this._moreInteractionsKey.text = LocalizedTexts.NameOfKey(settingsControls.GetBinding(SettingsControls.InputAction.InteractMore).m_iPrimary);
        this._shiftKey.text = LocalizedTexts.NameOfKey(settingsControls.GetBinding(SettingsControls.InputAction.Sprint).m_iPrimary);
      }
    }

    /// <summary>
    /// Example: "Look" with [Take, Eat] produces "Look (2)", then "0. Take", a blank line, "1. Eat"
    /// and a trailing newline. The leading and trailing newlines per entry create the blank lines.
    /// </summary>
    public void SetDebug(string sDbg)
    {
      this.m_uiDebug.text = string.Concat(new object[]
      {
          sDbg,
          " (",
          this._currentInteractions.Count,
          ")"
      });
      for (int i = 0; i < this._currentInteractions.Count; i++)
      {
        this.m_uiDebug.text = string.Concat(new object[]
        {
            this.m_uiDebug.text,
            "\n",
            i,
            ". ",
            this._currentInteractions[i].Name,
            "\n"
        });
      }
    }

    private bool CanUseInteractionsNow()
    {
       // True only when none of the five GUIManager windows is open; both interact bindings are
       // ignored otherwise.
       return this.m_GM.Inventory.IsOpened == false
                  && this.m_GM.GUIQuestLog.IsOpened == false
                  && this.m_GM.Map.IsOpened == false
                  && this.m_GM.GUIBuilding.IsOpened == false
                  && this.m_GM.GUIMarketInfoEQ.IsOpened == false;
    }

    [UnityEngine.SerializeField]
    private Text _interactionHeaderLabel;
    [UnityEngine.SerializeField]
    private GameObject _defaultInteraction;
    [UnityEngine.SerializeField]
    private Text _defaultInteractionName;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI _defaultInteractionKey;
    [UnityEngine.SerializeField]
    private GameObject _moreInteractions;
    [UnityEngine.SerializeField]
    private Text _moreInteractionsName;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI _moreInteractionsKey;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI _useItemKey;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI _useMoreKey;
    [UnityEngine.SerializeField]
    private Text _shiftKey;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI _shiftButton;
    [UnityEngine.SerializeField]
    private RadiasUICanvasManager _radiasUICanvasManager;
    [UnityEngine.SerializeField]
    private Text m_uiDebug;
    /// <summary>
    /// The list last passed to SetInteractions, held by reference; Update, ClearInteractions and
    /// UnHideInteractions all act on it.
    /// </summary>
    private List<Interaction> _currentInteractions;
    /// <summary>
    /// Set by HideInteractions and cleared by UnHideInteractions; while true, Update skips interact
    /// input and SetInteractions takes its hidden branch.
    /// </summary>
    private bool _areInteractionsHidden;
    private bool m_bShowDefaultAction;
    [UnityEngine.Header("Button Layouts")]
    [UnityEngine.SerializeField]
    private GameObject _LMBAction;
    [UnityEngine.SerializeField]
    private Text _LMBActionName;
    [UnityEngine.SerializeField]
    private GameObject _RMBAction;
    [UnityEngine.SerializeField]
    private Text _RMBActionName;
    [UnityEngine.SerializeField]
    private GameObject _ScrollAction;
    [UnityEngine.SerializeField]
    private Text _ScrollActionName;
    [UnityEngine.SerializeField]
    private GameObject _moveUpDownAction;
    [UnityEngine.SerializeField]
    private Text _moveUpDownActionName;
    [UnityEngine.SerializeField]
    private GameObject _SpaceAction;
    [UnityEngine.SerializeField]
    private Text _SpaceActionName;
    [UnityEngine.SerializeField]
    private GameObject _shiftAction;
    [UnityEngine.SerializeField]
    private Text _shiftActionName;
    private bool m_bShowDebug;
    private SettingsControls m_SC;
    private GUIManager m_GM;
    /// <summary>
    /// Keeps the last computed header so the hidden branch of SetInteractions can show it without
    /// recomputing.
    /// </summary>
    private string _currentHeaderLabel = "";
    /// <summary>
    /// Reused buffer for the GameObject overload, avoiding a new list on every call.
    /// </summary>
    private List<Interaction> m_TempInteractions = new List<Interaction>();
}
