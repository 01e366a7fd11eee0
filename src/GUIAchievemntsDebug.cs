/*
 * Shows a timed entry for an achievement name, with a counter of how many times the same name
 * arrived in a row. Each ShowAchievement call restarts a ten-second countdown that Update runs
 * down. When the countdown passes zero, the panel hides and the counter and remembered name reset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIAchievemntsDebug : GUIWindow
{
    [SerializeField] private TextMeshProUGUI _nameOfAchievement;
    [SerializeField] private TextMeshProUGUI _counterText;
    [SerializeField] private GameObject _sent;
    [SerializeField] private Image _background;
    private string _currentAchievement;

    private float _timeLeft;
    private const float _timer = 10;
    private int _counter;

    private void Awake()
    {
        _background.gameObject.SetActive(false);
    }

    private void Update()
    {
        _timeLeft -= Time.deltaTime;
        // Once time is out this runs every frame, so the reset repeats until the next
        // ShowAchievement.
        if (_timeLeft < 0)
        {
            DisableAchievement();
        }
    }

    public void ShowAchievement(string nameAchie, bool alreadySent)
    {
        _sent.SetActive(alreadySent);
        _timeLeft = _timer;
        _background.gameObject.SetActive(true);
        // Example: "A" twice within ten seconds shows 2; "A" then "B" shows 1.
        if (_currentAchievement == nameAchie)
        {
            _counter++;
        }
        else
        {
            _counter = 1;
        }
        _currentAchievement = nameAchie;
        _nameOfAchievement.text = nameAchie;
        _counterText.text = _counter.ToString();
    }

    private void DisableAchievement()
    {
        _background.gameObject.SetActive(false);
        _currentAchievement = "";
        _counter = 0;
    }
}
