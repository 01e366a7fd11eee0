/*
 * Offers a station interaction that starts the lightness character state when it can start and
 * afterwards seats the player at the sit point. Success and failure each pick one of three voice
 * lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class Outhouse : MonoBehaviour, IInteractive
{
    [SerializeField] private Door _door;
    [SerializeField] private Transform m_tSitPoint;
    [SerializeField] private AudioClip[] m_acSighs;

    // Use this for initialization
    void Start()
    {
        if (_door)
        {
            _door.RecalculateJoint();
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("UseStation",null,gameObject,TryToDropALog));
    }

    /// <summary>
    /// Random.Range(1,4) yields 1 to 3. If no lightness state exists, the method returns before
    /// seating the player.
    /// </summary>
    void TryToDropALog()
    {
        CharacterState_Lightness lightness = KazioStates.Instance.GetKazioStateByType<CharacterState_Lightness>();
        if (lightness == null)
        {
            return;
        }

        if (lightness.CanStartNow())
        {
            lightness.OnStarted();
            Player.Instance.SpeakAbility.Speak("Outhouse_Success_" + Random.Range(1,4));
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acSighs[Random.Range(0, m_acSighs.Length)]);
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Outhouse_Fail_" + Random.Range(1,4));
        }
        Player.Instance.InputBasedMovementController.Sit(m_tSitPoint);
    }
}
