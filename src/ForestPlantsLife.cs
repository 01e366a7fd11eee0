/*
 * Fills a box of Size around Center with plants and animals at start and keeps the boar food
 * topped up. Every object goes through SpawnPlant. It picks a random XZ point in the box, rejects
 * it if it lies within a given distance of any entry of PlantsList, then drops a ray onto the
 * Terrain layer to place the object there. Animals take the same path, so they also enter
 * PlantsList and block later spots. Instance is set in Awake, so it is available from any Start
 * onward.
 */
using System.Collections.Generic;
using UnityEngine;

//Spawn points
//Mushrooms
//Trees
//Bushes
//Animals
public class ForestPlantsLife : MonoBehaviour
{
    [Header("Starting numbers")]
    public int StartingNumberOfTrees = 20;
    public int StartingNumberOfBushes = 40;
    public int StartingNumberOfMushrooms = 40;
    public int StartingNumberOfBoars = 3;
    public int StartingNumberOfWolfs = 1;

    [Header("Trees")]
    public GameObject Tree;
    [Header("Mushrooms")]
    public GameObject MushRoom;
    public GameObject ToxicMushRoom;
    public GameObject FoodForBoar;
    [Header("Bushes")]
    public GameObject BasicBush;
    public GameObject RaspBerries;
    public GameObject WildStrawberry;
    [Header("Animals")]
    public GameObject Boar;
    public GameObject Wolf;
    [Header("Parameters")]
    public Transform Center;
    public Vector3 Size = new Vector3(1,1,1);
    public List<Vector3> PointsForest = new List<Vector3>();

    public static ForestPlantsLife Instance;

    public List<GameObject> FoodBoarList = new List<GameObject>();
    public List<GameObject> PlantsList = new List<GameObject>();
    public List<GameObject> Predators = new List<GameObject>();
    private const float timer = 5;
    private float timeLeft;
    /// <summary>
    /// This is the height above Center where placement rays start; the terrain must lie below that
    /// point for the downward ray to find it.
    /// </summary>
    private const float y = 1000;
    // Random tries for a free spot before a plant is given up.
    private const int triesPerPlant = 10;

    private void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        Center = transform;
        // These three are spawned before anything else, so each one is tested for spacing only
        // against the ones before it.
        for(int i = 0;i<3;i++)
        {
            GameObject go = SpawnPlant(FoodForBoar, 2);
            FoodBoarList.Add(go);
        }
        for (int i = 0; i < StartingNumberOfTrees; i++)
        {
            
                SpawnPlant(Tree, 5);
        }
        for (int i = 0; i < StartingNumberOfMushrooms; i++)
        {
            // The int overload of Random.Range excludes the upper bound, so r is 0 or 1 with even
            // odds, and exactly one branch runs.
            int r = Random.Range(0, 2);
            if (r == 0)
            {
                SpawnMushroom(MushRoom);
            }
            else if (r == 1)
            {
                SpawnMushroom(ToxicMushRoom);
            }
        }
        for (int i = 0; i < StartingNumberOfBushes; i++)
        {
            int r = Random.Range(0, 2);
            if (r == 0)
            {
                SpawnBush(RaspBerries);
            }
            else if (r == 1)
            {
                SpawnBush(WildStrawberry);
            }
        }
        for (int i = 0; i < StartingNumberOfBoars; ++i)
        {
            SpawnAnimal(Boar);
        }
        for (int i = 0; i < StartingNumberOfWolfs; ++i)
        {
            Predators.Add(SpawnAnimal(Wolf));
        }
    }
    private void Update()
    {
        // Adds at most one item per frame until the list holds four; nothing in this class removes
        // entries.
        if (FoodBoarList.Count < 4)
        {
            
            GameObject go = SpawnPlant(FoodForBoar, 2);
            FoodBoarList.Add(go);
        }
    }
    /// <summary>
    /// Spacing is checked only on X and Z, against every plant spawned so far. If the box is too
    /// full for the distance to give a free spot in triesPerPlant tries, null is returned.
    /// </summary>
    public GameObject SpawnPlant(GameObject plantForSpawn, float distance)
    {
        bool isInNearPlant = true;
        Vector3 tmpVector= Vector3.zero;
        // Stops as soon as a candidate clears the spacing check or after triesPerPlant attempts.
        for (int t = 0; isInNearPlant && t < triesPerPlant; t++)
        {
            float x = Random.Range(-Size.x / 2, Size.x / 2);
            float z = Random.Range(-Size.z / 2, Size.z / 2);
            tmpVector = Center.position + new Vector3(x, y, z);

            isInNearPlant = false;

            foreach (GameObject mushroom in PlantsList)
            {
                Transform tr = mushroom.transform;
                // The plant's height is replaced by y, so only XZ distance counts; a candidate at
                // (0, 1000, 0) and a plant at (1.5, any, 0) are 1.5 apart, which is rejected for
                // distance 2.
                if (Vector3.Distance(tmpVector, new Vector3(tr.position.x, y, tr.position.z)) < distance)
                {
                    isInNearPlant = true;
                }
            }
        }
        if (isInNearPlant)
            return null;
        int layerTerrain = LayerMask.GetMask("Terrain");
        // The ray has no length limit but hits only Terrain colliders; if no terrain lies below
        // the point, nothing is spawned or added and null is returned.
        if (Physics.Raycast(new Ray(tmpVector, Vector3.down), out RaycastHit hit, Mathf.Infinity, layerTerrain))
        {
            // Both arguments are ints, so the yaw is a whole degree from 0 to 359.
            float rnd = Random.Range(0, 360);
            // The new object is parented to Center, which Start sets to this transform.
            GameObject go = Instantiate(plantForSpawn, hit.point, Quaternion.Euler(0, rnd, 0), Center);
            PlantsList.Add(go);
            return go;
        }
        return null;
    }

    GameObject SpawnMushroom(GameObject mushroom)
    {
        return SpawnPlant(mushroom, 1);
    }

    GameObject SpawnBush(GameObject bush)
    {
        return SpawnPlant(bush, 2);
    }

    GameObject SpawnAnimal(GameObject animal)
    {
        GameObject go = SpawnPlant(animal, 3);
        // Animals are placed 3 units above the ground. SpawnPlant may return null here, and then
        // nothing is moved.
        if (go != null)
            go.transform.position += new Vector3(0, 3, 0);
        return go;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

    }
}
