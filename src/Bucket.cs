using System;
using System.Collections.Generic;
using UnityEngine;

public class Bucket : Item
{
    
    [Header("CropManager cell grid highlighting")]
    [SerializeField] private float m_fCellAngle = 30.0f;
    [SerializeField] private float m_fCellRange = 6.0f;

    [SerializeField] private bool _visualizeWater;
    [SerializeField] private Transform m_tContentsParent;
    /// <summary>
    /// _MAX means no content type has been chosen yet, so the first FillWith of any type goes down
    /// the fresh-load path.
    /// </summary>
    private Fluid.Type m_ContentType = Fluid.Type._MAX;
    [SerializeField] private Transform m_tContentsParentEmpty;
    private ParticleSystem m_ContentsParticleSystem;
    private GameObject m_FluidPrefab;

    private int _fluidCount = 20;
    private float _fluidAngularSpread = 20.0f;
    private float _fluidLaunchForceMul = 0.8f;

    private Vector3 m_vLocalEmptyPos = Vector3.zero;
    private Vector3 m_vSplashDir = Vector3.forward;

    private CropManager m_CropManager;

    private GameObject m_Contents;

    #region INITIALIZATION
    
	private void Start ()
    {
        // The offset from the full contents position to the empty one is what RefreshContents
        // lerps toward as Fill drops.
        m_vLocalEmptyPos = m_tContentsParentEmpty.localPosition - m_tContentsParent.localPosition;
    }

    public override void Tick()
    {
        if (IsEquipped())
        {
            base.Tick();
            if (HasContents())
            {
                // The splash follows the camera's forward, not the bucket's, so both the particles
                // and the cell markers point where the player is looking.
                m_vSplashDir = CameraController.Instance.transform.forward;
                m_ContentsParticleSystem.transform.rotation = Quaternion.LookRotation(m_vSplashDir, Vector3.up);

                // Only ash, compost and manure mark crop cells. Any other content clears the
                // markers every tick so that none linger.
                if (m_ContentType == Fluid.Type.Ash ||
                    m_ContentType == Fluid.Type.Compost ||
                    m_ContentType == Fluid.Type.Manure)
                {
                    m_CropManager.SetCellAreaMarkers(Player.Instance.transform.position, m_vSplashDir, m_fCellRange, m_fCellAngle);
                }
                else
                {
                    m_CropManager.ClearCellAreaMarkers();
                }
            }
            else
            {
                m_CropManager.ClearCellAreaMarkers();
            }
        }
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();

        // Markers are drawn only while equipped, so only an equipped bucket has any to clear. The
        // null check covers the crop manager going away first during teardown.
        if (CurrentItemState == ItemState.EQUIPPED)
        {
            if (CropManager.GetInstance() != null)
            {
                CropManager.GetInstance().ClearCellAreaMarkers();
            }
        }
    }
    
    #endregion

    #region INTERACTIONS

