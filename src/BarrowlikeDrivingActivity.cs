/*
 * Lets the player push a barrow-like object by its handle. Each frame the handle target is set
 * ahead of and above the player and a single "End" prompt is published. The activity ends if the
 * handle drifts beyond 1.2 units or the barrow is gone. Fast travel moves the barrow and sets the
 * player behind it.
 */
using UnityEngine;
using RootMotion.FinalIK;
using RootMotion.Dynamics;
using System.Collections.Generic;

public class BarrowlikeDrivingActivity : Activity
{
    private Player m_Player;
    private Barrowlike m_Barrow;
    private ControllerSupport m_CS;

    /// <summary>
    /// Maximum handle distance before CheckForAutoDrop ends the activity.
    /// </summary>
    private float m_fMaxDistanceToHandle = 1.2f;
    private float m_fOffFwd = 0.5f;
    public float m_fOffUp = 1.1f;
    
    private Vector3 m_vVelFlat = Vector3.zero;
    protected List<Interaction> m_Interactions = new List<Interaction>();

    private void Update()
    {
        UpdateInput();
        UpdateDriving();

        CheckForAutoDrop();
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        // The preset is cleared right after the base start.
        ActivityPreset = null;

        m_Player = Player.Instance;
        m_CS = ControllerSupport.Instance;

        Barrowlike _barrow = interaction.InteractionTarget.GetComponent<Barrowlike>();
        if (_barrow != null)
        {
            m_Barrow = _barrow;
            m_Barrow.SetActive(true);
            
            m_Player.Inventory.HolsterEquippedItem();

            GUIManager.Instance.Inventory.LockSleepHere = true;
            GUIManager.Instance.Inventory.ShowEquippedSlot(false);
        }

        // A target without a Barrowlike ends the activity at once.
        if (m_Barrow == null)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();

        // Undoes the barrow activation and the inventory locks from StartActivity.
        if (m_Barrow) m_Barrow.SetActive(false);
        
        CameraController.Instance.OverrideProfile(null);
        PuppetMaster.SwitchToDisabledMode();
        FinalIkInteractionSystem.ResumeAll();

        GUIInteractions.Instance.ClearInteractions("CartDriving 1");

        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);

        Destroy(this);
    }

    private void UpdateInput()
    {
        // Example: a player at the origin facing +z sets the handle target to (0, 1.1, 0.5).
        m_Barrow.SetHandleTargetPoint(transform.position + transform.forward * m_fOffFwd + Vector3.up * m_fOffUp);
    }

    protected virtual void UpdateDriving()
    {
        // The prompt list is rebuilt every frame and holds only the "End" interaction.
        m_Interactions.Clear();

        m_Interactions.Add(new Interaction("End", null, gameObject, OnGetOff));
        
        if (m_Interactions.Count == 0)
        {
            GUIInteractions.Instance.ClearInteractions("Mower Driving 1");
            return;
        }
        GUIInteractions.Instance.SetInteractions(m_Interactions);
    }
    
    public void CheckForAutoDrop()
    {
        if (m_Barrow)
        {
            // Handle distance is checked every frame, so walking away from the barrow drops it.
            if (m_Barrow.DistanceToHandle > m_fMaxDistanceToHandle)
            {
                EndActivity();
            }
        }
        else
        {
            EndActivity();
        }
    }

    protected void OnGetOff()
    {
        EndActivity();
    }

    public Barrowlike Barrow => m_Barrow;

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

        // The barrow moves to the target and faces its way, and the player is placed behind it
        // along its new forward at the same distance as before, e.g. 1 unit behind.
        Transform tCache = m_Barrow.transform;
        Vector3 diff = transform.position - tCache.position;
        tCache.position = tTarget.position;
        tCache.forward = tTarget.forward;
        transform.position = tCache.position - tCache.forward * diff.magnitude;
        transform.forward = tCache.forward;
    }
}
