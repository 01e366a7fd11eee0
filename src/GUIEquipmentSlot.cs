/*
 * A GUIItemSlot for one equipment slot type, whose name becomes its label. Dropping from it drops
 * the player's equipped item.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIEquipmentSlot : GUIItemSlot
{
	[SerializeField] private Text _label;
	[SerializeField] private EquipmentSlotType _equipmentSlotType;
	
	private GUIInventory _gUIInventory;

	public EquipmentSlotType EquipmentSlotType
	{
		get { return _equipmentSlotType; }
	}

	private void Awake()
	{
		_label.text = _equipmentSlotType.ToString();
	}

	private void Start()
	{
		_gUIInventory = GetComponentInParent<GUIInventory>();
	}

	public override void Drop()
	{
		Player.Instance.Inventory.DropEquippedItem();
	}
}
