/*
 * Drives a hidden clue spot that a quest reveals in stages. Init hides it, OnQuestStarted shows it
 * and subscribes to the player-vision event, and each vision activation while the player is drunk
 * may mark it spotted and flash a wobbling beacon for four seconds. Once it is spotted, the
 * interaction list offers an "Info" entry whose callback marks it reached and reports false to the
 * owning QuestFindAndReachClue. ForceSpotted and ForceReached set the same flags directly, and
 * ForceReached reports true when a quest is set.
 */
using System.Collections.Generic;

using UnityEngine;



public class QuestClueSpot : MonoBehaviour, IInteractive

{

    public enum Mode

    {

        DrunkVisionSpotting,

        _MAX

    }



    [SerializeField]

    private Mode m_iMode;

    [SerializeField]

    private Transform m_tProperViewPoint;

    [SerializeField]

    private AudioClip m_acFoundClip;

    [SerializeField]

    private GameObject m_Beacon;



    /// <summary>
    /// Beacon scale taken from the last spawn distance; Update also randomizes the wobble scale
    /// around this value.
    /// </summary>
    private float m_fDistScale = 1.0f;

    private bool m_bSpotted, m_bReached;



    private QuestFindAndReachClue m_Quest;



    private Vector3 m_vWobblePos = Vector3.zero;

    private Vector3 m_vWobbleScale = Vector3.zero;

    private Vector3 m_vWobbleRot = Vector3.zero;

    private float m_fWobbleTimer;



    /// <summary>
    /// Beacon scale per unit of camera distance: at 50 units the beacon is scaled to 1.0, at 100
    /// units to 2.0.
    /// </summary>
    private float m_fDistMul = 0.02f;



    private void Awake()

    {

        m_Beacon.SetActive(false);

    }



    private void Update()

    {

        // Every 0.3 to 0.7 seconds a new random local offset, scale and spin rate are picked.
        // Between picks the beacon moves toward them at fixed speeds, so its motion stays smooth.
        m_fWobbleTimer -= Time.deltaTime;

        if(m_fWobbleTimer < 0)

        {

            m_fWobbleTimer = Random.Range(0.3f, 0.7f);

            m_vWobblePos = Utils.RandomVector(m_Beacon.transform.localScale.magnitude * 0.4f);

            m_vWobbleScale = Utils.RandomizeVector(Vector3.one * m_fDistScale, 0.4f);

            m_vWobbleRot = Utils.RandomVector(120.0f);

        }



        m_Beacon.transform.localPosition = Vector3.MoveTowards(m_Beacon.transform.localPosition, m_vWobblePos, Time.smoothDeltaTime * 0.5f);

        m_Beacon.transform.localScale = Vector3.MoveTowards(m_Beacon.transform.localScale, m_vWobbleScale, Time.smoothDeltaTime * 0.7f);



        m_Beacon.transform.Rotate(m_vWobbleRot * Time.smoothDeltaTime);

    }



    #region INTERACTION



    public void GetInteractions(List<Interaction> list)

    {

        // The Info interaction is offered only between being spotted and being reached.
        if (m_bSpotted && !m_bReached)

        {

            list.Add(new Interaction("Info", null, gameObject, OnReached));

        }

    }



    private void OnReached()

    {

        m_bReached = true;

        m_Quest.OnClueSpotReached(false);

    }



    #endregion



    #region QUEST CALLBACKS



    public void Init(QuestFindAndReachClue quest)

    {

        m_Quest = quest;

        // The spot stays inactive until OnQuestStarted reactivates it.
        gameObject.SetActive(false);

    }



    public void OnQuestStarted()

    {

        gameObject.SetActive(true);

        // Each call adds one more subscription, and OnQuestCompleted removes one.
        PlayerVision.Instance.OnActivated += OnPlayerVisionActivated;

    }



    public void OnQuestCompleted()

    {

        gameObject.SetActive(false);

        PlayerVision.Instance.OnActivated -= OnPlayerVisionActivated;

    }



    #endregion



    private void OnPlayerVisionActivated()

    {

        if (!Player.Instance.IsDrunk)

        {

            return;

        }



        if (m_bReached)

        {

            return;

        }



        if (m_iMode == Mode.DrunkVisionSpotting)

        {

            if (!m_bSpotted)

            {

                // Spotting needs the player within 25 units of the proper view point and the spot
                // in front of the camera, within 60 degrees of its forward direction.
                if (Vector3.Distance(Player.Instance.transform.position, m_tProperViewPoint.position) < 25.0f)

                {

                    Vector3 toDiff = transform.position - CameraController.Instance.transform.position;

                    Vector3 camForward = CameraController.Instance.transform.forward;



                    if (Vector3.Dot(toDiff.normalized, camForward) > 0 && Vector3.Angle(toDiff.normalized, camForward) < 60)

                    {

                        m_bSpotted = true;



                        Player.Instance.SpeakAbility.Speak("QuestClue_FoundIt");

                        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFoundClip);



                        // The beacon is sized from the camera-to-spot distance, so a far spot gets
                        // a larger beacon.
                        SpawnBeacon(toDiff.magnitude);

                    }

                }

            }

            else

            {

                // Once the spot is spotted, every later vision activation re-flashes the beacon at
                // the current camera distance.
                float dist = Vector3.Distance(CameraController.Instance.transform.position, transform.position);

                SpawnBeacon(dist);

            }

        }

    }



    private void SpawnBeacon(float fDist)

    {

        m_Beacon.SetActive(true);



        m_fDistScale = fDist * m_fDistMul;

        m_Beacon.transform.localScale = Vector3.one * m_fDistScale;



        // Invoke looks the method up by its name string, so KillBeacon must keep that name for the
        // beacon to hide.
        Invoke("KillBeacon", 4.0f);

    }



    private void KillBeacon()

    {

        m_Beacon.SetActive(false);

    }



    public void ForceSpotted()

    {

        m_bSpotted = true;

        // Reuses OnQuestStarted, so this also activates the spot and subscribes to vision events.
        OnQuestStarted();        

    }



    public void ForceReached()

    {

        m_bSpotted = true;

        m_bReached = true;



        // m_Quest is unset before Init; in that case the flags change and nothing is reported.
        if (m_Quest)

        {

            m_Quest.OnClueSpotReached(true);

        }

    }



    public bool IsSpotted()

    {

        return m_bSpotted;

    }



    public bool IsReached()

    {

        return m_bReached;

    }

}
