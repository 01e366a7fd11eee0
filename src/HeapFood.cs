/*
 * Adds its object to HouseAnimals' food sources on Awake. Once half a second has passed, it
 * removes and destroys the object, checked on every frame from then on, whenever the sibling
 * AnimalFoodContainer reports no current food.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeapFood : MonoBehaviour
{
    float timeLeft = 0.5f;
    HouseAnimals houseAnimals;

    private void Awake()
    {
        houseAnimals = HouseAnimals.Instance;
        houseAnimals.SourceFood.Add(gameObject);
    }

    private void Update()
    {
        timeLeft -= Time.deltaTime;
        if (timeLeft < 0)
        {
            if (!GetComponent<AnimalFoodContainer>().CurrentFood)
            {
                houseAnimals.SourceFood.Remove(gameObject);
                Destroy(gameObject);
            }
        }
    }
}
