/*
 * Drives a held bucket each frame: a press of use calls the bucket's Use, a Splash prompt shows
 * while it has contents and no activity runs, and a drink interaction is offered when it holds
 * water. Drinking goes through the Drink callback registered in Initialize, which starts a
 * two-second cooldown that Update counts down.
 */
using UnityEngine;

public class BucketHoldingBehaviour : ItemHoldingBehaviour
{
	private Bucket m_Bucket;

	private float m_fDrinkCooldown;

	private Interaction _interactionDrink { get; set; }

	public Bucket GetBucket()
	{
		return m_Bucket;
	}

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		m_Bucket = item.GetComponent<Bucket>();
		// Drink only runs when this interaction is chosen; Update offers it each frame through
		// ForceSetInteraction.
		_interactionDrink = new Interaction("Drink_Bucket", base.gameObject, Drink);
	}

	public override void Update()
	{
		if (Inventory.IsEquippedItemHidden)
		{
			// Inside this branch the argument is always false, so the prompt is hidden and nothing
			// else runs.
			GUIInteractions.Instance.ShowLMBAction(!Inventory.IsEquippedItemHidden);
			return;
		}
		if (GUIManager.Instance && GUIManager.Instance.IsAnyWindowOpened)
		{
			return;
		}
		if (Item.IsReadyToUse() && SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem) && !Player.Instance.IsDead())
		{
			OnItemUsed();
		}
		GameObject aimedAt = CameraController.Instance.AimedAt;
		bool isHandFree = Player.Instance.AdditionalItemHolder.ObjectBeingHeld == null;
		bool notAimingAtInteractive = aimedAt == null || (aimedAt != null && aimedAt.GetComponent<IInteractive>() == null);
		bool noActivity = !base.gameObject.GetComponent<Activity>();
		if (Player.Instance.CurrentActivity == null)
		{
			if (m_Bucket.HasContents())
			{
				GUIInteractions.Instance.ShowLMBAction(true);
				GUIInteractions.Instance.SetupLMBAction("Splash");
			}
			else
			{
				GUIInteractions.Instance.ShowLMBAction(false);
			}
		}
		// The drink offer needs a free second hand, no interactive under the crosshair, no
		// Activity here and water in particular.
		if (notAimingAtInteractive & isHandFree && noActivity && m_Bucket.HasContents() && m_Bucket.Content == Fluid.Type.Water)
		{
			GUIInteractions.Instance.ForceSetInteraction(_interactionDrink);
		}
		if (m_fDrinkCooldown > 0f)
		{
			// Unscaled time keeps the cooldown running even when the time scale is zero.
			m_fDrinkCooldown -= Time.unscaledDeltaTime;
		}
	}

	private void Drink()
	{
		// With 1.2 s left a drink does nothing; at 0 or below it goes through.
		if (!(m_fDrinkCooldown > 0f))
		{
			Player.Instance.Physiology.AddHydration(30f);
			m_Bucket.DecreaseContents(0.2f);
			Player.Instance.SpeakAbility.PlayDefaultDrinkSound();
			m_fDrinkCooldown = 2f;
		}
	}

	protected override void OnItemUsed()
	{
		m_Bucket.Use();
	}

	private void OnDestroy()
	{
		if (!QuitManager.GetIsApplicationQuitting)
		{
			GUIInteractions.Instance.ShowLMBAction(false);
		}
	}
}
