/*
 * Runs a delayed explosion that acts on everything inside a sphere around this object and then
 * destroys its parent. ExplodeDelay waits, gathers the colliders once, and for each one may chain
 * other explosives, fell trees, blow up buildings, push rigidbodies, and damage NPCs, animals and
 * the player. Afterwards it decides between air and water, spawns the matching effect and clears
 * crops. Per-call lists and a flag keep one animal, building or player from being hit more than
 * once, and a water hit also spawns fish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using AwesomeTechnologies.Vegetation;
using System;

public class ExplosionFeature : MonoBehaviour
{
    [Header("Explosion particles")]
    [SerializeField] private GameObject _waterEplosion;
    [SerializeField] private GameObject _airExplosion;

    [Header("Blood particles")]
    [SerializeField] private GameObject _bloodParticle;

    [Header("Explosion power")]
    [SerializeField] private float _explosionRadius = 5f;
    [SerializeField] private float _explosionForce = 700f;
    [SerializeField] private float _damageToPlayer = 50f;
    [SerializeField] private int _fishToSpawn = 5;

    [SerializeField] private bool _canCutTrees;
    [SerializeField] private bool _canDestroyPermaObjects;

    /// <summary>
    /// The fixed damage used for both NPCs and animals; player damage is the separate serialized
    /// value.
    /// </summary>
    private const int _damageAnimal = 50;

    private enum SpaceGrenade { air, water };

    public void Explode(float delay, bool skipMorality = false)
    {
        // Runs as a coroutine on this component, so disabling or destroying its object before the
        // delay ends stops the explosion.
        StartCoroutine(ExplodeDelay(delay,skipMorality));
    }

    public IEnumerator ExplodeDelay(float delay, bool skipMorality = false)
    {
        yield return new WaitForSeconds(delay);

        // The collider set is taken once, after the delay; objects that enter the radius later are
        // not affected.
        var cols = Physics.OverlapSphere(transform.position, _explosionRadius);

        ScaryPoint.SpawnScaryPoint(transform.position, 2, 80f, ScaryPoint.SourceType.NONE);

        // Stays null until the first player collider is found, so the player is damaged once no
        // matter how many of their colliders are in range.
        PlayerHealth playerHealth = null;
        // Records animals already damaged, because one animal has several body-part colliders.
        List<AIAnimal2_0> animalWasDeal = new List<AIAnimal2_0>();
        bool spawnOnceBlood = false;
        // Buildings already destroyed in this explosion, so several colliders of one building
        // trigger it only once.
        List<BombDestructible> bombs = new List<BombDestructible>();

        foreach (var collider in cols)
        {
            // Skips its own collider so the explosion does not chain into itself.
            if (collider.gameObject == this.gameObject) continue;

            if (collider.gameObject.tag == "Explosive")
            {
                // Expects the other explosive to hold its ExplosionFeature on a child named
                // "ExplosionFeature". Even with delay 0 the coroutine first yields, so that
                // explosion runs after this loop and not inside it.
                var _explosionFeature = collider.transform.Find("ExplosionFeature").GetComponent<ExplosionFeature>(); ;
                _explosionFeature.Explode(0);
            }

            if (_canCutTrees)
            {
                var tree = collider.GetComponent<TreeCutDown>();
                if (tree)
                {
                    // Only standing trees are toppled; trees that are already falling are left
                    // alone.
                    if (tree.TreeState == TreeCutDown.StateOfTree.Static)
                    {
                        tree.SetTreeState(TreeCutDown.StateOfTree.Falling, "");
                    }
                }
                else
                {
                    // Trees drawn by the vegetation system have no TreeCutDown, so the instance
                    // info is looked up on the parent first and then on the object itself.
                    var hitObject = collider.gameObject;
                    var VSI = hitObject.GetComponentInParent<VegetationItemInstanceInfo>();

                    if (VSI == null)
                    {
                        VSI = hitObject.GetComponent<VegetationItemInstanceInfo>();
                    }

                    if (VSI != null && VSI.VegetationType == AwesomeTechnologies.VegetationSystem.VegetationType.Tree)
                    {
                        var vsPrefab = EnviroManager.Instance.GetVegetationSystemPro().GetVegetationItemInfo(VSI.VegetationItemID).VegetationPrefab;

                        Debug.Log("vs prefab name: " + vsPrefab.name);

                        var chopPrefab = ChooseChoppablePrefab(vsPrefab);


                        if (chopPrefab != null)
                        {
                            Debug.Log("Masking out a VS item " + VSI.name);
                            // Masking hides the vegetation instance so the spawned choppable tree
                            // replaces it with the same position, rotation and scale.
                            MaskOutVSItem(VSI);
                            GameObject prefab = SpawnChoppablePrefab((VSI.Position, VSI.Rotation, VSI.Scale), chopPrefab);

                            prefab.GetComponent<TreeCutDown>().SetTreeState(TreeCutDown.StateOfTree.Falling, "");
                        }
                        else
                        {
                            // When no choppable match exists, a branch-scattering prefab is
                            // spawned instead, and it is not set falling.
                            var defaultChop = Resources.Load<PrefabsLoadByCategory>("PrefabsSaveLoad/Other").ListOfPrefabs.Find(x => x.name == "RadialSpawnerBranches");
                            Debug.Log("Masking out a VS item: " + VSI.name);
                            MaskOutVSItem(VSI);

                            SpawnChoppablePrefab((VSI.Position, VSI.Rotation, VSI.Scale), defaultChop);
                        }
                    }
                }
            }

            if (_canDestroyPermaObjects)
            {
                // The BombDestructible may sit on the collider's parent or grandparent. The
                // grandparent is checked when the parent has none or was already handled.
                var buildingParent = collider.transform.parent;
                if (buildingParent)
                {
                    var bombDestr = buildingParent.GetComponent<BombDestructible>();
                    if (bombDestr && !bombs.Contains(bombDestr))
                    {
                        SpawnObjectFromBombDestr(bombDestr);
                        QuestManager.Instance.OnObjectBlownUp(bombDestr.gameObject);
                        // Recorded so any later collider of the same building in this loop is
                        // skipped.
                        bombs.Add(bombDestr);
                        bombDestr.DestroyBuilding();
                    }
                    else
                    {
                        var buildingParentParent = buildingParent.parent;
                        if (buildingParentParent)
                        {
                            var bombDestr_2 = buildingParentParent.GetComponent<BombDestructible>();

                            if (bombDestr_2 && !bombs.Contains(bombDestr_2))
                            {
                                // The achievement is for houses only
                                if (bombDestr_2.transform.name.Contains("House"))
                                {
                                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.ProjectManhattan);
                                }

                                SpawnObjectFromBombDestr(bombDestr_2);
                                bombs.Add(bombDestr_2);
                                QuestManager.Instance.OnObjectBlownUp(bombDestr_2.gameObject);
                                bombDestr_2.DestroyBuilding();
                            }
                        }
                    }
                }
            }

            Rigidbody rb = collider.GetComponent<Rigidbody>();

            if (rb)
            {
                // The force falls off with distance across the same radius used for the overlap.
                rb.AddExplosionForce(_explosionForce, transform.position, _explosionRadius);
            }

            if (collider.GetComponent<AINPC>())
            {
                collider.GetComponent<AIHealth>().DealDamage(_damageAnimal, AIHealth.Mode.Explosive, true);
            }

            var bodyPartAnim = collider.GetComponent<BodyPartAnimal>();

            if (bodyPartAnim)
            {
                // Blood and the morality event happen once per explosion, on the first animal body
                // part hit, even if that part has no health link.
                if (!spawnOnceBlood)
                {
                    spawnOnceBlood = true;
                    GameObject.Instantiate(_bloodParticle, transform.position, Quaternion.identity);

                    // Sometimes death can be "Natural Death" from the explosion kill - by pass morale system judgment to natural death
                    if (!skipMorality)
                    {
                        MoralitySystem.Instance.OnAction(MoralityActionType.ExplodeAnimal);
                    }
                }

                // Body parts without a linked health are skipped after the blood step, and the
                // player check below is not reached for this collider.
                if (bodyPartAnim.AnimalHealth == null)
                {
                    Debug.Log("No body part setup: ");
                    continue;
                }

                var animal = bodyPartAnim.AnimalHealth.GetComponent<AIAnimal2_0>();

                if (animal && !animalWasDeal.Contains(animal))
                {
                    animalWasDeal.Add(animal);
                    // Damage is dealt once per animal. If HP then drops to zero or below, meat is
                    // dropped and the animal is destroyed.
                    bodyPartAnim.AnimalHealth.DealDamage(_damageAnimal, AIHealth.Mode.Explosive, true);
                    Debug.Log("Damage deal to animal: " + _damageAnimal);
                    if (bodyPartAnim.AnimalHealth.HP <= 0)
                    {
                        // Each meat piece lands within 1 unit forward and sideways and 0.5 to 1.2
                        // units up from the animal. It is then flung with double the explosion
                        // force and its timeout starts.
                        for (int i = 0; i < animal.AmoutOfMeat; i++)
                        {
                            GameObject meat = GameObject.Instantiate(animal.MeatPrefab, DynamicsHolder.Instance.transform);

                            float randomHeight = UnityEngine.Random.Range(.5f, 1.2f);
                            float randomRight = UnityEngine.Random.Range(-1f, 1f);
                            float randomForward = UnityEngine.Random.Range(-1f, 1f);

                            meat.transform.position = animal.transform.position + Vector3.forward * randomForward + Vector3.right * randomRight + Vector3.up * randomHeight;

                            meat.GetComponent<Item>().Initialize(Item.ItemState.DROPPED);
                            meat.GetComponent<Rigidbody>().isKinematic = false;
                            meat.GetComponent<Rigidbody>().AddExplosionForce(_explosionForce * 2, transform.position, _explosionRadius);
                            meat.GetComponent<TimePeriodTimeout>().Activate();
                        }

                        // Death during riding
                        // End the activity so the player doesnt get soft-locked
                        if (animal.CurrentStateType == typeof(RidingState))
                        {
                            var ridingFPPActivity = Player.Instance.GetComponent<RidingFPPActivity>();

                            if (ridingFPPActivity)
                            {
                                ridingFPPActivity.EndActivity();
                            }
                        }

                        Destroy(animal.gameObject);
                    }
                }
            }

            if (!playerHealth)
            {
                playerHealth = collider.GetComponent<PlayerHealth>();

                if (playerHealth)
                {
                    playerHealth.DealDamage(Health.DamageMode.Default, _damageToPlayer);
                }
            }
        }

        // Detection runs after the loop. Finding water in range also spawns fish as a side effect.
        SpaceGrenade spaceGrenade = DetectSpace(cols);

        if (spaceGrenade == SpaceGrenade.air)
        {
            GameObject.Instantiate(_airExplosion, transform.position, Quaternion.identity);
        }

        if (spaceGrenade == SpaceGrenade.water)
        {
            // finding position on water surface
            var mask = 1 << 4;
            Vector3 posWater = transform.position;
            posWater.y = 500;

            RaycastHit hit;
            if(Physics.Raycast(new Ray(posWater, Vector3.down), out hit, 1000, mask))
            {
                Vector3 posWater_2 = hit.point;
                posWater_2.y -= 0.2f;
                GameObject.Instantiate(_waterEplosion, posWater_2, Quaternion.identity);
            }
            else
            {
                Debug.Log("Grenade: cant Find pos in water");
                // With no surface hit, the splash appears at the grenade's own position.
                GameObject.Instantiate(_waterEplosion, transform.position, Quaternion.identity);
            }
            Debug.Log("Water");
        }

        // Crops and plants within the same radius are removed.
        CropManager.GetInstance().DestroyCropsAndPlants(transform.position, _explosionRadius);

        // Destroying the parent also removes this object, so this is the last step.
        Destroy(transform.parent.gameObject);
    }

    /// <summary>
    /// Scatters the building's spawn list around the explosion point, not the building. Each part
    /// is optional: items become dropped, rigidbodies become dynamic and get double force, and
    /// timeouts start only where those components exist.
    /// </summary>
    private void SpawnObjectFromBombDestr(BombDestructible bd)
    {
        foreach (var objToSpawn in bd.GetObjectsToSpawn)
        {
            var objToSpawnGo = GameObject.Instantiate(objToSpawn, DynamicsHolder.Instance.transform);

            float randomHeight = UnityEngine.Random.Range(.5f, 1.2f);
            float randomRight = UnityEngine.Random.Range(-1f, 1f);
            float randomForward = UnityEngine.Random.Range(-1f, 1f);

            objToSpawnGo.transform.position = transform.position + Vector3.forward * randomForward + Vector3.right * randomRight + Vector3.up * randomHeight;

            Item item = objToSpawnGo.GetComponent<Item>();
            TimePeriodTimeout timeout = objToSpawnGo.GetComponent<TimePeriodTimeout>();
            Rigidbody rg = objToSpawnGo.GetComponent<Rigidbody>();

            if (item)
            {
                item.Initialize(Item.ItemState.DROPPED);
            }

            if (rg)
            {
                rg.isKinematic = false;
                rg.AddExplosionForce(_explosionForce * 2, transform.position, _explosionRadius);
            }

            if (timeout)
            {
                timeout.Activate();
            }


        }
    }

    private GameObject ChooseChoppablePrefab(GameObject vsPrefab)
    {
        // For example, a vegetation prefab named "Oak" looks for "Oak_choppable" in the Tree
        // category and returns null if the list has none.
        var prefabName = vsPrefab.name + "_choppable";

        var choppablePrefab = Resources.Load<PrefabsLoadByCategory>("PrefabsSaveLoad/Tree")
            .ListOfPrefabs.Find(x => x.name == prefabName);

        return choppablePrefab;
    }

    private void MaskOutVSItem(VegetationItemInstanceInfo vsInfo)
    {
        VegeStudioHelper.Instance.AddMask(vsInfo);
    }

    private SpaceGrenade DetectSpace(Collider[] colliders)
    {
        // Defaults to air. The first collider on the layer named "Water" decides water and ends
        // the search, so fish spawn for one water collider only.
        SpaceGrenade spaceGrenade = SpaceGrenade.air;

        foreach (Collider c in colliders)
        {
            if (c.gameObject.layer == LayerMask.NameToLayer("Water"))
            {
                MassFishSpawn(_fishToSpawn, c.GetComponent<WaterFishing>());
                QuestManager.Instance.OnQuestEvent(Quest.Event.ExplosiveFishing);
                return SpaceGrenade.water;
            }
        }

        return spaceGrenade;
    }

    private GameObject SpawnChoppablePrefab((Vector3, Quaternion, Vector3) posRotScaleInfo, GameObject chopPrefab)
    {
        var chop = GameObject.Instantiate(chopPrefab, posRotScaleInfo.Item1, posRotScaleInfo.Item2);
        // Copying the name keeps the instance on the prefab's exact name instead of the "(Clone)"
        // suffix.
        chop.name = chopPrefab.name;
        chop.transform.localScale = posRotScaleInfo.Item3;
        // Passing true keeps the world position, rotation and scale when reparenting.
        chop.transform.SetParent(DynamicsHolder.Instance.transform, true);
        Debug.Log("Spawning " + chopPrefab.name);

        return chop;
    }

    private void MassFishSpawn(int numberOfFish, WaterFishing waterFishing)
    {
        // Creates queue  of fish positions
        // Making sure there are no duplicates
        // Spawnes fish from queue
        List<Vector3> positionQueue = new List<Vector3>();

        // Each fish tries random points in a square whose side is twice the radius, 5 units above
        // the grenade.
        for (int i = 0; i < numberOfFish; i++)
        {
            // Finding Correct position
            bool found = false;
            Vector3 fishpos = Vector3.zero;

            int dupecount = 0;

            while (!found)
            {
                float x = UnityEngine.Random.Range(-_explosionRadius, _explosionRadius);
                float z = UnityEngine.Random.Range(-_explosionRadius, _explosionRadius);

                fishpos = this.transform.position + new Vector3(x, 5, z);

                // Check for dupes
                if (positionQueue.Count == 0)
                {
                    found = true;
                }
                else
                {
                    bool dupe = true;

                    foreach (var fp in positionQueue)
                    {
                        if (Vector3.Distance(fp, fishpos) < 0.3f)
                        {
                            dupe = false;
                            break;
                        }
                    }

                    found = dupe;
                }

                dupecount++;

                // Once the attempt count passes 20, the fish is given up: the loop ends without
                // storing the point, and the check below skips it.
                if (dupecount > 20)
                {
                    found = true;
                    continue;
                }


                if (found)
                {
                    positionQueue.Add(fishpos);
                }
            }

            if (dupecount > 20) continue;

            Ray ray = new Ray(fishpos, Vector3.down);

            int Mask = 1 << 4;

            float dist = 1000;

            RaycastHit hitTerrain;
            // A terrain hit within 30 units sets the cut-off. Without one the cut-off stays 1000,
            // so any water hit counts.
            if (Physics.Raycast(ray, out hitTerrain, 30, Utils.ms_iLayerMask_Terrain))
            {
                dist = hitTerrain.distance;
            }      

            RaycastHit hitWater;
            // A fish is placed only where water lies above terrain along the downward ray, for
            // example water at 4 units and ground at 6.
            if (Physics.Raycast(ray, out hitWater, 30, Mask) && hitWater.distance < dist)
            {
                // A null result spawns nothing for this point.
                GameObject chosenFish = waterFishing.SpawnRandomFishItem();
               
                if(chosenFish != null)
                {
                    waterFishing.CatchFish();
                    var FishObj = chosenFish.GetComponent<FishItem>();

                    FishObj.TurnOnWaving(hitWater.point);

                    float randomRotY = UnityEngine.Random.Range(0f, 360f);

                    // Rotating 180 degrees about z flips the fish over, with a random world yaw.
                    chosenFish.transform.Rotate(0, randomRotY, 180, Space.World);
                    chosenFish.transform.position = hitWater.point;

                    // The landing point joins the list that later candidates are checked against.
                    positionQueue.Add(hitWater.point);
                    AchievementCounter.Instance.AddFishGatheredByBombs(1);
                    AchievementCounter.Instance.CheckFishGathereByBombs();
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Shows the blast radius in the editor when the object is selected.
        Gizmos.DrawWireSphere(transform.position, _explosionRadius);
    }
}
