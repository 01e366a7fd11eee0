/*
 * Lets the player pull a hand-drawn vehicle on foot. StartActivity connects the player to the
 * vehicle, takes the vehicle's drag strength and holsters the equipped item. Each physics step
 * offers a Cancel prompt and damps the player's horizontal velocity; Cancel disconnects and
 * destroys the component.
 */
using UnityEngine;
using RootMotion.FinalIK;
using RootMotion.Dynamics;

public class CartPullingActivity : Activity
{
    private HandPulledVehicle m_Pulled;
    private Rigidbody m_PlayerRB;
    private Vector3 m_vDrag;
    /// <summary>
    /// The default is replaced by the vehicle's MovementDrag in StartActivity.
    /// </summary>
    private float m_fMovementDrag = 2500.0f;

    void FixedUpdate()
    {
        UpdateDriving();
    }
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Pulled = interaction.InteractionTarget.GetComponent<HandPulledVehicle>();
        m_Pulled.ConnectPlayerDirectly();
        m_fMovementDrag = m_Pulled.MovementDrag;
        m_PlayerRB = GetComponent<Rigidbody>();

        Player.Instance.Inventory.HolsterEquippedItem();
        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);
    }
    public override void EndActivity()
    {
        base.EndActivity();

        m_Pulled.DisconnectPlayer();
        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);

        // Removes this component; a new pull starts a fresh one.
        Destroy(this);
    }
    void UpdateDriving()
    {
        GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", null, this.gameObject, OnCancel));

        // Vertical speed is zeroed so only horizontal motion is damped. Example: velocity (2,1,0)
        // at drag 2500 gives a force of (-5000,0,0).
        m_vDrag = m_PlayerRB.velocity;
        m_vDrag.y = 0.0f;
        m_PlayerRB.AddForce(-m_vDrag * m_fMovementDrag);
    }
    void OnCancel()
    {
        EndActivity();
    }
}
