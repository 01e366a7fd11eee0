/*
 * Handles a shed with a set of build places that stay hidden until the shed itself is built, and
 * saves and restores what stands in them. On scaffolding, it sets listed objects to layer 11 and
 * hides the build places. Ten frames later it subscribes to BuildingManager.OnBuilt to reveal
 * them. GiveAdditionalInfoForSave writes one segment per build place, then the electricity
 * objects' data, into one string. LoadAdditionalInfoFromSave reads that string back, matching
 * segments to build places and electricity objects only by hierarchy order, so both methods must
 * keep the same layout.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShedBuilding : Building
{
    [SerializeField] private List<Transform> _pointsToCheckGround;
    [SerializeField] private List<GameObject> _changeToTerrainLayerAfterBuild = new List<GameObject>();
    [SerializeField] private GameObject _buildPlaceToActivate;
    public GameObject GetBuildPlaceToActivate { get { return _buildPlaceToActivate; } }
    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);
        _distanceFromGround = new List<float>(new float[_pointsToCheckGround.Count]);
        _buildPlaceToActivate.SetActive(false);
    }

    public override void UpdateInActivity(bool snapped)
    {
        base.UpdateInActivity(snapped);
        _validHeight = CheckGround(_pointsToCheckGround, 1f, false);
    }

    /// <summary>
    /// Only the first two arguments reach the base call; checkHeights and d are not passed on.
    /// </summary>
    public override void OnScaffolding(int activeSnapPointIndex, int forceID = -1, bool checkHeights = true, DataForDoubleSnap d = null)
    {
        base.OnScaffolding(activeSnapPointIndex, forceID);

        foreach (var item in _changeToTerrainLayerAfterBuild)
        {
            item.layer = 11;
        }
        _buildPlaceToActivate.SetActive(false);
        StartCoroutine(BuildingManagerSetup());
    }

    public override void OnBuildingDestroy()
    {
        if (_immuneToDestroy)
        {
            return;
        }
        // Buildings inside the places are destroyed only while the places are shown, and each
        // direct child of the root must carry a BuildPlace.
        if (_buildPlaceToActivate.activeSelf)
        {
            foreach (Transform item in _buildPlaceToActivate.transform)
            {
                item.GetComponent<BuildPlace>().DestroyBuilding();
            }
        }


        base.OnBuildingDestroy();
    }
    private IEnumerator BuildingManagerSetup()
    {
        // Waits ten frames before reading BuildingManager, which must be on this same GameObject.
        for (int i = 0; i < 10; i++)
        {
            yield return 0;
        }
        BuildingManager bm = GetComponent<BuildingManager>();
        bm.OnBuilt += () =>
        {
            _buildPlaceToActivate.SetActive(true);
        };
    }

    public override string GiveAdditionalInfoForSave()
    {
        // Starts as null, which C# string concatenation treats as empty. Each build place,
        // inactive ones included, writes one segment ended by &: an underscore when nothing is
        // built, otherwise the recipe name, <> and type-specific data. An empty place followed by
        // an AnimalBox holding SaveID 7 with straw level 3 gives _&AnimalBox<>7<>3&, and the
        // electricity section follows.
        string ret = null;
        List<BuildPlace> buildplaces = _buildPlaceToActivate.
            GetComponentsInChildren<BuildPlace>(true).ToList();

        for (int i = 0; i < buildplaces.Count; i++)
        {
            BuildPlace working = buildplaces[i];
            if (working.GetBuildPlace)
            {
                ret += working.GetRec.name;
                ret += "<>";

                List<AIAnimal2_0> animals = DetectAnimalsForSave(working.transform);

                if (working.GetRec.name == "ChickenCoop")
                {
                    List<PlaceToSleep> placesToSleep = working.GetComponentsInChildren<PlaceToSleep>().ToList();

                    foreach (var item in placesToSleep)
                    {
                        var harv = item.GetComponent<HarvestAble>();
                        bool isThere = harv.IsThereObjectsToHarvest();
                        int howMuchToGet = harv.GetHowManyItemsToGet;
                        // Two fields per sleeping place, each followed by ^, so two places give
                        // True^2^False^0^.
                        ret += $"{isThere}^{howMuchToGet}^";
                    }
                    ret += "<>";

                    foreach (AIAnimal2_0 ai in animals)
                    {
                        // Passes when the animal's runtime type is AIChickenV2 or a type
                        // AIChickenV2 derives from.
                        if (ai.GetType().IsAssignableFrom(typeof(AIChickenV2)))
                        {
                            if (ai.CurrentStateType == typeof(SleepState))
                            {
                                if (ai.PlaceToSleep != null)
                                {
                                    //Here we checking with which Posm it sleeps, its ID
                                    int idOfPlace = placesToSleep.FindIndex(x => ai.PlaceToSleep == x);
                                    if (idOfPlace != -1)
                                    {
                                        // Records the sleeping place by its index in placesToSleep
                                        // plus the hen's SaveID, such as 0^15. Hens whose place is
                                        // not in this coop are not written.
                                        ret += $"{idOfPlace}^{ai.SaveID}";
                                        ret += "<>";
                                    }

                                }
                            }
                        }

                    }

                }
                else if (working.GetRec.name == "AnimalBox")
                {
                    AnimalPen ap = working.GetComponentInChildren<AnimalPen>();
                    bool isConnectedWithAnimal = false;
                    foreach (AIAnimal2_0 ai in animals)
                    {
                        if (ai.AnimalPen == ap)
                        {
                            ret += ai.SaveID;
                            isConnectedWithAnimal = true;
                            break;
                        }

                    }
                    // -1 marks a pen with no detected animal linked to it; only the first linked
                    // animal is written.
                    if (!isConnectedWithAnimal)
                    {
                        ret += -1;
                    }

                    ret += "<>";
                    ret += ap.StrawLevel;


                }
                else if (working.GetRec.name == "AnimalBoxMechanised")
                {
                    AnimalPen ap = working.GetComponentInChildren<AnimalPen>();
                    bool isConnectedWithAnimal = false;
                    foreach (AIAnimal2_0 ai in animals)
                    {
                        if (ai.AnimalPen == ap)
                        {
                            ret += ai.SaveID;
                            isConnectedWithAnimal = true;
                            break;
                        }

                    }
                    if (!isConnectedWithAnimal)
                    {
                        ret += -1;
                    }
                    ret += "<>";
                    Milker milk = working.GetComponentInChildren<Milker>();
                    // Without a Milker, the milk field stays empty but its separators are still
                    // written, so the straw level keeps index 3.
                    if (milk)
                    {
                        ret += milk.MilkCollected;
                    }

                    ret += "<>";
                    ret += ap.StrawLevel;

                }
                else if (working.GetRec.name == "MushroomFarm")
                {
                    MushroomFarm mf = working.GetComponentInChildren<MushroomFarm>();
                    ret += $"{mf.GetAmountManure}^{mf.GetTimeToHarvest}";
                }
                else if (working.GetRec.name == "KitchenBox")
                {
                    KitchenExternal k = working.GetComponentInChildren<KitchenExternal>();
                    ret += k.GetSaveData();
                }
            }
            else
            {
                ret += "_";
            }
            ret += "&";
        }

        // Written after the last &, so the loader's split on & leaves it in the final piece, which
        // the build-place loop skips.
        ret += "<Electricity>";
        foreach (var item in GetComponentsInChildren<ElectrycitySetupObject>(true))
        {
            ret += item.GiveAdditionalInfoSave();
            ret += "<EleDiv>";
        }
        return ret;

    }

    private List<AIAnimal2_0> DetectAnimalsForSave(Transform t)
    {
        // Searches a 2-unit sphere centred 1 unit above the given transform, on the Animal layer
        // and including trigger colliders.
        Vector3 center = t.position + Vector3.up * 1.0f;
        LayerMask mask = LayerMask.GetMask("Animal");
        float radius = 2f;
        Collider[] detected = Physics.OverlapSphere(center, radius, mask, QueryTriggerInteraction.Collide);

        List<AIAnimal2_0> ret = new List<AIAnimal2_0>();

        foreach (var c in detected)
        {
            AIAnimal2_0 found = c.GetComponent<AIAnimal2_0>();
            if (found)
            {
                ret.Add(found);
            }
        }
        return ret;

    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
        string[] t = info.Split('&');
        List<PlaceBuildingScriptableObject> PlaceBuildingScriptableObjects = Resources.LoadAll("PlaceBuilding", typeof(PlaceBuildingScriptableObject)).Cast<PlaceBuildingScriptableObject>().ToList(); ;
        List<BuildPlace> buildplaces = _buildPlaceToActivate.GetComponentsInChildren<BuildPlace>(true).ToList();

        // Shown straight away on load, without waiting for the OnBuilt handler used during normal
        // construction.
        _buildPlaceToActivate.SetActive(true);

        // Stops one short of the end because the final piece after the last & is the electricity
        // section. Segment i goes to build place i, so hierarchy order must match the one used
        // when saving.
        for (int i = 0; i < t.Length - 1; i++)
        {
            string[] buildInfo = t[i].Split(new string[] { "<>" }, System.StringSplitOptions.None);

            BuildPlace BP = buildplaces[i];

            if (buildInfo[0] == "_")
            {
                // An empty saved slot clears any building already placed there in the scene.
                if (BP.IsBuiltInScene())
                {
                    BP.DestroyBuilding();
                }
            }
            else
            {
                PlaceBuildingScriptableObject findRec = PlaceBuildingScriptableObjects.Find(x => x.name == buildInfo[0]);
                GameObject prefab = null;
                // PrefabVariantToUse 0 to 3 selects Prefab to Prefab4; any other value falls back
                // to Prefab.
                if (BP.PrefabVariantToUse == 0)
                {
                    prefab = findRec.Prefab;
                }
                else if (BP.PrefabVariantToUse == 1)
                {
                    prefab = findRec.Prefab2;
                }
                else if (BP.PrefabVariantToUse == 2)
                {
                    prefab = findRec.Prefab3;
                }
                else if (BP.PrefabVariantToUse == 3)
                {
                    prefab = findRec.Prefab4;
                }
                else
                {
                    prefab = findRec.Prefab;
                }

                GameObject gg = Instantiate(prefab, BP.transform);
                // Parented to the build place and set to its world position and rotation.
                gg.transform.SetPositionAndRotation(BP.transform.position, BP.transform.rotation);


                BP.PreBuildClear();

                BP.SetBuildingGo = gg;
                BP.SetRec = findRec;
                BP.ObjectToOutline = gg;
                BP.SetBuildPlace = true;

                BP.gameObject.layer = 2;

                BP.OnBuilt();

                List<AIAnimal2_0> animals = DetectAnimalsForSave(gg.transform);

                if (findRec.name == "ChickenCoop")
                {
                    List<PlaceToSleep> listOfPlaces = gg.GetComponentsInChildren<PlaceToSleep>().ToList();
                    string[] dataHarvests = buildInfo[1].Split('^');

                    // For ChickenCoop<>True^2^False^0^<>0^15<>, the harvest field splits into five
                    // pieces, the last one empty because of the trailing ^. The k*2 < Length-1
                    // check restores places 0 and 1 and skips any place without a saved pair.
                    for (int k = 0; k < listOfPlaces.Count; k++)
                    {
                        var harv = listOfPlaces[k].GetComponent<HarvestAble>();
                        if (k * 2 < dataHarvests.Length -1)
                        {
                            harv.SetObjectsHarvest(bool.Parse(dataHarvests[k * 2]));
                            harv.SetNumberOfItemsToCollect(Utils.StringToInt(dataHarvests[k * 2 + 1]));
                        }
                    }

                    // Hen entries start at index 2 and stop before the empty piece left by the
                    // trailing <>. In the example only 0^15 is read, so the animal with SaveID 15
                    // detected near the new coop is forced to sleep at place 0.
                    for (int j = 2; j < buildInfo.Length - 1; j++)
                    {
                        string[] eachHenData = buildInfo[j].Split('^');
                        int idOfPos = Utils.StringToInt(eachHenData[0]);
                        int idOfAnimal = Utils.StringToInt(eachHenData[1]);

                        AIAnimal2_0 ai = animals.Find(x => x.SaveID == idOfAnimal);
                        if (ai != null)
                        {
                            PlaceToSleep ps = listOfPlaces[idOfPos];
                            ai.ForceSleepAtPlace(ps);
                        }

                    }
                }
                else if (findRec.name == "AnimalBox")
                {
                    int idOfAnimal = Utils.StringToInt(buildInfo[1]);
                    AnimalPen ap = BP.GetComponentInChildren<AnimalPen>();
                    ap.SetAnimalID = idOfAnimal;
                    // The straw level is optional: a segment with only an animal ID leaves the
                    // pen's current straw level.
                    if (buildInfo.Length > 2)
                    {
                        ap.StrawLevel = int.Parse(buildInfo[2]);
                    }
                    ap.DelayedPostLoad();
                }
                else if (findRec.name == "AnimalBoxMechanised")
                {
                    int idOfAnimal = Utils.StringToInt(buildInfo[1]);
                    // Field order matches the save: animal ID, milk, then the optional straw level
                    // at index 3.
                    int milkLevel = Utils.StringToInt(buildInfo[2]);
                    AnimalPen ap = BP.GetComponentInChildren<AnimalPen>();
                    ap.SetAnimalID = idOfAnimal;
                    Milker milk = BP.GetComponentInChildren<Milker>();
                    if (milk)
                    {
                        milk.MilkCollected = milkLevel;
                    }
                    if (buildInfo.Length > 3)
                    {
                        ap.StrawLevel = int.Parse(buildInfo[3]);
                    }
                    ap.DelayedPostLoad();

                }
                else if (findRec.name == "MushroomFarm")
                {
                    MushroomFarm mf = BP.GetComponentInChildren<MushroomFarm>();
                    string[] data = buildInfo[1].Split('^');
                    mf.SetDataFromSave(Utils.GetFloat(data[0]), Utils.GetFloat(data[1]));
                }
                else if (findRec.name == "KitchenBox")
                {
                    KitchenExternal k = BP.GetComponentInChildren<KitchenExternal>();
                    k.SetupFromData(buildInfo[1]);
                    k.PostLoad();
                }

                // Door joints are recalculated once the building sits at its final pose.
                foreach (var d in gg.GetComponentsInChildren<Door>())
                {
                    d.RecalculateJoint();
                }

                //Set save ignore for all inside
                foreach (ISaveObject s in gg.GetComponentsInChildren<ISaveObject>())
                {
                    // These objects are recreated from this shed's string on load, so they are
                    // kept out of the separate save.
                    s.IgnoreSave = true;
                }
            }
        }

        // The electricity data is everything after <Electricity>, split on <EleDiv>. The empty
        // piece after the final divider is skipped, and piece i goes to the i-th
        // ElectrycitySetupObject in hierarchy order, inactive ones included.
        string[] splitInfo = info.Split(new string[] { "<Electricity>" }, System.StringSplitOptions.None);

        if (splitInfo.Length > 1 && !string.IsNullOrEmpty(splitInfo[1]))
        {
            string[] electricity = splitInfo[1].Split(new string[] { "<EleDiv>" }, System.StringSplitOptions.None);

            ElectrycitySetupObject[] objects = GetComponentsInChildren<ElectrycitySetupObject>(true);
            for (int i = 0; i < electricity.Length - 1; i++)
            {
                objects[i].ReadAdditionaInfoFromSave(electricity[i]);
            }
        }
        // Calls RefreshMaterialsDelayed on every component of this object and its children that
        // defines it; others are ignored.
        BroadcastMessage("RefreshMaterialsDelayed", SendMessageOptions.DontRequireReceiver);
    }
}
