/*
 * Completes the quest when any repaired building found under the BuildingAdministrator matches one
 * of the listed prefabs. Each built-building event rescans every manager, not just the new
 * building.
 */
using UnityEngine;

using UnityEngine.UI;



public class QuestBuildingAny : Quest

{

    [Header("Build any of those to complete")]

    [SerializeField]

    private GameObject[] m_BuildingPrefabs;



    public override void OnBuildingBuilt(GameObject building)

    {

        base.OnBuildingBuilt(building);

        CheckForCompletion();

    }



    void CheckForCompletion()

    {

        BuildingManager[] managers = BuildingAdministrator.Instance.GetComponentsInChildren<BuildingManager>();



        foreach (BuildingManager bm in managers)

        {

            if (bm.Repaired)

            {

                // Instantiated objects get a "(Clone)" suffix, and stripping it lets the name
                // equal the prefab's name, so "Mill(Clone)" becomes "Mill".
                string bmname = bm.name.Replace("(Clone)", "");



                foreach (GameObject go in m_BuildingPrefabs)

                {

                    if (go.name == bmname)

                    {

                        SetCompleted(true);

                    }

                }

            }

        }

    }

}
