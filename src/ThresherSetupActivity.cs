/*
 * Opens the processing window for the first machine component found on the target, checked in the
 * order Thresher, ChaffCutter, Harvester, HandQuern, and freezes player movement while it is open.
 * If none is found it ends at once, before subscribing to the cancel event. Escape, the EQ action
 * or a controller cancel close it; InteractMore triggers take-all on the window.
 */
using UnityEngine;

public class ThresherSetupActivity : Activity
{
    private Thresher m_Thresher;
    private ChaffCutter m_ChaffCutter;
    private Harvester m_Harvester;
    private HandQuern m_HandQuern;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Thresher = interaction.InteractionTarget.GetComponent<Thresher>();

        // Each later type is tried only when the previous lookup found nothing, so the first match
        // wins.
        if (m_Thresher == null)
            m_ChaffCutter = interaction.InteractionTarget.GetComponent<ChaffCutter>();

        if (m_ChaffCutter == null)
            m_Harvester = interaction.InteractionTarget.GetComponent<Harvester>();

        if (m_Harvester == null)
            m_HandQuern = interaction.InteractionTarget.GetComponent<HandQuern>();

        InputBasedMovementController.ForceStopMovement = true;

        if (m_Thresher != null)
        {
            GUIManager.Instance.OpenThresherWindow(m_Thresher.gameObject);
        }
        else if (m_ChaffCutter != null)
        {
            GUIManager.Instance.OpenThresherWindow(m_ChaffCutter.gameObject);
        }
        else if (m_Harvester != null)
        {
            GUIManager.Instance.OpenThresherWindow(m_Harvester.gameObject);
        }
        else if (m_HandQuern != null)
        {
            GUIManager.Instance.OpenThresherWindow(m_HandQuern.gameObject);
        }
        else
        {
            EndActivity();
            return;
        }

        // Subscribed only after a window has opened; EndActivity removes the handler.
        ControllerSupport.Instance.OnCancelActionEvent += EndActivity;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            EndActivity();
        }

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.InteractMore))
        {
            GUIManager.Instance.GUIThresher.OnTakeAll();
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();

        InputBasedMovementController.ForceStopMovement = false;
        // Skips unsubscribing when the ControllerSupport instance no longer exists.
        if (ControllerSupport.Instance)
            ControllerSupport.Instance.OnCancelActionEvent -= EndActivity;

        Destroy(this);
    }
}
