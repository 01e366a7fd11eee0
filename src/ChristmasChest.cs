/*
 * A holiday chest item whose one interaction raises the chest-opened quest event and forces the
 * player into the item-container opening activity. Its contents can be written to a single string
 * and read back. GetSaveData and SetupFromData each build the container first if it does not exist
 * yet.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChristmasChest : Item
{
	public override bool IgnoreSave { get; set; } = true;

	public override void GetInteractions(List<Interaction> list)
	{
		list.Add(new Interaction("Open", null, base.gameObject, OpenNow));
	}
	private void OpenNow()
	{
		QuestManager.Instance.OnQuestEvent(Quest.Event.ChristmasChestOpened);
		Player.Instance.ForceSetActivity(typeof(OpeningItemContainerActivity), base.gameObject);
	}
	public void SetActive(bool b)
	{
		gameObject.SetActive(b);
	}
	public void AddItem(ItemData data, int iQty)
	{
		ItemContainer.AddItemsFromData(data, iQty);
	}
	public void AddItem(Ingredient ing)
	{
		// The fractional ingredient amount is truncated toward zero, so 2.7 adds 2 items and 0.5
		// adds none.
		ItemContainer.AddItemsFromData(ing._itemData, (int)ing._fAmount);
	}

	public void Clear()
	{
		if (ItemContainer == null)
		{
			GenerateContainer();
		}
		ItemContainer.RemoveAllItems();
	}
	public string GetSaveData()
	{
		if (ItemContainer == null)
		{
			GenerateContainer();
		}
		// After ':' becomes '&', entries are separated by '&' and each entry is an item string and
		// a quantity joined by a comma, which is the form SetupFromData reads back. An empty
		// container is saved as "NULL".
		string ret = this.ItemContainer.GetSaveData().Replace(":", "&");
		if (ret == "")
		{
			ret = "NULL";
		}
		return ret;
	}

	public void SetupFromData(string sData)
	{
		if (ItemContainer == null)
		{
			GenerateContainer();
		}
		// Loaded items are added on top of whatever the container already holds. A quantity that
		// is not an integer makes int.Parse throw.
		if (sData != "NULL")
		{
			string[] sItems;
			if (sData.Contains("&"))
			{
				sItems = sData.Split('&');
			}
			else
			{
				sItems = new string[] { sData };
			}
			foreach (string s in sItems)
			{
				string[] sIndividual = s.Split(',');
				ItemData item = SaveFileManager.Instance.GetItemDataByString(sIndividual[0]);
				int iQty = int.Parse(sIndividual[1]);
				this.ItemContainer.AddItemsFromData(item, iQty);
			}
		}
	}
}
