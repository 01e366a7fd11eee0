/*
 * Runs the plowing day. On enable it resets the player and clears the inventory at the start
 * marker, sets the date and light-cloud weather, and subscribes to field-plowed and horse events.
 * Each horse event reacts only the first time: it moves the pig's point of interest, speaks a
 * line, and for the plow connection swaps objectives and sends the pig to the barn 20 seconds
 * later. The first plowed-field event schedules TurboGrowth after 10 seconds. TurboGrowth forces
 * crop growth, hides the actors, jumps the date and snaps the camera to a time-lapse view. Update
 * then creeps the camera forward, and EndDemo follows 2 seconds later. OnDisable reverses the
 * subscriptions and reactivates what TurboGrowth hid.
 */
using System;
using System.Collections;
using UnityEngine;

public class FourthDayDirector : DayDirector {
    [Header("Custom references")]
    [SerializeField]
    private FieldManager _fieldManager;
    [SerializeField]
    private GameObject _fieldAreaMarker;
    [SerializeField]
    private CropManager _cropManager;
    [SerializeField]
    private Transform _timeLapseCameraTransform;
    [SerializeField]
    private Transform _pigPoiBarnMarker;
    [SerializeField]
    private Transform _pigPoiStableMarker;
    [SerializeField]
    private Transform _pigPoiFieldMarker;
    [SerializeField]
    private AIHorseV2_0 _aIHorse;

    /// <summary>
    /// Reset to false in OnEnable, so OnFieldPlowed acts once per enable.
    /// </summary>
    private bool _isFieldPlowed;
    private bool _isDayEnded;

    /// <summary>
    /// Set by TurboGrowth. No shown code clears it, so Update keeps checking the camera distance
    /// from then on.
    /// </summary>
    private bool m_bZoomIn;

    /// <summary>
    /// These two flags are not reset in OnEnable, so after a later enable of the same instance the
    /// first-time horse reactions do not repeat.
    /// </summary>
    private bool m_bHorseConnectedFirstTime;
    private bool m_bHorseLedFirstTime;

    protected override void OnEnable() {
        base.OnEnable();

        playerSpeakAbility = Player.Instance.SpeakAbility;

        player = Player.Instance;
        player.ResetPlayer(playerStartingPosition.position, playerStartingPosition.rotation);

        player.IsDrunk = false;

        player.GetComponent<Inventory>().Clear(true);

        _aiFluffy.transform.position = pigStartingPosition.position;
        _aiFluffy.SetPointOfInterest(_pigPoiBarnMarker.position);


        barn.OnDayStarted(BarnManager.DayState.Day4);

        CameraController.Instance.enabled = true;
        CameraController.Instance.SetMode(CameraController.Mode.Default);

        DateTime date = new DateTime(1955, 6, 6, 13, 0, 0, DateTimeKind.Local);
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
        TimeController.Instance.SetCurrentDate(date);

        // set weather
        EnviroManager.Instance.SetToCurrentDate();
        WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.LightClouds, false);
        // A random wetness between 0 and 0.4, so each start of the day can look slightly
        // different.
        EnviroManager.Instance.ForceWetness(UnityEngine.Random.Range(0f, 0.4f));

        GUIInteractions.Instance.UnHideInteractions();

        _fieldManager.OnFieldPlowed += OnFieldPlowed;
        _isFieldPlowed = false;
        _fieldAreaMarker.gameObject.SetActive(true);

        _aIHorse.OnStartLeading += OnHorseLeadStart;
        _aIHorse.OnJoinPlow += OnHorseConnectedToPlow;

        OnDayStarted?.Invoke();

