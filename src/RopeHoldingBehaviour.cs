/*
 * Shows a Tie prompt while an AIAnimal2_0 is under the crosshair and exposes it through GetAI,
 * then runs default use handling.
 */
using UnityEngine;

public class RopeHoldingBehaviour : ItemHoldingBehaviour
{
	private AIAnimal2_0 _ai;

	public AIAnimal2_0 GetAI => _ai;

	public override void Update()
	{
		// With nothing aimed at, the last animal and the prompt state are kept.
		if (CameraController.Instance.AimedAt)
		{
			_ai = CameraController.Instance.AimedAt.GetComponent<AIAnimal2_0>();
			if (_ai)
			{
				GUIInteractions.Instance.ShowLMBAction(true);
				GUIInteractions.Instance.SetupLMBAction("Tie");
			}
			else
			{
				GUIInteractions.Instance.ShowLMBAction(false);
			}
		}
		base.Update();
	}

	private void OnDestroy()
	{
		if (!QuitManager.GetIsApplicationQuitting)
		{
			GUIInteractions.Instance.ShowLMBAction(false);
		}
	}
}
