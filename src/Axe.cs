/*
 * Turns an axe swing into effects on whatever is near the blade or under the camera's aim.
 * OnEquipped must have run first, since it caches the vegetation system and creates the damage
 * dealer the swing uses. OnAxeChop then works in order. CheckCollision damages AI within _radius
 * and handles branches, connection trees, planter trees and cut-down trees among the hit
 * colliders. Next, a nearby Vegetation Studio tree is either replaced by a choppable prefab or
 * masked out for firewood, unless plot permissions forbid it. Last, an aimed WoodworkItem or
 * destroyable FurnishingItem is struck. ChopDirection lets callers reject swings whose alignment
 * does not suit the target, while Auto accepts every target.
 */
using AwesomeTechnologies.Vegetation;
using AwesomeTechnologies.VegetationSystem;
using System;
using UnityEngine;
using DamageType = AIHealth.Mode;

public class Axe : Item
{   
    [SerializeField]
    AudioClip[] _soundsPositive;
    [SerializeField]
    AudioClip[] _soundsNegative;
    [SerializeField]
    Transform _blade;
    [SerializeField]
    AudioSource _audioSource;

    [SerializeField]
    private float m_fStrikeDamage = 2f;

	[SerializeField] private ParticleSystem m_psHitChopsFX;
    [SerializeField] private LayerMask m_iLayerMask;
    [SerializeField] private GameObject m_FleshHitFX;

    AwesomeTechnologies.VegetationSystem.VegetationSystemPro m_VSP;
    private SpeakAbility m_SA;
    private AxeHoldingBehaviour _axeHoldingBehaviour;

    /// <summary>
    /// Created once on first equip and bound to this transform, so damage is measured around the
    /// axe itself.
    /// </summary>
    DamageDealerToAI _damageDealer { get; set; }
    /// <summary>
    /// Shared by the damage dealer and the vegetation search: both look 1.2 units around the axe.
    /// </summary>
    float _radius = 1.2f;

    public override System.Type ItemHoldingBehaviourType
    {
        get
        {
            return typeof(AxeHoldingBehaviour);
        }
    }

    public override void OnEquipped()
    {
        base.OnEquipped();
        m_VSP = EnviroManager.Instance.GetVegetationSystemPro();
        m_SA = Player.Instance.GetComponent<SpeakAbility>();
        GUIKnowledgeBase.Instance.TryToShowTopic("WoodChopping");
        if (_damageDealer == null)
        {
            // The cast truncates the damage, so 2.5 would deal 2; later changes to m_fStrikeDamage
            // or _radius do not reach an existing dealer.
            _damageDealer = new DamageDealerToAI(base.transform, _radius, (int)m_fStrikeDamage, DamageType.AxeWeapon, ~0, 100f);
        }
    }


	#region EventCallbacks
	// This is called from the animation event in axe holding anim (h_Axe_chopWood_1_steel).
	public void OnAxeChopAnim()
	{
		// Animation-driven chops always play effects and accept any alignment.
		this.OnAxeChop(true);
	}

	// This is called as an interaction when you choose the firewood chopppblev tree.
	public void OnAxeChop(bool bFX = true, ChopDirection chopDir = ChopDirection.Auto)
    {
        // Runs before the permission check, so creatures and branches are hit even where trees may
        // not be chopped.
        CheckCollision(bFX, chopDir);

        VegetationItemInstanceInfo vsInfo = null;
        this.CheckForVegeStudioObject(out vsInfo);

        // If we hit a tree, but we cannot chop trees at this location.
        if (vsInfo != null)
        {
            // Returning here also skips the woodwork and furnishing checks below.
            if (!PlotAreaManager.Instance.CanChopTreesAt(this.transform.position))
            {
                Player.Instance.SpeakAbility.Speak("Permissions_CantChopTreesHere");
                return;
            }
        }

        if (vsInfo != null)
        {
            VegetationItemInfoPro vegetationItemInfo = m_VSP.GetVegetationItemInfo(vsInfo.VegetationItemID);
            
            GameObject vsPrefab = vegetationItemInfo.VegetationPrefab;
            // Null means the tree has no choppable model and yields firewood directly instead.
            GameObject chopPrefab = ChooseChoppablePrefab(vsPrefab);

            if (chopPrefab != null)
            {
                // A vertical swing at a tree that has a choppable prefab only complains, and the
                // tree stays in place.
                if (chopDir == ChopDirection.Vertical)
                {
                    Player.Instance.SpeakAbility.TryToComplain("Chainsaw_WrongAlignment");
                }
                else
                {
                    // The instance is masked, and its choppable copy is spawned with exactly the
                    // same position, rotation and scale.
                    MaskOutVSItem(vsInfo);
                    SpawnChoppablePrefab((vsInfo.Position, vsInfo.Rotation, vsInfo.Scale), chopPrefab);
                    ShouldUseDamage = true;
                }
            }
            else
            {
                MaskOutVSItem(vsInfo);
                //Default firewood chopping
                int numToSpawn = UnityEngine.Random.Range(7, 11);
                ItemData id = SaveFileManager.Instance.GetItemDataByString("FirewoodBranch");
                Player.Instance.Inventory.AddItemsToInventory(id, numToSpawn);
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(id.Icon, numToSpawn, true);
                if (bFX)
                {
                    PlayRandomPositiveSound();
                    PlayChopFX();
                }

                ShouldUseDamage = true;
            }
        }

        // Both run for every chop that got past the permission check, after any tree handling.
        CheckForWoodworkItem(bFX, chopDir);
        CheckForDestructibles(bFX);
    }

