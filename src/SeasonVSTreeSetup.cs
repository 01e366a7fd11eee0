/*
 * Stores seasonal tree parameters and evaluates them for a year fraction. The leafness and
 * flowerness curves are read at fYearNormalized * 12, and the leaf and flower gradients at the
 * fraction itself. GetBillboardColor derives one billboard tint from the two leaf gradients
 * according to the configured mode.
 */
using UnityEngine;

public class SeasonVSTreeSetup : MonoBehaviour
{
    public enum Mode
    {
        NatureManufacture_Advanced = 0
    };

    public enum BillboardColorMode
    {
        LeafColor1 = 0,
        LeafColor2,
        AverageLeafColor
    };

    [SerializeField] Mode m_iMode;
    [SerializeField] AnimationCurve m_cLeafness;
    [SerializeField] AnimationCurve m_cFlowerness;
    [SerializeField] Gradient m_LeafColor1;
    [SerializeField] Gradient m_LeafColor2;
    [SerializeField] Gradient m_FlowerColor1;
    [SerializeField] Gradient m_FlowerColor2;
    [SerializeField] BillboardColorMode m_iBillboardColorMode = BillboardColorMode.AverageLeafColor;
    [SerializeField] float m_fBillboardColorMul = 1f;

    public float GetLeafness(float fYearNormalized)
    {
        return m_cLeafness.Evaluate(fYearNormalized * 12f);
    }

    public float GetFlowerness(float fYearNormalized)
    {
        return m_cFlowerness.Evaluate(fYearNormalized * 12f);
    }

    public Color GetLeafColor1(float fYearNormalized)
    {
        return m_LeafColor1.Evaluate(fYearNormalized);
    }

    public Color GetLeafColor2(float fYearNormalized)
    {
        return m_LeafColor2.Evaluate(fYearNormalized);
    }

    public Color GetFlowerColor1(float fYearNormalized)
    {
        return m_FlowerColor1.Evaluate(fYearNormalized);
    }

    public Color GetFlowerColor2(float fYearNormalized)
    {
        return m_FlowerColor2.Evaluate(fYearNormalized);
    }    

    /// <summary>
    /// Color to be used for the billboard instances at that season
    /// </summary>
    /// <param name="fYearNormalized"></param>
    /// <returns></returns>
    public Color GetBillboardColor(float fYearNormalized)
    {
        if (m_iBillboardColorMode == BillboardColorMode.AverageLeafColor)
        {
            // Both leaf colors are averaged channel by channel, alpha included. For example,
            // (1,0,0,1) and (0,0,1,1) give (0.5,0,0.5,1).
            return 0.5f * (GetLeafColor1(fYearNormalized) + GetLeafColor2(fYearNormalized));
        }
        if(m_iBillboardColorMode == BillboardColorMode.LeafColor1)
        {
            return GetLeafColor1(fYearNormalized);
        }
        if(m_iBillboardColorMode == BillboardColorMode.LeafColor2)
        {
            return GetLeafColor2(fYearNormalized);
        }

        // Reached only by a value outside the three named ones, for example one cast from an
        // integer.
        return GetLeafColor1(fYearNormalized);
    }
}
