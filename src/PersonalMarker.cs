/*
 * Keeps one player-placed marker, shown both as a map icon and as a world transform just above
 * where the player stood. _isOn records whether a marker has been placed. The switch only decides
 * whether the icon appears immediately on placing, while opening the map shows it whenever _isOn
 * is set. Init must run before placing or loading, since both convert positions through the map it
 * looks up.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersonalMarker : MonoBehaviour, ISaveManager
{
    [SerializeField] private RectTransform _marker;
    [SerializeField] private Button _addMarkerButton;
    [SerializeField] private Button _clearMarkerButton;
    [SerializeField] private Michsky.UI.Dark.SwitchManager _switchManager;
    [SerializeField] private Transform _personalTransform;
    public RectTransform GetMarker => _marker;
    private GUIMap _map;
    private bool _isOn;

    public void Init()
    {
        _map = GUIManager.Instance.Map;
        _map.OnOpenEvent += OnMapOpen;
        _addMarkerButton.onClick.AddListener(OnAddMarker);
        _clearMarkerButton.onClick.AddListener(OnClearMarker);
    }

    private void OnMapOpen()
    {
        _marker.gameObject.SetActive(_isOn);
    }

    public void OnAddMarker()
    {
        _marker.anchoredPosition = _map.WorldPosToMapPos(Player.Instance.transform.position);
        _isOn = true;
        if (_switchManager.isOn)
        {
            _marker.gameObject.SetActive(true);
        }
        // The world transform sits 0.3 units above the player's position.
        _personalTransform.position = Player.Instance.transform.position + (Vector3.up * 0.3f);
    }

    public void OnClearMarker()
    {
        _isOn = false;
        _marker.gameObject.SetActive(false);
    }

    public void ShowMarker()
    {
        if (_isOn)
        {
            _marker.gameObject.SetActive(true);
        }
    }
    
    public void HideMarker()
    {
        _marker.gameObject.SetActive(false);
    }

    public string SaveInformation()
    {
        // Saved as the flag and three coordinates separated by pipes, for example True|12.5|3|-40;
        // LoadInformation reads the fields back in that order.
        string info = "" + _isOn + "|";
        info += _personalTransform.position.x + "|";
        info += _personalTransform.position.y + "|";
        info += _personalTransform.position.z;
        return info;
    }

    public void LoadInformation(string info)
    {
        var data = info.Split('|');
        _isOn = bool.Parse(data[0]);
        Vector3 _pos = new Vector3(Utils.GetFloat(data[1]),  Utils.GetFloat(data[2]), Utils.GetFloat(data[3]));
        _personalTransform.position = _pos;
        // Loading restores only the position and flag; the icon's visibility is applied when the
        // map next opens.
        _marker.anchoredPosition = _map.WorldPosToMapPos(_pos);
    }

    public void PostLoad()
    {
    }

    public (int, int) LoadedSeasonID
    {
        get;
        set;
    } = (-1, -1);
}