    private void CheckForVegeStudioObject(out VegetationItemInstanceInfo vsInfo)
    {
        // Only colliders on the choppable layers are found, and trigger colliders are included.
        Collider[] hitColliders = Physics.OverlapSphere(this.transform.position, _radius, Utils.ms_iLayerMask_Choppable, QueryTriggerInteraction.Collide);
        vsInfo = null;
        foreach (var collider in hitColliders)
        {
            GameObject go = collider.gameObject;
            // A non-tree vegetation hit before a tree cancels the search; the first tree found is struck.
            vsInfo = go.GetComponentInParent<VegetationItemInstanceInfo>();
            // The parent lookup comes first, then the collider's own object; colliders without the
            // component leave vsInfo null and the loop moves on.
            if (vsInfo == null)
            {
                vsInfo = go.GetComponent<VegetationItemInstanceInfo>();
            }
            if (vsInfo != null && vsInfo.VegetationType != AwesomeTechnologies.VegetationSystem.VegetationType.Tree)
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

    #endregion

    
    #region Check Collision
    private void CheckCollision(bool bFX, ChopDirection chopDir)
    {
        Collider[] hitColliders = null;
        // hitColliders is used below even when nothing was damaged, so DealDamageToAI must always fill
        // it.
        if (_damageDealer.DealDamageToAI(out hitColliders, true))
        {
            // Spawned at the blade when any AI took damage, and removed after 4 seconds.
            GameObject fx = GameObject.Instantiate<GameObject>(m_FleshHitFX);
            fx.transform.position = _blade.position;
            fx.transform.SetParent(DynamicsHolder.Instance.transform, true);
            AutoDestruct ad = fx.AddComponent<AutoDestruct>();
            ad.SetLifetime(4f);

            if (bFX)
            {
                PlayRandomPositiveSound();
            }
        }

        // Branch, connection tree and planter tree hits end the method, but a TreeCutDown hit does
        // not, so later colliders in the same swing are still processed.
        foreach (Collider objectCollider in hitColliders)
        {
            BranchOnTree branchOnTree = objectCollider.GetComponent<BranchOnTree>();
            // Only active, enabled branches count; deactivating the collider object afterwards
            // stops the same branch from being collected twice.
            if (branchOnTree && branchOnTree.enabled && branchOnTree.gameObject.activeSelf)
            {
                branchOnTree.PutBranchesIntoInventory();
                objectCollider.gameObject.SetActive(false);
                if (bFX)
                {
                    PlayRandomPositiveSound();
                }

                ShouldUseDamage = true;
                return;
            }

            ConnectionTree connectionTree = objectCollider.GetComponent<ConnectionTree>();
            if (connectionTree)
            {
                // A horizontal swing only complains, then falls through to the checks below for
                // the same collider.
                if (chopDir == ChopDirection.Horizontal)
                {
                    Player.Instance.SpeakAbility.TryToComplain("Chainsaw_WrongAlignment");
                }
                else
                {
                    connectionTree.ChopPart(_blade.position);
                    if (bFX)
                    {
                        PlayRandomPositiveSound();
                    }

                    ShouldUseDamage = true;
                    return;
                }
            }

            // A collider tagged PlanterSmallTree gives 2 branches unless it carries
            // VeryVeryVerySmallTree; its parent must hold AppletreeGrowing, which is then told to
            // remove the tree.
            if ((objectCollider.tag == "PlanterSmallTree") && !objectCollider.GetComponent<VeryVeryVerySmallTree>())
            {
                AppletreeGrowing appleTree = objectCollider.transform.parent.GetComponent<AppletreeGrowing>();
                int numToSpawn = 2;
                ItemData id = SaveFileManager.Instance.GetItemDataByString("FirewoodBranch");
                Player.Instance.Inventory.AddItemsToInventory(id, numToSpawn);
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems( id.Icon, numToSpawn, true);
                if (bFX)
                {
                    PlayRandomPositiveSound();
                    PlayChopFX();
                }

                ShouldUseDamage = true;
                appleTree.OnDestroyRotten();
                return;
            }

          
           
            TreeCutDown treeCutDown = objectCollider.GetComponent<TreeCutDown>();
            if (treeCutDown)
            {
                if (chopDir == ChopDirection.Vertical)
                {
                    Player.Instance.SpeakAbility.TryToComplain("Chainsaw_WrongAlignment");
                }
                else
                {
                    treeCutDown.Chop(_blade.position);
                    if (bFX)
                    {
                        PlayRandomPositiveSound();
                    }

                    ShouldUseDamage = true;
                }
            }

            // Checked for every collider the loop reaches, whether or not something was chopped,
            // so a hint can be spoken for objects the axe cannot cut.
            AxeChopExplainer acc = objectCollider.GetComponent<AxeChopExplainer>();
            if (acc)
            {
                Player.Instance.SpeakAbility.Speak(acc.GetCommentID());
            }
        }
    }
    void CheckForWoodworkItem(bool bFX, ChopDirection chopDir)
    {
        // Uses the camera's aim rather than the blade's overlap sphere.
        if (CameraController.Instance.AimedAt)
        {
            WoodworkItem wi = CameraController.Instance.AimedAt.GetComponent<WoodworkItem>();
            if (wi == null)
            {
                // Falls back to a parent so hits on child colliders still reach the item.
                wi = CameraController.Instance.AimedAt.GetComponentInParent<WoodworkItem>();
            }
            if (wi != null)
            {
                if (chopDir == ChopDirection.Horizontal)
                {
                    Player.Instance.SpeakAbility.TryToComplain("Chainsaw_WrongAlignment");
                }
                else
                {
                    wi.OnStruckWithItem(this);

                    if (bFX)
                    {
                        PlayRandomPositiveSound();
                        PlayChopFX();
                    }

                    ShouldUseDamage = true;
                }
            }
        }
    }
    void CheckForDestructibles(bool bFX)
	{
        // Requires the PimpMyCottage DLC; furnishings are matched on the aimed object or one of
        // its parents.
        if ((bool)CameraController.Instance.AimedAt && DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_1_PimpMyCottage))
        {
            FurnishingItem wi = CameraController.Instance.AimedAt.GetComponent<FurnishingItem>();
            if (wi == null)
                wi = CameraController.Instance.AimedAt.GetComponentInParent<FurnishingItem>();
            if (wi != null)
            {
                if (wi.CanBeDestroyed)
                {
                    // Looked up on the player at each strike and handed the struck furnishing.
                    _axeHoldingBehaviour = Player.Instance.GetComponent<AxeHoldingBehaviour>();
                    if (_axeHoldingBehaviour)
                    {
                        _axeHoldingBehaviour.OnGameObjectStruck(wi.gameObject);
                    }

                    if (bFX)
                    {
                        PlayRandomPositiveSound();
                        PlayChopFX();
                    }
                }
            }
        }
    }
    #endregion
    #region Masking

    private void MaskOutVSItem(VegetationItemInstanceInfo vsInfo)
    {
        VegeStudioHelper.Instance.AddMask(vsInfo);
    }
    #endregion Masking
    #region Spawning

    private GameObject SpawnChoppablePrefab((Vector3 position, Quaternion rotation, Vector3 scale) posRotScaleInfo, GameObject chopPrefab)
    {
        // Spawn our custom 3D axe choppable go.
        GameObject go = GameObject.Instantiate(chopPrefab, posRotScaleInfo.position, posRotScaleInfo.rotation);
        // Keeps the prefab's name instead of the "(Clone)" suffix Unity adds.
        go.name = chopPrefab.name;
        go.transform.localScale = posRotScaleInfo.scale;
        go.transform.SetParent(DynamicsHolder.Instance.transform, true);

        return go;
    }

    private GameObject ChooseChoppablePrefab(GameObject vsPrefab)
    {
        // find the matching choppable prefab among the tree prefabs
        string sName = vsPrefab.name + "_choppable";
        // E.g. a vegetation prefab named Oak looks for Oak_choppable in the Tree list loaded from
        // Resources; the result is null when there is no match.
        GameObject chopPrefab = Resources.Load<PrefabsLoadByCategory>("PrefabsSaveLoad/Tree").ListOfPrefabs.Find(x => x.name == sName);
        return chopPrefab;
    }
    #endregion
    public void PlayRandomPositiveSound()
    {
        // The integer Range excludes the length, so every clip can be chosen as long as the array
        // is not empty; pitch varies from 0.8 to 1.2.
        int index = UnityEngine.Random.Range(0, _soundsPositive.Length);
        float pitchVariety = UnityEngine.Random.Range(0.8f, 1.2f);
        _audioSource.clip = _soundsPositive[index];
        _audioSource.pitch = pitchVariety;
        // Both sound methods use the one AudioSource, so a new sound replaces one still playing.
        _audioSource.Play();
    }

    public void PlayRandomNegativeSound()
    {
        int index = UnityEngine.Random.Range(0, _soundsNegative.Length);
        float pitchVariety = UnityEngine.Random.Range(0.8f, 1.2f);
        _audioSource.clip = _soundsNegative[index];
        _audioSource.pitch = pitchVariety;
        _audioSource.Play();
    }

    private void PlayChopFX()
    {
		// Turns the particle system to face world up before each burst.
		m_psHitChopsFX.transform.LookAt(m_psHitChopsFX.transform.position + Vector3.up);
        m_psHitChopsFX.Play();
    }

    public enum ChopDirection
    {
        Auto,
        Horizontal,
        Vertical
    }
}
