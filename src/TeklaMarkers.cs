/*
 * Shows map markers for the active animals or vehicles of one chosen kind, drawing them from a
 * pool of icon instances. A mode call stores the kind and its name; opening the map places one
 * marker per matching object, and closing it returns every marker to the pool. Game-time changes
 * wear down a service value, and once it falls below 0.01 the mode resets to none. The value, mode
 * and name are saved as one '&'-separated string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TeklaMarkers : MonoBehaviour, ISaveManager, ITimeHasChangedListener
{
    private enum TypeOfObjects
    {
        animals = 0,
        vehicles = 1,
        none = 2
    }

    /// <summary>
    /// Markers under this parent are the ones in use, and GetActiveMarkersCount counts its
    /// children.
    /// </summary>
    [SerializeField]
    private Transform _activatedParent;

    /// <summary>
    /// Pool of hidden markers that GetMarker takes from before it creates new ones.
    /// </summary>
    [SerializeField]
    private Transform _deactivatedParent;

    public static TeklaMarkers Instance;

    [SerializeField]
    private GameObject _iconPrefab;

    private TimeController _timeController;

    private GUIMap _map;

    private GUITeklaFind _teklaFind;

    /// <summary>
    /// Every marker ever created, pooled or not, so that HideAllMarkers can return them all.
    /// </summary>
    private List<RectTransform> _listOfMarkers = new List<RectTransform>();

    /// <summary>
    /// Set to 1 by RefreshTimeLastService and runs down toward 0 as game time passes; it starts at
    /// 0.
    /// </summary>
    private float _timeFromLastService;

    private string _nameBind;

    private TeklaMarkers.TypeOfObjects _currentType = TeklaMarkers.TypeOfObjects.none;

    public List<RectTransform> GetListOfMarkers
    {
        get
        {
            return this._listOfMarkers;
        }
    }

    public bool GetIsServiceAvaible
    {
        get
        {
            // True once the value has decayed below 0.01, which also holds before any service has
            // been recorded.
            return this._timeFromLastService < 0.01f;
        }
    }

    /// <summary>
    /// Starts at (-1, -1); this class only exposes it.
    /// </summary>
    public ValueTuple<int, int> LoadedSeasonID { get; set; } = new ValueTuple<int, int>(-1, -1);

    private void Awake()
    {
        TeklaMarkers.Instance = this;
    }

    /// <summary>
    /// Must run after TimeController.Instance and GUIManager.Instance are set, since it caches them
    /// and subscribes to their events.
    /// </summary>
    public void Init()
    {
        this._timeController = TimeController.Instance;
        this._map = GUIManager.Instance.Map;
        this._teklaFind = GUIManager.Instance.GUITeklaFind;
        this._timeController.SubscribeTimeHasChangedListener(this);
        this._map.OnOpenEvent += this.CheckRefreshDataForMap;
        this._map.OnCloseEvent += this.HideAllMarkers;
    }

    private void CheckRefreshDataForMap()
    {
        // Runs when the map opens; with no mode chosen, no markers are placed.
        switch (this._currentType)
        {
            case TeklaMarkers.TypeOfObjects.animals:
                this.ShowAnimals(this._nameBind);
                break;
            case TeklaMarkers.TypeOfObjects.vehicles:
                this.ShowVehicles(this._nameBind);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Only records the mode; markers appear the next time the map opens.
    /// </summary>
    public void ChangeToAnimalMode(string nameBind)
    {
        this._currentType = TeklaMarkers.TypeOfObjects.animals;
        this._nameBind = nameBind;
    }

    public void ChangeToVehiclesMode(string nameBind)
    {
        this._currentType = TeklaMarkers.TypeOfObjects.vehicles;
        this._nameBind = nameBind;
    }

    public void ShowMarkers()
    {
        // Toggles markers already under the active parent without changing pool membership.
        foreach (Transform marker in this._activatedParent)
        {
            marker.gameObject.SetActive(true);
        }
    }

    public void HideMarkers()
    {
        foreach (Transform marker in this._activatedParent)
        {
            marker.gameObject.SetActive(false);
        }
    }

    private void ShowAnimals(string nameBind)
    {
        Type type = null;
        // Finds the type whose display name equals nameBind; the first match wins.
        foreach (KeyValuePair<Type, string> entry in this._teklaFind.GetTypeAndNameAnimal)
        {
            if (entry.Value == nameBind)
            {
                type = entry.Key;
                break;
            }
        }
        if (type == null)
        {
            Debug.LogError("Tekla Markers Animals: type is null");
            return;
        }
        // Animals whose own active flag is off are skipped.
        List<GameObject> allAnimals = AnimalsManager.Instance.GetAnimalActiveLists[type];
        List<GameObject> activeAnimals = new List<GameObject>();
        foreach (GameObject animal in allAnimals)
        {
            if (animal.activeSelf)
            {
                activeAnimals.Add(animal);
            }
        }
        GUIMap map = GUIManager.Instance.Map;
        foreach (GameObject animal in activeAnimals)
        {
            RectTransform marker = this.GetMarker(animal.name);
            // Converts the world position through the map's projection into the marker's anchored
            // position.
            marker.anchoredPosition = map.WorldPosToMapPos(animal.transform.position);
        }
    }

    private void ShowVehicles(string nameBind)
    {
        Type type = null;
        foreach (KeyValuePair<Type, string> entry in this._teklaFind.GetTypeAndNameVehicles)
        {
            if (entry.Value == nameBind)
            {
                type = entry.Key;
                break;
            }
        }
        if (type == null)
        {
            Debug.LogError("Tekla Markers Vehicles: type is null");
            return;
        }
        // Gathers every live object of that type in the scene; the loop below treats each one as a
        // MonoBehaviour.
        UnityEngine.Object[] foundVehicles = UnityEngine.Object.FindObjectsOfType(type);
        GUIMap map = GUIManager.Instance.Map;
        foreach (MonoBehaviour monoBehaviour in foundVehicles)
        {
            RectTransform marker = this.GetMarker(monoBehaviour.name);
            marker.anchoredPosition = map.WorldPosToMapPos(monoBehaviour.transform.position);
        }
    }

    private RectTransform GetMarker(string sObjectName)
    {
        RectTransform rectTransform = null;
        // Reuses the first pooled marker when one exists; otherwise a new instance is made and
        // added to _listOfMarkers.
        if (this._deactivatedParent.childCount > 0)
        {
            rectTransform = this._deactivatedParent.GetChild(0).GetComponent<RectTransform>();
        }
        if (rectTransform == null)
        {
            rectTransform = this.CreateNewMarker(sObjectName);
        }
        rectTransform.transform.SetParent(this._activatedParent);
        rectTransform.gameObject.SetActive(true);
        // On every reuse the marker is renamed after the object it tracks.
        rectTransform.gameObject.name = sObjectName;
        return rectTransform;
    }

    private void ReturnMarker(RectTransform rt)
    {
        rt.gameObject.SetActive(false);
        // Moving the marker back under the pool parent is what marks it free for GetMarker.
        rt.gameObject.transform.SetParent(this._deactivatedParent);
    }

    private void HideAllMarkers()
    {
        foreach (RectTransform marker in this._listOfMarkers)
        {
            this.ReturnMarker(marker);
        }
    }

    private RectTransform CreateNewMarker(string sObjectName)
    {
        GameObject markerObject = UnityEngine.Object.Instantiate<GameObject>(this._iconPrefab);
        markerObject.name = sObjectName;
        markerObject.transform.SetParent(this._activatedParent);
        RectTransform marker = markerObject.GetComponent<RectTransform>();
        this._listOfMarkers.Add(marker);
        return marker;
    }

    public void RefreshTimeLastService()
    {
        this._timeFromLastService = 1f;
    }

    public void TimeHasChanged(DateTime currentDateTime)
    {
        TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
        // Decay is 1.3E-05 per game second, so a full value of 1 falls below 0.01 after about
        // 76,154 game seconds, roughly 21 hours; a one-hour step removes 0.0468.
        float serviceDecay = (float)deltaTimeSpan.TotalSeconds * 1.3E-05f;
        this._timeFromLastService -= serviceDecay;
        // The check runs before clamping, so a step that drives the value negative still counts as
        // decayed; clamping then keeps it within 0..1.
        if (this._currentType != TeklaMarkers.TypeOfObjects.none && this.GetIsServiceAvaible)
        {
            this.HideAllMarkers();
            this._currentType = TeklaMarkers.TypeOfObjects.none;
        }
        this._timeFromLastService = Mathf.Clamp(this._timeFromLastService, 0f, 1f);
    }

    public int GetActiveMarkersCount()
    {
        return this._activatedParent.childCount;
    }

    public string SaveInformation()
    {
        // Saved as time&mode&name, for example "0.5&1&" followed by the name in vehicle mode;
        // string.Concat writes a null name as empty.
        int typeIndex = (int)this._currentType;
        return string.Concat(new string[]
        {
            this._timeFromLastService.ToString(),
            "&",
            typeIndex.ToString(),
            "&",
            this._nameBind
        });
    }

    public void LoadInformation(string info)
    {
        string[] fields = info.Split(new char[]
        {
            '&'
        });
        // Expects at least three '&'-separated fields in SaveInformation's order. Only fields[2]
        // is read, so any later '&' cuts the name at that point. Markers are not redrawn here;
        // they appear on the next map open.
        this._timeFromLastService = Utils.GetFloat(fields[0]);
        this._currentType = (TeklaMarkers.TypeOfObjects)Utils.GetInt(fields[1]);
        this._nameBind = fields[2];
    }

    public void PostLoad()
    {
    }
}
