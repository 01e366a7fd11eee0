/*
 * On pressing Q, drops onto the terrain one unit ahead of this object a trap and a food object,
 * and registers the food in ForestPlantsLifeThis.FoodBoarList.
 */
using UnityEngine;




public class KazikSettingTraps : MonoBehaviour 

{



    public GameObject Trap;

    public GameObject Food;

    public ForestPlantsLife ForestPlantsLifeThis;



	// Update is called once per frame

	void Update ()

	{

		if(Input.GetKeyDown("q"))

		{

			Vector3 forward = transform.forward;

			forward *= 1f;



			// The ray starts at this object's own height and points straight down, so only terrain
			// below that height is hit.
			Ray ray = new Ray(transform.position+forward, -Vector3.up); 

			RaycastHit hit = new RaycastHit();



            if(Terrain.activeTerrain.GetComponent<Collider>().Raycast(ray, out hit, 1000f))

			{

                Instantiate(Trap, hit.point, Quaternion.identity);



                GameObject food = Instantiate(Food, hit.point, Quaternion.identity);

                ForestPlantsLifeThis.FoodBoarList.Add(food);

			}

		}

	}

}
