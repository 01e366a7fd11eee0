/*
 * Drives a held shovel: Use only goes ahead when a ray from the centre of the screen, within
 * strike range, hits a terrain collider. OnShovelStrike then works out what the blade hits, in
 * priority order. A nearby vegetation-system object goes to the player's ShovelHoldingBehaviour
 * with a per-prefab strike count. Failing that, a tree, destructible or small tree found in a
 * sphere around the shovel is handed over, and only when neither is found is the ground itself
 * dug, subject to season, plot permission, the strongest terrain layer and nearby foliage.
 * OnEquipped caches the camera, crop manager, audio source and vegetation system used by the other
 * methods, so it must run before them.
 */
using System;
using UnityEngine;
using AwesomeTechnologies;
using System.Collections.Generic;
using AwesomeTechnologies.Vegetation;
using AwesomeTechnologies.VegetationSystem;
using System.Linq;

public class Shovel : Item
{
    [SerializeField]
    private int m_iDirtTextureID;
    [SerializeField]
    private GameObject m_StrikeFX;
    [SerializeField]
    private AudioClip[] m_StrikeSounds;
    /// <summary>
    /// Terrain layer indices that can be dug; the ground is only turned when the strongest splat
    /// layer at the hit point is one of these.
    /// </summary>
    [SerializeField]
    private int[] m_iDiggableTerrainSplatIDs;
    /// <summary>
    /// Length of the camera ray cast by GetStrikePoint, in world units.
    /// </summary>
    [SerializeField]
    private float m_fMaxStrikeRange = 2.5f;
    /// <summary>
    /// Layers searched by CheckGameObjectCollision for trees and destructibles.
    /// </summary>
    [SerializeField]
    private LayerMask m_LayerMask;
    [SerializeField]
    private bool m_bCreateVSMaskOnHit = true;

    /// <summary>
    /// Strike count used for a vegetation prefab whose name has no entry in m_StrikeCounts.
    /// </summary>
    [SerializeField]
	private int m_iDefaultStrikeCount = 4;

    [TooltipAttribute("How many strikes to dig out an object"), SerializeField]
	private List<StrikeCountData> m_StrikeCounts = new List<StrikeCountData>();

    [System.Serializable]
    public class StrikeCountData
    {
        public string m_sPrefabName;
        public int m_iCount = 4;
        
        public StrikeCountData(string sName, int iCount)
        {
            m_sPrefabName = sName;
            m_iCount = iCount;
        }

    }

    private AudioSource m_AS;
    private CropManager m_CropManager;
    private Camera m_Camera;
    /// <summary>
    /// Radius of the sphere around the shovel's position that both the vegetation check and the
    /// game-object check search.
    /// </summary>
    private float _radius = 1.2f;

    private VegetationSystemPro m_VSP;

    public List<AudioClip> _audioClips = new List<AudioClip>();

    private AudioSource _audioSource;
    private ShovelHoldingBehaviour _shovelHoldingBehaviour;

    public override Type ItemHoldingBehaviourType => typeof(ShovelHoldingBehaviour);

    public override void OnEquipped()
    {
        base.OnEquipped();

        m_CropManager = CropManager.GetInstance();
        m_Camera = CameraController.Instance.GetComponent<Camera>();
        m_AS = GetComponentInChildren<AudioSource>();
        m_VSP = FindObjectOfType<VegetationSystemPro>();
    }

