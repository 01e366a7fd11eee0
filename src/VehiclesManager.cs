/*
 * Keeps a registry of item container owners, up to 500, reachable through Instance. It answers the
 * season food manager's rot callback by checking every container of every registered owner, and
 * registry errors raise an analytics event.
 */
using UnityEngine;

public class VehiclesManager : MonoBehaviour
{
  
    public static VehiclesManager Instance;
    EfficientDatabase<IItemContainerOwner> _efficientDatabase;
    IItemContainerOwner[] _itemContainerOwnerObjects;
    const int _maxVehicles = 500;

    void Awake()
    {
        Instance = this;
        _efficientDatabase = new EfficientDatabase<IItemContainerOwner>(_maxVehicles, "");
        _efficientDatabase.OnError = (() => AnalyticsManager.PushCustomEvent("VehicleManagerError", null));
        // OnRotFood reads only the first GetNumberOfObjects entries of this cached array.
        _itemContainerOwnerObjects = _efficientDatabase.GetObjects;
    }

    void Start()
    {
        SeasonFoodManager.Instance.OnRotFood = OnRotFood;
    }

    int OnRotFood()
    {
        int numb = 0;

        for (int i = 0, length = _efficientDatabase.GetNumberOfObjects; i < length; i++)
        {
            var containerOwnerList = _itemContainerOwnerObjects[i];

            foreach (var container in containerOwnerList.GetItemContainers())
            {
                // The counts returned for each container are added up into the callback's result.
                numb += SeasonFoodManager.CheckItemContainer(container, true);
            }
        }
        return numb;
    }

    public void AddToManager(IItemContainerOwner containerOwner)
    {
        _efficientDatabase.AddToDatabase(containerOwner);
    }

    public void RemoveFromManager(IItemContainerOwner containerOwner)
    {
        _efficientDatabase.RemoveFromDatabase(containerOwner);
    }
}
