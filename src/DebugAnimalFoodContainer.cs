/*
 * Drives a floating debug label that lists an animal group's types, accepted foods, stored food
 * and used space. Start places it 3 units above its parent and caches the player. Each frame it
 * turns the label about the vertical axis only, so it faces the player and stays upright. The
 * Update methods rebuild the text fields from lists that other code passes in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugAnimalFoodContainer : MonoBehaviour
{
    [SerializeField]
    private Text _animalType;
    [SerializeField]
    private Text _foodType;
    [SerializeField]
    private Text _currentFood;
    [SerializeField]
    private Text _currentSize;

    private GameObject _player;

    private const float _heightOffset = 3f;

    private void Start()
    {
        _player = Player.Instance.gameObject;
        transform.localPosition = new Vector3(0f, _heightOffset, 0f);
    }

    private void Update()
    {
        Vector3 lookAtPos = new Vector3(_player.transform.position.x, transform.position.y, _player.transform.position.z);
        transform.LookAt(lookAtPos);
        // After LookAt points the forward axis at the player, the 180 degree turn makes it point
        // away, which is the side a canvas is read from.
        transform.Rotate(0f, 180f, 0f);
    }

    public void UpdateAnimalType(List<GameObject> listAnimals)
    {
        string str = "AnimalTypes: ";
        foreach (var a in listAnimals)
        {
            str += a.name + ",";
        }
        // Drops the trailing comma; with an empty list it removes the space at the end of the
        // prefix instead.
        str = str.Remove(str.Length - 1, 1);
        _animalType.text = str;
    }

    public void UpdateFoodType(List<ItemData> foodList)
    {
        string str = "FoodTypes: ";
        foreach (var a in foodList)
        {
            str += a.Name + ",";
        }
        str = str.Remove(str.Length - 1, 1);
        _foodType.text = str;
    }

    public void UpdateCurrentFood(List<ItemContainer> itemContainers)
    {
        string str = "Current Food: ";
        foreach (var x in itemContainers)
        {
            foreach (var a in x.ContainedItems)
            {
                // Each entry is written as name:count followed by " , ", and the separator after
                // the last entry is kept.
                str += a.Key.ItemData.Name + ":" + a.Value + " , ";
            }
        }
        _currentFood.text = str;
    }

    public void UpdateCurrentSize(List<ItemContainer> itemContainers)
    {
        float size = 0f;
        foreach (var x in itemContainers)
        {
            size += x.GetTotalSpace();
        }
        _currentSize.text = "CurrentSize: " + size;
    }
}
