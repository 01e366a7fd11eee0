/*
 * Ties the animal being led with the rope to the ground when a hit lands, using up one rope from
 * the inventory and playing a sound. The animal must exist, be alive, and be none of child, wild,
 * small, already tied, or in a pen; otherwise the player speaks the Cant_Tie line. The led animal
 * comes from the RopeHoldingBehaviour on the player, and without one the hit does nothing.
 */
using System;
using UnityEngine;

public class RopeOrdinary : Item
{
	[SerializeField] AudioClip _audioClip = null;

    public override Type ItemHoldingBehaviourType
    {
        get { return typeof(RopeHoldingBehaviour); }
    }

    public void OnHit()
    {
        RopeHoldingBehaviour rope = Player.Instance.GetComponent<RopeHoldingBehaviour>();
        if (rope == null) return;

        AIAnimal2_0 animal = rope.GetAI;
        if (animal != null && animal.GetHealth.StateHealth != AIHealth.HealthState.Dead && !animal.IsChild && !animal.IsWild 
			&& !animal.IsSmall && !animal.IsTied && !animal.GetIsAnimalInAnimalPen)
        {
            animal.StopLeadingAnimal();
            animal.TieAnimalToGround();

            Player.Instance.Inventory.OnItemUsedUp(ItemData, 1f);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ItemData.Icon, 1, false);
			
			Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(_audioClip);
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Cant_Tie");
        }
    }
}
