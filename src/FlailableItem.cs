/*
 * Item that yields a harvest when flailed. It adds its ingredient to the inventory, reports the
 * harvest to quests, and replaces itself with a spawned item at the same pose and parent.
 */
using UnityEngine;

public class FlailableItem : Item
{
	[SerializeField] private Ingredient	m_FlailResult;
	[SerializeField] private ItemData	m_SpawnOnFlail;

	public Ingredient FlailResult { get { return ( m_FlailResult ); } }
	public ItemData FlailSpawn { get { return ( m_SpawnOnFlail ); } }

	/// <summary>
	/// Called when attacked with flail; returns ItemData in the collected amount
	/// </summary>
	/// <returns></returns>
	public ( ItemData, int ) OnFlailed ()
	{
		Debug.Log ( name + " Flailed" );
		// Both the result and its item data are required. Otherwise the item stays and (null, -1)
		// is returned.
		if ( m_FlailResult != null && m_FlailResult._itemData != null )
		{
			Player.Instance.Inventory.AddItemsToInventory ( m_FlailResult );
			// The amount is truncated; for example, 2.7 becomes 2.
			QuestManager.Instance.OnPlayerHarvestedItems ( m_FlailResult._itemData, (int)m_FlailResult._fAmount );

			Item spawn = Instantiate<Item> ( m_SpawnOnFlail.ItemPrefab );
			spawn.Initialize ( CurrentItemState );

			spawn.transform.position = transform.position;
			spawn.transform.rotation = transform.rotation;
			// An unparented spawn goes under DynamicsHolder. A parented spawn keeps the parent and
			// replaces this item in any enclosing stack.
			if ( transform.parent == null )
			{
				spawn.transform.SetParent ( DynamicsHolder.Instance.transform, true );
			} else
			{
				spawn.transform.SetParent ( transform.parent, true );
				DynamicItemStack ds = transform.parent.GetComponentInParent<DynamicItemStack> ();
				if ( ds != null )
				{
					ds.ReplaceItem ( this, spawn );
				}
			}

			// Copies this item's collider enabled state before the item is destroyed.
			spawn.Collider.enabled = Collider.enabled;
			Destroy ( gameObject );

			return ( m_FlailResult._itemData, (int)m_FlailResult._fAmount );
		} else
		{
			return ( null, -1 );
		}
	}

}