    public override void Use()
    {
        Vector3 vStrikePoint = Vector3.zero;
        Terrain terrain = null;
        // Refuses with a spoken line, without calling base.Use, when nothing on the terrain mask
        // is in reach or the closest hit has no Terrain component.
        if (!GetStrikePoint(out vStrikePoint, out terrain))
        {
            Player.Instance.SpeakAbility.Speak("Hoe_CannotHere");
            return;
        }

        if (terrain == null)
        {
            Player.Instance.SpeakAbility.Speak("Hoe_CannotHere");
            return;
        }

        base.Use();
    }

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();
        GUIKnowledgeBase.Instance.TryToShowTopic("Shovel");
    }

    public void OnShovelStrike()
    {
        // vsInfoCheck
        VegetationItemInstanceInfo  VSInfo;

        // Vegetation-system objects take priority: a hit here plays a sound and returns before any
        // collider or ground check.
        CheckForVegeStudioObject(out VSInfo);
        if (VSInfo != null)
        {
            this._shovelHoldingBehaviour = Player.Instance.GetComponent<ShovelHoldingBehaviour>();

            if (_shovelHoldingBehaviour)
            {
                // The prefab name selects the strike count; a prefab with no m_StrikeCounts entry
                // gets m_iDefaultStrikeCount, 4 unless set otherwise in the inspector.
                var prefab = m_VSP.GetVegetationItemInfo(VSInfo.VegetationItemID).VegetationPrefab;
                this._shovelHoldingBehaviour.OnVegeStudioObjectStruck(VSInfo, GetStrikeCountForPrefab(prefab.name));
            }
            
            m_AS.PlayOneShot(m_StrikeSounds[UnityEngine.Random.Range(0, m_StrikeSounds.Length)]);
            ShouldUseDamage = true;
            return;
        }

        // Second priority: a tree, destructible or small tree near the shovel.
        GameObject colliderCheck = CheckGameObjectCollision();
        if (colliderCheck != null)
        {
            _shovelHoldingBehaviour = Player.Instance.GetComponent<ShovelHoldingBehaviour>();
            
            if(_shovelHoldingBehaviour){
                _shovelHoldingBehaviour.OnGameObjectStruck(colliderCheck);
            }

            m_AS.PlayOneShot(m_StrikeSounds[UnityEngine.Random.Range(0, m_StrikeSounds.Length)]);
            ShouldUseDamage = true;
            return;
        }

        // Only reached when neither check found anything, so the ground under the crosshair is
        // struck.
        Vector3 vHit = Vector3.zero;
        Terrain hitTerrain = null;
        if (GetStrikePoint(out vHit, out hitTerrain))
        {
            if (hitTerrain != null)
            {
                if (IsGroundPlowable()) //밭일때
                {
                    // Set before the permission check, so it stays set even when plowing is
                    // refused just below.
                    ShouldUseDamage = true;

                    // Peasant taxes check
                    if (!PlotAreaManager.Instance.CanPlowAt(vHit))
                    {
                        Player.Instance.SpeakAbility.Speak("Permissions_CantPlowHere");
                        return;
                    }

                    // Converts the world hit point to alphamap coordinates; once floored, they
                    // pick the single splat-map sample read below.
                    Vector3 vHitTerrainCoordinate = Utils.ConvertToSplatMapCoordinate(ref vHit, ref hitTerrain);
                    int x1 = Mathf.FloorToInt(vHitTerrainCoordinate.x);
                    int y1 = Mathf.FloorToInt(vHitTerrainCoordinate.z);

                    float[,,] fSplatMapInfo = hitTerrain.terrainData.GetAlphamaps(x1, y1, 1, 1);
                    // For a 1x1 sample, the array's total length equals the number of terrain
                    // layers.
                    int layerCount = fSplatMapInfo.Length;
                    float currentAlphaValue = 0;
                    int currentLayer = -1;
                    // Picks the layer with the highest weight; the strict > keeps the earlier
                    // layer on ties, and if every weight is 0, currentLayer stays -1 and matches
                    // no non-negative ID. Weights 0.2, 0.7, 0.1 give layer 1.
                    for (int i = 0; i < layerCount; i++)
                    {
                        if (fSplatMapInfo[0, 0, i] > currentAlphaValue)
                        {
                            currentAlphaValue = fSplatMapInfo[0, 0, i];
                            currentLayer = i;
                        }
                    }

                    if (m_iDiggableTerrainSplatIDs.Contains(currentLayer))
                    {
                        CropCell cell = m_CropManager.GetCellAt(vHit);
                        if (cell != null && cell.IsAutoGenerated())
                        {
                            Player.Instance.SpeakAbility.Speak("Hoe_TooMuchFoilage");
                            return;
                        }

                        if (m_VSP != null)
                        {
                            List<Vector3> vSPoss = new List<Vector3>();
                            // Any vegetation instance found within 1.3 crop-cell sizes of the hit
                            // also blocks digging.
                            m_VSP.GetInstancesInRange(vHit, 1.3f * CropCell.ms_fSize, MyItemHolder.transform.forward, 180, ref vSPoss);
                            if (vSPoss.Count > 0)
                            {
                                Player.Instance.SpeakAbility.Speak("Hoe_TooMuchFoilage");
                                return;
                            }
                        }

                        // The crop manager records the shoveled point first, then the alphamap
                        // texel is painted with the dirt layer, then crops and plants at the point
                        // are removed.
                        m_CropManager.OnPointShoveled(vHit);

                        TerrainManager.Instance.PaintTerrain(hitTerrain, x1, y1, m_iDirtTextureID, false);

                        m_CropManager.DestroyCropsAndPlants(vHit);
                    }
                }
                else
                {
                    // Outside plowing time the strike still removes crops and plants at the point,
                    // but paints nothing.
                    m_CropManager.DestroyCropsAndPlants(vHit);
                }
            }

            // The strike effect spawns only in plowing time, at a random yaw; otherwise the player
            // may complain about hard ground.
            if (IsGroundPlowable())
            {
                GameObject strikeFx = Instantiate(m_StrikeFX);
                strikeFx.transform.position = vHit;
                strikeFx.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0f, 360f), Space.World);
            }
            else
            {
                if (Utils.Chance(50)) // 50 percent chance
                {
                    Player.Instance.SpeakAbility.Speak("Hoe_GroundTooHard");
                }
            }

            // Plays for any ground hit that gets this far, including a non-diggable layer; the
            // permission and foliage returns above skip it, and a ray miss plays nothing.
            m_AS.PlayOneShot(m_StrikeSounds[UnityEngine.Random.Range(0, m_StrikeSounds.Length)]);
        }
    }

    /// <summary>
    /// Casts from the screen centre so the strike follows the crosshair, and takes the closest of
    /// all hits on the terrain mask. terrain is null while the result is still true when that
    /// collider has no Terrain component.
    /// </summary>
    private bool GetStrikePoint(out Vector3 vPoint, out Terrain terrain)
    {
        Vector3 vStartPos = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        RaycastHit[] raycastHits = Physics.RaycastAll(m_Camera.ScreenPointToRay(vStartPos), m_fMaxStrikeRange, Utils.ms_iLayerMask_Terrain);
        if (raycastHits.Length != 0)
        {
            RaycastHit closestRaycastHit = Utils.GetClosestRaycastHit(ref raycastHits);
            vPoint = closestRaycastHit.point;
            terrain = closestRaycastHit.collider.GetComponent<Terrain>();
            return true;
        }
        else
        {
            vPoint = Vector3.zero;
            terrain = null;
            return false;
        }
    }

    /// <summary>
    /// Plowing depends on the current time period, not on the location.
    /// </summary>
    private bool IsGroundPlowable()
    {
        return TimeController.Instance.CurrentTimePeriod.IsPlowingPossible;
    }

    /// <summary>
    /// Finds a vegetation instance on the choppable layer around the shovel. The search stops at
    /// the first instance that is not of type Objects or LargeObjects and reports null for it, so
    /// only those two types are struck; otherwise the first struck instance found is reported.
    /// </summary>
    void CheckForVegeStudioObject(out VegetationItemInstanceInfo vsInfo)
    {
        Collider[] inSphere = Physics.OverlapSphere(transform.position, _radius, 
            Utils.ms_iLayerMask_Choppable, QueryTriggerInteraction.Collide);
        vsInfo = null;
        
        foreach (var hitCollider in inSphere)
        {
            var hitObject = hitCollider.gameObject;

            vsInfo = hitObject.GetComponentInParent<VegetationItemInstanceInfo>();

            if (vsInfo == null)
            {
                vsInfo = hitObject.GetComponent<VegetationItemInstanceInfo>();
            }
            
            if (vsInfo != null && vsInfo.VegetationType != VegetationType.Objects &&
                     vsInfo.VegetationType != VegetationType.LargeObjects)
            {
                vsInfo = null;
                return;
            }

            if (vsInfo != null)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Tests each collider in the sphere, in turn, for a TreeCutDown not in End state, a
    /// HandPlacedDestructible not yet destroyed, or a VeryVeryVerySmallTree, on the collider or a
    /// parent. The first match wins, and null means none was found.
    /// </summary>
    GameObject CheckGameObjectCollision()
    {
        Collider[] inSphere = Physics.OverlapSphere(transform.position, _radius, 
            (int)m_LayerMask, QueryTriggerInteraction.Collide);

        foreach (var hitCollider in inSphere)
        {

            var tree = hitCollider.GetComponent<TreeCutDown>();

            if (tree == null)
            {
                tree = hitCollider.GetComponentInParent<TreeCutDown>();
            }

            if (tree && tree.TreeState != TreeCutDown.StateOfTree.End)
            {
                return tree.gameObject;
            }
            
            var hprad = hitCollider.GetComponent<HandPlacedDestructible>();
            
            if (hprad == null)
            {
                hprad = hitCollider.GetComponentInParent<HandPlacedDestructible>();
            }
            
            if(hprad != null && hprad.WasDestroyed == false){
                return hprad.gameObject;
            }

            var vvvst = hitCollider.GetComponent<VeryVeryVerySmallTree>();

            if (vvvst == null)
            {
                vvvst = hitCollider.GetComponentInParent<VeryVeryVerySmallTree>();
            }

            if (vvvst != null)
            {
                return vvvst.gameObject;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Returns the count of the first entry whose name matches exactly, so any later duplicates are
    /// ignored.
    /// </summary>
    int GetStrikeCountForPrefab(string sPrefabName)
	{
		foreach( StrikeCountData data in m_StrikeCounts )
		{
			if(data.m_sPrefabName == sPrefabName)
			{
				return data.m_iCount;
			}
		}
		return m_iDefaultStrikeCount;
	}
}
