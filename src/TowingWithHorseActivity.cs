/*
 * Lets the player walk behind a horse-drawn towable, steering the horse while a physics force
 * keeps the player at a point in front of the tow connection. StartActivity finds the horse either
 * through the towable's existing connection or within 5 m of the player, then takes over the
 * horse's input, AI and pathing and the camera profile. Each frame, Update offers End and Leave,
 * LateUpdate turns input into horse movement, and FixedUpdate pulls the player along. EndActivity
 * undoes this setup: Leave keeps the towable connected and the horse still, so a later start
 * resumes with that horse, while End disconnects it.
 */
using MalbersAnimations.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TowingWithHorseActivity : Activity
{
    private GameObject m_Horse;
    private AnimalCustomPathRootmotion m_CustomPath;
    private CameraProfile m_PlowingCameraProfile;
    private Camera m_MainCamera;
    private MalbersAnimations.MalbersInput m_MalbersInput;
    private MAnimal m_MAnimal;
    private Towable m_TowedObject;
    private AIHorseV2_0 m_HorseAI;
    private Rigidbody m_PlayerRigidBody;
    private Collider m_PlayerCollider;

    private float m_ActalSpeed;
    /// <summary>
    /// Set by PauseActivity and cleared by FinishActivity. EndActivity reads it to choose between
    /// keeping and releasing the towable.
    /// </summary>
    private bool m_bPaused;

    /// <summary>
    /// Force per metre of horizontal offset from the follow point. For example, a 0.5 m gap gives a
    /// force of magnitude 2000 each physics step.
    /// </summary>
    private float m_fDistForceMul = 4000;
    /// <summary>
    /// Horizontal distance from the follow point beyond which UpdatePlayerFollowing pauses the
    /// activity.
    /// </summary>
    private float m_fLeaveDistance = 10;

    // Input
    private float m_fTurning;
    private float m_fSmoothSpeed;

    // Tow follow
    Transform m_tTowFollowConnection;

    //Controllers
    ControllerSupport m_CS;

    /// <summary>
    /// Invoked only after a successful connection in StartActivity.
    /// </summary>
    public Action OnConnectedEvent { get; set; }
    /// <summary>
    /// Invoked every time EndActivity runs, whether the activity was paused or finished.
    /// </summary>
    public Action OnDisconnectedEvent { get; set; }

    // Movement
    private Vector3 m_vPreviousPlayerPos = Vector3.zero;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        m_Horse = null;

        m_CS = ControllerSupport.Instance;

        // Get horse
        AIHorseV2_0 horse = null;

        // A towable already connected to a horse means a paused session is resuming, so that horse
        // is used whatever its distance.
        Towable towedObject = interaction.InteractionTarget.GetComponent<Towable>();

        if (towedObject != null && towedObject.IsConnected())
        {
            var objectConnectedTo = towedObject.GetObjectConnectedTo();

            if (objectConnectedTo != null)
            {
                horse = objectConnectedTo.GetComponent<AIHorseV2_0>();

                if (horse != null)
                {
                    m_Horse = horse.gameObject;

                    Debug.Log("Resuming with horse: '" + horse.name + "'");
                }
            }
        }

        // Try to find horse around
        if (horse == null)
        {
            // Otherwise the horse is taken from the first collider within 5 m of the player whose
            // object or one of its parents carries the horse AI.
            var colliders = Physics.OverlapSphere(transform.position, 5);
            foreach (var col in colliders)
            {
                horse = col.gameObject.GetComponentInParent<AIHorseV2_0>();

                if (horse != null)
                {
                    m_Horse = horse.gameObject;
                    
                    Debug.Log("Found horse: '" + horse.name + "'");
                    break;
                }
            }
        }

        if (!m_Horse)
        {
            Debug.Log("There is no horse");
            GetComponent<SpeakAbility>().Speak("Plow_NoHorse");
            // m_Horse is still null here, so the OnDisable fired by this Destroy does not call
            // EndActivity.
            Destroy(this);
            return;
        }
        
        GetObjectsComponents(interaction.InteractionTarget);

        // bIsHorseTowable is fixed to true, so the towable's connection state alone decides the
        // branch.
        bool bIsPlowAttachable = m_TowedObject.IsConnected();
        bool bIsHorseTowable = true;

        if (bIsPlowAttachable && bIsHorseTowable)
        {
            SetUpHorse();
            SetUpPlayer();
            CameraController.Instance.Set(transform);

            OnConnectedEvent?.Invoke();
        }
        else
        {
            if (!bIsPlowAttachable)
            {
                Debug.Log("Cannot place player behind the plow");
                GetComponent<SpeakAbility>().Speak("Plow_NoSpaceHorse");
            }
            else
            {
                Debug.Log("Cannot place horse at the plow");
                GetComponent<SpeakAbility>().Speak("Plow_NoSpaceDriver");
            }

            // GetObjectsComponents has already disabled the horse input and overridden the camera.
            // Because m_Horse is set, the OnDisable fired by this Destroy runs EndActivity, which
            // restores them.
            Destroy(this);
        }
    }

    /// <summary>
    /// If the MAnimal reference is lost, for example because the horse was destroyed and Unity's
    /// null check now reports false, the activity finishes with a full disconnect.
    /// </summary>
    private void Update()
    {
        if (m_MAnimal)
        {
            InteractionsUpdate();
        }
        else
        {
            FinishActivity();
        }
    }
    /// <summary>
    /// Input runs after Update, and only while the horse component still exists.
    /// </summary>
    private void LateUpdate()
    {
        if (m_MAnimal)
        {
            UpdateInput();
        }
    }
    private void FixedUpdate()
    {
        UpdatePlayerFollowing();
    }


    private void GetObjectsComponents(GameObject iObject)
    {
        m_MainCamera = Camera.main;
        m_TowedObject = iObject.GetComponent<Towable>();
        // This handler is removed again in EndActivity. Destroying the towable finishes the
        // activity.
        m_TowedObject.OnDestroyed += OnTowedObjectDestroyed;
        m_HorseAI = m_Horse.GetComponent<AIHorseV2_0>();
        // The profile is loaded from a Resources path and stays the camera override until
        // EndActivity resets the camera to default.
        m_PlowingCameraProfile = Resources.Load<CameraProfile>("CameraProfiles/PlowingHorse");
        m_MalbersInput = m_Horse.GetComponent<MalbersAnimations.MalbersInput>();
        // Disabled so that only UpdateInput drives the horse during the activity.
        m_MalbersInput.enabled = false;
        m_MAnimal = m_Horse.GetComponent<MAnimal>();
        m_CustomPath = m_Horse.GetComponent<AnimalCustomPathRootmotion>();

        m_MainCamera.GetComponent<CameraController>().OverrideProfile(m_PlowingCameraProfile);

        m_PlayerRigidBody = GetComponent<Rigidbody>();
        m_PlayerCollider = GetComponent<Collider>();
    }

    /// <summary>
    /// The AI and the custom path component are disabled while the player leads, and the path is
    /// switched to speed set 1. LeadAnimal is then called on the AI after it has been disabled.
    /// </summary>
    private void SetUpHorse()
    {
        if (m_HorseAI != null)
            m_HorseAI.enabled = false;

        if (m_CustomPath != null)
        {
            m_CustomPath.CanMove = true;
            m_CustomPath.enabled = false;
            m_CustomPath.SetSpeedSetID(1);
        }

        if (m_HorseAI != null)
            m_HorseAI.LeadAnimal();
    }

    private void SetUpPlayer()
    {
        InputBasedMovementController.enabled = false;
        // High drag damps the strong follow force. EndActivity sets the drag back to 0.
        m_PlayerRigidBody.drag = 5;
        m_vPreviousPlayerPos = transform.position;

        // The towable's free connect point becomes the anchor for both the follow point and the
        // input directions.
        m_tTowFollowConnection = m_TowedObject.GetFreeConnectPoint();
    }
    
    private void UpdateInput()
    {
        Vector2 lookInput = Vector2.zero;
        if (m_CS.IsActive())
        {
            lookInput.x = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
            lookInput.y = -m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
        }
        else
        {
            lookInput.x = SettingsControls.Instance.GetHorizontalAxis();
            lookInput.y = SettingsControls.Instance.GetVerticalAxis();
        }
        
        // The result is relative to a view facing against the connection's forward, which is where
        // the player stands. With forward (0,0,1), horizontal input +1 gives (-1,0,0) and vertical
        // input +1 gives (0,0,-1).
        Vector3 vDir = Vector3.Cross(m_tTowFollowConnection.forward, Vector3.up) * lookInput.x - m_tTowFollowConnection.forward * lookInput.y;
        // With no input the horse is told to stop instead of keeping its last direction.
        if (vDir != Vector3.zero)
        {
            vDir.Normalize();
            m_MAnimal.Move(vDir);
        }
        else
        {
            m_MAnimal.StopMoving();
        }

        m_fTurning = lookInput.x;
    }

    private void InteractionsUpdate()
    {
        // The list is rebuilt every frame. End finishes with a disconnect, while Leave pauses and
        // keeps the towable connected.
        List<Interaction> interactions = new List<Interaction>();

        interactions.Add(new Interaction("End", GetType(), this.gameObject, FinishActivity));
        interactions.Add(new Interaction("Leave", GetType(), this.gameObject, PauseActivity));

        GUIInteractions.Instance.SetInteractions(interactions);
    }

    private void CheckTowedObject()
    {
        if (m_TowedObject == null)
        {
            EndActivity();
        }
    }

    private void UpdatePlayerFollowing()
    {
        Vector3 vFollowPoint = GetFollowPoint();

        // The height difference is dropped so both the force and the facing stay horizontal.
        Vector3 move2Point = vFollowPoint - transform.position;
        move2Point.y = 0;

        float fDistance = move2Point.magnitude;

        // Within 0.15 m no force is applied, which forms a dead zone around the follow point.
        if (fDistance > 0.15f)
            m_PlayerRigidBody.AddForce(move2Point * m_fDistForceMul);
        
        // Lerp to look tast
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(move2Point.normalized, Vector3.up), Time.smoothDeltaTime * 10);

        // Movement
        float fUnitsMoved = Vector3.Distance(m_vPreviousPlayerPos, transform.position);
        // The speed comes from the distance moved in one physics step. For example, 0.03 m with a
        // fixedDeltaTime of 0.02 gives 1.5 m/s, and the animator receives 0.4 times the smoothed
        // value.
        m_vPreviousPlayerPos = transform.position;

        // Speed in m/s
        float fMoveSpeed = fUnitsMoved / Time.fixedDeltaTime;
        m_fSmoothSpeed = Mathf.Lerp(m_fSmoothSpeed, fMoveSpeed, Time.smoothDeltaTime * 50);


        Animator.SetFloat("Speed", m_fSmoothSpeed * 0.4f);

        // If the player is pulled too far from the follow point, the activity pauses, so the
        // towable stays connected.
        if (fDistance > m_fLeaveDistance)
        {
            PauseActivity();
        }
    }

    /// <summary>
    /// Unity calls this when the component is disabled or destroyed. The m_Horse check stops
    /// EndActivity from running again after EndActivity itself has cleared m_Horse and destroyed
    /// the component.
    /// </summary>
    private void OnDisable()
    {
        if (m_Horse)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        // Cleared first so that the OnDisable fired by the Destroy below does not re-enter.
        m_Horse = null;
        if (m_TowedObject != null)
            m_TowedObject.OnDestroyed -= OnTowedObjectDestroyed;

        FinalIkInteractionSystem.ResumeAll();

        InputBasedMovementController.enabled = true;
        m_MainCamera.GetComponent<CameraController>().ResetToDefault();

        if (m_MAnimal)
        {
            // The horse's horizontal input axis is re-activated while its input component stays
            // disabled. The AI and path components take control back.
            m_MalbersInput.Horizontal.active = true;
            m_MalbersInput.enabled = false;

            if (m_HorseAI != null)
                m_HorseAI.enabled = true;

            if (m_CustomPath != null)
                m_CustomPath.enabled = true;
        }

        // A paused horse stands still beside the still-connected towable. Finishing returns it to
        // normal AI and releases the towable.
        if (m_bPaused)
        {
            if (m_HorseAI)
                m_HorseAI.Mode = AIAnimal2_0.SystemMode.StayStill;
        }
        else
        {
            if (m_HorseAI)
                m_HorseAI.Mode = AIAnimal2_0.SystemMode.Normal;

            if (m_TowedObject)
                m_TowedObject.Disconnect();
        }

        // Undoes the drag set in SetUpPlayer.
        m_PlayerRigidBody.drag = 0;
        OnDisconnectedEvent?.Invoke();
        base.EndActivity();
        Destroy(this);
    }

    public void FinishActivity()
    {
        m_bPaused = false;
        EndActivity();
    }

    public void PauseActivity()
    {
        m_bPaused = true;
        EndActivity();
    }

    private void OnTowedObjectDestroyed()
    {
        FinishActivity();
    }

    private Vector3 GetFollowPoint()
    {
        // 1.2 m along the connection point's forward, which is the spot the player is pulled
        // toward.
        return m_tTowFollowConnection.position + m_tTowFollowConnection.forward * 1.2f;
    }

    public override bool CanFastTravelNow()
    {
        return true;
    }

    /// <summary>
    /// Returning true means OnFastTravelTo below moves the horse, the towable and the player
    /// together.
    /// </summary>
    public override bool IsCustomFastTravel()
    {
        return true;
    }

    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        // Move horse:
        var fakeTMorse = m_HorseAI.transform;

        // First phase: the towable moves onto the target, and the horse and player are shifted by
        // the same offset.
        Vector3 vHorseOldPos = fakeTMorse.position;
        Vector3 vTractorOldPos = m_TowedObject.transform.position;

        m_TowedObject.transform.position = tTarget.position;

        Vector3 vTrailerPosDelta = m_TowedObject.transform.position - vTractorOldPos;

        m_HorseAI.GetComponent<MAnimal>().Teleport(vHorseOldPos + vTrailerPosDelta);
        transform.position += vTrailerPosDelta;

        // Set rotation
        m_TowedObject.transform.forward = tTarget.forward;
        // Second phase: the towable faces the target's forward. The horse is placed that far ahead
        // of it and the player behind it, keeping only their distances, not their directions. For
        // example, a horse 3 m away ends at the towable position plus 3 m along the target
        // forward.
        Vector3 newPosBeforeRotation = fakeTMorse.position - m_TowedObject.transform.position;

        fakeTMorse.position = m_TowedObject.transform.position + m_TowedObject.transform.forward * newPosBeforeRotation.magnitude;
        fakeTMorse.forward = m_TowedObject.transform.forward;

        newPosBeforeRotation = transform.position - m_TowedObject.transform.position;
        transform.position = (m_TowedObject.transform.position - m_TowedObject.transform.forward * newPosBeforeRotation.magnitude);

        transform.forward = m_TowedObject.transform.forward;

        CameraController.Instance.Set(tTarget);
    }
}
