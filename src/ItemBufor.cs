using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of world item instances, kept inactive under the items handler, so that cells coming into
/// the player's range take instances from it and give them back when they leave it. Instances are
/// made when first wanted; each prefab keeps up to its capacity of them for reuse.
/// </summary>
public class ItemBufor
{
	private Transform _itemsHandler;
	private Dictionary<GameObject, Stack<GameObject>> _freeItems = new Dictionary<GameObject, Stack<GameObject>>();
	private Dictionary<GameObject, GameObject> _prefabOfLentItem = new Dictionary<GameObject, GameObject>();
	private Dictionary<GameObject, int> _capacity = new Dictionary<GameObject, int>();

	public ItemBufor(Transform itemsHandler)
	{
		_itemsHandler = itemsHandler;
	}

	/// <summary>
	/// Lets the pool keep iCount more instances of the prefab; adding the same prefab again adds
	/// more.
	/// </summary>
	public void AddItemToBufor(GameObject prefab, int iCount)
	{
		if (prefab == null)
		{
			return;
		}
		int iCapacity;
		_capacity.TryGetValue(prefab, out iCapacity);
		_capacity[prefab] = iCapacity + iCount;
		GetFreeItems(prefab);
	}

	/// <summary>
	/// An active instance of the prefab; a new one when the pool has none left.
	/// </summary>
	public GameObject GetItem(GameObject prefab)
	{
		Stack<GameObject> free = GetFreeItems(prefab);
		GameObject item = null;
		while (item == null && free.Count > 0)
		{
			item = free.Pop();
		}
		if (item == null)
		{
			item = CreateInstance(prefab);
		}
		_prefabOfLentItem[item] = prefab;
		item.SetActive(true);
		return item;
	}

	/// <summary>
	/// Takes a lent instance back, or destroys it when the prefab's capacity is kept already;
	/// instances that are not the pool's are left alone.
	/// </summary>
	public void ReturnItem(GameObject item)
	{
		GameObject prefab;
		if (item == null || !_prefabOfLentItem.TryGetValue(item, out prefab))
		{
			return;
		}
		_prefabOfLentItem.Remove(item);
		Stack<GameObject> free = GetFreeItems(prefab);
		int iCapacity;
		_capacity.TryGetValue(prefab, out iCapacity);
		if (free.Count >= iCapacity)
		{
			Object.Destroy(item);
			return;
		}
		item.SetActive(false);
		item.transform.SetParent(_itemsHandler, false);
		free.Push(item);
	}

	/// <summary>
	/// Forgets a lent instance that left the world, e.g. taken by the player or destroyed.
	/// </summary>
	public void ReleaseItem(GameObject item)
	{
		if ((object)item != null)
		{
			_prefabOfLentItem.Remove(item);
		}
	}

	/// <summary>
	/// Takes every lent instance back into the pool.
	/// </summary>
	public void RestartItemBufor()
	{
		foreach (GameObject item in new List<GameObject>(_prefabOfLentItem.Keys))
		{
			ReturnItem(item);
		}
	}

	public void DebugItemBuforShowAllItems()
	{
		foreach (KeyValuePair<GameObject, Stack<GameObject>> kvp in _freeItems)
		{
			int iCapacity;
			_capacity.TryGetValue(kvp.Key, out iCapacity);
			Debug.Log("Item bufor: " + kvp.Key.name + ", kept: " + kvp.Value.Count + " of " + iCapacity);
		}
		Debug.Log("Item bufor: lent: " + _prefabOfLentItem.Count);
	}

	private Stack<GameObject> GetFreeItems(GameObject prefab)
	{
		Stack<GameObject> free;
		if (!_freeItems.TryGetValue(prefab, out free))
		{
			free = new Stack<GameObject>();
			_freeItems.Add(prefab, free);
		}
		return free;
	}

	private GameObject CreateInstance(GameObject prefab)
	{
		GameObject item = Object.Instantiate(prefab, _itemsHandler);
		item.name = prefab.name;
		item.SetActive(false);
		return item;
	}
}
