using System;
using UnityEngine;

/// <summary>
/// Class tha handles item stacks.
/// Unless we not checking item stack a frame too late - on slot update, it might be empty (so we need to reset slot) but it is not because of lack of update!
/// </summary>
public class ItemStackManager : MonoBehaviour
{
    public static ItemStackManager Instance;

    private EfficientDatabase<ItemStack> _itemStackDataBase;
    private ItemStack[] _itemStackObjects;
    /// <summary>
    /// Maximum number of stacks that can be queued in a single frame.
    /// </summary>
    private const int _maxItems = 10000;
    void Awake()
    {
        Instance = this;
        _itemStackDataBase = new EfficientDatabase<ItemStack>(_maxItems, "Too many item stacs");
        _itemStackObjects = _itemStackDataBase.GetObjects;
    }

    public void CheckItemStackEmpty(ItemStack itemStack)
    {
        if (_itemStackDataBase.Contains(itemStack) == false)
        {
            _itemStackDataBase.AddToDatabase(itemStack);
        }
    }
      
    private void Update()
    {
        int amount = _itemStackDataBase.GetNumberOfObjects;
        for (int i = 0; i < amount; i++)
        {
            ItemStack stack = _itemStackObjects[i];

            // Unity's bool conversion skips stacks destroyed after they were queued.
            if (stack)
            {
                stack.CheckItemStackEmpty();
            }               
        }
        // Cleared after every pass, so a stack is checked once per time it is queued.
        _itemStackDataBase.ClearDatabase(false);
    }
}
