/*
 * Shows dead wild animals and active traps as markers on the map. Init makes a fixed pool of 50
 * markers per kind, parks them inactive under the deactivated parents, and subscribes to the map's
 * open event. Each time the map opens, the scene is searched again and the first 50 targets of
 * each kind get a pooled marker. Each such marker is placed with the map's world-to-map conversion
 * and moved under the activated parent; unused markers go back to the deactivated parent. The show
 * and hide methods toggle only children of the activated parents, so parked markers stay hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimalsAndTrapsMarkers : MonoBehaviour
{

    /// <summary>
    /// Rebuilt on every map open with just the markers that got a target, traps and animals mixed
    /// together.
    /// </summary>
    List<RectTransform> _allMarkers = new List<RectTransform>();

    public List<RectTransform> GetAllMarkers
    {
        get
        {
            return _allMarkers;
        }
    }

    GUIMap _map;

    RectTransform[] _animalsMarkers;
    RectTransform[] _trapMarkers;

    /// <summary>
    /// Pool size per kind; targets after the 50th in search order get no marker.
    /// </summary>
    const int _numberMarkersPerType = 50;
    [SerializeField]
    Transform _activatedParentTrap;
    [SerializeField]
    Transform _deactivatedParentTrap;
    [SerializeField]
    Transform _activatedParentAnimal;
    [SerializeField]
    Transform _deactivatedParentAnimal;

    [SerializeField]
    GameObject _markerPrefab;
    [SerializeField]
    Sprite _animalTexture;
    [SerializeField]
    Sprite _trapTexture;
    public void Init()
    {
        _animalsMarkers = new RectTransform[_numberMarkersPerType];
        _trapMarkers = new RectTransform[_numberMarkersPerType];

        // Both pools are filled in one loop, so each holds exactly _numberMarkersPerType markers.
        for (int i = 0; i < _numberMarkersPerType; i++)
        {
            _animalsMarkers[i] = CreateNewMarker(_animalTexture, "animal");
            _trapMarkers[i] = CreateNewMarker(_trapTexture, "trap");
        }
        _map = GUIManager.Instance.Map;
        _map.OnOpenEvent += OnMapOpen;
    }

    void OnMapOpen()
    {
        _allMarkers.Clear();
        Trap[] traps = FindObjectsOfType<Trap>();
        List<Trap> trapsToMark = new List<Trap>();

        AnimalDead[] animalsDeap = FindObjectsOfType<AnimalDead>();
        List<AnimalDead> animalsToMark = new List<AnimalDead>();

        // An AnimalDead with AIHealth counts only if it is in the Dead state and its AIAnimal2_0
        // is wild. Without AIHealth, it counts if its DeadAnimalItem has an alive prefab whose
        // AIAnimal2_0 is wild; any missing link on that path skips it.
        foreach (AnimalDead item in animalsDeap)
        {
            AIHealth health = item.GetComponent<AIHealth>();

            if (health)
            {
                if (health.StateHealth == AIHealth.HealthState.Dead)
                {
                    AIAnimal2_0 animalComponent = health.GetComponent<AIAnimal2_0>();
                    if (animalComponent.IsWild)
                    {
                        animalsToMark.Add(item);
                    }
                }
            }
            else
            {
                DeadAnimalItem deadAnimal = item.GetComponent<DeadAnimalItem>();

                if (deadAnimal)
                {
                    GameObject goToAlive = deadAnimal.AlivePrefab;

                    if (goToAlive)
                    {
                        AIAnimal2_0 goToAliveAI = goToAlive.GetComponent<AIAnimal2_0>();
                        if (goToAliveAI)
                        {
                            if (goToAliveAI.IsWild)
                            {
                                animalsToMark.Add(item);
                            }
                        }
                    }
                }
            }

        }

        foreach (Trap item in traps)
        {
            if (item.GetIsActive)
            {
                trapsToMark.Add(item);
            }
        }

        // Marker i gets target i if there is one and is parked otherwise. Example: 3 active traps
        // and no animals place trap markers 0 to 2, park the other 97 markers, and leave
        // _allMarkers with 3 entries.
        for (int i = 0; i < _numberMarkersPerType; i++)
        {
            RectTransform markerTrap = _trapMarkers[i];
            if (i < trapsToMark.Count)
            {
                SetMarker(markerTrap, trapsToMark[i].transform, "trap");
            }
            else
            {
                SetMarker(markerTrap, null, "trap");
            }

            RectTransform markerAnimal = _animalsMarkers[i];
            if (i < animalsToMark.Count)
            {
                SetMarker(markerAnimal, animalsToMark[i].transform, "animal");
            }
            else
            {
                SetMarker(markerAnimal, null, "animal");
            }

        }
    }

    /// <summary>
    /// Iterating a Transform yields its direct children, which are the markers placed at the last
    /// map open.
    /// </summary>
    public void ShowTrapMarkers()
    {

        foreach (Transform item in _activatedParentTrap)
        {
            item.gameObject.SetActive(true);
        }
    }

    public void HideTrapMarkers()
    {

        foreach (Transform item in _activatedParentTrap)
        {
            item.gameObject.SetActive(false);
        }
    }

    public void ShowAnimalsMarkers()
    {
        foreach (Transform item in _activatedParentAnimal)
        {
            item.gameObject.SetActive(true);
        }
    }

    public void HideAnimalsMarkers()
    {
        foreach (Transform item in _activatedParentAnimal)
        {
            item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The name string picks the parent, "animal" or "trap". A null target parks the marker
    /// inactive and leaves it out of _allMarkers.
    /// </summary>
    void SetMarker(RectTransform marker, Transform t, string name)
    {
        if (t)
        {
            _allMarkers.Add(marker);

            marker.gameObject.SetActive(true);

            marker.anchoredPosition = _map.WorldPosToMapPos(t.position);

            if (name == "animal")
            {
                marker.transform.SetParent(_activatedParentAnimal);
            }
            else if (name == "trap")
            {
                marker.transform.SetParent(_activatedParentTrap);
            }
        }
        else
        {
            if (name == "animal")
            {
                marker.transform.SetParent(_deactivatedParentAnimal);
            }
            else if (name == "trap")
            {
                marker.transform.SetParent(_deactivatedParentTrap);
            }

            marker.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A new marker starts inactive under the deactivated parent for its kind, and the name string
    /// also becomes its GameObject name.
    /// </summary>
    RectTransform CreateNewMarker(Sprite texture, string name)
    {
        GameObject marker = Instantiate(_markerPrefab);
        marker.name = name;
        if (name == "trap")
        {
            marker.transform.SetParent(_deactivatedParentTrap);
        }
        else if (name == "animal")
        {
            marker.transform.SetParent(_deactivatedParentAnimal);
        }

        marker.SetActive(false);

        RectTransform rt = marker.GetComponent<RectTransform>();

        rt.GetComponent<Image>().sprite = texture;

        return rt;
    }
}
