/*
 * Runs a fixed two-second unlock with a progress bar while the player is held still. At the end it
 * opens a door or unlocks a loot container and hands over to the container-opening activity.
 * EndActivity then plays a crowbar sound when one is equipped and applies a damaging use to the
 * equipped item.
 */
using UnityEngine;

public class UnlockActivity : Activity
{
    private const float _timerUnlock = 2.0f;
    /// <summary>
    /// Counts down from _timerUnlock by the frame time in Update.
    /// </summary>
    private float _timeLeftUnlock = _timerUnlock;
    private GUIProgressBar _guiProgressBar;
    private Door _door;
    private RandomLoot _randomLoot;

    private Item m_EquippedItem;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        Player player = Player.Instance;
        _door = interaction.InteractionTarget.GetComponent<Door>();
        _randomLoot = interaction.InteractionTarget.GetComponent<RandomLoot>();
        m_EquippedItem = player.Inventory.EquippedItem;

        _guiProgressBar = GUIProgressBar.Instance;
        _guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;

        Animator.SetFloat("Speed", 0f);
        InputBasedMovementController.ForceStopMovement = true;

        Rigidbody.velocity = Vector3.zero;
        Rigidbody.angularVelocity = Vector3.zero;
    }

    private void Update()
    {
        _timeLeftUnlock -= Time.deltaTime;

        //update progress bar
        float fProgress = 1f - (_timeLeftUnlock / _timerUnlock);
        // For example, after 0.5 s the progress is 1 - 1.5 / 2 = 0.25. The clamp keeps the bar at
        // 1 once the timer goes negative.
        fProgress = Mathf.Clamp01(fProgress);
        _guiProgressBar.SetAmount(fProgress);

        if (fProgress >= 1f)
        {
            // If the target has both a door and loot, only the door is handled.
            if (_door)
            {
                if (_door.GetBunkerDoors)
                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.BunkerGeocaching);

                _door.OpenDoorPlayer();
            }
            else if (_randomLoot)
            {
                _randomLoot.Unlock();

                // The next activity is requested before EndActivity removes this one.
                Player.Instance.ForceSetActivity(typeof(OpeningItemContainerActivity), _randomLoot.gameObject);
            }

            EndActivity();
        }
    }

    public override void EndActivity()
    {
        // The item captured at start is used, even if the equipment changed during the unlock.
        if (m_EquippedItem)
        {
            Crowbar crowbar = m_EquippedItem as Crowbar;
            if (crowbar != null)
            {
                crowbar.PlayRandomAudioClip();
            }

            // When OnDamagingUsage returns true, the reference is dropped.
            if (m_EquippedItem.OnDamagingUsage())
            {
                m_EquippedItem = null;
            }
        }

        base.EndActivity();

        InputBasedMovementController.ForceStopMovement = false;
        Destroy(this);
    }
}
