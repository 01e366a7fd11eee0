/*
 * A spot where a building can be placed. While empty it offers an interaction that opens the
 * building choice activity, and setters hold the placed object and its recipe. Places marked as
 * built in the scene start occupied, with their scene object and forced recipe. Removing the
 * building frees healthy animals around the spot and destroys the object. It then hides this
 * place's separation walls and tells the other occupied places under the same BuildingManager to
 * show theirs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildPlace : MonoBehaviour, IInteractive
{
    [SerializeField] private GameObject[]   m_SeparationWalls;
    [SerializeField] private int            m_iPrefabVariantToUse = 0;   // this sets, which prefab will be used in this place
    [SerializeField] private bool           m_bBuiltInScene = false;          // place is used for imidiate build from editor
    [SerializeField] private GameObject     m_InSceneObject;             // placed instance
    [SerializeField] private PlaceBuildingScriptableObject m_ForcedRec;  // read only, defining how the process will work
                                                                                  // used for scenes where build place is not spawned by script on position
                                                                                  // set rec for this && move built in scene object with script

    private Interaction _chooseBuilding { get; set; }
    private Interaction _destroyBuilding { get; set; }

    private GameObject _buildingGO { get; set; }
    public GameObject SetBuildingGo
    {
        set
        {
            _buildingGO = value;
        }
    }

    public GameObject ObjectToOutline { get; set; }

    public PlaceBuildingScriptableObject GetRec => _placeBuildingRec;
    public PlaceBuildingScriptableObject SetRec
    {
        set
        {
            _placeBuildingRec = value;
        }
    }
    private PlaceBuildingScriptableObject _placeBuildingRec { get; set; }

    private bool _buildInPlace { get; set; }
    public bool GetBuildPlace => _buildInPlace;
    public bool SetBuildPlace
    {
        set
        {
            _buildInPlace = value;
        }
    }

    public int PrefabVariantToUse => m_iPrefabVariantToUse;

    public bool IsBuiltInScene()
    {
        return m_bBuiltInScene;
    }

    void Awake()
    {
        _chooseBuilding = new Interaction("Choose_Building", typeof(ChooseBuildingActivity), gameObject);
        _destroyBuilding = new Interaction("Destroy_building", gameObject, DestroyBuilding);

        // Scene-built places are marked occupied here, so GetInteractions does not offer them the
        // choice interaction.
        if (m_bBuiltInScene)
        {
            SetBuildPlace = true;
            SetBuildingGo = m_InSceneObject;
            ObjectToOutline = m_InSceneObject;
            _placeBuildingRec = m_ForcedRec;
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        // Only an empty place offers the building choice.
        if (!_buildInPlace)
            list.Add(_chooseBuilding);

    }

    public void PreBuildClear()
    {
        // Only scene-built places that still hold an object clear it here.
        if (m_bBuiltInScene && _buildingGO)
        {
            DestroyBuilding();
        }
    }

    public void DestroyBuilding()
    {
        _buildInPlace = false;
        _placeBuildingRec = null;

        // Finds animals in a sphere of radius 2 centred one unit above the place, on the Animal
        // layer, ignoring triggers.
        int GroundMask = LayerMask.GetMask("Animal");
        Collider[] hits = Physics.OverlapSphere(transform.position + Vector3.up * 1.0f, 2.0f, GroundMask, QueryTriggerInteraction.Ignore);

        List<AIAnimal2_0> listOfAi = new List<AIAnimal2_0>();

        foreach (var hit in hits)
        {
            AIAnimal2_0 ai = hit.GetComponent<AIAnimal2_0>();
            if (ai)
                listOfAi.Add(ai);
        }

        foreach (AIAnimal2_0 ai in listOfAi)
        {
            // Only healthy animals are reset; those held in a pen are also released from it and
            // set back to idle.
            if(ai.GetComponent<AnimalHealth>().StateHealth == AnimalHealth.HealthState.Healthy)
            {
                ai.ClearPlaceToSleep();
                ai.ResetAnimal();

                if(ai.AnimalPenState != null)
                {
                    ai.AnimalPenState.FreeAnimal();
                    ai.ChangeToIdle();
                    ai.SetIsAnimalInAnimalPen = false;
                }
                
            }            
        }

        if (_buildingGO)
        {
            // unselect harvestAbles in building so they dont cause crash guids are the same
            HarvestAble[] lHarvesables = _buildingGO.GetComponentsInChildren<HarvestAble>(true);
            foreach (HarvestAble har in lHarvesables)
            {
                har.IsItemFromScene = false;
            }

            // DestroyImmediate removes the object within this call rather than at the end of the
            // frame.
            DestroyImmediate(_buildingGO);
            _buildingGO = null;
        }

        // Runs whether or not an object existed, so the walls are updated on every removal.
        OnDestroyed();
    }

    public void OnBuilt()
    {
        foreach (GameObject wall in m_SeparationWalls)
            wall.SetActive(true);
    }

    public void OnDestroyed()
    {
        foreach (GameObject wall in m_SeparationWalls)
        {
            wall.SetActive(false);
        }

        BuildingManager m = GetComponentInParent<BuildingManager>();
        if(m)
        {
            // tell other separation walls, that this getting destoryed so they get back a box collider to be trigered with
            BuildPlace[] buildPlaces = m.GetComponentsInChildren<BuildPlace>();
            foreach (BuildPlace p in buildPlaces)
            {
                // Only other occupied places show their walls again.
                if (p != this && p._buildInPlace)
                    p.OnBuilt();
            }               
        }
    }
}
