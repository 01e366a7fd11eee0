/*
 * Tracks which items, item stacks and woodwork pieces sit inside the trailer's trigger, parenting
 * them under _objectsHolder and keeping their IDs so the load can be saved as one string. Around a
 * save, PreSave moves the children out and blocks trigger handling, and PostSave puts them back
 * from the ID list. On load, ReadAdditionaInfoFromSave keeps the saved string, and PostLoad
 * reparents the listed objects once they exist in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrailerTest : MonoBehaviour, ISaveObject, IPrePostSave
{
	[SerializeField]
	private BoxCollider _boxCollider;
	[SerializeField]
	private Transform _objectsHolder;

	//Type is string because trees have IDs as string strings, so it's good to have the same type
	private List<string> _idsOfObjects = new List<string>();
	
	/// <summary>
	/// IDs are joined with _divider, and a woodwork piece is written as tree save ID,
	/// _woodWorkDivider, piece ID. Item 12 and piece 3 of tree 5 save as 12nitm5woodW3.
	/// </summary>
	private const string _divider         = "nitm";
	private const string _woodWorkDivider = "woodW";

	private string _infoForPostLoad;

	public int SaveID { get; set; }

	public bool IgnoreSave{ get; set; }

	public bool LoadedBySave { get; set; }

	private bool _blockTriggerExit { get; set; }
	private void Start()
	{
		transform.SetParent(DynamicsHolder.Instance.transform);
	}
	private void OnTriggerEnter(Collider other)
	{
		// While a save is in progress both enter and exit are ignored, so objects moved out of the
		// holder keep their IDs.
		if(_blockTriggerExit)
		{
			return;
		}
		var item = other.gameObject.GetComponent<Item>();
		var itemStack = other.gameObject.GetComponent<ItemStack>();
		var woodWorkItem = other.GetComponent<WoodworkItem>();

		var isItem = item != null;
		var isItemStack = itemStack != null;

		// A woodwork piece is checked before Item and ItemStack, and exit checks in the same
		// order.
		if(woodWorkItem != null)
		{
			var id = woodWorkItem.TreeCutDown.SaveID.ToString() + _woodWorkDivider + woodWorkItem.IDWoodWorkItem;
			_idsOfObjects.Add(id);
			woodWorkItem.transform.SetParent(_objectsHolder);
		}
		else if (isItem)
		{
			// Items excluded from saving are neither tracked nor carried.
			if (item.IgnoreSave)
			{
				return;
			}
			_idsOfObjects.Add(item.SaveID.ToString());
			item.transform.SetParent(_objectsHolder);
		}
		else if (isItemStack)
		{
			_idsOfObjects.Add(itemStack.SaveID.ToString());
			itemStack.transform.SetParent(_objectsHolder);
		}
	}

	/// <summary>
	/// Items, stacks and timber pieces are removed on exit and reparented to the dynamics holder.
	/// </summary>
	private void OnTriggerExit(Collider other)
	{
		if(_blockTriggerExit)
		{
			return;
		}
		var woodWorkItem = other.GetComponent<WoodworkItem>();
		if (woodWorkItem != null)
		{
			_idsOfObjects.Remove(woodWorkItem.TreeCutDown.SaveID.ToString() + _woodWorkDivider + woodWorkItem.IDWoodWorkItem);
			woodWorkItem.transform.SetParent(DynamicsHolder.Instance.transform);
			return;
		}
		var item = other.gameObject.GetComponent<Item>();
		if (item != null && !item.IgnoreSave)
		{
			_idsOfObjects.Remove(item.SaveID.ToString());
			item.transform.SetParent(DynamicsHolder.Instance.transform);
		}
		var itemStack = other.gameObject.GetComponent<ItemStack>();
		// A stack only counts when the object has no Item, matching the else-if order on entry.
		if (item == null && itemStack != null)
		{
			_idsOfObjects.Remove(itemStack.SaveID.ToString());
			itemStack.transform.SetParent(DynamicsHolder.Instance.transform);
		}
	}

	#region ISaveObject implementation

	public string GetCategoryOfObjectDataBase()
	{
		return "Vehicle";
	}

	public string GiveAdditionalInfoSave()
	{
		// Concatenating onto null acts like an empty string, so info stays null only when no ID is
		// tracked, and then null is returned.
		string info = null;
		foreach(var id in _idsOfObjects)
		{
			info += id + _divider;
		}
		if(info == null)
		{
			return info;
		}
		// Drops the trailing divider, turning 12nitm5woodW3nitm into 12nitm5woodW3.
		info = info.Remove(info.Length-_divider.Length, _divider.Length);
		Debug.Log("Trailer test, info: " + info);
		return info;
	}

	public string GiveCustomName()
	{
		return null;
	}

	/// <summary>
	/// Method which will reparent objects, which has been added to trailer during game save.
	/// They are called, after loading all item objects in scene
	/// </summary>
	public void PostLoad()
	{
		if(string.IsNullOrEmpty(_infoForPostLoad))
		{
			return;
		}
		var objectsID = _infoForPostLoad.Split(new string[] { _divider }, System.StringSplitOptions.None);
		for (int i = 0; i < objectsID.Length; i++)
		{
			if (objectsID[i].Contains(_woodWorkDivider))
			{
				string[] _splited = { _woodWorkDivider };
				var splitedInfo = objectsID[i].Split(_splited, System.StringSplitOptions.None);

				// The part before _woodWorkDivider is the tree's save ID, and the part after it is
				// the piece ID within that tree.
				var treeID = Utils.StringToInt(splitedInfo[0]);
				var woodWorkID = Utils.StringToInt(splitedInfo[1]);

				var tree = SaveFileManager.Instance.GetSaveObjectByID(treeID).GetComponent<TreeCutDown>();
				var woodWorkItem = tree.GetWoodWorkItemByID(woodWorkID);
				woodWorkItem.transform.SetParent(_objectsHolder);
			}
			else
			{
				var id = Utils.StringToInt(objectsID[i]);
				var item = SaveFileManager.Instance.GetSaveObjectByID(id).transform;
				item.SetParent(_objectsHolder);
			}
		}
	}
	#endregion

	#region IPrePostSave interface

	public void PreSave()
	{
		_blockTriggerExit = true;
		//Set child's parent to transform, because we need objects to save, otherwise, items in the trunk won't be saved
		for (int i = _objectsHolder.childCount - 1; i >= 0; --i)
		{
			Debug.Log("Pre save: transform.name: " + _objectsHolder.GetChild(i));
			_objectsHolder.GetChild(i).SetParent(DynamicsHolder.Instance.transform);
		}

	}

	public void PostSave()
	{
		// Triggers were blocked during the save, so the ID list still names every carried object.
		foreach (var id in _idsOfObjects)
		{
			Debug.Log("id: " + id);
			string[] _splited = { _woodWorkDivider };
			if (id.Contains(_woodWorkDivider))
			{
				var splitedInfo = id.Split(_splited, System.StringSplitOptions.None);

				var treeID = Utils.StringToInt(splitedInfo[0]);
				var woodWorkID = Utils.StringToInt(splitedInfo[1]);

				var tree = SaveFileManager.Instance.GetSaveObjectByID(treeID).GetComponent<TreeCutDown>();
				var woodWorkItem = tree.GetWoodWorkItemByID(woodWorkID);
				woodWorkItem.transform.SetParent(_objectsHolder);
			}
			else
			{
				var item = SaveFileManager.Instance.GetSaveObjectByID(Utils.StringToInt(id)).transform;
				item.SetParent(_objectsHolder);
			}
		}
		_blockTriggerExit = false;
	}
	#endregion

	#region IPrePostSave implementation
	public string[] ReadAdditionaInfoFromSave(string info)
	{
		_infoForPostLoad = info;
		return null;
	}

	public void SendRequestID()
	{
		SaveFileManager.Instance.GiveSaveID(this);
	}
	#endregion
}
