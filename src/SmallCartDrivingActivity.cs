/*
 * Lets the player drive a small cart. StartActivity attaches the cart to this object and locks
 * sleeping and the equipped slot. A cancel prompt re-registered on every physics step lets
 * EndActivity detach the cart.
 */
using UnityEngine;

public class SmallCartDrivingActivity : Activity
{
    #region Variables

    #region SmallCart

    private SmallCart m_Cart;

    #endregion

    public SmallCart Cart => m_Cart;

    #endregion

    private void FixedUpdate()
    {
        UpdateDriving();
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Cart = interaction.InteractionTarget.GetComponent<SmallCart>();
        // The cart is attached to this object's transform, and EndActivity reverses this by
        // passing nulls.
        m_Cart.SetActive(true, transform, null);
        Player.Instance.Inventory.HolsterEquippedItem();
        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);
    }

    public override void EndActivity()
    {
        base.EndActivity();
        m_Cart.SetActive(false, null, null);
        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);
        Destroy(this);
    }

    /// <summary>
    /// Fast travel is allowed while driving and uses the standard route, since IsCustomFastTravel
    /// returns false.
    /// </summary>
    public override bool CanFastTravelNow()
    {
        return true;
    }

    public override bool IsCustomFastTravel()
    {
        return false;
    }

    private void UpdateDriving()
    {
        // A new Interaction on each FixedUpdate keeps the cancel prompt shown.
        GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", null, gameObject, OnCancel));
    }

    private void OnCancel()
    {
        EndActivity();
    }
}
