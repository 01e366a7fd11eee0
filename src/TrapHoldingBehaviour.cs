/*
 * Sets a held trap on a press of use; when the item isn't ready the player says the can't-set-trap
 * line at most once every three seconds.
 */
using UnityEngine;

public class TrapHoldingBehaviour : ItemHoldingBehaviour
{
	private const float _talkCooldown = 3f;

	private const string _talkMessageCode = "I_cant_set_trap_here";

	private float _timeLeftTalk;

	public override void Update()
	{
		_timeLeftTalk -= Time.deltaTime;
		if (!GUIManager.Instance.IsAnyWindowOpened && SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
		{
			if (Item.IsReadyToUse())
			{
				if (!Player.Instance.IsDead())
				{
					OnItemUsed();
				}
			}
			else if (_timeLeftTalk < 0f)
			{
				Player.Instance.SpeakAbility.Speak(_talkMessageCode);
				_timeLeftTalk = _talkCooldown;
			}
		}
	}
}
