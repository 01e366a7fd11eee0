/*
 * Consumes the interaction's target item in one step: it detaches the item from any slot snapper
 * above it, passes it to Physiology, destroys it, then ends and removes this activity.
 */
using UnityEngine;

public class ConsumingActivity : Activity
{
  public override void StartActivity(Interaction interaction)
  {
    base.StartActivity(interaction);

    Item item = interaction.InteractionTarget.GetComponent<Item>();
    ISlotSnapper iSlotSnapper = item.GetComponentInParent<ISlotSnapper>();
    if (iSlotSnapper != null)
      iSlotSnapper.OnObjectRemoved(item.gameObject);
    Physiology.Consume(item);
    Destroy(item.gameObject);
    EndActivity();
  }

  public override void EndActivity()
  {
    base.EndActivity();
    Destroy(this);
  }
}
