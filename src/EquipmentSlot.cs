using UnityEngine;

/// <summary>
/// Serializable item slot wrapper with scene object referencing capabilities.
/// </summary>
[System.Serializable]
public class EquipmentSlot : ItemSlot
{
    [SerializeField]
    private Transform _parent;

    [SerializeField]
    private SkinnedMeshRenderer _targetMesh;

    public Transform Parent
    {
        get => _parent;
        set => _parent = value;
    }

    public SkinnedMeshRenderer TargetMesh
    {
        get { return _targetMesh; }
    }

    public Item CarriedItem { get; set; }
    public EquipmentSlotType SlotType { get; }

    /// <summary>
    /// SlotType is set only here and is read-only afterwards.
    /// </summary>
    public EquipmentSlot(EquipmentSlotType slotType)
    {
        _parent = null;
        CarriedItem = null;

        SlotType = slotType;
    }

    public override void Clear()
    {
        base.Clear();
        CarriedItem = null;
    }

    public void SetCarriedItem(Item carriedItem)
    {
        CarriedItem = carriedItem;
        // An equipped item always counts as one.
        this.ItemData = carriedItem.ItemData;
        Duplicates = 1;
    }

    public void Drop()
    {
        Debug.Log("Dropping from " + SlotType.ToString());

        if(CarriedItem)
        {
            // Position in front of the player
            Vector3 dropPoint = Player.Instance.transform.position + Player.Instance.transform.forward * 2f + Player.Instance.transform.up;

            // Raycast it down so it's on the ground and not in the player or above them.
            RaycastHit hitInfo = new RaycastHit();
            Vector3 newPosition = dropPoint;

            // If nothing is below, the item stays at the raised point.
            if (Physics.Raycast(dropPoint, Vector3.down, out hitInfo, Mathf.Infinity))
            {
                newPosition = hitInfo.point;
            }

            // Move it to the scene root at the drop position.
            CarriedItem.transform.position = newPosition;
            // Unparented, so it stops following the player.
            CarriedItem.transform.parent = null;
            CarriedItem.transform.up = Vector3.up;

            // Re initialize the item
            CarriedItem.Initialize(Item.ItemState.DROPPED);
            Clear();

            // The holding behaviour is destroyed only when an item was carried.
            if (_itemHoldingBehaviour)
            {
                Object.Destroy(_itemHoldingBehaviour);
                _itemHoldingBehaviour = null;
            }
        }
    }

    private ItemHoldingBehaviour _itemHoldingBehaviour;
}