        StartCoroutine(ProcessDay());
        BarnManager.Instance.ResetBarn();
    }
    /// <summary>
    /// Shows the physiology UI at once, then after 5 seconds shows the connect-horse objective and
    /// speaks the first line.
    /// </summary>
    private IEnumerator ProcessDay() {
        GUIManager.Instance.ShowPhysiologyUI(true);

        yield return new WaitForSeconds(5f);

        _guiObjectives.DisplayObjective(Quests.ID.ConnectHorseToPlow, true);
        playerSpeakAbility.Speak("Kazio_Day4_Line1");

        yield return null;
    }

    protected override void OnDisable() {
        base.OnDisable();

        _guiObjectives.DisplayObjective(Quests.ID.PlowTheField, false);
        _guiObjectives.DisplayObjective(Quests.ID.PlowTheField, false);

        _aIHorse.OnStartLeading -= OnHorseLeadStart;
        _aIHorse.OnJoinPlow -= OnHorseConnectedToPlow;

        // Undoes TurboGrowth's hiding of children, the player and the pig, so the next day starts
        // with them active.
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(true);
        }
        player.gameObject.SetActive(true);
        _aiFluffy.gameObject.SetActive(true);

        ReleasePigFromDuty();
        OnDayEnded?.Invoke();
        _fieldManager.OnFieldPlowed -= OnFieldPlowed;

        ReleaseCamera();

        StopAllCoroutines();
        CancelInvoke();
    }

    /// <summary>
    /// TellStory starts only while the marker is still active, and the marker is then hidden, so
    /// the story runs at most once until OnEnable shows the marker again.
    /// </summary>
    private void DisableFieldAreaMarker() {
        if (_fieldAreaMarker.gameObject.activeSelf) {
            StartCoroutine(TellStory());
        }
        _fieldAreaMarker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Disables the controller before moving the camera so the controller does not move it back.
    /// The parameter hides the component's own transform.
    /// </summary>
    private void ForceCameraTransform(Transform transform) {
        CameraController.Instance.enabled = false;
        CameraController.Instance.transform.position = transform.position;
        CameraController.Instance.transform.rotation = transform.rotation;
    }
    private void ReleaseCamera() {
        CameraController.Instance.enabled = true;
    }

    private void OnHorseLeadStart() {
        if(!m_bHorseLedFirstTime) {
            m_bHorseLedFirstTime = true;
            _aiFluffy.SetPointOfInterest(_pigPoiStableMarker.position);
            playerSpeakAbility.Speak("Kazio_Day4_Line2");
        }
    }

    private void OnHorseConnectedToPlow() {
        if(!m_bHorseConnectedFirstTime) {
            m_bHorseConnectedFirstTime = true;
            _aiFluffy.SetPointOfInterest(_pigPoiFieldMarker.transform.position);
            playerSpeakAbility.Speak("Kazio_Day4_Line4");
            _guiObjectives.DisplayObjective(Quests.ID.ConnectHorseToPlow, false);
            _guiObjectives.DisplayObjective(Quests.ID.PlowTheField, true);
            // Scheduled by name, so OnDisable's CancelInvoke drops it if the day ends within 20
            // seconds. OnDisable also calls ReleasePigFromDuty directly.
            Invoke("ReleasePigFromDuty", 20f);
        }
    }

    public void OnFieldPlowed() {
        if (!_isFieldPlowed) {
            _guiObjectives.DisplayObjective(Quests.ID.PlowTheField, false);
            playerSpeakAbility.Speak("Kazio_Day4_Line5");
            Invoke("TurboGrowth", 10f);
            _isFieldPlowed = true;
        }
    }

    /// <summary>
    /// The camera is taken over and the scene actors are hidden before the date jump. Update then
    /// moves the camera because m_bZoomIn is set.
    /// </summary>
    private void TurboGrowth() {
        ForceCameraTransform(_timeLapseCameraTransform);
        _cropManager.ForceVegetationGrowth();

        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        player.gameObject.SetActive(false);
        _aiFluffy.gameObject.SetActive(false);
        GUIInteractions.Instance.ClearInteractions("Turbo growth");

        DateTime date = new DateTime(1955, 8, 5, 13, 0, 0, DateTimeKind.Local);
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
        TimeController.Instance.SetCurrentDate(date);
        Invoke("EndDemo", 2f);

        m_bZoomIn = true;
    }

    private void EndDemo() {
        GUIManager.Instance.OpenThankYouWindow();
        // Stores 1 under the IntroCompleted key in PlayerPrefs.
        PlayerPrefs.SetInt("IntroCompleted", 1);
    }

    private void ReleasePigFromDuty() {
        _aiFluffy.WakeUp();
        _aiFluffy.GoToSleep(_pigPoiBarnMarker);
    }

    private IEnumerator TellStory() {
        Debug.Log("Tell story 4");

        float fInterval = 30f;

        yield return new WaitForSeconds(10f);
        playerSpeakAbility.Speak("Story_Day4_Line1");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day4_Line2");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day4_Line3");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day4_Line4");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day4_Line5");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day4_Line6");
    }

    /// <summary>
    /// Moves the camera forward at 0.1 units per second only while it is within 1.5 units of the
    /// time-lapse marker. Starting on the marker and moving straight away from it, it stops after
    /// about 15 seconds.
    /// </summary>
    private void Update() {
        if (m_bZoomIn && Vector3.Distance(CameraController.Instance.transform.position, _timeLapseCameraTransform.position) < 1.5f) {
            CameraController.Instance.transform.Translate(Vector3.forward * Time.smoothDeltaTime * 0.1f, Space.Self);
        }
    }
}
