/*
 * Handles a consumable being eaten or drunk. OnConsumed plays a random consumption sound, reports
 * hard drinking for strong alcohol and then calls OnEmptied. OnEmptied adds each configured
 * product to the player's inventory and shows its icon and amount.
 */
using System;
using UnityEngine;

public class ConsumableItem : Item
{
	[Header("Carried weight mul")]
	[SerializeField] private float m_fCarriedWeightMul = 1;
	[Header("Alcohol armor mul (damage reduction)")]
	[SerializeField] private float m_fAlcoholArmorMul = 1;
	[SerializeField] private AudioClip[] m_RandomConsumptionSounds = null;
	[Header("Those items will appear in EQ after consumption")]
	[SerializeField] private Ingredient[] m_ConsumptionProducts = null; 

	public override Type ItemHoldingBehaviourType => typeof(ConsumableHoldingBehaviour);

	/// <summary>
	/// Use does nothing; consumption goes through OnConsumed.
	/// </summary>
	public override void Use() {}


	public void OnConsumed()
	{
		//Consumption SFX
		if (m_RandomConsumptionSounds != null && m_RandomConsumptionSounds.Length > 0)
			Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_RandomConsumptionSounds[UnityEngine.Random.Range(0, m_RandomConsumptionSounds.Length)]);
		else
			Debug.LogError("Consumptions sounds not set for '" + name + "'");

		// The threshold is inclusive, so an alcohol value of exactly 50 counts as hard drinking.
		if(ItemData.NutritionValues.Alkohol >= 50)
			MoralitySystem.Instance.OnAction(MoralityActionType.DrinkingHard);
		
		OnEmptied();
	}

	public void OnEmptied()
	{
		foreach (Ingredient ingredient in m_ConsumptionProducts)
		{
			Player.Instance.Inventory.AddItemsToInventory(ingredient);
			// The amount is truncated to an int for the notification only, so 1.5 shows as 1.
			InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, (int)ingredient._fAmount, true);
		}
	}

	public float CarriedWeightMul => m_fCarriedWeightMul;
	public float AlcoholArmorMul => m_fAlcoholArmorMul;
}
