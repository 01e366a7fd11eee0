/*
 * A seed bag that, while equipped, turns its particle effect along the camera's view and asks the
 * CropManager to mark the cell area in front of the player on each tick. OnEquipped caches the
 * camera, speak ability and CropManager, and Tick relies on those cached values. Dropping, storing
 * or destroying the equipped bag clears the markers. EjectSeeds plays the particles, sows the
 * marked area with the crop named by m_sCropDataName and reports one unit used up.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeedBag : Item
{
    [SerializeField]
    private float m_fSeedAngle = 45f;
    [SerializeField]
    private float m_fSeedRange = 5f;

    [SerializeField]
    private AudioClip[] m_UseSounds;

    [SerializeField]
    private ParticleSystem m_ContentsParticleSystem;

    [SerializeField]
    private string m_sCropDataName = "Oat";
    
	Vector3 m_vSplashDir = Vector3.forward;

    Camera m_Camera;
    SpeakAbility m_SA;
    AudioSource m_AS;

    CropManager m_CropManager;
    
    protected override void Awake()
    {
        base.Awake();
        m_AS = GetComponentInChildren<AudioSource>();
    }

    public override void Tick()
    {
        if(IsEquipped())
        {
            base.Tick();
            m_vSplashDir = CameraController.Instance.transform.forward;

            m_ContentsParticleSystem.transform.rotation = Quaternion.LookRotation(m_vSplashDir, Vector3.up);
            // The marker call receives the player position, the camera forward, the range and the
            // angle; m_Camera and m_CropManager are set only in OnEquipped.
            m_CropManager.SetCellAreaMarkers(Player.Instance.transform.position, m_Camera.transform.forward, m_fSeedRange, m_fSeedAngle);
        }
    }


    public override void OnDestroy()
    {
        base.OnDestroy();

        // Only an equipped bag has markers showing, and the CropManager instance may already be
        // gone during teardown, hence the null check.
        if(CurrentItemState == ItemState.EQUIPPED && CropManager.GetInstance() != null)
            CropManager.GetInstance().ClearCellAreaMarkers();
    }


	public override void GetInteractions(List<Interaction> list)
	{
		// Base interactions are not added, so the bag offers only Equip.
		list.Add(new Interaction("Equip", typeof(EquippingActivity), gameObject));
	}


    public override void OnEquipped()
    {
        base.OnEquipped();
        m_Camera = CameraController.Instance.GetComponent<Camera>();
        m_SA = Player.Instance.GetComponent<SpeakAbility>();
        m_CropManager = CropManager.GetInstance();
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        // Try to clear marker
        if (m_CropManager != null)
            m_CropManager.ClearCellAreaMarkers();
    }

    protected override void InitializeStored()
    {
        base.InitializeStored();
        
        // Try to clear marker
        if (m_CropManager != null)
            m_CropManager.ClearCellAreaMarkers();
    }

    public override void Use()
    {
        base.Use();

        // Random.Range with int arguments excludes the upper bound, so any index is valid while
        // the array is non-empty.
        m_AS.PlayOneShot(m_UseSounds[Random.Range(0, m_UseSounds.Length)]);
    }

    void EjectSeeds()
    {        
        m_ContentsParticleSystem.Play();

        m_CropManager.OnSowMarkedCellArea(m_sCropDataName);
        Player.Instance.Inventory.OnItemUsedUp(ItemData, 1f);
    }
}
