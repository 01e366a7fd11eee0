/*
 * Runs a bomb-assembly minigame in which each entry in _connections is a cable with two tips,
 * start and end, as children 0 and 1, and their connector visuals as children 2 and 3. Opening the
 * window resets every tip and scatters all tips over random, distinct slots on a circle. Gamepad
 * bumpers move a highlight between cables, and the use action grabs the selected end tip. Each
 * time CheckWinCondition runs it checks whether every tip is active. On success it swaps the
 * ingredients for a Bomb in the player's inventory, then either resets for another bomb or closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIBuildingBomb : GUIWindow
{
    /// <summary>
    /// Each cable must have at least four children in the order start tip, end tip, start visual,
    /// end visual, and an "End/Highlight" descendant used for the controller highlight.
    /// </summary>
    [SerializeField] private RectTransform[] _connections;
    [SerializeField] private AudioSource _audioSource;
    [Header("Sound")]
    [SerializeField] private AudioClip _successSound;
    [SerializeField] private AudioClip[] _connectedSounds;
    [SerializeField] private AudioClip _failSound;


    [Header("UI")] 
    [SerializeField] private Text m_SelectName;
    [SerializeField] private Text m_GrabName;
    [SerializeField] private Text m_MoveName;
    [SerializeField] private GameObject m_MoveHint;

    public AudioClip GetFailSound => _failSound;

    /// <summary>
    /// Distance of every tip slot from the circle's centre, in anchored-position units.
    /// </summary>
    [SerializeField] private float _radius = 100f;
    
    /// <summary>
    /// Used after a successful build to decide whether to reset or close, so it must be assigned
    /// through SetBuildBombActivity before any win.
    /// </summary>
    private BuildBombActivity _buildBombActivity;

    public BuildBombActivity SetBuildBombActivity
    {
        set => _buildBombActivity = value;
    }

    /// <summary>
    /// Index into _connections of the cable highlighted for controller input; the bumpers wrap it
    /// within 0 to _connections.Length - 1.
    /// </summary>
    private int m_iSelectedConnectionID;

    public override void StartInit()
    {
        base.StartInit();

        m_SelectName.text = LocalizedTexts.Get("BuildBomb_Select");
        m_GrabName.text = LocalizedTexts.Get("BuildBomb_Grab");
        m_MoveName.text = LocalizedTexts.Get("BuildBomb_Move");
    }

    public override void Open()
    {
        base.Open();
        // Tips are reset and re-scattered before the handlers are subscribed, so each opening
        // starts from a fresh layout with the first cable selected.
        ResetCables();
        ControllerSupport.Instance.OnActivatedEvent += RefreshSelectionHighlight;
        ControllerSupport.Instance.OnDeactivatedEvent += RefreshSelectionHighlight;
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnLeftBumper;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnRightBumper;
    }

    public override void Close()
    {
        base.Close();
        // The subscriptions made in Open are removed here. The Unity null check skips the
        // unsubscribing when the controller singleton has already been destroyed.
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnActivatedEvent -= RefreshSelectionHighlight;
            ControllerSupport.Instance.OnDeactivatedEvent -= RefreshSelectionHighlight;
            ControllerSupport.Instance.OnLeftBumperActionEvent -= OnLeftBumper;
            ControllerSupport.Instance.OnRightBumperActionEvent -= OnRightBumper;
        }
    }

    public void CheckWinCondition()
    {
        bool win = true;
        
        UnityEngine.Random.Range(0.95f, 1.05f);

        // A random connection sound plays on every call, even when not all tips are active yet.
        _audioSource.PlayOneShot(_connectedSounds[UnityEngine.Random.Range(0, _connectedSounds.Length)]);
        
        // The first cable with an inactive start or end tip ends the loop and leaves win false.
        foreach (RectTransform connection in _connections)
        {
            BombTip start = connection.GetChild(0).GetComponent<BombTip>();
            BombTip end = connection.GetChild(1).GetComponent<BombTip>();
            if (!start.GetIsActive || !end.GetIsActive)
            {
                win = false;
                break;
            }
        }

        if (win)
        {
            ItemData mineData = SaveFileManager.Instance.GetItemDataByString("LandMine");
            ItemData grenade0 = SaveFileManager.Instance.GetItemDataByString("RussianGrenade");
            ItemData grenade1 = SaveFileManager.Instance.GetItemDataByString("GermanGrenade");
            ItemData junkData = SaveFileManager.Instance.GetItemDataByString("Junk");
            ItemData bombData = SaveFileManager.Instance.GetItemDataByString("Bomb");
            
            // The recipe costs three land mines, one grenade of each kind and one junk item for a
            // single bomb.
            Player.Instance.Inventory.RemoveItem(mineData, 3);
            Player.Instance.Inventory.RemoveItem(grenade0, 1);
            Player.Instance.Inventory.RemoveItem(grenade1, 1);
            Player.Instance.Inventory.RemoveItem(junkData, 1);

            Player.Instance.Inventory.AddItemToInventory(bombData);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(bombData.Icon, 1, true);
            
            UnityEngine.Random.Range(0.95f, 1.05f);
            
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_successSound);
            
            QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerProducedItem, bombData.name);
            
            // If the player can still afford another bomb, the board is reset for another round;
            // otherwise the window closes.
            if (_buildBombActivity.CheckReqItems())
            {
                ResetCables();
            }
            else
            {
                Close();
            }
            
        }
    }

    /// <summary>
    /// With steps = 2 × cable count, the slots lie on a circle starting straight up from the centre
    /// and advancing 360/steps degrees each. For example, 3 cables give 6 slots 60° apart, at 0°,
    /// 60° and so on up to 300°. Each slot is paired with its own angle. Every tip draws and
    /// removes a random slot, so the list has exactly enough slots and no two tips share one.
    /// </summary>
    private void RandomizeTipPositionWithRotation()
    {
        // Positions

        List<(Vector2, float)> positions = new List<(Vector2, float)>();
        Vector2 startPosition = new Vector2(0f, 1f);
        int steps = _connections.Length * 2;
        for (int i = 0; i < steps; i++)
        {
            positions.Add((startPosition * _radius, i * (360 / (float) steps)));
            // Positive z rotation turns the vector counter-clockwise, so slot i sits i × 360/steps
            // degrees from the top.
            startPosition = Quaternion.Euler(0, 0, 360 / (float) steps) * startPosition;
        }
        
        // Assign positions
        
        foreach (RectTransform connection in _connections)
        {
            RectTransform start = connection.GetChild(0).GetComponent<RectTransform>();
            RectTransform startConnection = connection.GetChild(2).GetComponent<RectTransform>();
            RectTransform end = connection.GetChild(1).GetComponent<RectTransform>();
            RectTransform endConnection = connection.GetChild(3).GetComponent<RectTransform>();

            var posRotStart = RandomPositionRotationFromList(positions);
            var posRotEnd = RandomPositionRotationFromList(positions);

            SetPositionRotationForRT(start, startConnection, posRotStart);
            SetPositionRotationForRT(end, endConnection, posRotEnd);
        }
    }
    
    /// <summary>
    /// The tip is rotated so its up axis points away from the centre. A tip at (0, r) gives atan2 =
    /// 90°, so its rotation is 0. The visual takes the slot's stored angle instead.
    /// </summary>
    private void SetPositionRotationForRT(RectTransform normal, RectTransform vis, (Vector2, float) posRot)
    {
        normal.anchoredPosition = posRot.Item1;
        float angle = Mathf.Atan2(normal.anchoredPosition.y, normal.anchoredPosition.x) * Mathf.Rad2Deg;
        normal.rotation = Quaternion.Euler(0, 0, angle - 90);
        vis.rotation = Quaternion.Euler(0, 0, posRot.Item2);
    }
    
    /// <summary>
    /// Computes 2 × cable count slots spaced a fixed 36° apart from the top, assigns them at random
    /// without repeats, and turns each tip outward like SetPositionRotationForRT.
    /// </summary>
    private void RandomizeTipsPositions()
    {
        // Positions

        List<Vector2> positions = new List<Vector2>();
        for (int i = 0; i < _connections.Length * 2; i++)
            positions.Add(Vector2.zero);

        Vector2 startPosition;

        // Calculate positions

        startPosition = new Vector2(0f, 1f);
        for (int i = 0; i < _connections.Length * 2; i++)
        {
            positions[i] = startPosition * _radius;
            startPosition = Quaternion.Euler(0, 0, 36) * startPosition;
        }

        // Apply positions

        foreach (RectTransform connection in _connections)
        {
            RectTransform start = connection.GetChild(0).GetComponent<RectTransform>();
            RectTransform end = connection.GetChild(1).GetComponent<RectTransform>();

            start.anchoredPosition = RandomPositionFromList(positions);
            end.anchoredPosition = RandomPositionFromList(positions);

            float angle = Mathf.Atan2(start.anchoredPosition.y, start.anchoredPosition.x) * Mathf.Rad2Deg;
            start.rotation = Quaternion.Euler(0, 0, angle - 90);

            angle = Mathf.Atan2(end.anchoredPosition.y, end.anchoredPosition.x) * Mathf.Rad2Deg;
            end.rotation = Quaternion.Euler(0, 0, angle - 90);
        }


    }

    /// <summary>
    /// Gives each tip a distinct random rotation from 2 × cable count evenly spaced angles, without
    /// moving the tip.
    /// </summary>
    private void RandomizeRotations()
    {
        List<float> positions = new List<float>();
        for (int i = 0; i < _connections.Length * 2; i++)
        {
            positions.Add(i * (360 / (float) (_connections.Length * 2)));
        }

        foreach (RectTransform connection in _connections)
        {
            RectTransform start = connection.GetChild(0).GetComponent<RectTransform>();
            RectTransform end = connection.GetChild(1).GetComponent<RectTransform>();

            start.rotation = Quaternion.Euler(0, 0, RandomRotationFromList(positions));
            end.rotation = Quaternion.Euler(0, 0, RandomRotationFromList(positions));
        }
    }

    private void ResetCables()
    {
        foreach (RectTransform connection in _connections)
        {
            BombTip start = connection.GetChild(0).GetComponent<BombTip>();
            BombTip end = connection.GetChild(1).GetComponent<BombTip>();
            start.ResetBombTip();
            end.ResetBombTip();
        }
        RandomizeTipPositionWithRotation();
        m_iSelectedConnectionID = 0;
        RefreshSelectionHighlight();
        // Any tip held before the reset is dropped, which also hides the move hint.
        SetHeldTip(null);
    }
    
    /// <summary>
    /// Picks a random index (the int overload excludes the upper bound), then removes that value so
    /// later calls cannot return it. This throws if called on an empty list.
    /// </summary>
    private Vector2 RandomPositionFromList(List<Vector2> list)
    {
        int rIndex = UnityEngine.Random.Range(0, list.Count);
        Vector2 r = list[rIndex];
        list.Remove(r);
        return r;
    }
    
    private float RandomRotationFromList(List<float> list)
    {
        int rIndex = UnityEngine.Random.Range(0, list.Count);
        float r = list[rIndex];
        list.Remove(r);
        return r;
    }

    private (Vector2, float) RandomPositionRotationFromList(List<(Vector2, float)> list)
    {
        int rIndex = UnityEngine.Random.Range(0, list.Count);
        var r = list[rIndex];
        list.Remove(r);
        return r;
    }

    private BombTip m_HeldTip = null;

    /// <summary>
    /// The move hint is visible exactly while a tip is held.
    /// </summary>
    public void SetHeldTip(BombTip tip)
    {
        m_HeldTip = tip;
        m_MoveHint.SetActive(tip != null);
    }

    private void OnLeftBumper()
    {
        // Selection stays fixed while a tip is held. With 4 cables, moving left from index 0 wraps
        // to 3.
        if (m_HeldTip != null) return;
        m_iSelectedConnectionID--;
        if (m_iSelectedConnectionID < 0)
        {
            m_iSelectedConnectionID = _connections.Length - 1;
        }

        RefreshSelectionHighlight();
    }
    
    private void OnRightBumper()
    {
        if (m_HeldTip != null) return;
        m_iSelectedConnectionID++;
        if (m_iSelectedConnectionID >= _connections.Length)
        {
            m_iSelectedConnectionID = 0;
        }
        RefreshSelectionHighlight();
    }

    /// <summary>
    /// All highlights are cleared first. Without an active controller, no cable stays highlighted
    /// and any held tip is released. The same method also handles the controller's activate and
    /// deactivate events.
    /// </summary>
    private void RefreshSelectionHighlight()
    {
        for (int i = 0; i < _connections.Length; i++)
        {
            _connections[i].Find("End/Highlight").gameObject.SetActive(false);
        }

        if (!ControllerSupport.Instance.IsActive())
        {
            if (m_HeldTip)
            {
                SetHeldTip(null);
            }

            return;
        }

        _connections[m_iSelectedConnectionID].Find("End/Highlight").gameObject.SetActive(true);
    }

    private void Update()
    {
        if (m_HeldTip != null) return;
        
        if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
        {
            // Simulates a press on the selected cable's end tip, passing null in place of pointer
            // data.
            _connections[m_iSelectedConnectionID].GetChild(1).GetComponent<BombTip>().OnPointerDown(null);
        }
    }
}
