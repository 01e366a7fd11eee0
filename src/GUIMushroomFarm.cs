/*
 * Shows one mushroom farm's manure level, harvest countdown and harvest button, and redraws them
 * once per second while a farm is bound. RefreshWithMushroomFarm stores the farm in _current and
 * points the manure slot at it, and Update calls it again on a one-second timer. The button and
 * OnItemTransferAttempt both act on whichever farm was bound last. Open subscribes OnGamepadCancel
 * to the controller cancel event and Close removes it again.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Steamworks;

public class GUIMushroomFarm : GUIWindow, IControllerNavigationWindow
{
    [SerializeField] private Image _fillManure;
    [SerializeField] private Image _fillTimeToHarvest;

    [SerializeField] private GUIItemSlot _manureSlot;

    [SerializeField] private Button _button;
    [SerializeField] private TextMeshProUGUI _textHarvest; 
    [SerializeField] private TextMeshProUGUI _percentManure;

    [SerializeField] private Image _mushroomIcon;
    [SerializeField] private TextMeshProUGUI _mushroomNumber;



    private MushroomFarm _current;

    public override void Init()
    {
        base.Init();
        // The listener reads _current when it is clicked, not when it is added, so it follows
        // later calls to RefreshWithMushroomFarm.
        _button.onClick.AddListener(() =>
        {
            if (_current.IsHarvertReady())
            {
                _current.HarvestMushrooms();
            }else
            {
                Player.Instance.SpeakAbility.Speak("Default_Harvest_Info");
            }
        });
    }

    public override void Open()
    {
        base.Open();
        nl.OnActivated();
        GUIManager.Instance.Inventory.NavTarget = nl;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public void RefreshWithMushroomFarm(MushroomFarm mushroomFarm)
    {
        _current = mushroomFarm;
        // Items dropped into the manure slot are sent to the farm's GameObject.
        _manureSlot.Receiver = mushroomFarm.gameObject;
        
        SetFillManure(mushroomFarm.GetAmountManure);
        SetFillTimeToHarvest(mushroomFarm.GetTimeToHarvest);

        // Splits the remaining seconds into hours and leftover minutes, e.g. 5000 s gives hours 1,
        // minutes floor(1400 / 60) = 23, shown as "1:23".
        float seconds = mushroomFarm.GetTimeUntilHarvestInSeconds();
        int hours = Mathf.FloorToInt(seconds / 3600f);
        int minutes = Mathf.FloorToInt((seconds - hours * 3600f) / 60f);
        _textHarvest.text = $"{hours}:{minutes}";

        // The manure amount is read as a 0–1 fraction, e.g. 0.456 becomes floor(45.6) = "45%".
        _percentManure.text = Mathf.FloorToInt(mushroomFarm.GetAmountManure * 100f).ToString() + "%";

        // A ready harvest shows the mushroom icon and count fully opaque, otherwise both are
        // dimmed to 0.2 alpha.
        if (mushroomFarm.IsHarvertReady())
        {
            _textHarvest.enabled = false;

            Color col = _mushroomIcon.color;
            col.a = 1f;
            _mushroomIcon.color = col;

            Color col2 = _mushroomNumber.color;
            col2.a = 1f;
            _mushroomNumber.color = col2;
        } else 
        {
            // The countdown is hidden when harvest progress is zero or less.
            if(mushroomFarm.GetTimeToHarvest > 0)
            {
                _textHarvest.enabled = true;
            } else
            {
                _textHarvest.enabled = false;
            }

            Color col = _mushroomIcon.color;
            col.a = 0.2f;
            _mushroomIcon.color = col;

            Color col2 = _mushroomNumber.color;
            col2.a = 0.2f;
            _mushroomNumber.color = col2;
        }

        _mushroomNumber.text = MushroomFarm.MushroomsPerHarvest.ToString();
    }

    private const float _timerRefresh = 1.0f;
    /// <summary>
    /// Counts down to the next redraw and is reset to the full second, not carried over, each time
    /// it runs out.
    /// </summary>
    private float _timeLeftToRefresh = _timerRefresh;

    private void Update()
    {
        if(_current != null)
        {
            _timeLeftToRefresh -= Time.deltaTime;
            if(_timeLeftToRefresh < 0.0f)
            {
                _timeLeftToRefresh = _timerRefresh;
                RefreshWithMushroomFarm(_current);
            }
        }
        // The EQ input action also closes the window.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }
    }

    private void SetFillManure(float manure)
    {
        manure = Mathf.Clamp01(manure);
        _fillManure.fillAmount = manure;
    }

    private void SetFillTimeToHarvest(float time)
    {
        time = Mathf.Clamp01(time);
        _fillTimeToHarvest.fillAmount = time;
    }

    private void OnGamepadCancel()
    {
        // Cancel is ignored while the item context menu or amount slider is open, so those can
        // take it first.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
            Close();
    }

    #region IControllerNavigationWindow Implementation

	public bool OnBackAction()
	{
		return false;
	}

	public void OnActivated()
	{
		
	}

	public void OnDeactivated()
	{
	}

	public void OnReactivated()
	{
	}

	#endregion

    /// <summary>
    /// Sends a dragged item to the manure slot only when it is a bucket filled with manure, and
    /// returns null otherwise.
    /// </summary>
    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        Bucket bucket = sourceSlot.Item.GetComponent<Bucket>();
        if (bucket != null && bucket.IsFilledWith(Fluid.Type.Manure))
        {
            return _manureSlot;
        }

        return null;
    }
}
