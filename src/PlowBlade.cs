/*
 * Turns blade movement into plowing. Each frame it adds up how far the blade travelled
 * horizontally, and each time the total reaches the plow spacing it samples the terrain below.
 * Plowing goes ahead if the time period allows it, the ground is a diggable layer, vegetation is
 * not too dense and the plot permits it. The blade then paints dirt at three points across its
 * width and tells the field and crop managers; otherwise it calls OnCanceledByBlade on the IPlow
 * in its parents with a reason. OnEnable resets the counters through Init, and every cancel path
 * relies on Awake having found an IPlow.
 */
using System.Linq;
using UnityEngine;


public class PlowBlade : MonoBehaviour
{
    public enum CancelReason
    {
        TooMuchVegetation = 0,
        CannotPlowHere,
        GroundTooHard,

        /// <summary>
        /// MAX follows the three reasons, so its value equals their count.
        /// </summary>
        MAX
    }

    /// <summary>
    /// Terrain layer index that counts as already plowed; painting is skipped where it is the
    /// strongest layer.
    /// </summary>
    [SerializeField] int                            m_iDirtTextureID;
    /// <summary>
    /// Terrain layer indices that may be plowed; they are compared with the strongest layer under
    /// the blade.
    /// </summary>
    [SerializeField] int[]                          m_iDiggableTerrainSplatIDs;
    /// <summary>
    /// Horizontal distance the blade must travel between two terrain samples.
    /// </summary>
    [SerializeField] float                          m_fPlowSpacing = 0.5f;
    [SerializeField] bool                           m_bCreateVSMaskOnHit = true;
    /// <summary>
    /// Half-width of the painted strip; together with the offset below, the defaults place the
    /// three painted points 0, 0.3 and 0.6 to the right of the strike point.
    /// </summary>
    [SerializeField] float                          m_fPaintSpread = 0.3f;
    [SerializeField] float                          m_fPaintOffset = 0.3f;
    [SerializeField] TrailOfObjects                 m_Trail = null;

    Vector3                                         m_vPreviousBladePos = Vector3.zero;
    IPlow                                           m_Plow;
    Transform                                       m_tBlade;
    Transform                                       m_tWorldParent;
    ParticleSystem                                  m_DirtPS;
    float                                           m_fPlowDistance;
    int                                             m_iTooMuchFoilage;
    AwesomeTechnologies.VegetationSystem.VegetationSystemPro m_VSP;



    private void Awake()
    {
        m_Plow = GetComponentInParent<IPlow>();
        m_tBlade = transform;

        // Dirt particles start switched off and are switched on only while the blade moves.
        m_DirtPS = m_tBlade.GetComponentInChildren<ParticleSystem>();

        if (m_DirtPS != null)
        {
            var emission = m_DirtPS.emission;
            emission.enabled = false;
        }
    } 


    // Update is called once per frame
    void Update()
    {
        // Only horizontal motion counts. With spacing 0.5 and 0.2 of travel per frame, the total
        // reaches 0.6 on the third frame; the terrain is sampled and the total drops to 0,
        // discarding the extra 0.1.
        Vector3 vDist = m_tBlade.position - m_vPreviousBladePos;
        m_vPreviousBladePos = m_tBlade.position;
        vDist.y = 0.0f;

        float fDist = vDist.magnitude;

        if (m_DirtPS != null)
        {
            var emission = m_DirtPS.emission;
            // Emits dirt only on frames where the blade moved more than 0.01.
            emission.enabled = fDist > 0.01f;
        }
        m_fPlowDistance += fDist;        
        
        if (m_fPlowDistance >= m_fPlowSpacing)
        {
            m_fPlowDistance = 0.0f;
            ApplyEnviromentalEffectsNow();          
        }
    }
    

    void OnEnable()
    {
        Init();

        if (m_Trail != null)
            m_Trail.SetEmission(true);
    }

    void OnDisable()
    {
        if (m_Trail != null)
            m_Trail.SetEmission(false);
    }

