/*
 * Carries an item type plus a transform snapshot of position, rotation and scale, defaulting to
 * origin, identity rotation and unit scale. The copy constructor and Clone copy the same four
 * values, sharing the ItemData reference rather than duplicating the asset.
 */
using UnityEngine;

[System.Serializable]
public class ItemDto
{
    public ItemDto()
    {
        ItemData = null;
        Position = Vector3.zero;
        Rotation = Quaternion.identity;
        Scale = Vector3.one;
    }
    public ItemDto(ItemDto itemDto)
    {
        ItemData = itemDto.ItemData;
        Position = itemDto.Position;
        Rotation = itemDto.Rotation;
        Scale = itemDto.Scale;
    }

    [SerializeField]
    private ItemData _itemData;
    [SerializeField]
    private Vector3 _position = Vector3.zero;
    [SerializeField]
    private Quaternion _rotation = Quaternion.identity;
    [SerializeField]
    private Vector3 _scale = Vector3.one;

    /// <summary>
    /// Both branches amount to copying the ItemData reference, null included.
    /// </summary>
    internal ItemDto Clone()
    {
        ItemDto dto = new ItemDto();

        if (ItemData != null)
        {
            dto.ItemData = ItemData;
        }
        else 
        { 
            dto.ItemData = null;
        }

        dto.Position = Position;
        dto.Rotation = Rotation;
        dto.Scale = Scale; 

        return dto;
    }

    public ItemData ItemData
    {
        get
        {
            return _itemData;
        }
        set
        {
            _itemData = value;
        }
    }

    public Vector3 Position
    {
        get
        {
            return _position;
        }
        set
        {
            _position = value;
        }
    }

    public Quaternion Rotation
    {
        get
        {
            return _rotation;
        }
        set
        {
            _rotation = value;
        }
    }

    public Vector3 Scale
    {
        get
        {
            return _scale;
        }
        set
        {
            _scale = value;
        }
    }
}
