/*
 * Holding behaviour for the stimpack. Each frame it records which animal AI the camera aims at, so
 * that Stimpack can read it, and shows an "Inject" left-click prompt while that aim is on an
 * animal.
 */
using UnityEngine;

public class StimpackHoldingBehaviour : ItemHoldingBehaviour
{
    private AIAnimal2_0 _ai;

    public AIAnimal2_0 GetAI
    {
        get { return _ai; }
    }

    public override void Update()
    {
        if(CameraController.Instance.AimedAt)
        {
            // Aiming at an object without an animal AI sets this to null and hides the prompt.
            _ai = CameraController.Instance.AimedAt.GetComponent<AIAnimal2_0>();
            if (_ai)
            {
                GUIInteractions.Instance.ShowLMBAction(true);
                GUIInteractions.Instance.SetupLMBAction("Inject");
            }
            else
            {
                GUIInteractions.Instance.ShowLMBAction(false);
            }
        }
        else
        {
            // Aiming at nothing clears the target but leaves the prompt as it was.
            _ai = null;
        }
      

        base.Update();
    }    

    private void OnDestroy()
    {
        // Skipped while the application quits, when the GUI singleton may already be gone.
        if(!QuitManager.GetIsApplicationQuitting)
        GUIInteractions.Instance.ShowLMBAction(false);
    }
}
