/*
 * Offers an "Info" interaction that makes the player speak InfoContent and raises a story-info
 * quest event. After each use the interaction is hidden for two seconds while Update counts
 * _timeLeft down.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdditionStoryInfo : MonoBehaviour, IInteractive
{
    private float _timeLeft;
    private const float _timer = 2.0f;
    public string InfoContent;

    private void Update()
    {
        _timeLeft -= Time.deltaTime;
    }
    public void GetInteractions(List<Interaction> list)
    {
        // The test is strict, so with _timeLeft starting at zero the interaction first appears
        // after one Update.
        if (_timeLeft < 0)
        {
            list.Add(new Interaction("Info", null, gameObject, TellAboutIt));
        }
    }

    public void ResetTimer()
    {
        _timeLeft = _timer;
    }

    public void TellAboutIt()
    {
        Player.Instance.GetComponent<SpeakAbility>().Speak(InfoContent);
        ResetTimer();

        QuestManager.Instance.OnQuestEvent(Quest.Event.StoryInfoPointUsed, InfoContent);
    }
}
