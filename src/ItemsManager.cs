/*
 * Keeps a singleton registry of up to 20000 Item objects in an EfficientDatabase and calls Tick on
 * each registered item every frame. Items join and leave through AddToBase and RemoveFromBase,
 * while Update walks the first GetNumberOfObjects slots of the object array whose reference is
 * read once in Awake.
 */
using UnityEngine;

public class ItemsManager : MonoBehaviour
{
    public static ItemsManager Instance = null;

    EfficientDatabase<Item> _itemsDataBase;
    const int _maxItems = 20000;
    Item[] _itemDataBaseObjects;

    void Awake()
    {
        Instance = this;
        _itemsDataBase = new EfficientDatabase<Item>(_maxItems, "");
        // Database errors are reported as an analytics event named ItemsManagerError with no
        // payload.
        _itemsDataBase.OnError = () => AnalyticsManager.PushCustomEvent("ItemsManagerError", null);
        _itemDataBaseObjects = _itemsDataBase.GetObjects;
    }

    private void Update()
    {
        int numberOfObjects = _itemsDataBase.GetNumberOfObjects;
        for (int i = 0; i < numberOfObjects; i++)
        {
            _itemDataBaseObjects[i].Tick();
        }
    }

    public void AddToBase(Item item)
    {
        _itemsDataBase.AddToDatabase(item);
    }

    public void RemoveFromBase(Item item)
    {
        _itemsDataBase.RemoveFromDatabase(item);
    }
}
