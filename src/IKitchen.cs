/*
 * Declares what a cooking station must provide: firewood and water stock, ingredient checks,
 * numbered crafting slots plus a cold slot, and per-slot fireplate radius and efficiency for
 * recipes.
 */
using FLProject;

public interface IKitchen
{
	float GetFirewoodLeft();

	void RemoveFirewood(float fAmount);

	float GetWaterLeft();

	bool HasWater(float fAmount);

	void OnUIClosed();

	bool HasIngredient(Ingredient ing);

	bool HasMultiIngredient(MultiIngredient multi);

	int GetSlotCount();

	CraftingSlot GetSlot(int idx);

	CraftingSlot GetColdSlot();

	void ClearSlot(CraftingSlot cs);

	void StartCooking(int iSlotID, CookingRecipe recipe);

	void MakeInstantly(CookingRecipe recipe);

	void ChangeFireplateRadius(int iSlotID, int iChange);

	int GetFireplateRadius(int iSlotID);

	float GetHotSlotEfficiency(int iSlotID);
}