    public override void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Equip", typeof(EquippingActivity), gameObject));
    }

    #endregion


    #region UPDATE ITEM STATE RELATED

    public override void OnEquipped()
    {
        base.OnEquipped();

        // The crop manager is only fetched here, so Tick, the drop and store hooks and SplashWater
        // depend on the bucket having been equipped once.
        m_CropManager = CropManager.GetInstance();
    }

    public override Type ItemHoldingBehaviourType { get { return typeof(BucketHoldingBehaviour); } }

    public Transform ContentsParent
    {
        get { return m_tContentsParent; }
    }
    
    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        
        if (m_CropManager != null)
        {
            m_CropManager.ClearCellAreaMarkers();
        }
    }

    protected override void InitializeStored()
    {
        base.InitializeStored();

        if (m_CropManager != null)
        {
            m_CropManager.ClearCellAreaMarkers();
        }
    }

    #endregion


    /// <summary>
    /// Call this to use the value of Content.
    /// </summary>
	public override void Use()
    {
        // An empty bucket ignores Use entirely, so the base use logic never runs without contents.
        if (HasContents())
        {
            base.Use();
        }
    }

    private void SplashWater()
    {
        if (HasContents() == false)
        {
            Debug.Log("There is no contents in " + name);
            return;
        }

        m_ContentsParticleSystem.Play();

        // Launch fluid!
        for (int i = 0; i < _fluidCount; ++i)
        {
            // The upward bias of 0.3 lifts each drop into an arc. The result is normalized only
            // when passed to Launch.
            Vector3 fluidLaunchDir = m_vSplashDir + Vector3.up * 0.3f;
            // Add angular spread.
            Utils.RandomRotateVector(ref fluidLaunchDir, transform.up, _fluidAngularSpread);

            // Create new instance
            GameObject fluidGO = GameObject.Instantiate  (m_FluidPrefab);
            fluidGO.name = m_FluidPrefab.name;
            // Slightly bring back launch position for visual clarity; this moves origin closer to Player.
            fluidGO.transform.position = transform.position;
            // The spawn point sits half a unit back along the launch direction, so drops start
            // nearer the player.
            fluidGO.transform.position -= fluidLaunchDir * 0.5f;

            // Let the script handle management of the object!
            Fluid drop = fluidGO.GetComponent<Fluid>();
            drop.Launch(fluidLaunchDir.normalized, _fluidLaunchForceMul);
            drop.Show(_visualizeWater);
        }

        // Notify Fertilizable items residing on fluid's cell area.
        if (m_ContentType == Fluid.Type.Ash ||
            m_ContentType == Fluid.Type.Compost ||
            m_ContentType == Fluid.Type.Manure)
        {
            // The crop manager is told before the markers are cleared, because it acts on the cell
            // area that is currently marked.
            m_CropManager.OnFluidMarkedCellArea(m_ContentType);
        }
        m_CropManager.ClearCellAreaMarkers();
        
        Empty();
    }

    public bool FillWith(Fluid.Type contentType)
    {
        // Refilling with the same type only resets Fill. This also holds when the bucket is empty
        // but still has that type's prefabs loaded, so nothing is reloaded.
        if (m_ContentType == contentType)
        {
            Fill = 1;
            RefreshContents();
            
            return true;
        }

        // We don't have any contents, OR we have different contents
        if (HasContents() == true)
        {
            return false;
        }

        // Make sure we don't have lingering data in case logic changes
        Clear();
        
        m_ContentType = contentType;
        
        // Prefab paths are built from the enum name, so each Fluid.Type needs matching Fluid,
        // BucketContents_ and SplashFX_ resources.
        m_FluidPrefab = (GameObject)Resources.Load("Physics/Fluid" + contentType);

        // Load Contents prefab
        GameObject newPrefab = (GameObject)Resources.Load("Various/Bucket/BucketContents_" + contentType);
        m_Contents = GameObject.Instantiate(newPrefab);
        m_Contents.name = newPrefab.name;
        m_Contents.transform.SetParent(m_tContentsParent);
        // Make sure we are positioned correctly inside bucket
        m_Contents.transform.localPosition = Vector3.zero;
        // RefreshContents rescales relative to Vector3.one, so the scale must start at one,
        // whatever the prefab was saved with.
        m_Contents.transform.localScale = Vector3.one; // InitializeBucketContents() modifies local scale, so initialize from beginning.
        // Load Splashing particle system
        newPrefab = (GameObject)Resources.Load("Various/Bucket/SplashFX_" + contentType);
        GameObject ps = GameObject.Instantiate(newPrefab);
        m_ContentsParticleSystem = ps.GetComponent<ParticleSystem>();
        m_ContentsParticleSystem.name = "BucketContests";
        m_ContentsParticleSystem.transform.SetParent(m_tContentsParent);
        m_ContentsParticleSystem.transform.localPosition = m_Contents.transform.localEulerAngles = Vector3.zero;
        m_ContentsParticleSystem.transform.localScale = Vector3.one;

        Fill = 1;

        RefreshContents();
        
        return true;
    }

    /// <summary>
    /// Called to empty this bucket, disregarding any contents of it.
    /// Use this instead of directly calling Clear() or something like that.
    /// </summary>
    public void OnEmptied()
    {
        Fill = 0;
        
        RefreshContents();
    }

    /// <summary>
    /// Called by Player when he uses all the fluid inside container.
    /// </summary>
    public void Empty()
    {
        Fill = 0;
        
        RefreshContents();
    }
    
    public void DecreaseContents(float fD)
    {
        // Fill is clamped to 0..1. For example, 0.3 - 0.5 gives 0, which hides the contents model
        // without refreshing the UI stats.
        Fill = Mathf.Clamp01(Fill - fD);

        if (Fill <= 0)
        {
            m_Contents.SetActive(false);
        }
        else
        {
            RefreshContents();
        }
    }

    private void Clear()
    {
        // Contents children
	    m_FluidPrefab = null;
        if (m_Contents != null)
        {
            Destroy(m_Contents);
            m_Contents = null;
        }
        if (m_ContentsParticleSystem != null)
        {
            // Deatch from children, so split particles can survive
            m_ContentsParticleSystem.gameObject.AddComponent<AutoDestruct>().SetLifetime(7f);
            m_ContentsParticleSystem.transform.parent = null;
            m_ContentsParticleSystem = null;
        }
        Fill = 0;
    }

    private void RefreshContents()
    {
        // Modify our contents model.
        if (m_Contents)
        {
            // At Fill 1 the contents sit at the full position with unit scale. At Fill 0.25 they
            // are three quarters of the way to the empty position and scale.
            m_Contents.transform.localPosition = Vector3.Lerp(Vector3.zero, m_vLocalEmptyPos, 1.0f - Fill);
            m_Contents.transform.localScale    = Vector3.Lerp(         Vector3.one, m_tContentsParentEmpty.localScale, 1.0f - Fill);
            m_Contents.SetActive(HasContents());

            SetLayerToNotClipping(IsEquipped());

            if (Fill > 0)
            {
                StatsForUI = " (" +
                          LocalizedTexts.Get("" + m_ContentType) + " " + Mathf.CeilToInt(Fill * 100) +
                          "%)";
            }
            else
            {
                StatsForUI = "";
            }
        }
        else
        {
            StatsForUI = "";
        }
    }

    public float Fill { get; set; }

	/// <summary>
	/// Returns true if we have any fluids
	/// </summary>
	public bool HasContents()
	{
		return Fill > 0.0f;
	}

    public bool IsFilledWith(Fluid.Type type)
    {
        return HasContents() && m_ContentType == type;
    }

	public Fluid.Type Content
	{
		get { return m_ContentType; }
	}

	/// <summary>
	/// Returns true if we are completely filled up
	/// We can't pour in more
	/// </summary>
	public bool IsMaxFilled()
	{
		return Fill >= 1.0f;
	}

    // SAVE AND LOAD

    public override string GiveAdditionalInfoSave()
    {
        int fluidType = (int)m_ContentType;
        // The save format is "type:fill", for example "2:0.5", read back by splitting on ':'.
        return fluidType + ":" + Fill;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        //For some reason clock with load before item controller, possibly this does  not work at all
        m_vLocalEmptyPos = m_tContentsParentEmpty.localPosition - m_tContentsParent.localPosition;

        string[] elements = info.Split(':');

        Fluid.Type fluidType = (Fluid.Type) int.Parse(elements[0]);
        float filledVal = Utils.GetFloat(elements[1]);

        // Contents are only created when the saved fill is positive and none exist. Fill is then
        // overwritten with the saved fraction, since FillWith sets it to 1.
        if (filledVal > 0 && m_Contents == null)
        {
            FillWith(fluidType);
        }

        Fill = filledVal;
        RefreshContents();
        
        return null;
    }
}
