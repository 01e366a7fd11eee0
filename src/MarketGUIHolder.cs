/*
 * Tags a GameObject with an item type, defaulting to Other.
 */
using UnityEngine;

public class MarketGUIHolder : MonoBehaviour {
	public ItemType ItemTy = ItemType.Other;
}
