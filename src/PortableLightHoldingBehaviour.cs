/*
 * Holding behaviour for an item carrying a PortableLight: while held it keeps the left-mouse
 * prompt visible, labelled to turn the light off or on to match its state. It hides the prompt
 * when destroyed and reports fire-starting ability from the light's on state.
 */
using UnityEngine;

/// <summary>
/// Gives functionality to light fires
/// Can start in connected objects
/// </summary>
public class PortableLightHoldingBehaviour : ItemHoldingBehaviour
{
    public PortableLight PortableLight { get; private set; }


    public override void Initialize(Item item)
    {
        base.Initialize(item);

        PortableLight = item.gameObject.GetComponent<PortableLight>();
    }

    public override void Update()
    {
        base.Update();

        GUIInteractions.Instance.ShowLMBAction(true);
        string textToShow = "Turn_Light_";
        if (PortableLight.IsOn) textToShow += "Off";
        else textToShow += "On";
        GUIInteractions.Instance.SetupLMBAction(textToShow);
    }

    private void OnDestroy()
    {
        // The check skips hiding when the GUI instance is null or already destroyed.
        if (GUIInteractions.Instance) GUIInteractions.Instance.ShowLMBAction(false);
    }

    public bool CanStartFires()
    {
        return PortableLight.IsOn;
    }
}
