/*
 * Wakes the pig and asks the player to aim the camera at it. Condition succeeds once 2.5 s of
 * aiming have accumulated and the camera faces the pig closely enough.
 */
using UnityEngine;

public class LookAtPigCondition : TutorialCondition
{
    private AIFluffy _pig;
    private float _timeLeftOffset = 2.5f;

    private Vector3 _pigPos = Vector3.zero;
    private Vector3 _playerPos = Vector3.zero;

    public LookAtPigCondition() : base ("HoldRMBToZoom")
    {
    }

    public override bool Condition()
    {
        if(_cameraController.CurrentMode == CameraController.Mode.Aiming)
        {
            _timeLeftOffset -= Time.deltaTime;
            _pigPos = _pig.transform.position;
            _playerPos = _player.transform.position;
            // Flattening both positions to y = 0 keeps only the horizontal direction; the camera
            // forward keeps its tilt, so looking up or down lowers the dot product.
            _pigPos.y = 0f;
            _playerPos.y = 0f;
            Vector3 playerToPigVector = (_pigPos - _playerPos).normalized;

            // A dot above 0.7 means within about 45.6° of the pig; if player and pig share x and
            // z, the vector is zero and the test fails.
            return  _timeLeftOffset < 0f  && Vector3.Dot(_cameraController.transform.forward, playerToPigVector) > 0.7f;
        }
        return false;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _player.SpeakAbility.Speak("Tutorial_burek_woke_up");
        _pig = TutorialDayDirector.Instance.AIFluffy;
        _pig.WakeUp();
        _pig.SetPointOfInterest(_pig.transform.position - _pig.transform.forward * 2f);
        string objectiveText = LocalizedTexts.Get("Tutorial_objective_look_at_pig");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);
        TutorialDayDirector.Instance.AddOutline(_pig.gameObject);
    }
}
