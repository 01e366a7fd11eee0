/*
 * Keeps NumberOfFruits equal to the number of children under the tree's Fruits child, refreshing
 * it every 0.4 seconds after a 2-second delay. Clearing hides that child and a coroutine shows it
 * again 10 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FruitsOnTree : MonoBehaviour
{
    public float NumberOfFruits;
    public GameObject Apple;
    public GameObject Fruits;
    // Start is called before the first frame update
    void Start()
    {

        Fruits = transform.Find("Fruits").gameObject;
        InvokeRepeating("CheckNumberOfFruits", 2,0.4f);
    }
    void CheckNumberOfFruits()
    {
        NumberOfFruits = Fruits.transform.childCount;
    }

    public void ClearFruits()
    {
        Item item = Instantiate(Apple, transform.position, Quaternion.identity).GetComponent<ConsumableItem>();
        Inventory inventory = Player.Instance.GetComponent<Inventory>();

        // Hiding keeps the children, so the refreshed count stays the same while the fruits are
        // hidden.
        Fruits.SetActive(false);
        StartCoroutine(RespawnFruits());
    }
    IEnumerator RespawnFruits()
    {
        yield return new WaitForSeconds(10);
        Fruits.SetActive(true);
    }
}
