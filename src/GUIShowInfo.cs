/*
 * Debug panel that rewrites every text each frame with the current date, month, season, night
 * flag, average FPS, in-game time and its multiplier, real date and WM date, read from the
 * singletons. Start caches the time controller and animals manager. The backquote key hides the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIShowInfo : GUIWindow
{
    [SerializeField]    private Text _date;
    [SerializeField]    private Text _season;
    [SerializeField]    private Text _month;
    [SerializeField]    private Text _isNight;
    [SerializeField]    private Text _avarageFPS;
    [SerializeField]    private Text _inGameTime;
    [SerializeField]    private Text _inGameTimeMulti;
    [SerializeField]    private Text _realDateTime;
    [SerializeField]    private Text _wmDateTime;

    private TimeController _timeController;
    private AnimalsManager _animalsManager;

    private void Start() 
    {
        // Update relies on these cached references, so it must not run before Start. The last two
        // texts read TimeController.Instance directly instead.
        _timeController = TimeController.Instance;
        _animalsManager = AnimalsManager.Instance;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            // SetActive(false) does not stop this Update, so the texts are still written once on
            // the hiding frame.
            gameObject.SetActive(false);
        }

        _date.text = $"Date: {_timeController.CurrentDate.ToString()}";
        _month.text = $"Month: {_timeController.CurrentMonthName}";
        _season.text = $"Season: {_timeController.CurrentTimePeriod.PeriodSeason}";
        _isNight.text = $"Is Night: {_animalsManager.IsNight.ToString()}";
        _avarageFPS.text = $"Avarage FPS: {VersionPrinterWithFpsCounter.Instance.GetAvarageFPS}";

        _inGameTime.text = $"In game time: {SaveFileManager.Instance.InGameTime}";
        _inGameTimeMulti.text = $"In game time multi: {SaveFileManager.Instance.GetTimeInGameMulti}";
        
        _realDateTime.text = $"Real date time: {TimeController.Instance.CurrentAstroDate}";
        _wmDateTime.text = $"WM date time: {TimeController.Instance.DateInWM}";
    }
}
