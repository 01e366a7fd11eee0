/*
 * Keeps a single holder object whose direct children are loose item instances, and trims their
 * number when the player sleeps. The lazily built singleton finds an existing holder or creates
 * one. Start registers a cap of 50 for the item data named Gunk one frame later. OnSleep then runs
 * ControlNumberOfItems, which destroys children of that data beyond the cap. A debug mode
 * periodically counts kinematic and non-kinematic rigidbodies for the inspector.
 */
using System.Collections;

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holdes all instances of items that are manipulated with
/// </summary>
public class DynamicsHolder : MonoBehaviour, IOnPlayerSleepListener
{
    #region singleton
    private static DynamicsHolder _instance;
    public static DynamicsHolder Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DynamicsHolder>();
                if (_instance == null)
                {
                    GameObject newGo = new GameObject("_______Dynamic_______");
                    _instance = newGo.AddComponent<DynamicsHolder>();
                }
            }

            return _instance;
        }
    }
    #endregion

    [SerializeField, TextArea(20, 60)] private string _debugInfo;
    [SerializeField] private bool _debugMode = false;
    private const float _debugTimer = 1f;
    private float _timeLeftDebug;

    private List<(ItemData, int)> _itemDataAndNumberOfItemsToControl = new List<(ItemData, int)>();

    IEnumerator Start()
    {
        // Defers the item data lookup until after the first frame has run.
        yield return null;
        _itemDataAndNumberOfItemsToControl.Add((SaveFileManager.Instance.GetItemDataByString("Gunk"), 50));
    }

    void Update()
    {
        if (_debugMode)
        {
            _timeLeftDebug -= Time.deltaTime;
            if (_timeLeftDebug < 0)
            {
                _timeLeftDebug = _debugTimer;
                // Refreshed once per second; this counts rigidbodies on this object and on its
                // active children.
                Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
                _debugInfo = $"Number of rbs: {rbs.Length}\n";
                int kinematic = 0;
                int noKinemtic = 0;
                foreach (Rigidbody item in rbs)
                {
                    if (item.isKinematic)
                    {
                        kinematic++;
                    }
                    else
                    {
                        noKinemtic++;
                    }
                }
                _debugInfo += $"Kinematic: {kinematic}          NoKienamtic: {noKinemtic}";
            }
        }
    }

    public void ControlNumberOfItems()
    {
        // Only the first registered entry is applied below.
        if(_itemDataAndNumberOfItemsToControl.Count == 0)
        {
            return;
        }

        // get items with given name
        List<GameObject> objectsWithItemData = new List<GameObject>();
        foreach (Transform item in transform)
        {
            Item it = item.GetComponent<Item>();
            if (it != null && it.ItemData == _itemDataAndNumberOfItemsToControl[0].Item1)
            {
                objectsWithItemData.Add(item.gameObject);
            }
        }

        // set optimal number of tempItems
        int cap = _itemDataAndNumberOfItemsToControl[0].Item2;

        // destroy extra tempItems
        for (int i = objectsWithItemData.Count - cap -1; i >= 0; i--)
        {
            Destroy(objectsWithItemData[i]);
        }
    }

    public void OnSleep(bool bInBed)
    {
        ControlNumberOfItems();
    }

    public bool HasObjectNamed(string sName)
    {
        // Matches by substring, and on direct children only.
        for (int i = 0; i < transform.childCount; i++)
        {
            if(transform.GetChild(i).name.Contains(sName))
            {
                return true;
            }
        }
        return false;
    }

    public void OnGetUp()
    {
    }

    public void OnSit()
    {
    }
}
