/*
 * Shows the current wife's tasks as one row per task, each with an on/off switch, and writes the
 * switch states back to the tasks on close. Open rebuilds the rows only on the first open or when
 * WifeManager reports a different current wife, then refreshes switch states, name colours and the
 * two relation notices. Row i is matched to task i by child index throughout, so the rows must
 * stay in task order. Close is wired to the back button, the controller cancel event and the EQ
 * input.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIWife : GUIWindow
{
    [SerializeField]
    private Button _backButton;
    [SerializeField]
    private Transform _content;
    [SerializeField]
    private GameObject _guiTaskPrefab;
    [Header("Relations info")]
    [SerializeField]
    private TextMeshProUGUI _tooLowRel;
    [SerializeField]
    private TextMeshProUGUI _excellentRel;
    [SerializeField]
    private Color _lastTaskDoneColor = new Color(.5f, .7f, .5f, 1f);

    [SerializeField]
    private Color m_cSelectedColor = Color.white;
    [SerializeField]
    private Color m_cDefaultColor = Color.gray;

    private bool _setupDone = false;
    private AINPC _setupWife;
    private Color _basicBackgroundColor = Color.black;

    public override void StartInit()
    {
        base.StartInit();

        _backButton.onClick.AddListener(Close);
    }

    public override void Open()
    {
        base.Open();

        // Rows are built for the current wife; a different wife gets her own rows in their place.
        if(_setupDone == false || _setupWife != WifeManager.Instance.GetCurrentWife)
        {
            _setupDone = true;
            _setupWife = WifeManager.Instance.GetCurrentWife;
            // DestroyImmediate is used instead of Destroy, whose removal waits until the end of
            // the frame. The old rows must be gone at once so SetupTasks appends to an empty
            // content and GetChild(0) below reads a new row.
            for (int i = _content.childCount - 1; i >= 0; i--)
                DestroyImmediate(_content.GetChild(i).gameObject);
            SetupTasks();
            // The first new row's TaskName colour, as it comes from the prefab, is kept as the
            // colour for tasks that will not be done now.
            _basicBackgroundColor = _content.GetChild(0).Find("TaskName").GetComponent<TextMeshProUGUI>().color;              
        }

        var wifeManager = WifeManager.Instance;
        var currentWife = wifeManager.GetCurrentWife;

        if(_setupDone == true)
        {
            // Setup current values
            for (int i = 0; i < currentWife.GetTasksForWife.Length; i++)
            {
                var iteratorTaskData = currentWife.GetTasksForWife[i];
                var iteratorSwitch = _content.GetChild(i).GetComponentInChildren<Michsky.UI.Dark.SwitchManager>();

                iteratorSwitch.isOn = iteratorTaskData.GetIsTaskActivated;
                iteratorSwitch.Refresh();

                var iteratorTMP = _content.GetChild(i).Find("TaskName").GetComponent<TextMeshProUGUI>();
                // A task that WillTaskBeDoneNow reports gets _lastTaskDoneColor. The others go
                // back to the saved base colour, so a colour left from an earlier open is
                // overwritten.
                if(wifeManager.WillTaskBeDoneNow(i))
                    iteratorTMP.color = _lastTaskDoneColor;
                else
                    iteratorTMP.color = _basicBackgroundColor;
            }

            if(wifeManager.IsRelationsTooLowForTasks())
                _tooLowRel.gameObject.SetActive(true);
            else
                _tooLowRel.gameObject.SetActive(false);

            if(wifeManager.IsRelationsExcellent())
                _excellentRel.gameObject.SetActive(true);
            else
                _excellentRel.gameObject.SetActive(false);
        }

        ControllerSupport.Instance.Lock(0.25f);

        nl.OnActivated();
        // The handler added here is removed again in Close.
        ControllerSupport.Instance.OnCancelActionEvent += Close;
    }

    public override void Close()
    {
        base.Close();

        // Before the first setup there are no rows to read states from.
        if(_setupDone == true)
        {
            var currentWife = WifeManager.Instance.GetCurrentWife;

            if(currentWife != null)
            {
                for (int i = 0; i < currentWife.GetTasksForWife.Length; i++)
                    currentWife.GetTasksForWife[i].SetIsTaskActivated = _content.GetChild(i).GetComponentInChildren<Michsky.UI.Dark.SwitchManager>(true).isOn;
            }
        }      

        if(nl != null)
            nl.ClearAllSelections();
   
        if(ControllerSupport.Instance != null)
            ControllerSupport.Instance.OnCancelActionEvent -= Close;
    }

    void Update()
    {
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
            Close();
    }

    /// <summary>
    /// Runs on the first open and again when the current wife has changed, after the old rows are
    /// removed.
    /// </summary>
    private void SetupTasks()
    {
        var currentWife = WifeManager.Instance.GetCurrentWife;

        if(currentWife != null)
        {
            // Spawn tasks
            foreach (var iterator in currentWife.GetTasksForWife)
            {
                var iteratorGO = GameObject.Instantiate(_guiTaskPrefab, Vector3.zero, Quaternion.identity);
                iteratorGO.transform.SetParent(_content);

                var iteratorTMP = iteratorGO.GetComponentInChildren<TextMeshProUGUI>();

                iteratorGO.transform.Find("Icon").GetComponent<Image>().sprite = iterator.GetIcon;
                // The label is the localized entry keyed by the task name with "_desc" appended.
                iteratorTMP.text = LocalizedTexts.Get(iterator.GetTaskName + "_desc");

                // SetParent keeps the world scale by default, so the local scale is reset to one
                // after parenting.
                iteratorGO.transform.localScale = Vector3.one;
            }

            // Navigation wraps around. With three rows, row 2 goes down to row 0 and row 1 goes up
            // to row 0. Row 0's up link is then replaced by the back button, which in turn leads
            // down to row 0.
            for(int i = 0; i < _content.childCount; i++)
            {
                var currentElement = _content.GetChild(i).GetComponentInChildren<ControllerNavigationElement>();
                currentElement.m_bDeselectAllOnConfirm = false;

                int nextEl = i + 1;
                if(nextEl >= _content.childCount)
                    nextEl = 0;

                int prevEl = i - 1;
                if(prevEl < 0)
                    prevEl = _content.childCount - 1;
                
                var next = _content.GetChild(nextEl).GetComponentInChildren<ControllerNavigationElement>();
                var prev = _content.GetChild(prevEl).GetComponentInChildren<ControllerNavigationElement>();
            
                currentElement.m_NextDown = next;
                currentElement.m_NextUp = prev;

                if(i == 0)
                {
                    currentElement.m_bFirst = true;
                    currentElement.m_NextUp = _backButton.GetComponent<ControllerNavigationElement>();
                    _backButton.GetComponent<ControllerNavigationElement>().m_NextDown = currentElement;
                }

                // Selecting any row recolours all rows.
                currentElement.OnSelectEvent += RefreshTasksHighlights;
            }
        }
    }

    /// <summary>
    /// With the window open and the controller active, the selected row gets m_cSelectedColor, the
    /// row at GetLastTaskDoneIterator gets _lastTaskDoneColor, and every other row gets
    /// m_cDefaultColor.
    /// </summary>
    void RefreshTasksHighlights()
    {
        if(IsOpened == false) return;
        if(ControllerSupport.Instance.IsActive() == false) return; 

        WifeManager wifeMenager = WifeManager.Instance;
        for (int i = 0; i < _content.childCount; i++)
        {
            TextMeshProUGUI iteratorTMP = _content.GetChild(i).GetComponentInChildren<TextMeshProUGUI>();
            var iteratorButtonNavigation = _content.GetChild(i).GetComponentInChildren<ControllerNavigationElement>();

            if(wifeMenager.GetLastTaskDoneIterator == i)
            {
                iteratorTMP.color = iteratorButtonNavigation.IsSelected() ? m_cSelectedColor : _lastTaskDoneColor;
            }
            else
            {
                iteratorTMP.color = iteratorButtonNavigation.IsSelected() ? m_cSelectedColor : m_cDefaultColor;
            }
        }
    }
}
