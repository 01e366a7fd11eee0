/*
 * Digs a path as the vehicle moves. While the blades are down, Update measures how far the paint
 * point has travelled forward since the last dig, and calls DigNow once per
 * m_fDigDistanceInterval. DigNow calls the crop manager's area cut at the paint point and strikes
 * destructibles inside a sphere. It then raycasts down to the terrain and reads the terrain's
 * strongest splat layer. On a diggable layer with no foliage nearby, it registers the point as
 * shoveled, paints the dirt texture and removes crops; otherwise it only clears an existing crop
 * cell. SetBladesDown starts and stops this cycle and resets the measuring origin.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Pathmaker : Barrowlike {
    [Header("Pathmaker")]
    [SerializeField] private Transform m_tPaintPoint;
    [SerializeField] private LayerMask m_DamageLayerMask = 0;
    [SerializeField] private int[] m_iDiggableTerrainSplatIDs;
    [SerializeField] private int m_iDirtTextureID = 0;
    [SerializeField] private GameObject m_StrikeFX;
    [SerializeField] private AudioSource m_asDigging;
    [SerializeField] private float m_fDigDistanceInterval = 0.5f;
    [SerializeField] private float m_fCutSize = 0.5f;
    private Vector3 m_vDigOffset = Vector3.zero;
    private Vector3 m_vPrevDigPos = Vector3.zero;
    private bool m_bDiggingNow;
    private CropManager m_CropManager;
    private AwesomeTechnologies.VegetationSystem.VegetationSystemPro m_VSP;
    private void Start()
	{
        m_CropManager = CropManager.GetInstance();
        m_VSP = FindObjectOfType<AwesomeTechnologies.VegetationSystem.VegetationSystemPro>();
        m_asDigging.Stop();
    }
	private void Update()
	{
        // m_vPrevDigPos moves only when a dig happens, so small per-frame moves add up. With an
        // interval of 0.5 and 0.3 per frame, the first frame measures 0.3; the second measures
        // 0.6, which digs and resets the origin.
        if(m_bDiggingNow)
        {
            m_vDigOffset = m_tPaintPoint.position - m_vPrevDigPos;
            // Only forward motion counts. A zero offset normalizes to zero, so standing still
            // gives a dot of 0 and lands in the silent branch, just as reversing does.
            if(Vector3.Dot(m_vDigOffset.normalized, transform.forward) > 0.0f)
            {
                if (m_vDigOffset.magnitude >= m_fDigDistanceInterval)
                {
                    m_vPrevDigPos = m_tPaintPoint.position;
                    DigNow();
                }
                m_asDigging.volume = Mathf.Clamp01(m_fVel);
            }
            else
            {
                m_asDigging.volume = 0;
            }
        }
    }
    public bool IsDigging()
    {
        return m_bDiggingNow;
    }
    /// <summary>
    /// Resetting m_vPrevDigPos here makes the first dig wait a full interval from where the blades
    /// went down, instead of measuring from a stale position. The player's LiftHeavyMul drops to
    /// 0.3 while digging and returns to 1.0 afterward.
    /// </summary>
    public void SetBladesDown(bool b)
    {
        m_bDiggingNow = b;
        m_vPrevDigPos = m_tPaintPoint.position;
        Player.Instance.InputBasedMovementController.LiftHeavyMul = b ? 0.3f : 1.0f;
        if(b)
            m_asDigging.Play();
        else
            m_asDigging.Stop();
    }
    /// <summary>
    /// A vehicle that has tipped over offers only the reset; otherwise the interaction starts a
    /// PathmakerDrivingActivity.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        if (CheckIfFallenOver())
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
        else
            list.Add(new Interaction("Use", typeof(PathmakerDrivingActivity), gameObject));
    }
    private void DigNow()
    {

        m_CropManager.OnCutDownArea(m_tPaintPoint.position, m_tPaintPoint.right, m_tPaintPoint.forward, m_fCutSize, m_fCutSize, true);

        // Kill trees if there are any.
        Collider[] aColliders = Physics.OverlapSphere(m_tPaintPoint.position, m_fCutSize, m_DamageLayerMask, QueryTriggerInteraction.Ignore);
        foreach (Collider c in aColliders)
        {
            Vector3 toCollider = c.transform.position - transform.position;
            toCollider.y = 0;

            // The destructible may sit on the collider itself or on a parent. It is struck once
            // per collider hit, so a destructible with several colliders in range is struck
            // several times.
            HandPlacedDestructible hpd = c.GetComponent<HandPlacedDestructible>();
            if (hpd == null)
                hpd = c.GetComponentInParent<HandPlacedDestructible>();

            if (hpd != null)
                hpd.OnStruckBy(this);

            // Handle specific applet trees
            if (c.GetComponent<VeryVeryVerySmallTree>())
            {
                // A VeryVeryVerySmallTree collider is expected to have a parent carrying
                // AppletreeGrowing, whose OnDestroyRotten is called.
                c.transform.parent.GetComponent<AppletreeGrowing>().OnDestroyRotten();
            }
        }

        // Get strike point at ground
        Vector3 vStrikePoint = Vector3.zero;
        Terrain terrain = null;
        if (GetStrikePoint(out vStrikePoint, out terrain))
        {
            // A hit on a collider without a Terrain component still counts as a strike: painting
            // is skipped, but the FX or speech below still runs.
            if(terrain != null)
            {
                Vector3 v = Utils.ConvertToSplatMapCoordinate(ref vStrikePoint, ref terrain);
                int x = Mathf.FloorToInt(v.x);
                int z = Mathf.FloorToInt(v.z);
                // A 1×1 read returns a [1,1,layers] array, so Length is the layer count. The loop
                // picks the layer with the highest weight: weights 0.2, 0.7 and 0.1 give index 1.
                // If every weight is 0, index stays -1.
                float[,,] splatmapData = terrain.terrainData.GetAlphamaps(x, z, 1, 1);
                int count = splatmapData.Length;
                float max = 0.0f;
                int index = -1;
                for (int i = 0; i < count; i++)
                {
                    if (splatmapData[0, 0, i] > max)
                    {
                        max = splatmapData[0, 0, i];
                        index = i;
                    }
                }
                if (m_iDiggableTerrainSplatIDs.Contains(index))
                {
                    CropCell cropCell = m_CropManager.GetCellAt(vStrikePoint);
                    // Both foliage checks return early, skipping the shovel and the strike FX;
                    // only the speech line plays.
                    if(cropCell != null && cropCell.IsAutoGenerated())
                    {
                        Player.Instance.SpeakAbility.Speak("Hoe_TooMuchFoilage");
                        return;
                    }
                    if (m_VSP != null)
                    {
                        List<Vector3> aPositions = new List<Vector3>();
                        // Any vegetation instance returned within 1.3 crop-cell sizes of the
                        // strike point blocks digging.
                        m_VSP.GetInstancesInRange(vStrikePoint, CropCell.ms_fSize * 1.3f, transform.forward, 180.0f, ref aPositions);
                        if (aPositions.Count > 0)
                        {
                            Player.Instance.SpeakAbility.Speak("Hoe_TooMuchFoilage");
                            return;
                        }
                    }
                    // The crop manager is told about the shoveled point before the splat cell at
                    // x,z is painted with the dirt texture, and crops at the point are removed
                    // last.
                    m_CropManager.OnPointShoveled(vStrikePoint);
                    TerrainManager.Instance.PaintTerrain(terrain, x, z, m_iDirtTextureID, false);
                    m_CropManager.DestroyCropsAndPlants(vStrikePoint);
                }
                else
                {
                    // Do a tiny extra check.
                    CropCell cc = m_CropManager.GetCellAt(vStrikePoint);
                    if (cc != null)
                    {
                        // When the ground can't be dug, an existing cell with a crop has the
                        // crop destroyed, and a cell without a crop is cleared.
                        if (cc.m_Data != null) cc.OnDestroyed(true);
                        else m_CropManager.DestroyCropsAndPlants(vStrikePoint);
                    }
                }
            }
            // Plowability depends only on the current time period, not on the splat layer, so the
            // strike FX can appear on non-diggable ground.
            if (IsGroundPlowable())
            {
                // Spawn !good! strike FX
                GameObject strikeFX = Instantiate(m_StrikeFX);
                strikeFX.transform.position = vStrikePoint;
                strikeFX.transform.Rotate(Vector3.up * Random.Range(0.0f, 360.0f));
            }
			else
			{
				// The complaint is gated randomly so it is not spoken on every strike.
				if (Utils.Chance(50))
					Player.Instance.SpeakAbility.Speak("Hoe_GroundTooHard");
			}
        }
    }
    /// <summary>
    /// Casts a 1-unit ray straight down from the paint point against the terrain layer mask and
    /// takes the closest hit. When nothing lies within that unit, it returns false with zero and
    /// null outputs.
    /// </summary>
    private bool GetStrikePoint(out Vector3 vPoint, out Terrain terrain)
    {
        Vector3 crosshairs = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        RaycastHit[] hits = Physics.RaycastAll(m_tPaintPoint.position, Vector3.down, 1.0f, Utils.ms_iLayerMask_Terrain);
        if (hits.Length > 0)
        {
            RaycastHit hit = Utils.GetClosestRaycastHit(ref hits);
            vPoint = hit.point;
            terrain = hit.collider.GetComponent<Terrain>();
            return true;
        }
        vPoint = Vector3.zero;
        terrain = null;
        return false;
    }
    private bool IsGroundPlowable()
    {
        return TimeController.Instance.CurrentTimePeriod.IsPlowingPossible;
    }
}
