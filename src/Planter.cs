/*
 * Planting tool that, while equipped, casts a ray from the camera every LateUpdate to place the
 * crop cell marker on terrain, and records why planting there would fail. Use spawns the plant
 * prefab into the marked cell only when that recorded reason is None; otherwise it voices
 * "Planting_" plus the reason's name. Camera, crop manager, speech and marker references are set
 * in OnEquipped, so RefreshMarker and Use rely on the item having been equipped. The marker is
 * hidden when the item is dropped, stored or destroyed.
 */
using UnityEngine;

public class Planter : Item
{
    [SerializeField] private GameObject m_PlantPrefab;
    [SerializeField] private AudioClip[] m_UseSounds;
    [SerializeField] private float m_fMaxPlantRange = 2.5f;

    private Camera m_Camera;
    private CropManager m_CropManager;
    private SpeakAbility m_SA;
    /// <summary>
    /// Value names are turned into voice keys in Use, so renaming a value changes the line spoken.
    /// </summary>
    private enum FailReason
    {
        None,
        SoilNotReady,
        NotEnoughSpace,
        IncorrectPlacement
    }
    /// <summary>
    /// Result of the last RefreshMarker; Use reads this value instead of checking the cell again.
    /// </summary>
    private FailReason m_FailReason;
    private AudioSource m_AS;

    private CropCellMarker m_CellMarker;
    private Ray m_Ray;

    protected override void Awake()
    {

        base.Awake();

        m_AS = GetComponentInChildren<AudioSource>();
    }

    private void LateUpdate()
    {
        if (CurrentItemState == ItemState.EQUIPPED)
        {
            RefreshMarker();
        }
    }

    public override void OnDestroy()
    {

        base.OnDestroy();

        if (CropManager.GetInstance() != null)
        {
            CropManager.GetInstance().GetCellMarker().SetVisible(false);
        }

    }

    #region ITEM INTERFACE
    public override void OnEquipped()
    {
        base.OnEquipped();

        m_Camera = CameraController.Instance.GetComponent<Camera>();
        m_CropManager = CropManager.GetInstance();
        m_SA = Player.Instance.GetComponent<SpeakAbility>();
        m_CellMarker = m_CropManager.GetCellMarker();
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        if (m_CellMarker != null)
        {
            m_CellMarker.SetVisible(false);
        }
    }

    protected override void InitializeStored()
    {
        base.InitializeStored();

        if (m_CellMarker != null)
        {
            m_CellMarker.SetVisible(false);
        }
    }
    #endregion

    public override void Use()
    {
        base.Use();

        if (m_FailReason == FailReason.None)
        {
            // Reassigning the name drops the "(Clone)" suffix Unity adds to instantiated objects.
            GameObject plant = Instantiate(m_PlantPrefab);
            plant.name = m_PlantPrefab.name;
            GrowingPlantObject gpo = plant.GetComponent<GrowingPlantObject>();

            m_CropManager.AddGrowingPlantToCell(gpo, m_CellMarker.X, m_CellMarker.Z);

            if (plant.GetComponent<AppletreeGrowing>())
            {
                AchievementCounter.Instance.CheckRealMan("Tree");
            }

            m_AS.PlayOneShot(m_UseSounds[Random.Range(0, m_UseSounds.Length)]);
            // Consumes one unit of this item from the inventory after a successful plant.
            Player.Instance.Inventory.OnItemUsedUp(ItemData, 1f);
        }
        else
        {
            m_SA.Speak("Planting_" + m_FailReason.ToString());
        }

    }

    private void RefreshMarker()
    {
        m_Ray.origin = m_Camera.transform.position;
        m_Ray.direction = m_Camera.transform.forward;

        // Only terrain-layer hits within m_fMaxPlantRange count, and the closest one positions the
        // marker.
        RaycastHit[] results = Physics.RaycastAll(m_Ray, m_fMaxPlantRange, Utils.ms_iLayerMask_Terrain);
        if (results.Length > 0)
        {
            RaycastHit rHit = Utils.GetClosestRaycastHit(ref results);

            m_CellMarker.SetVisible(true);
            m_CellMarker.SetAt(rHit.point);

            m_FailReason = CheckTargetPoint();

            m_CellMarker.SetOk(m_FailReason == FailReason.None);
        }
        else
        {
            m_CellMarker.SetVisible(false);
            m_FailReason = FailReason.IncorrectPlacement;
        }
    }

    /// <summary>
    /// Checks run in order: plowed soil, then tree clearance for tree prefabs, then free space in
    /// the cell. The first failing check wins, so an unplowed, occupied cell reports SoilNotReady.
    /// </summary>
    private FailReason CheckTargetPoint()
    {
        if (m_CellMarker.IsVisible())
        {
            if (!m_CropManager.IsPointPlowed(m_CellMarker.X, m_CellMarker.Z))
            {
                return FailReason.SoilNotReady;
            }

            if (m_PlantPrefab.GetComponent<GrowingPlantObject>().GetIsTree && !m_CropManager.CheckSpaceAroundForTree(m_CellMarker.X, m_CellMarker.Z))
            {
                return FailReason.NotEnoughSpace;
            }

            if (!m_CropManager.CheckForSpace(m_CellMarker.X, m_CellMarker.Z))
            {
                return FailReason.NotEnoughSpace;
            }

            return FailReason.None;

        }
        else
        {
            return FailReason.IncorrectPlacement;
        }
    }
}
