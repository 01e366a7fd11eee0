/*
 * Runs the player driving a cart pulled by one or two animals. StartActivity takes the cart from
 * the interaction target, binds its animals and their health, hides the equipped item and sets the
 * animator and IK for the seated pose. Each frame, input steps a shared gear, m_iSpeedID, from -1
 * (reverse) through 0 (halt) to 4, and turns steering plus gear into movement for both animals;
 * UpdateDriving shows get-off or jump-off prompts, enforces gear limits and halts the animals when
 * needed. Jumping off or tipping over hands the body to PuppetMaster physics, and EjectPlayer
 * calls EndActivity once the player is up. EndActivity undoes the setup and destroys the
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;
using RootMotion.Dynamics;
using MalbersAnimations;
using MalbersAnimations.Controller;
using TMPro;

public class CartDrivingActivity : Activity
{
    private CartDrivingActivityPreset _activityPreset;
    private Player m_Player;

    private Cart m_Cart;
    private MAnimal m_MAnimal;
    private AnimalHealth m_AnimalHealth;
    private MAnimal m_MAnimal2;
    private AnimalHealth m_AnimalHealth2;
    /// <summary>
    /// Gear: -1 reverse, 0 halted, 1 to 4 forward. OnSpeedChange clamps it to that range; the stop
    /// paths set it straight to 0.
    /// </summary>
    private int m_iSpeedID;
    /// <summary>
    /// Smoothed horizontal steering input; UpdateInput eases it toward the current axis value each
    /// frame.
    /// </summary>
    private float m_fSteering;
    /// <summary>
    /// Stays true until the animal is gone, so DisconnectHorse is called at most once.
    /// </summary>
    private bool m_bConnected;
    /// <summary>
    /// Indexed by forward gear only, so index 0 is never read. Higher gears steer less: steering
    /// 0.5 adds 1.0 of sideways direction at gear 1 but only 0.4 at gear 4.
    /// </summary>
    private float[] m_fSteeringMuls = { 0.0f, 2.0f, 1.6f, 1.2f, 0.8f };

    /// <summary>
    /// Set once in OnAccident. From then on Update skips input and driving, and Stop no longer
    /// calls Cart.Stop.
    /// </summary>
    private bool m_bAccident;
    private CameraProfile m_FallCameraProfile;

    private ControllerSupport m_CS;

    void Update()
    {
        if (m_bAccident)
        {
            return;
        }
        UpdateInput();
        UpdateDriving();
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        // The preset may be null; the speed-change voice lines are then skipped.
        _activityPreset = this.ActivityPreset == null ? null : (CartDrivingActivityPreset)this.ActivityPreset;

        m_Player = Player.Instance;
        m_bConnected = true;
        m_CS = ControllerSupport.Instance;

        // Without a Cart the setup is skipped, but events and animator are still set, so the
        // EndActivity call below has matching state to undo.
        Cart cart = interaction.InteractionTarget.GetComponent<Cart>();
        if(cart != null)
        {
            m_Cart = cart;
            m_Cart.SetActive(true, transform);

            m_MAnimal = m_Cart.GetMAnimal();
            m_AnimalHealth = m_MAnimal.GetComponent<AnimalHealth>();
            m_MAnimal2 = m_Cart.GetMAnimal2();
            if(m_MAnimal2 != null)
            {
                m_AnimalHealth2 = m_MAnimal2.GetComponent<AnimalHealth>();
            }

            // Camera profile used while the player falls in OnJumpOff.
            m_FallCameraProfile = Resources.Load<CameraProfile>("CameraProfiles/RidingCart");

            m_Player.Inventory.HolsterEquippedItem();
            GUIManager.Instance.Inventory.LockSleepHere = true;
            GUIManager.Instance.Inventory.ShowEquippedSlot(false);

            cart.SetupReins(m_MAnimal.transform.FindTransform("Reins_Bn_Head_L"), m_MAnimal.transform.FindTransform("Reins_Bn_Head_R"));
        }

        // Removed again in EndActivity; the two must stay paired or the handlers would run after
        // this component is destroyed.
        ControllerSupport.Instance.OnUpActionEvent += OnSpeedUp;
        ControllerSupport.Instance.OnDownActionEvent += OnSpeedDown;

        RefreshViewOnStart();

        Animator.SetInteger("VehicleControl", 4);

        // The grounder is re-enabled in EndActivity.
        FinalIkGrounder.enabled = false;
        FullBodyBipedIK fik = GetComponent<FullBodyBipedIK>();
        fik.solver.chain[1].bendConstraint.weight = 0.0f;
        fik.solver.chain[2].bendConstraint.weight = 0.0f;

        // Runs after the full setup so EndActivity's cleanup has matching state to undo.
        if (m_Cart == null)
        {
            EndActivity();
        }
    }
    public override void EndActivity()
    {
        base.EndActivity();

        if(m_Cart != null)
        {
            m_Cart.SetActive(false, null);
        }

        CameraController.Instance.OverrideProfile(null);

        // Puts the puppet back after a jump-off or accident switched it to active mode.
        PuppetMaster.SwitchToDisabledMode();
        FinalIkInteractionSystem.ResumeAll();
        GUIInteractions.Instance.ClearInteractions("CartDriving 1");

        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);

        ControllerSupport.Instance.OnUpActionEvent -= OnSpeedUp;
        ControllerSupport.Instance.OnDownActionEvent -= OnSpeedDown;

        Animator.SetInteger("VehicleControl", 0);
        FinalIkGrounder.enabled = true;

        // Removes this component; a new ride adds and starts a fresh one.
        Destroy(this);
    }
    protected override void ChangeView()
    {
        base.ChangeView();

        // Reins are hidden only in first-person camera mode.
        m_Cart.ShowReins(CameraController.Instance.GetCameraMode() != CameraController.CameraMode.FirstPerson);
    }
    void UpdateInput()
    {
        // Unity's null check also fails for a destroyed animal, which sends control to the
        // disconnect branch.
        if (m_MAnimal)
        {
            if(m_CS.IsActive())
            {
                // At 60 fps smoothDeltaTime is about 0.0167, giving a blend of about 0.023, so
                // steering closes about 2.3% of the gap to the stick each frame.
                m_fSteering = Mathf.Lerp(m_fSteering, m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H), Time.smoothDeltaTime * 1.4f);
                
                if(m_CS.IsButtonDown(ControllerSupport.Button.Gamepad_LT))
                {
                    OnSpeedChange(-1);
                }
                else if (m_CS.IsButtonDown(ControllerSupport.Button.Gamepad_RT))
                {
                    OnSpeedChange(1);
                }
            }
            else
            {
                // Keyboard: one gear step per key press.
                if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.MoveForward))
                {
                    OnSpeedChange(1);
                }
                else if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.MoveBackwards))
                {
                    OnSpeedChange(-1);
                }
                m_fSteering = Mathf.Lerp(m_fSteering, SettingsControls.Instance.GetHorizontalAxis(), Time.smoothDeltaTime * 1.4f);
            }

            // Forward gears steer relative to the cart. The vector is normalized, so the gear
            // changes only the steering share; actual speed comes from the animals' speed index
            // set by SpeedUp/SpeedDown.
            if (m_iSpeedID > 0)
            {
                Vector3 vMovement = m_Cart.transform.forward;
                vMovement += m_Cart.transform.right * m_fSteering * m_fSteeringMuls[m_iSpeedID];

                m_MAnimal.Move(vMovement.normalized);
                if (m_MAnimal2 != null)
                {
                    m_MAnimal2.Move(vMovement.normalized);
                }
            }
            else if(m_iSpeedID == -1)
            {
                // Reverse moves in world terms with a fixed backward input of -1 and steering as
                // the sideways part.
                m_MAnimal.MoveWorld(new Vector2(m_fSteering, -1.0f));
                if (m_MAnimal2 != null)
                {
                    m_MAnimal2.MoveWorld(new Vector2(m_fSteering, -1.0f));
                }
            }
        }
        else
        {
            // Once the animal is gone, the cart is halted and the animals are disconnected.
            if (m_iSpeedID != 0)
            {
                Stop();
            }

            if (m_bConnected)
            {
                m_bConnected = false;
                m_Cart.DisconnectHorse();
            }
        }

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.ChangeView))
        {
            ChangeView();
        }
    }
    void UpdateDriving()
    {
        // Get Off is offered only when halted and Jump Off only while moving drunk; otherwise the
        // prompts are cleared.
        if(m_iSpeedID == 0)
        {
            GUIInteractions.Instance.SetInteraction(new Interaction("GetOff", null, this.gameObject, OnGetOff));
        }
        else if(Player.Instance.IsDrunk)
        {
            GUIInteractions.Instance.SetInteraction(new Interaction("JumpOff", null, this.gameObject, OnJumpOff));
        }
        else
        {
            GUIInteractions.Instance.ClearInteractions("CartDriving 2");
        }

        if (m_MAnimal)
        {
            if(m_iSpeedID == 4)
            {
                // A player who sobers up at gear 4 is dropped one gear.
                if(!m_Player.IsDrunk)
                {
                    SpeakAbility.Speak("Cart_TooSoberForSpeed");
                    OnSpeedChange(-1);
                }
            }

            if(m_iSpeedID > 0)
            {
                // These halts set the gear to 0 directly without calling SpeedDown, so the
                // animals' speed index is left as it was.
                if(m_Cart.IsHorseTooFar())
                {
                    m_iSpeedID = 0;
                    m_MAnimal.StopMoving();
                    if(m_MAnimal2 != null)
                    {
                        m_MAnimal2.StopMoving();
                    }
                }
                else if(Player.Instance.IsAtBorder() && Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0.0f)
                {
                    // The halt applies only when the animal faces against the border direction
                    // (negative dot product), so driving away from the border is still allowed.
                    m_iSpeedID = 0;
                    m_MAnimal.StopMoving();
                    if (m_MAnimal2 != null)
                    {
                        m_MAnimal2.StopMoving();
                    }
                }
            }
        }

        if(!m_bAccident)
        {
            // Checked each frame until the first fall; after that m_bAccident stops Update from
            // reaching here.
            if (m_Cart.IsFallenOver())
            {
                OnAccident();
            }
        }
    }
    /// <summary>
    /// Resets the gear and both animals' speed index to 1 and halts the cart; OnFastTravelTo uses
    /// it after moving everything.
    /// </summary>
    public void ForcedStop()
    {
        m_iSpeedID = 0;
        if (m_MAnimal)
        {
            m_MAnimal.CurrentSpeedIndex = 1;
            m_MAnimal.StopMoving();
            if (m_MAnimal2 != null)
            {
                m_MAnimal2.CurrentSpeedIndex = 1;
                m_MAnimal2.StopMoving();
            }

        }
        m_Cart.Stop();
    }
    /// <summary>
    /// After an accident the cart is left alone, because the player has already been ejected.
    /// </summary>
    void Stop()
    {
        m_iSpeedID = 0;
        if(!m_bAccident)
        {
            m_Cart.Stop();
        }
    }
    void OnGetOff()
    {
        Stop();
        m_Cart.OnPlayerGettingOff();
        EndActivity();
    }
    void OnJumpOff()
    {
        // Hands the body to physics: the cart releases the player, the camera switches to the fall
        // profile, IK interactions stop, and the puppet goes active and unpinned. The animator is
        // reset and EjectPlayer pushes and waits.
        Stop();
        m_Cart.OnPlayerJumpingOff();
        CameraController.Instance.OverrideProfile(m_FallCameraProfile);
        GUIInteractions.Instance.ClearInteractions("CartDriving 3");
        FinalIkInteractionSystem.StopAll();
        PuppetMaster.SwitchToActiveMode();
        PuppetBehaviour.SetState(BehaviourPuppet.State.Unpinned);

        Animator.SetTrigger("Reset");
        StartCoroutine(EjectPlayer());
    }
    void OnAccident()
    {
        Debug.Log("Cart accident");
        // Set before OnJumpOff so the Stop inside it skips Cart.Stop.
        m_bAccident = true;
        GUIInteractions.Instance.ClearInteractions("CartDriving 4");
        OnJumpOff();
    }
    IEnumerator EjectPlayer()
    {
        // Waits one physics step so the puppet's active mode is in place before forces hit the
        // muscles.
        yield return new WaitForFixedUpdate();

        Vector3 vVelocity = Vector3.zero;
        Vector3 vDir = Vector3.zero;

        vVelocity = m_Cart.GetVelocity();
        // Pushes toward the cart's left with 1000 units, plus the cart's velocity, on every muscle
        // for a single step.
        vDir = -m_Cart.transform.right * 1000.0f;

        foreach (Muscle muscle in PuppetMaster.muscles)
        {
            muscle.rigidbody.AddForce(vVelocity + vDir, ForceMode.Force);
        }

        // Waits while the puppet is unpinned or getting up, then 1.5 s more before ending.
        while (PuppetBehaviour.state == BehaviourPuppet.State.Unpinned || PuppetBehaviour.state == BehaviourPuppet.State.GetUp)
        {
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForSeconds(1.5f);
        EndActivity();
    }
    void OnSpeedUp()
    {
        OnSpeedChange(1);
    }
    void OnSpeedDown()
    {
        OnSpeedChange(-1);
    }

    /// <summary>
    /// Steps the gear by iDir and applies limits. Going up is refused when the horse is too far.
    /// Gear 3 needs a fed animal and gear 4 a drunk player; otherwise the gear reverts and a line
    /// is spoken. The animals' own speed is then stepped to match.
    /// </summary>
    void OnSpeedChange(int iDir)
    {
        if (!m_MAnimal)
        {
            return;
        }

        if (iDir > 0)
        {
            if (m_Cart != null)
            {
                if (m_Cart.IsHorseTooFar())
                {
                    return;
                }
            }
        }

        // At gear 4 a further step up stays 4 but still passes the checks below.
        m_iSpeedID = Mathf.Clamp(m_iSpeedID + iDir, -1, 4);

        if (iDir > 0)
        {
            if (m_iSpeedID == 3)
            {
                // Example: gear 2 stepping up becomes 3; a starving animal sets it back to 2 and
                // returns before SpeedUp is called.
                if (m_AnimalHealth.IsStarving())
                {
                    m_iSpeedID = 2;
                    SpeakAbility.Speak("Cart_AnimalStarving");
                    return;
                }
            }
            else if (m_iSpeedID == 4)
            {
                if (!Player.Instance.IsDrunk)
                {
                    m_iSpeedID = 3;
                    SpeakAbility.Speak("Cart_TooSoberForSpeed");
                    return;
                }
            }
        }

        if(iDir > 0)
        {
            // SpeedUp runs only while the animal's index does not exceed the gear, which keeps the
            // animal from outrunning the gear on repeated presses.
            if (m_MAnimal.CurrentSpeedIndex <= m_iSpeedID)
            {
                m_MAnimal.SpeedUp();
                if (m_MAnimal2 != null)
                {
                    m_MAnimal2.SpeedUp();
                }

                if (_activityPreset != null)
                {
                    SpeakAbility.Speak("Cart_SpeedUp", _activityPreset.RandomSpeedUpClip(), 1.2f, 1.0f);
                }
            }
        }
        else if(iDir < 0)
        {
            // Stepping down always calls SpeedDown, even when the clamp held the gear at -1.
            m_MAnimal.SpeedDown();
            if (m_MAnimal2 != null)
            {
                m_MAnimal2.SpeedDown();
            }

            if (_activityPreset != null)
            {
                SpeakAbility.Speak("Cart_SpeedDown", _activityPreset.RandomSpeedDownClip(), 1.2f, 1.0f);
            }
        }
        
        // Reaching gear 0 from either direction halts the animals.
        if (m_iSpeedID == 0)
        {
            m_MAnimal.StopMoving();
            if (m_MAnimal2 != null)
            {
                m_MAnimal2.StopMoving();
            }
        }
    }

    public Cart Cart
    {
        get
        {
            return m_Cart;
        }
    }
    public MAnimal Horse
    {
        get
        {
            return m_MAnimal;
        }
    }

    /// <summary>
    /// Fast travel is always allowed and is handled by OnFastTravelTo.
    /// </summary>
    public override bool CanFastTravelNow()
    {
        return true;
    }
    public override bool IsCustomFastTravel()
    {
        return true;
    }
    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        Component malbersHorse = Cart.Horse;
        // Horse2 may be null when the cart has one animal.
        AIHorseV2_0 fakeHorse = Cart.Horse2;

        Vector3 vPrevPosHorse = malbersHorse.transform.position;
        Vector3 vPrevPosCart = Cart.transform.position;
        Cart.transform.position = tTarget.position;
        // Example: the cart moves from (0,0,0) to (100,0,50), so the offset is (100,0,50); a horse
        // at (0,0,3) is teleported to (100,0,53), and loaded items get the same shift.
        Vector3 vCartPosOffset = Cart.transform.position - vPrevPosCart;

        malbersHorse.GetComponent<MAnimal>().Teleport(vPrevPosHorse + vCartPosOffset);
        if(fakeHorse != null)
        {
            fakeHorse.GetComponent<MAnimal>().Teleport(fakeHorse.transform.position + vCartPosOffset);
        }

        Cart.OffsetLoadedItems(vCartPosOffset);

        Cart.transform.forward = tTarget.forward;
        ForcedStop();

        // After the cart turns to the target's facing, each animal is placed ahead along the new
        // forward at its previous distance. For example, a horse 3 units away ends at the cart
        // position plus forward × 3.
        Vector3 vOffset = malbersHorse.transform.position - Cart.transform.position;
        Vector3 vOffset2 = Vector3.zero;
        if(fakeHorse != null)
        {
            vOffset2 = fakeHorse.transform.position - Cart.transform.position;
        }

        malbersHorse.transform.position = Cart.transform.position + Cart.transform.forward * vOffset.magnitude;
        malbersHorse.transform.forward = Cart.transform.forward;
        if (fakeHorse != null)
        {
            fakeHorse.transform.position = Cart.transform.position + Cart.transform.forward * vOffset2.magnitude;
            fakeHorse.transform.forward = Cart.transform.forward;
        }
    }
}
