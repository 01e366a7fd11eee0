/*
 * While active, each frame asks the target bar minigame to refresh its own interactions after the
 * usual prompts are cleared at start. Ending the activity destroys the component.
 */
using UnityEngine;

public class BarMinigameActivity : Activity
{
    private BarMinigame m_Minigame;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Minigame = interaction.InteractionTarget.GetComponent<BarMinigame>();

        GUIInteractions.Instance.ClearInteractions("Minigame");
    }

    private void Update()
    {
        m_Minigame.UpdateInteractions();
    }

    public override void EndActivity()
    {
        base.EndActivity();

        Destroy(this);
    }
}
