/*
 * Grows an apple tree through a sequence of stage objects, showing only the stage that matches the
 * fraction of growing hours reached and scaling it between stage boundaries. Awake derives the
 * per-stage fraction that both Refresh and GetStatusInfo rely on. Once the last stage shows, a
 * coroutine records the save ID of the attached cut-down tree. GetSaveData and SetupFromData carry
 * that ID after the base save data, so a loaded, fully grown tree can be relinked to its saved
 * tree object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AppletreeGrowing : GrowingPlantObject
{
    
    [SerializeField]
    List<WoodworkItem> _woodworkItems = new List<WoodworkItem>();
    [SerializeField]
    AnimationCurve _multiForScaling = AnimationCurve.Constant(0,1, 1);
    [SerializeField]
    AnimationCurve _baseForScaling = AnimationCurve.Constant(0,1, 1);

    [SerializeField]
    GameObject[] _activateThroughProgress;
    [SerializeField]
    TreeCutDown _treeCutdown;

    int _activeIndex = -1;

    int _treeSaveID = -1;
    const string _saveDivider = "~AppleTree~";
    /// <summary>
    /// Width of one stage as a fraction of full growth, set in Awake as 1 divided by the stage
    /// count; four stages give 0.25.
    /// </summary>
    float _threshold;

    int _lengthOfActivate;

    public TreeCutDown GetSmallTreeCutDown {
        get {
            return _treeCutdown;
        }
    }

    protected override void Awake() {
        base.Awake();

        _lengthOfActivate = _activateThroughProgress.Length;
        _threshold = 1.0f / _lengthOfActivate;
       
        foreach (var woodwork in _woodworkItems)
        {
            woodwork.SetDisableCreateCopy = true;
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Left empty so the base weed refresh does not run for this plant.
    /// </summary>
    protected override void RefreshWeeds()
    {
        
    }

    protected override void Refresh()
    {
        // Once the last stage is active nothing changes any more, so later refreshes stop here and
        // its scale stays at 1.
        if (_activeIndex == _activateThroughProgress.Length - 1)
        {
            return;
        }

        float hour = Mathf.Clamp01((float)m_iHoursGrowing / (float)m_iHoursToFullyGrown);

        int newIndex = -1;
        // Picks the highest stage whose start fraction the growth has reached: with four stages
        // and growth 0.6, index 2 (start 0.5) is chosen.
        for (int i = _lengthOfActivate - 1; i >= 0; i--)
        {
            if (hour >= i * _threshold)
            {
                newIndex = i;
                break;
            }
        }
        if (newIndex != _activeIndex)
        {
            for (int i = _lengthOfActivate - 1; i >= 0; i--)
            {
                var go = _activateThroughProgress[i];

                if (i == newIndex)
                {
                    go.SetActive(true);
                    continue;
                }

                go.SetActive(false);
            }

            _activeIndex = newIndex;
        }


        // Base curve plus progress within the current stage, times five, times the multiplier
        // curve. At growth 0.6 with four stages, 0.6 % 0.25 is 0.1, which adds 0.5 times the
        // multiplier value.
        float scale = _baseForScaling.Evaluate(hour) + (hour % _threshold) * 5 * _multiForScaling.Evaluate(hour);
        
        if (_activeIndex == _lengthOfActivate - 1)
        {
            scale = 1;
            // The ID is read two frames later in GetSaveIDFromTree.
            StartCoroutine(GetSaveIDFromTree());
        }


        for (int i = 0; i < _lengthOfActivate; i++)
        {
            var go = _activateThroughProgress[i];
            if (go.activeSelf)
            {
                go.transform.localScale = new Vector3(scale,scale,scale);
            }
        }
    }

    public override string GetStatusName()
    {
        return LocalizedTexts.Get(m_SourceItemData.name);
    }

    public override string GetStatusInfo()
    {
        // Counts hours until the last stage appears rather than until full growth, because the
        // last stage starts one stage-width short of full. With 100 hours to grow, four stages and
        // 40 hours grown, 60 minus 25 shows 35 Hours; a result of zero gives an empty string.
        int setOff = m_iHoursToFullyGrown - m_iHoursGrowing;

        int setOff2 = Mathf.CeilToInt(m_iHoursToFullyGrown * _threshold);
        setOff -= setOff2;
       
        setOff = Mathf.Clamp(setOff, 0, 10000);

        if (setOff > 0)
        {
            return setOff + " " + LocalizedTexts.Get("Hours");
        }

        return "";
    }

    IEnumerator GetSaveIDFromTree()
    {
        // Waits two frames before reading the ID; only the first capture is kept, so later calls
        // from Refresh change nothing.
        yield return 0;
        yield return 0;

        if (_treeSaveID == -1)
        {
            _treeSaveID = _treeCutdown.SaveID;

            // Exact type comparison, so subclasses of SmallTreeCutDown are not matched.
            if (_treeCutdown.GetType() == typeof(SmallTreeCutDown))
            {
                (_treeCutdown as SmallTreeCutDown).SetObjectsHarvest(false);
            }
        }
    }

    public override string GetSaveData()
    {
        // Appends the divider, the tree save ID and a trailing divider after the base data.
        return base.GetSaveData() + _saveDivider + _treeSaveID + _saveDivider;
    }
    public override void SetupFromData(string sData)
    {
        // Part 0 is the base data and part 1 the tree ID, so the data must contain the divider.
        string[] parts = sData.Split(new string[] { _saveDivider }, StringSplitOptions.None);

        base.SetupFromData(parts[0]);

        _treeSaveID = Utils.StringToInt(parts[1]);

        // For a fully grown tree the stage children are destroyed, and the saved tree object found
        // by ID is given this plant. An ID of -1 means no tree was recorded, and the method only
        // logs an error.
        if (_activeIndex == _activateThroughProgress.Length - 1)
        {
            //destroy own object and load tree -----------------------------
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            var saveObject = _treeSaveID == -1 ? null : SaveFileManager.Instance.GetSaveObjectByID(_treeSaveID);

            if (saveObject == null)
            {
                Debug.LogError($"AppleTree, no tree saved, save id: {_treeSaveID}");
                return;
            }

            var meshTree = saveObject.GetComponent<TreeCutDown>();

            if (meshTree != null)
            {
                meshTree.SetGrowingPlant = this;
            }
        }
    }
}
