/*
 * Guides the player to lead the horse into a pen. ConditionStart closes every animal pen, disables
 * their door interactions, puts a green outline on the target pen and hooks LeadingHorse to
 * OnStartLeading. Condition pulses the outline each frame and swaps hint layouts when leading
 * begins. Once the horse's mode is AnimalPen, it removes the outline, restores door interactions
 * and completes.
 */
using UnityEngine;

public class LeadHorseToBarnCondition : TutorialCondition
{
    private AIFluffy _pig;
    private AIHorseV2_0 _horse;
    private TutorialDayDirector _tutorialDayDirector;
    private bool _isLeadingHorse;
    private bool _isLeadingOnce;
    private bool _isAnimalInBox;
    private Outline _outline;

    public LeadHorseToBarnCondition() : base(null)
    {
    }

    public override void ConditionStart()
    {
        base.ConditionStart();

        _tutorialDayDirector = TutorialDayDirector.Instance;
        _pig = _tutorialDayDirector.AIFluffy;
        _tutorialGUI.UpdateCurrentObjective(LocalizedTexts.Get("Lead_horse_to_box"));
        _pig.SetPointOfInterest(_tutorialDayDirector.GetShowBarnToLeadHorse);
        _tutorialGUI.ActivateAnotherLayout("AnimalInteractions");
        _player.SpeakAbility.Speak("Kazio_Day4_Line6");
        _horse = _tutorialDayDirector.AIHorse;
        _horse.OnStartLeading = LeadingHorse;
        AnimalPen[] animalPens = _tutorialDayDirector.GetAllAnimalPens;

        for (int i = 0; i < animalPens.Length; i++)
        {
            animalPens[i].ArtificalClose();
            animalPens[i].DoorReturnInteraction(false);
        }
        // Reuses an Outline already on the pen, adding one only if none is present.
        _outline = _tutorialDayDirector.GetAnimalPen.gameObject.GetComponent<Outline>();
        if (_outline == null)
        {
            _outline = _tutorialDayDirector.GetAnimalPen.gameObject.AddComponent<Outline>();
        }
        _outline.SetPerma = true;
        _outline.OutlineColor = new Color(0f, 0.6f, 0f);
        _outline.OutlineWidth = 10f;
    }

    public override bool Condition()
    {
        // t swings between 0 and 1, so the width oscillates between 10 and 20 with a period of
        // 2π/3, about 2.1 s.
        float t = (Mathf.Sin(Time.time * 3f) + 1f) / 2f; 
        _outline.OutlineWidth = Mathf.Lerp(10f, 20f, t); 

        if (_isLeadingHorse)
        {
            if (!_isAnimalInBox)
            {
                if (!_isLeadingOnce)
                {
                    _tutorialGUI.ActivateAnotherLayout("LeadAnimalToBox");
                    _tutorialGUI.DeactivateLayout("AnimalInteractions");
                    _isLeadingOnce = true;
                }
                // Entering the pen only sets the flag; the cleanup and the true result come on the
                // next frame through the else branch.
                if (_horse.Mode == AIAnimal2_0.SystemMode.AnimalPen)
                {
                    _isAnimalInBox = true;
                }
            }
            else
            {
                _tutorialGUI.DeactivateLayout("LeadAnimalToBox");
                if (_outline)
                {
                    Object.Destroy(_outline);
                }
                foreach(var anim in _tutorialDayDirector.GetAllAnimalPens)
                {
                    // Pen doors, disabled at start, become interactive again before the step ends.
                    anim.DoorReturnInteraction(true);
                }
                return true;
            }
        }
        return false;
    }

    private void LeadingHorse()
    {
        _isLeadingHorse = true;
        _tutorialGUI.DeactivateLayout("AnimalInteractions");
    }
}
