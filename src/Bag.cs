using System;
using UnityEngine;
using UnityEngine.UI;

public class Bag : Item
{
    #region Editor

    [SerializeField]
    private ItemData _animalFood;

    #region Animator hashes

    #endregion

    #endregion

    #region Properties

    private AnimalFoodContainer _animalFoodContainerHandler;

    private GameObject _goHandler;

    [SerializeField] private GameObject _debugText;
    
    [SerializeField]
    private Text _nameOfContent;

    public ItemData AnimalFood => _animalFood;
    public override Type ItemHoldingBehaviourType => typeof(BagHoldingBehaviour);
    #endregion
    
    #region Unity
    /// <summary>
    /// Calls the base Awake from Start rather than the base Start.
    /// </summary>
    protected override void Start()
    {
        base.Awake();

    }
    
    #endregion

    #region Function
    public override void Tick()
    {
        base.Tick();

        // Shows the literal "null" on the label when no food is assigned.
        if (AnimalFood == null)
        {
            _nameOfContent.text = "null";
        }
        else
        {
            _nameOfContent.text = AnimalFood.Name;
        }
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        _debugText.SetActive(true);
        
    }
    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();
        _debugText.SetActive(false);

    }
    
    
    /// <summary>
    /// Uses up one of this item from the inventory and puts one of its food into the
    /// AnimalFoodContainer aimed at, when one of its containers can take it. With no food set, it
    /// logs an error and does nothing.
    /// </summary>
    public override void Use()
    {
        base.Use();
        if(AnimalFood == null)
        {
            Debug.LogError("Null food");
            return;
        }
        
        _goHandler = CameraController.Instance.AimedAt;
        if(_goHandler != null)
        {
            if(_goHandler.GetComponent<AnimalFoodContainer>())
            {
                Debug.Log("Filling");
                _animalFoodContainerHandler = CameraController.Instance.AimedAt.GetComponent<AnimalFoodContainer>();
                // As with thrown food: onto a container already holding this food, else into an empty one.
                ItemContainer target = _animalFoodContainerHandler.ItemContainers.Find(c => c.GetNumberOfItems(AnimalFood) > 0) ?? _animalFoodContainerHandler.ItemContainers.Find(c => c.IsEmpty());
                if (target != null)
                {
                    target.AddItemsFromData(AnimalFood, 1);
                    Player.Instance.Inventory.OnItemUsedUp(this.ItemData,1f);
                }
            }
           
        }
    }
    #endregion
}
