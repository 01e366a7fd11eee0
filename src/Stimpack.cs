/*
 * Stimpack item. Its hit callback injects the animal that the holding behaviour currently aims at,
 * and consumes one stimpack only when the injection is accepted; the strike callback plays a
 * sound.
 */
using UnityEngine;

public class Stimpack : Item
{
    [SerializeField]
    private AudioClip _audioClip;

    public void OnHit()
    {
        // The behaviour is looked up on the player, so nothing happens unless a stimpack behaviour
        // is attached there.
        var hd = Player.Instance.GetComponent<StimpackHoldingBehaviour>();
        if(hd == null)
            return;
        var ai = hd.GetAI;

        // Accepts only a living animal that is not a child, wild, small or a pet, with a steroid
        // level below 1; in every other case the player speaks a refusal line and nothing is used
        // up.
        if (ai != null && ai.GetHealth.StateHealth != AIHealth.HealthState.Dead && !ai.IsChild && !ai.IsWild && !ai.IsSmall && !ai.IsPet && ai.GetLevelOfSteroids() < 1f)
        {
            hd.GetAI.TakeBoostFromStimpanks(1f);
            hd.GetAI.PlayRandomSoundNow(true);
            Player.Instance.Inventory.OnItemUsedUp(this.ItemData, 1);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(this.ItemData.Icon, 1, false);

        }
        else
            Player.Instance.SpeakAbility.Speak("Cant_Inject");

    }

    public void OnStrike()
    {
        Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(_audioClip);
    }

    public override System.Type ItemHoldingBehaviourType
    {
        get
        {
            return typeof(StimpackHoldingBehaviour);
        }
    }
}
