/*
 * A Unity component holding one crop type's tuning: sizes, timings, colors, phase UVs, and harvest
 * and FX prefabs. Init builds ms_iMeshVariantCount mesh variants at evenly spaced rotations and
 * must run before GetMeshVariant is used. For year-based crops, OnNewTimePeriod samples the year
 * curve each period and flags large jumps, so cells know when to rebuild.
 */
using UnityEngine;

public class CropData : MonoBehaviour
{
    private struct UVData
    {
        public Vector2 pos;
        public Vector2 size;
    }

    public enum Type
    {
        ProceduralGrasslike, PrefabBased, _MAX
    }

    public enum GrowMode
    {
        Incremental, YearBased, _MAX
    }

    public CropData.Type m_iType;
    public CropData.GrowMode m_iGrowMode;

    public int m_iMaxPlantPoints = 1;

    public float m_fStartWidth = 0.1f;
    public float m_fStartHeight = 0.2f;

    public float m_fEndWidth = 0.5f;
    public float m_fEndHeight = 1.0f;

    public float m_fVarianceH = 0.15f;
    public float m_fVarianceV = 0.3f;

    public int m_iHoursToFullyGrown = 90;
    public int m_iHoursToFade = 30;
    public int m_iKillMonthID = 10;

    public AnimationCurve m_cYearProgressCurve; //used only for year based growth curves

    public Material[] m_Materials;
    public Vector4[] m_vPhasesUVs;

    public Color m_HealthyColor = Color.white;
    public Color m_FadedColor = Color.white;
    public Color m_DeadColor = Color.white;

    public AnimationCurve m_cGrowthCurve;

    public GameObject m_RipeHarvestPrefab;
    public GameObject m_NotRipeHarvestPrefab;
    public GameObject m_FadedHarvestPrefab;
    public GameObject[] m_FXPrefabs;


    private CropMeshData[] m_MeshVariants;

    private bool m_bAnnualProgressChange;
    private float m_fAnnualProgress;


    /// <summary>
    /// Shared count; CropCell picks mesh variant IDs below it.
    /// </summary>
    public static int ms_iMeshVariantCount = 8;

    public float GetGrowthMul(float fProgress)
    {
        return m_cGrowthCurve.Evaluate(fProgress);
    }

    public int GetPhaseCount()
    {
        return m_vPhasesUVs.Length;
    }

    public CropMeshData GetMeshVariant(int idx)
    {
        return m_MeshVariants[idx];
    }

    /// <summary>
    /// With 8 variants the segment is 45 degrees, so the variants are built at 0, 45 and so on up
    /// to 315 degrees.
    /// </summary>
    public void Init()
    {
        float fSegmentAngle = 360.0f / ms_iMeshVariantCount;
        m_MeshVariants = new CropMeshData[ms_iMeshVariantCount];
        for (int i = 0; i < ms_iMeshVariantCount; ++i)
            m_MeshVariants[i] = new CropMeshData(this, fSegmentAngle * i);
    }

    /// <summary>
    /// Progress comes from the curve at the shifted period. A change above 0.1, e.g. 0.3 to 0.45,
    /// sets the flag, while 0.3 to 0.35 clears it. The flag holds until the next period.
    /// </summary>
    public void OnNewTimePeriod()
    {
        if (m_iGrowMode == GrowMode.YearBased)
        {
            int iCurrentTimePeriod = TimeController.Instance.CurrentTimePeriodID + 1; //+1 a hack for TimeController initalized to 0 :/
            float fNewCount = m_cYearProgressCurve.Evaluate(iCurrentTimePeriod);
            m_bAnnualProgressChange = Mathf.Abs(m_fAnnualProgress - fNewCount) > 0.1f;
            m_fAnnualProgress = fNewCount;
        }
    }

    public bool IsAnnualProgressChange()
    {
        return m_bAnnualProgressChange;
    }

    public float GetYearBasedProgress()
    {
        return m_fAnnualProgress;   
    }
}