    /// <summary>
    /// Draws the three paint points around the blade itself, not around the strike point.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position + transform.right * m_fPaintOffset, 0.3f);
        Gizmos.DrawWireSphere(transform.position - transform.right * m_fPaintSpread + transform.right * m_fPaintOffset, 0.3f);
        Gizmos.DrawWireSphere(transform.position + transform.right * m_fPaintSpread + transform.right * m_fPaintOffset, 0.3f);
    }

    /// <summary>
    /// Resets both counters on every enable. The world parent and vegetation system are looked up
    /// only the first time, and a ProceduralGeometry object is created if none exists.
    /// </summary>
    void Init()
    {
        m_fPlowDistance = 0.0f;
        m_iTooMuchFoilage = 0;
        if (m_tWorldParent != null)
            return;

        GameObject oGeometry = GameObject.Find("ProceduralGeometry");
        if (oGeometry == null)
            oGeometry = new GameObject("ProceduralGeometry");
        m_tWorldParent = oGeometry.transform;

        m_VSP = FindObjectOfType<AwesomeTechnologies.VegetationSystem.VegetationSystemPro>();
    }
    

    void ApplyEnviromentalEffectsNow()
    {
        // Checked before anything else, so when the time period does not allow plowing the pass is
        // cancelled with GroundTooHard whatever the ground is.
        if (!TimeController.Instance.CurrentTimePeriod.IsPlowingPossible)
        {
            m_Plow.OnCanceledByBlade(CancelReason.GroundTooHard);
            return;
        }

        //Get the terrain point under the blade
        bool bStrikeValid = GetStrikePoint(out Vector3 vStrikePoint, out Terrain terrain);

        if (bStrikeValid)
        {
            if (terrain != null)
            {
                Vector3 vSplatMapCoords = Utils.ConvertToSplatMapCoordinate(ref vStrikePoint, ref terrain);
                // A 1×1 alphamap read gives one weight per terrain layer, so Length is the layer
                // count. The loop keeps the first layer with the highest weight; if every weight
                // is 0 the index stays -1.
                float[,,] alphas = terrain.terrainData.GetAlphamaps((int)vSplatMapCoords.x, (int)vSplatMapCoords.z, 1, 1);


                int iSize = alphas.Length;
                float fMax = 0.0f;
                int iMaxIndex = -1;
                for (int i = 0; i < iSize; i++)
                {
                    if (alphas[0, 0, i] > fMax)
                    {
                        fMax = alphas[0, 0, i];
                        iMaxIndex = i;
                    }
                }

                //Can we plow this terrain?
                if (m_iDiggableTerrainSplatIDs.Contains(iMaxIndex))
                {
                    CropCell cropCell = CropManager.GetInstance().GetCellAt(vStrikePoint);
                    //Check if there is not too much foliage generated from VSP
                    if (cropCell != null && cropCell.IsAutoGenerated())
                    {
                        m_iTooMuchFoilage++;
                        if (m_iTooMuchFoilage > 1)
                        {
                            m_Plow.OnCanceledByBlade(CancelReason.TooMuchVegetation);
                            m_iTooMuchFoilage = 0;
                            return;
                        }
                    }


                    if (!PlotAreaManager.Instance.CanPlowAt(vStrikePoint))
                    {
                        Player.Instance.SpeakAbility.Speak("Permissions_CantPlowHere");
                        m_Plow.OnCanceledByBlade(CancelReason.CannotPlowHere);
                        return;
                    }

                    Vector3 vMiddlePos = vStrikePoint + m_tBlade.right * m_fPaintOffset;
                    // Painting is skipped at all three points whenever the strongest layer at the
                    // strike point is already dirt.
                    if (iMaxIndex != m_iDirtTextureID)
                    {
                        vSplatMapCoords = Utils.ConvertToSplatMapCoordinate(ref vMiddlePos, ref terrain);
                        TerrainManager.Instance.PaintTerrain(terrain, Mathf.FloorToInt(vSplatMapCoords.x), Mathf.FloorToInt(vSplatMapCoords.z), m_iDirtTextureID, true);
                    }

                    Vector3 vBladeLeft = vStrikePoint - m_tBlade.right * m_fPaintSpread + m_tBlade.right * m_fPaintOffset;
                    if (iMaxIndex != m_iDirtTextureID)
                    {
                        vSplatMapCoords = Utils.ConvertToSplatMapCoordinate(ref vBladeLeft, ref terrain);
                        TerrainManager.Instance.PaintTerrain(terrain, Mathf.FloorToInt(vSplatMapCoords.x), Mathf.FloorToInt(vSplatMapCoords.z), m_iDirtTextureID, true);
                    }


                    Vector3 vBladeRight = vStrikePoint + m_tBlade.right * m_fPaintSpread + m_tBlade.right * m_fPaintOffset;
                    if (iMaxIndex != m_iDirtTextureID)
                    {
                        vSplatMapCoords = Utils.ConvertToSplatMapCoordinate(ref vBladeRight, ref terrain);
                        TerrainManager.Instance.PaintTerrain(terrain, Mathf.FloorToInt(vSplatMapCoords.x), Mathf.FloorToInt(vSplatMapCoords.z), m_iDirtTextureID, true);
                    }


                    //Is there a field where we can add plowed point
                    if (FieldManager.IsInstance())
                    {
                        // Reported at the blade's own position shifted half the spread to the
                        // right, not at the strike point.
                        FieldManager.GetInstance().AddPlowedPoint(m_tBlade.position + (0.5f * m_tBlade.right * m_fPaintSpread));
                    }

                    if (CropManager.IsInstance())
                    {
                        CropManager.GetInstance().OnPointPlowed(m_tBlade.position + (0.5f * m_tBlade.right * m_fPaintSpread));
                        CropManager.GetInstance().OnPointPlowed(vBladeLeft);
                        CropManager.GetInstance().OnPointPlowed(vBladeRight);

                        // Crops are cleared at the strike point and at both edges.
                        CropManager.GetInstance().DestroyCropsAndPlants(vStrikePoint, 1);
                        CropManager.GetInstance().DestroyCropsAndPlants(vBladeLeft, 1);
                        CropManager.GetInstance().DestroyCropsAndPlants(vBladeRight, 1);
                    }
                }
                else
                {
                    // The strongest layer is not a diggable one.
                    m_Plow.OnCanceledByBlade(CancelReason.CannotPlowHere);
                }
            }
            else
            {
                // The hit collider has no Terrain component.
                m_Plow.OnCanceledByBlade(CancelReason.CannotPlowHere);
            }
        }
        else
        {
            // No terrain was hit within the ray's reach.
            m_Plow.OnCanceledByBlade(CancelReason.CannotPlowHere);
        }
    }



    /// <summary>
    /// Casts from 1 unit above the blade, 2 units down, on the terrain layer, so ground is found
    /// only within 1 unit above or below the blade; when there are several hits, the one returned
    /// by Utils.GetClosestRaycastHit is used. A green line in the editor marks a hit and a red one
    /// a miss.
    /// </summary>
    private bool GetStrikePoint(out Vector3 vPoint, out Terrain terrain)
    {
        RaycastHit[] aColliders = Physics.RaycastAll(m_tBlade.position + Vector3.up, Vector3.down, 2.0f, Utils.ms_iLayerMask_Terrain);
        if (aColliders.Length > 0)
        {
            RaycastHit hitInfo = Utils.GetClosestRaycastHit(ref aColliders);
            vPoint = hitInfo.point;
            terrain = hitInfo.collider.GetComponent<Terrain>();

            Debug.DrawLine(m_tBlade.position + Vector3.up, vPoint, Color.green);
            return true;
        }
        else
        {
            Debug.DrawLine(m_tBlade.position + Vector3.up, m_tBlade.position + Vector3.up + (Vector3.down * 2), Color.red);
            vPoint = Vector3.zero;
            terrain = null;
            return false;
        }
    }
}
