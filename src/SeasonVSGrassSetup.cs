/*
 * Holds per-season grass settings and answers queries for a year fraction. Curves are read at
 * fYearNormalized * 12 and gradients at the fraction itself. ShouldBeDisabled tests a cutoff
 * against a threshold.
 */
using UnityEngine;


public class SeasonVSGrassSetup : MonoBehaviour
{
    [SerializeField] AnimationCurve m_cAlphaCutoff;
    [SerializeField] AnimationCurve m_cDryness;

    [SerializeField] Gradient m_HealthyColor;
    [SerializeField] Gradient m_DryColor;

    [SerializeField] float m_fCutoffThresholdToDisable;

    [SerializeField] public string m_sAlphaCutoffPropertyName = "AlphaCutoff";

    public float GetAlphaCutoff(float fYearNormalized)
    {
        return m_cAlphaCutoff.Evaluate(fYearNormalized * 12f);
    }

    public float GetDryness(float fYearNormalized)
    {
        return m_cDryness.Evaluate(fYearNormalized * 12f);
    }

    public Color GetHealthyColor(float fYearNormalized)
    {
        return m_HealthyColor.Evaluate(fYearNormalized);
    }

    public Color GetDryColor(float fYearNormalized)
    {
        return m_DryColor.Evaluate(fYearNormalized);
    }

    public bool ShouldBeDisabled(float fAlphaCutoff)
    {
        // The test is inclusive, so a cutoff equal to the threshold already counts as disabled.
        return fAlphaCutoff >= m_fCutoffThresholdToDisable;
    }

    /// <summary>
    /// A flag kept for callers; this class only stores it.
    /// </summary>
    public bool Disabled
    {
        get;
        set;
    }
}
