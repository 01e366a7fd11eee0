/*
 * Shows the player's HP bar and a pulsing damage overlay. Start subscribes to five Health events,
 * each of which resets the bar from GetHPRatio. Damage also makes the bar visible and restarts the
 * overlay fade at 1. Update hides the bar while the main menu is open or EnableHealthBar turned it
 * off. Unless overridden, Update then lowers the fade and pulses the overlay alpha until it
 * reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIPlayersHealth : MonoBehaviour
{
    [SerializeField]
    private GuiBar _hpBar;
    [SerializeField]
    private RawImage _damageOverlay;

    private Health _playersHealth;
    private float _damageOverlayFade;
    private float _sinValue;
    private float _sinTimer;
    private bool _enableHealthBar = true;

    /// <summary>
    /// When true, Update returns before the fade logic, so the overlay stays as OverrideOverlay
    /// left it.
    /// </summary>
    private bool _overrideOverlay;

    public bool SetOverrideOverlay
    { set {
            _overrideOverlay = value;
        }
    }

    private void Awake()
    {
        _damageOverlay.gameObject.SetActive(false);
    }

    private void Start()
    {
        _playersHealth = Player.Instance.Health;

        _playersHealth.OnDamageEvent += OnPlayerDamaged;
        _playersHealth.OnHealEvent += OnPlayerHealed;
        _playersHealth.OnResetEvent += OnPlayerHealthReset;
        _playersHealth.OnDeathEvent += OnPlayersDeath;
        _playersHealth.OnRefresh += OnPlayerRefresh;

        _hpBar.UpdateValue(_playersHealth.GetHPRatio());
    }

    private void Update()
    {
        // && binds tighter than ||, so the bar hides when the main menu is open or when it was
        // disabled.
        if (GUIManager.Instance && GUIManager.Instance.MainMenu.IsOpened || !_enableHealthBar)
        {
            _hpBar.gameObject.SetActive(false);
        }
        else
        {
            _hpBar.gameObject.SetActive(true);
        }

        if (_overrideOverlay)
            return;

        if (_damageOverlayFade > 0f)
        {
            // The fade drops by 1 per second, so the overlay lasts about one second after a hit.
            _damageOverlayFade -= Time.smoothDeltaTime;
            if (_damageOverlayFade <= 0f)
            {
                _damageOverlayFade = 0f;
                _damageOverlay.gameObject.SetActive(false);
            }
            else
            {
                _sinTimer += Time.smoothDeltaTime * 3;
                // |sin(3t)| repeats about every 1.05 s. Alpha is pulse × fade × 0.5, so with fade
                // 0.6 at a peak it is 0.3.
                _sinValue = Mathf.Abs(Mathf.Sin(_sinTimer));
                Color newColor = _damageOverlay.color;
                newColor.a = _sinValue * _damageOverlayFade * 0.5f;
                _damageOverlay.color = newColor;
            }
        }
    }

    /// <summary>
    /// Sets fade and alpha to l directly. If _overrideOverlay is false, Update then decays and
    /// pulses from l.
    /// </summary>
    public void OverrideOverlay(float l)
    {
        _damageOverlayFade = l;
        _damageOverlay.gameObject.SetActive(true);
        var c = _damageOverlay.color;
        c.a = _damageOverlayFade;
        _damageOverlay.color = c;
    }

    public void EnableHealthBar(bool b)
    {
        _enableHealthBar = b;
    }

    private void OnPlayerDamaged()
    {
        // Forces the bar visible on damage, but Update hides it again next frame if it should be
        // hidden.
        _hpBar.gameObject.SetActive(true);
        _hpBar.UpdateValue(_playersHealth.GetHPRatio());
        // Each hit restarts the fade at 1; _sinTimer keeps running, so the pulse phase carries on.
        _damageOverlayFade = 1;
        _damageOverlay.gameObject.SetActive(true);
    }

    private void OnPlayerHealed()
    {
        _hpBar.UpdateValue(_playersHealth.GetHPRatio());
    }

    private void OnPlayerHealthReset()
    {
        _hpBar.UpdateValue(_playersHealth.GetHPRatio());
    }

    private void OnPlayersDeath()
    {
        _hpBar.UpdateValue(_playersHealth.GetHPRatio());
    }

    private void OnPlayerRefresh()
    {
        _hpBar.UpdateValue(_playersHealth.GetHPRatio());
    }
}
