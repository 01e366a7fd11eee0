/// <summary>
/// Takes a fixed batch from a pile instantly. On start it adds the pile's ItemToGenerate to the
/// player's inventory _takeNumberOfItems times (five). It then shows a counter of that amount with
/// the item's icon, and ends and destroys itself within the same call.
/// </summary>
public class TakingItemFromPileActivity : Activity
{
    private ItemData _itemToTake;
    private InfoAmountItemsInventory _infoAmountItemsInventory;
    private int _numberToAlpha;
    private int _takeNumberOfItems = 5;
    
    public override void StartActivity(Interaction interaction)
    {
        Inventory inventory = Player.Instance.Inventory;

        base.StartActivity(interaction);

        _itemToTake = interaction.InteractionTarget.GetComponent<PileOfItems>().ItemToGenerate;
        _infoAmountItemsInventory = InfoAmountItemsInventory.Instance;

        for (int i = 0; i < _takeNumberOfItems; i++)
        {
            inventory.AddItemToInventory(_itemToTake);
            _numberToAlpha++;
        }

        _infoAmountItemsInventory.RefreshNumberOfItems(_itemToTake.Icon, _numberToAlpha, true);

        EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();
        Destroy(this);
    }
}
