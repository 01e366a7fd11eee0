/*
 * Runs a held chainsaw while use is held, not just pressed: with fuel Use runs every frame,
 * without fuel the player may complain, and releasing the input or running dry calls StopUse. The
 * additional input toggles blade alignment.
 */
using UnityEngine;

public class ChainsawHoldingBehaviour : ItemHoldingBehaviour
{
	private Chainsaw m_Chainsaw;

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		m_Chainsaw = item.GetComponent<Chainsaw>();
	}

	public override void Update()
	{
		base.Update();
		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItemAdditional))
		{
			m_Chainsaw.SwitchBladeAlignment();
		}
		if (!GUIManager.Instance.IsAnyWindowOpened && SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
		{
			if (m_Chainsaw.HasFuel())
			{
				OnItemUsed();
			}
			else if (Player.Instance.Physiology.CanComplain())
			{
				Player.Instance.SpeakAbility.Speak("Chainsaw_NoFuel");
			}
		}
		if ((!GUIManager.Instance.IsAnyWindowOpened && !SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem)) || !m_Chainsaw.HasFuel())
		{
			m_Chainsaw.StopUse();
		}
	}

	protected override void OnItemUsed()
	{
		base.OnItemUsed();
	}
}
