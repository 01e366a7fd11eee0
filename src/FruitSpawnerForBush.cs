using System.Collections.Generic;
using UnityEngine;

//throw raycast from a random point around the bush, and if it hits the bush - spawn fruit.
public class FruitSpawnerForBush : MonoBehaviour
{
    public GameObject Fruit;
    public List<GameObject> FruitsFromBush = new List<GameObject>();
    [SerializeField]
    private float timer = 3;
    [SerializeField]
    private float timeLeft;
    private float heightOfRaycast = 3;
    // Start is called before the first frame update
    void Start()
    {
        timer = Random.Range(4f, 10f);
        timeLeft = timer;
    }

    // Update is called once per frame
    void Update()
    {
        timeLeft -= Time.deltaTime;
        if (timeLeft < 0)
        {
            float uprange = 10;
            float x = Random.Range(-uprange, uprange);
            float z = Random.Range(-uprange, uprange);
            // The ray starts up to 10 units away on X and Z and 3 units above the bush, and aims
            // at its first child.
            Vector3 down = new Vector3(x, heightOfRaycast, z) + transform.position;

            Vector3 dir = (transform.GetChild(0).transform.position - down).normalized;



            if (Physics.Raycast(new Ray(down, dir), out RaycastHit hit, 10))
            {
                // Fruit appears only where the ray's first hit is the bush's own collider, so
                // misses just wait for the next timer.
                if(hit.collider.gameObject == gameObject)
                {
                    GameObject go = Instantiate(Fruit, hit.point, Quaternion.identity, transform);
                    FruitsFromBush.Add(go);
                }
                
            }

            // Each attempt, whether it hits or not, waits a new random 4 to 10 seconds.
            timer = Random.Range(4f, 10f);
            timeLeft = timer;


        }
    }

    public void ClearBushFromFruits()
    {
        foreach (var v in FruitsFromBush)
        {
            Destroy(v);
        }
        FruitsFromBush.Clear();
    }
}
